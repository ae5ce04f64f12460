/*
 * Builds a static triangle-list mesh for a stroked path. Triangles from SwfGeometryHelper are
 * flattened into DefaultVertex triples, uploaded once to a write-only buffer, and drawn through
 * the base Renderable.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace SwfSharp.XNA
{
	internal class LineRenderable : Renderable
	{
		public LineRenderable(Renderer renderer, 
		                      PathData[] data, 
		                      UInt32 width, 
		                      JoinStyle joins, 
							  CapStyle startCap, 
							  CapStyle endCap, 
							  bool IgnoreClose, 
							  float miterLimit)
		{
			var verts = new List<DefaultVertex>();
			// The renderer's tolerance is converted to twips before tessellation. Each triangle
			// the callback receives adds three consecutive vertices.
			SwfGeometryHelper.GenerateLineMesh(data, SwfSharp.Extensions.Float2Twip(renderer.Tolerance), width,
						joins, startCap, endCap, IgnoreClose, miterLimit,
					(tri) => {
					verts.Add(new DefaultVertex(tri.v1.Position.ToVec3(), tri.v1.Offset.ToVec3()));
					verts.Add(new DefaultVertex(tri.v2.Position.ToVec3(), tri.v2.Offset.ToVec3()));
					verts.Add(new DefaultVertex(tri.v3.Position.ToVec3(), tri.v3.Offset.ToVec3()));
			});
            var vert = verts.ToArray();
            this.m_nPrimitives = vert.Length / 3;

            // This must be set before the buffer is created because Device reads it. When the mesh
            // is empty no buffer is made, and Draw skips this object.
            m_renderer = renderer;
            if (m_nPrimitives == 0) return;
            m_vdecl = new VertexDeclaration(DefaultVertex.elements);
            m_vbuff = new VertexBuffer(Device, m_vdecl, vert.Length, BufferUsage.WriteOnly);
            m_vbuff.SetData<DefaultVertex>(vert);
		}
	}
}
