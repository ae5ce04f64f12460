using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MParticle
{
    /// <summary>
    /// Field order must match the VertexElements offsets 0, 12, 24 and 28; 12 + 12 + 4 + 4 = 32
    /// bytes, which is SizeInBytes.
    /// </summary>
    struct ParticleVertex
    {
        // Stores the starting position of the particle.
        public Vector3 Position;

        // Stores the starting velocity of the particle.
        public Vector3 Velocity;

        // Four random values, stored as color. Used by the vertex shader to
        // make each particle look slightly different.
        public Color Random;

        // The particle age, in seconds.
        public float Time;

        // The size of an individual particle vertex, in bytes.
        public const int SizeInBytes = 32;

        // This array defines the layout of the vertex data inside Vertex Buffer.
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(28, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0),
        };
    }

    /// <summary>
    /// Particles of one kind (one entry of the particle settings), simulated on the CPU and drawn with a SpriteBatch.
    /// </summary>
    public class ParticleSystem
    {
        public string settingsName;
        public Texture2D texture;

        // Settings: seconds a particle lives, the pull on it, its size from start to end,
        // the range its colour is picked from (it fades out with age) and how it blends.
        public float duration = 1f;
        public Vector3 gravity = Vector3.Zero;
        public float startSize = 16f;
        public float endSize = 16f;
        public Color minColor = Color.White;
        public Color maxColor = Color.White;
        public BlendState blendState = BlendState.NonPremultiplied;

        // Position and Velocity are the particle's current ones; Time is its age.
        List<ParticleVertex> particles = new List<ParticleVertex>();
        /// <summary>
        /// One generator is shared by all systems, so systems created at nearly the same moment do
        /// not repeat each other's random values.
        /// </summary>
        static Random random = new Random();

        public ParticleSystem(string settingsName, Texture2D texture)
        {
            this.settingsName = settingsName;
            this.texture = texture;
        }

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            ParticleVertex particle = new ParticleVertex();
            particle.Position = position;
            particle.Velocity = velocity;
            // Each channel is 0..255. Draw uses only R, to pick this particle's colour between
            // minColor and maxColor.
            particle.Random = new Color(random.Next(256), random.Next(256), random.Next(256), random.Next(256));
            particles.Add(particle);
        }

        public void ClearAllParticles()
        {
            particles.Clear();
        }

        public void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < particles.Count; i++)
            {
                ParticleVertex particle = particles[i];
                // Velocity is updated before position, so the gravity added this frame already
                // moves the particle. With gravity (0,100,0) and 0.5 s elapsed, velocity gains 50
                // in Y and the position moves by the new velocity times 0.5.
                particle.Time += elapsed;
                particle.Velocity += gravity * elapsed;
                particle.Position += particle.Velocity * elapsed;
                particles[i] = particle;
            }
            // Expired particles are removed after the loop so the loop's indices stay valid. Once
            // a particle's age reaches duration it is gone, so after an Update Draw sees ages
            // below 1.
            particles.RemoveAll(particle => particle.Time >= duration);
        }

        public void Draw(SpriteBatch spriteBatch, Matrix transform)
        {
            // The origin is the texture centre, so a particle's position is the centre of its
            // sprite.
            Vector2 origin = new Vector2(texture.Width, texture.Height) / 2;
            spriteBatch.Begin(SpriteSortMode.Deferred, blendState, null, null, null, null, transform);
            foreach (ParticleVertex particle in particles)
            {
                // Fraction of life used, from 0 to 1. With duration 2 and Time 0.5 it is 0.25.
                float age = particle.Time / duration;
                Color colour = Color.Lerp(minColor, maxColor, particle.Random.R / 255f);
                // Alpha fades linearly with age: at age 0.25, alpha 255 becomes 191.
                colour.A = (byte)(colour.A * (1 - age));
                float size = MathHelper.Lerp(startSize, endSize, age);
                // Only X and Y are drawn. The scale is size over texture width, so size is in
                // pixels: a 32-px-wide texture with size 16 draws at 0.5.
                spriteBatch.Draw(texture, new Vector2(particle.Position.X, particle.Position.Y), null, colour, 0, origin, size / texture.Width, SpriteEffects.None, 0);
            }
            spriteBatch.End();
        }
    }
}
