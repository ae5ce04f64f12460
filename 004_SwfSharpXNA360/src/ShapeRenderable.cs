/*
 * Turns a shape's paths into a flat triangle list and uploads it to a write-only GPU vertex
 * buffer. The geometry helper reports each fill triangle through a callback, and each triangle
 * becomes three vertices in order. The renderer and buffers are only assigned when at least one
 * triangle was produced.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SwfSharp.XNA
{
    class ShapeRenderable : Renderable
    {
        public ShapeRenderable(Renderer renderer, PathData[] data)
        {
            DefaultVertex[] verticies;
            {
                var verts = new List<DefaultVertex>();

                // The renderer's tolerance is converted with Float2Twip because the helper
                // measures flattening tolerance in twips.
                SwfGeometryHelper.GenerateShapeMesh(data, SwfSharp.Extensions.Float2Twip(renderer.Tolerance),
                    tri =>
                    {
                        verts.Add(new DefaultVertex(tri.v1.Position.ToVec3(), tri.v1.Offset.ToVec3()));
                        verts.Add(new DefaultVertex(tri.v2.Position.ToVec3(), tri.v2.Offset.ToVec3()));
                        verts.Add(new DefaultVertex(tri.v3.Position.ToVec3(), tri.v3.Offset.ToVec3()));
                    });

                verticies = verts.ToArray();
            }

            // Each triangle adds exactly three vertices, so one third of the array length is the
            // primitive count.
            m_nPrimitives = verticies.Length / 3;
            if (m_nPrimitives > 0)
            {
                m_renderer = renderer;

                m_vdecl = new VertexDeclaration(DefaultVertex.elements);
                m_vbuff = new VertexBuffer(Device, m_vdecl, verticies.Length, BufferUsage.WriteOnly);
                m_vbuff.SetData(verticies);
            }
        }
    }
}
