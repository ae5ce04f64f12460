using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Echoes
{
	/// <summary>
	/// Text that drifts by m_vel until m_time runs out. One extra frame is still drawn after it
	/// expires.
	/// </summary>
	public class Riser
	{
		public String m_text;
		public Vector2 m_pos;
		public Vector2 m_vel;
		public float m_time;
		public float m_scale;
		public Color m_col;
		public bool m_done;
	
		public Riser(String text, Vector2 pos, Vector2 vel, float time, float scale, Color col)
		{
			m_text = text;
			m_pos = pos;
			m_vel = vel;
			m_scale = scale;
			m_col = col;
			m_time = time;
			m_done = false;
		}

		public void Update(GameTime gameTime)
		{
			if(m_done)//no need to update demised rises
				return;

			if (m_time > 0.0f)//if the rize is in the the process of expiring.
				m_time -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			else//rise has just expired.
				m_done = true;

			// The velocity is applied per frame, not scaled by elapsed time.
			m_pos += m_vel;
		}

		public void Draw()
		{
			if(m_done)//no need to draw gone rises
				return;
				
			Vector2 size = Game.Instance.font.MeasureString(m_text) / 2;
			// A larger origin shifts the black copy up-left, which makes a drop shadow. It is
			// drawn first so the coloured text sits on top.
			size.X += 1f;
			size.Y += 1f;

			Game.Instance.spriteBatch.DrawString(Game.Instance.font, m_text, m_pos, Color.Black, 0, size, m_scale, SpriteEffects.None, 0);

			size.X -= 1f;
			size.Y -= 1f;

			Game.Instance.spriteBatch.DrawString(Game.Instance.font, m_text, m_pos, m_col, 0, size, m_scale, SpriteEffects.None, 0);
			return;
		}

		public bool ReadyToClear()
		{
			return m_done;
		}
	}
}
