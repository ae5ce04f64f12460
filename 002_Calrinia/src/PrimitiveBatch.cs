/*
 * Collects coloured vertices in pixel coordinates between Begin and End, and draws them in one
 * call with a vertex-coloured BasicEffect. End works out the primitive count from the vertex count
 * and the type, and draws nothing when that count is zero. The vertices stay in the list until the
 * next Begin.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ixrero
{
    /// <summary>
    /// Draws coloured lines and triangles given in screen pixels: Begin(type), AddVertex..., End().
    /// </summary>
    public class PrimitiveBatch
    {
        GraphicsDevice device;
        BasicEffect effect;
        PrimitiveType type;
        List<VertexPositionColor> vertices = new List<VertexPositionColor>();

        public PrimitiveBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
            effect = new BasicEffect(graphicsDevice);
            effect.VertexColorEnabled = true;
        }

        public void Begin(PrimitiveType primitiveType)
        {
            type = primitiveType;
            vertices.Clear();
        }

        public void AddVertex(Vector2 position, Color color)
        {
            vertices.Add(new VertexPositionColor(new Vector3(position, 0), color));
        }

        public void End()
        {
            int count;
            switch (type)
            {
                // Spare vertices are ignored: 7 vertices give 3 lines as a list, 6 as a strip, 2
                // triangles as a list, and 5 as a strip through the default case.
                case PrimitiveType.LineList: count = vertices.Count / 2; break;
                case PrimitiveType.LineStrip: count = vertices.Count - 1; break;
                case PrimitiveType.TriangleList: count = vertices.Count / 3; break;
                default: count = vertices.Count - 2; break;
            }
            if (count <= 0)
                return;

            Viewport viewport = device.Viewport;
            // Top is 0 and bottom is the viewport height, so Y grows downward and positions are in
            // pixels.
            effect.Projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
            device.BlendState = BlendState.NonPremultiplied;
            effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserPrimitives(type, vertices.ToArray(), 0, count);
        }
    }
}
