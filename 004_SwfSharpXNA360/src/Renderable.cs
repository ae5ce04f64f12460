/*
 * Base for meshes drawn with the renderer's shared effect. Subclasses fill the buffer, declaration
 * and triangle count; Draw binds the buffer, applies pass 0 and draws a triangle list.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace SwfSharp.XNA
{
	internal abstract class Renderable : IRenderable, IDisposable
	{
		protected VertexBuffer m_vbuff;
		protected VertexDeclaration m_vdecl;
		protected Renderer m_renderer;
		protected int m_nPrimitives;

		public GraphicsDevice Device { get { return m_renderer.Device; } }
		public IRenderer Creator { get { return m_renderer; } }

		public void Draw()
		{
			if (m_nPrimitives > 0 && m_vbuff != null && m_renderer != null) {
                Device.SetVertexBuffer(m_vbuff);
                m_renderer.Effect.CurrentTechnique.Passes[0].Apply();
                Device.DrawPrimitives(PrimitiveType.TriangleList, 0, m_nPrimitives);
            }
		}

		public void Dispose()
		{
			if (m_vbuff != null) {
                m_vbuff.Dispose();
                m_vbuff = null;
            }
            if (m_vdecl != null) {
                m_vdecl.Dispose();
                m_vdecl = null;
            }
            // A zero count keeps Draw from drawing after disposal, and the nulled fields make a
            // second Dispose do nothing.
            m_nPrimitives = 0;
		}
	}
}
