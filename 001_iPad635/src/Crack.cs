/*
 * Runs a short-lived crack effect: the constructor sets the position, velocity and rotation and
 * starts a half-second timer. Update counts the timer down, grows the radius linearly and moves
 * the position by vel. Draw sizes and fades one shared static texture from the same timer.
 * ReadyToClear reports when the timer has hit zero. LoadContent must run before any Draw, because
 * the texture is static.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Echoes
{
    public class Crack
    {
        public Vector2 pos;
        public Vector2 vel;
        public float rot;

        /// <summary>
        /// The timer starts at this value and counts down to zero, so radius reaches MAX_RADIUS
        /// exactly as the timer runs out.
        /// </summary>
        public const float LIFE_SPAN = 0.5f;
        public const float MAX_SCALE = 3.0f;
        public const float MAX_RADIUS = 120f;
        /// <summary>
        /// Draw stays fully opaque until the timer drops below this value. For example, at timer
        /// 0.15 alpha is 0.5, so fade writes 127 to the alpha byte.
        /// </summary>
        public const float ALPHA_SPAN = 0.3f;

        public float radius;
        public float timer;

        const float IMAGE_SCALE = 0.5555556f;

        private static Texture2D crackTexture;

        //--------------------------------------------------------------------------------
        // Crack Constructor 

        public Crack(Vector2 spawnPos, Vector2 spawnVel, float orient )
        {
            pos = spawnPos;
            vel = spawnVel;
            rot = orient;
            timer = LIFE_SPAN;
        }

        //--------------------------------------------------------------------------------

        public static void LoadContent()
        {
            crackTexture = Game.Instance.Content.Load<Texture2D>("Textures\\Crack");
        }

        public static void UnloadContent()
        {
        }

        //--------------------------------------------------------------------------------

        public void Update(GameTime gameTime)
        {            
            // The timer is clamped at zero so ReadyToClear and Draw see the expired state, and the
            // position stops changing.
            timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (timer <= 0)
            {
                timer = 0;
                return;
            }
            
            // prog rises from 0 to 1 over the lifespan. At timer 0.25, prog is 0.5 and radius is
            // 60.
            float prog = (LIFE_SPAN - timer) / LIFE_SPAN;
            this.radius = prog * MAX_RADIUS;

            // vel is added once per Update call, whatever time has elapsed.
            this.pos += vel;
        }

        public void Draw()
        {
            if (timer > 0f)
            {
                float prog = (LIFE_SPAN - timer) / LIFE_SPAN;

                // Sine easing makes growth fast early and slow late. At prog 1 the scale peaks
                // near 1.67; at prog 0.5 it is about 1.18.
                prog = (float)Math.Sin(prog * Math.PI / 2.0f) * IMAGE_SCALE;

                float scale = MAX_SCALE * prog;

                float alpha = (ALPHA_SPAN - timer) / ALPHA_SPAN;
                if (alpha < 0f)
                    alpha = 0f;

                float fade = 1.0f - alpha;
                Color color = new Color((byte)255, (byte)255, (byte)255, (byte)(fade * 255f));

                // A centred origin makes rotation and scaling pivot around pos.
                Vector2 imageOrigin = new Vector2(crackTexture.Width / 2, crackTexture.Height / 2);

                // Each crack opens its own additive batch with the game's SpriteScale matrix, so
                // the batch must not already be open.
                Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, null, null, null, null, Game.Instance.SpriteScale);
                Game.Instance.spriteBatch.Draw(crackTexture, pos, null, color, rot, imageOrigin, scale, SpriteEffects.None, 0f);
                Game.Instance.spriteBatch.End();

            }
        }
        
        public bool ReadyToClear()
        {
            return timer <= 0f;
        }
    }
}
