/*
 * Wraps an image definition as an XNA texture. The constructor sizes a Texture2D from the
 * definition's Width and Height and fills it from the flattened bitmap, copying each pixel's R, G,
 * B and A into a framework Color. Apply binds the texture as the owner effect's fill texture.
 * Dispose releases the texture and clears the field, so a later Apply binds null.
 */
using System;
using System.Linq;
using SwfSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using GColor = Microsoft.Xna.Framework.Color;

namespace SwfSharp.XNA
{
    class SwfImage : IImage, IDisposable
    {
        readonly IImageDef m_def;
        readonly Renderer m_owner;
        Texture2D m_tex;

        public SwfImage(Renderer owner, IImageDef def)
        {
            m_owner = owner;
            m_def = def;
            var colors = m_def.GetBitmapFlat();
            m_tex = new Texture2D(owner.Device, this.Width, this.Height);
            m_tex.SetData
                ( colors
                .Select(col => new GColor(col.R, col.G, col.B, col.A))
                .ToArray()
                );
        }

        public void Dispose()
        {
            m_tex.Dispose();
            m_tex = null;
        }

        public void Apply()
        {
            m_owner.Effect.FillTexture = m_tex;
        }

        /// <summary>
        /// Both dimensions come straight from the definition on every read, and the constructor
        /// uses them to size the texture.
        /// </summary>
        public int Width { get { return m_def.Width; } }
        public int Height { get { return m_def.Height; } }
    }
}
