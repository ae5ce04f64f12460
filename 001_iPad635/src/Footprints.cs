/*
 * Trail collects footprints, each an angle and a position, and draws all of them with one texture
 * through one effect, tinted by a colour that SetFade blends between two colours. The texture and
 * the effect are loaded on first access and then cached in static fields, so every trail shares
 * them. TrailGroup creates, on first access, a render target the size of the viewport and clears
 * it to transparent. It keeps that target's contents across later target switches.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Echoes
{
    class Trail
    {
        const float IMAGE_SCALE = .5555556f;

        struct Footprint
        {
            public float angle;
            public Vector2 pos;

            public Footprint(float angle, Vector2 pos)
            {
                this.angle = angle;
                this.pos = pos;
            }
        }

        List<Footprint> footprints = new List<Footprint>();
        /// <summary>
        /// Until SetFade is called, footprints are tinted magenta.
        /// </summary>
        Color colour = Color.Magenta;
        TrailGroup currentGroup;
        static Texture2D __footprint;
        static Effect __effect;

        internal static Effect effect
        {
            get
            {
                // The first access loads the effect through the game's content manager, and later
                // accesses reuse the cached instance.
                if (__effect == null)
                    __effect = Game.Instance.Content.Load<Effect>("Effects\\Footprints");
                return __effect;
            }
        }

        static Texture2D footprint
        {
            get
            {
                if (__footprint == null)
                    __footprint = Game.Instance.Content.Load<Texture2D>("Textures\\Trail");
                return __footprint;
            }
        }

        RenderTarget2D footprintSet;

        public void AddFootprint(float angle, Vector2 pos)
        {
            Footprint footprint = new Footprint(angle, pos);
            footprints.Add(footprint);
        }

        public void SetFade(Color start, Color end, float fadeAmount)
        {
            // A fadeAmount of 0 gives start, 1 gives end and 0.5 gives the midpoint of each
            // channel.
            colour = Color.Lerp(start, end, fadeAmount);
        }

        private void DrawAllFootprints(SpriteBatch batch, Color colour)
        {
            // The origin is the texture centre, so each footprint rotates about its own position.
            // Integer division drops half a pixel on odd sizes.
            Vector2 origin = new Vector2(footprint.Width / 2, footprint.Height / 2);
            for (int i = 0; i < footprints.Count; i++)
            {
                // Each footprint is drawn with the same tint and scale and differs only in
                // position and angle.
                Game.Instance.spriteBatch.Draw(footprint, footprints[i].pos, null, colour, footprints[i].angle, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
            }
        }

        private void SetRenderState(GraphicsDevice device, bool removeFootprints)
        {
            // ReverseSubtract with One and One subtracts the drawn colour from what is already in
            // the target, which erases footprints. Add with One and One accumulates them.
            if (removeFootprints)
                device.BlendState = new BlendState { ColorBlendFunction = BlendFunction.ReverseSubtract, ColorSourceBlend = Blend.One, ColorDestinationBlend = Blend.One };
            else
                device.BlendState = new BlendState { ColorBlendFunction = BlendFunction.Add, ColorSourceBlend = Blend.One, ColorDestinationBlend = Blend.One };
        }

        public void Commit(TrailGroup tg)
        {
        }

        public void Uncommit()
        {
        }

        public void Draw()
        {
            // Immediate sort mode makes each pass.Apply below take effect on the sprites drawn
            // right after it, so every pass draws the full footprint set again.
            Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, effect);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                DrawAllFootprints(Game.Instance.spriteBatch, colour);

            }

            Game.Instance.spriteBatch.End();
        }
    }

    public class TrailGroup
    {
        RenderTarget2D _target;
        /// <summary>
        /// Defaults to black until a caller assigns another colour.
        /// </summary>
        public Color Colour = Color.Black;

        internal RenderTarget2D Target
        {
            get
            {
                if (_target == null)
                {
                    GraphicsDevice device = Game.Instance.GraphicsDevice;
                    // The size is taken from the viewport at the first access and does not follow
                    // later resizes. PreserveContents keeps drawn pixels when another target is
                    // bound.
                    _target = new RenderTarget2D(device, device.Viewport.Width, device.Viewport.Height, false,
                        SurfaceFormat.Bgr32, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);

                    // The target is bound only long enough to clear it, and binding null then
                    // restores the back buffer as the active target.
                    device.SetRenderTarget(_target);
                    device.Clear(ClearOptions.Target, Color.Transparent, 0, 0);
                    device.SetRenderTarget(null);
                }
                return _target;
            }
        }
        public void Draw() { }
    }
}
