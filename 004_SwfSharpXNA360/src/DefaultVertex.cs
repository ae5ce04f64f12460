/*
 * Vertex layout for stroked line meshes: each vertex holds a position and an offset vector, packed
 * as two Vector3s and exposed through the vertex declaration elements.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SwfSharp.XNA
{
	internal struct DefaultVertex
	{
		public Vector3 pos;
        public Vector3 offset;

        /// <summary>
        /// Two Vector3s of four-byte floats make 24 bytes, and the element offsets 0 and 12 follow
        /// the field order.
        /// </summary>
        public const int Size = 24;
        public static VertexElement[] elements = new[] {
            new VertexElement(0*4, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(3*4, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, 0)
        };

        public DefaultVertex(Vector3 Position, Vector3 Offset)
        {
            pos = Position;
            offset = Offset;
        }
	}
}
