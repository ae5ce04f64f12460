/*
 * Lays out a vertex made of a position, a normal and a texture coordinate, and gives the graphics
 * device the declaration that matches it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ixrero
{
    /// <summary>
    /// The 32-byte vertex BasicRenderable draws with its BasicEffect.
    /// </summary>
    public struct BasicVertex : IVertexType
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        /// <summary>
        /// The offsets follow the field order: two 12-byte Vector3s at 0 and 12, then the 8-byte
        /// Vector2 at 24.
        /// </summary>
        public static readonly VertexElement[] Elements =
        {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
        };

        /// <summary>
        /// Built once and shared by every vertex through the interface property.
        /// </summary>
        static readonly VertexDeclaration Declaration = new VertexDeclaration(Elements);

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return Declaration; }
        }
    }
}
