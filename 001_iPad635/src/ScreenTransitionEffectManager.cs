/*
 * Captures one rendered frame into an off-screen render target, then draws it shrinking and fading
 * over the next frames as a transition. Callers wrap a frame's drawing in BeginScreenCapture and
 * EndScreenCapture, then call Draw or DrawSwirl once per frame while IsActive is true. Each call
 * lowers the scale by 0.05, so the effect lasts about 20 calls before the frame is dropped.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Echoes
{
	public class ScreenTransitionEffectManager
	{
		private bool isInScreenCapture;

		private readonly GraphicsDevice device;
		private readonly RenderTarget2D target;
		private Texture2D currFrame;

		private float transitionRot;
		private float transitionScale = 1f;

		private const float ROTATION_AMOUNT =  0f;
		private const float SCALE_AMOUNT = 0.05f;
		private const float ALPHA_FACTOR = 1f;

		public ScreenTransitionEffectManager(GraphicsDevice GraphicsDevice)
		{
			device = GraphicsDevice;
			// The target is sized to the viewport at construction, so captures match the screen
			// size at that moment.
			target = new RenderTarget2D(device, device.Viewport.Width, device.Viewport.Height, false, device.PresentationParameters.BackBufferFormat, DepthFormat.None);
			return;
		}

		public void BeginScreenCapture()
		{
			isInScreenCapture = true;
			device.SetRenderTarget(target);
		}

		public void EndScreenCapture()
		{
			isInScreenCapture = false;

			device.SetRenderTarget(null);

			// RenderTarget2D is a Texture2D, so the capture is used directly, and a new capture
			// restarts the effect at full scale.
			currFrame = target;

			transitionScale = 1f;
			transitionRot = 0f;
		}

		public void Draw(SpriteBatch batch)
		{
			if (currFrame != null)
			{
				batch.Begin();
				Vector2 pivot = new Vector2(batch.GraphicsDevice.Viewport.X + (batch.GraphicsDevice.Viewport.Width >> 1), batch.GraphicsDevice.Viewport.Y + (batch.GraphicsDevice.Viewport.Height >> 1));

				Vector2 pos;
				if (Game.Instance.OnMapScreen())
					pos = Game.Instance.player[0].pos;
				else
					pos = Game.Instance.lastOverworldPos;

				// Slides the frame's centre from the screen centre toward pos as scale falls: on a
				// 1280x720 screen with pos (1000,200) and scale 0.5, TPos = (640,360) +
				// (360,-160)*0.5 = (820,280).
				Vector2 TPos = pivot + (pos - pivot) * (1f - transitionScale);
				// Alpha tracks scale because ALPHA_FACTOR is 1, so the frame fades as it shrinks.
				Color clr = new Color(1f, 1f, 1f, MathHelper.Clamp(transitionScale * ALPHA_FACTOR, 0f, 1f));
				batch.Draw(currFrame, new Vector2(TPos.X, TPos.Y), null, clr, transitionRot, new Vector2(batch.GraphicsDevice.Viewport.Width >> 1, batch.GraphicsDevice.Viewport.Height >> 1), transitionScale, SpriteEffects.None, 0f);
				batch.End();

				// ROTATION_AMOUNT is 0, so the rotation stays at 0.
				transitionRot = MathHelper.WrapAngle(transitionRot + ROTATION_AMOUNT);
				transitionScale = MathHelper.Clamp(transitionScale - SCALE_AMOUNT, 0f, 1f);

				if(transitionScale <= 0f)
					currFrame = null;
			}
		}

		public void DrawSwirl(SpriteBatch batch)
		{
			if (currFrame != null)
			{
				batch.Begin();
				Vector2 pivot = new Vector2(batch.GraphicsDevice.Viewport.X + (batch.GraphicsDevice.Viewport.Width >> 1), batch.GraphicsDevice.Viewport.Y + (batch.GraphicsDevice.Viewport.Height >> 1));
				float width = batch.GraphicsDevice.Viewport.Width * transitionScale;
				float height = batch.GraphicsDevice.Viewport.Height * transitionScale;
				Color clr = new Color(1f, 1f, 1f, transitionScale);
				// Unlike Draw, this keeps a shrinking rectangle centred on the screen, using a
				// top-left origin.
				batch.Draw(currFrame, new Rectangle((int)(pivot.X - (width / 2)), (int)(pivot.Y - (height / 2)), (int)width, (int)height), null, clr, transitionRot, Vector2.Zero, SpriteEffects.None, 0f);
				batch.End();

				transitionRot = MathHelper.WrapAngle(transitionRot + ROTATION_AMOUNT);
				transitionScale = MathHelper.Clamp(transitionScale - SCALE_AMOUNT, 0f, 1f);

				if (transitionScale <= 0f)
					currFrame = null;
			}
		}

		public bool IsActive()
		{
			return currFrame != null;
		}

		public float GetRatioComplete()
		{
			// Reads 0 right after a capture and rises to 1 as the effect finishes.
			return 1f - transitionScale;
		}


	}
}
