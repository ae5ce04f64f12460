using Microsoft.Xna.Framework.Graphics;

namespace SwfSharp.XNA
{
	internal struct DefaultVertex
	{
		public Microsoft.Xna.Framework.Vector3 pos;
        public Microsoft.Xna.Framework.Vector3 offset;

        public const int Size = 24;
        public static VertexElement[] elements = new[] {
            new VertexElement(0*4, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(3*4, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, 0)
        };

        public DefaultVertex(Microsoft.Xna.Framework.Vector3 Position, Microsoft.Xna.Framework.Vector3 Offset)
        {
            pos = Position;
            offset = Offset;
        }
	}
}
