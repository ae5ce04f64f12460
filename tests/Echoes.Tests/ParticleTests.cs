/*
 * Sets a TV offset of (30, -20) and a scale of 0.8, then draws one Flash emitter into a 1280 by
 * 720 render target. It averages the positions of the red pixels and checks that the centre lies
 * within two pixels of where SpriteScale maps the particle's position. Because the Game is shared
 * with other tests, the game's offset, scale and particles are restored in finally.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Echoes.Tests
{
    /// <summary>The game's particles are emitted at the negated playfield position and drawn through ParticleScale.</summary>
    [Collection("Game")]
    public class ParticleTests
    {
        readonly Game game;

        public ParticleTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void AParticleIsDrawnWhereSpriteScaleDrawsItsPositionOnAWideScreenWithATVOffset()
        {
            GraphicsDevice device = game.GraphicsDevice;
            MethodInfo adjust = typeof(Game).GetMethod("UpdateScreenAdjustment", BindingFlags.NonPublic | BindingFlags.Instance);
            Vector2 offset = game.TVScreenOffset;
            float scale = game.TVScreenScale;
            RenderTarget2D screen = new RenderTarget2D(device, 1280, 720);
            device.SetRenderTarget(screen);
            try
            {
                // UpdateScreenAdjustment is private, so the test sets the offset and scale through
                // reflection.
                adjust.Invoke(game, new object[] { new Vector2(30, -20), 0.8f });
                Vector2 pos = new Vector2(200, 150);
                game.Particles.ClearParticles();
                // The emitter is placed at the negated position, as the game emits particles.
                game.Particles.AddEmitter("Flash").SetPos(new Vector3(-pos, 10));
                // A single update of one sixtieth of a second runs before drawing.
                game.Particles.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));
                device.Clear(Color.Black);
                game.Particles.Draw(game.spriteBatch, game.ParticleScale);
                device.SetRenderTarget(null);

                Color[] pixels = new Color[screen.Width * screen.Height];
                screen.GetData(pixels);
                Vector2 sum = Vector2.Zero;
                int count = 0;
                // Any pixel with red counts. Index i maps to column i % 1280 and row i / 1280, so
                // index 1283 is (3, 1).
                for (int i = 0; i < pixels.Length; i++)
                {
                    if (pixels[i].R > 0)
                    {
                        sum += new Vector2(i % screen.Width, i / screen.Width);
                        count++;
                    }
                }
                // At least one pixel must be drawn, or the average below would divide by zero.
                Assert.True(count > 0);
                Vector2 drawn = sum / count;
                Vector2 expected = Vector2.Transform(pos, game.SpriteScale);
                Assert.InRange(drawn.X, expected.X - 2, expected.X + 2);
                Assert.InRange(drawn.Y, expected.Y - 2, expected.Y + 2);
            }
            finally
            {
                // The render target is released again here in case drawing threw before the
                // earlier release.
                device.SetRenderTarget(null);
                adjust.Invoke(game, new object[] { offset, scale });
                game.Particles.ClearParticles();
            }
        }
    }
}
