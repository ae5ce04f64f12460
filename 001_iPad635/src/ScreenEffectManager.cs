/*
 * Captures a frame into an off-screen render target and replays it, either drawn directly or
 * handed to queued effect callbacks. BeginScreenCapture and EndScreenCapture must bracket the
 * drawing to be captured, and only after EndScreenCapture does the captured frame become
 * available.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Echoes
{
    public class ScreenEffectManager
    {

        bool isInScreenCapture;
        readonly GraphicsDevice device;
        readonly RenderTarget2D target;
        Texture2D currFrame;

        public delegate void DrawCall( Texture2D currFrame );

        private event DrawCall drawQueue;

        public ScreenEffectManager( GraphicsDevice GraphicsDevice )
        {
            device = GraphicsDevice;
            // Sized from the viewport at construction, so later viewport size changes are not
            // reflected.
            target = new RenderTarget2D( device, device.Viewport.Width, device.Viewport.Height, false, device.PresentationParameters.BackBufferFormat, DepthFormat.None );
        }

        public void BeginScreenCapture()
        {
            isInScreenCapture = true;
            device.SetRenderTarget( target );
        }

        public void EndScreenCapture()
        {
            isInScreenCapture = false;
            device.SetRenderTarget( null );
            // A RenderTarget2D is a Texture2D, so the target itself is kept as the frame and is
            // overwritten by the next capture.
            currFrame = target;
        }

        public void QueueEffect( DrawCall toDraw )
        {
            // Callbacks pile up in one multicast delegate and run in the order they were added.
            drawQueue += toDraw;
        }

        public void DrawFrame( SpriteBatch batch )
        {
            if ( currFrame == null )
                return;
            batch.Draw( currFrame, Vector2.Zero, Color.White );
        }

        public void DrawFrame( SpriteBatch batch, Rectangle destRect )
        {
            batch.Draw( currFrame, destRect, Color.White );
        }

        public void DrawQueuedEffects()
        {
            // Every queued callback receives the same captured frame; the queue is emptied even
            // when nothing ran, so effects queued before any capture are dropped.
            if ( drawQueue != null && currFrame != null )
                drawQueue( currFrame );
            drawQueue = null;
        }

    }
}
