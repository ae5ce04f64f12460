/*
 * Loads particle systems and named emitter definitions from an XML file, creates emitters from
 * those definitions on request, and steps, clears and draws all of them as one group.
 * LoadParticleEffects has to run first, because it fills the systems array and the emitter table
 * that AddEmitter reads. Each emitter is handed the whole systems array, and Update advances the
 * emitters before the systems they feed.
 */
using System.Collections.Generic;
using System.IO;
using Fenvetia;
using Ixrero;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MParticle;

namespace Echoes
{
    /// <summary>
    /// Particle manager: the particle systems and emitters of particles.xml. Emitters are made by name,
    /// and all of them are updated, cleared and drawn together.
    /// </summary>
    public class Particle
    {
        /// <summary>
        /// Built in document order from the particleSystem elements, and every emitter is given
        /// this same array.
        /// </summary>
        ParticleSystem[] systems;
        Dictionary<string, XmlNode> emitterNodes = new Dictionary<string, XmlNode>();
        List<ParticleEmitter> emitters = new List<ParticleEmitter>();

        public void LoadParticleEffects(string xmlFile, ContentManager content, GraphicsDevice device, string folder)
        {
            XmlNode root = new XmlNode();
            root.SetStart(xmlFile);
            XmlNode particles = root.e("particles");

            List<ParticleSystem> list = new List<ParticleSystem>();
            for (XmlNode node = particles.FindFirstElement("particleSystem"); node != null; node = particles.FindNextElement("particleSystem"))
            {
                ParticleSystem system = new ParticleSystem(node.av("name").str, content.Load<Texture2D>(Path.Combine(folder, node.av("texture").str)));
                system.duration = node.av("duration").ToFloat();
                // Both ends of the size range get the one "size" value, and both ends of the
                // colour range get the one "colour" value.
                system.startSize = system.endSize = node.av("size").ToFloat();
                system.minColor = system.maxColor = node.av("colour").ToColor();
                list.Add(system);
            }
            systems = list.ToArray();

            for (XmlNode node = particles.FindFirstElement("emitter"); node != null; node = particles.FindNextElement("emitter"))
            {
                // A later emitter element with the same name replaces an earlier one in the table.
                emitterNodes[node.av("name").str] = node;
            }
        }

        public ParticleEmitter AddEmitter(string name)
        {
            // An unknown name throws KeyNotFoundException from the dictionary, and a call made
            // before LoadParticleEffects fails because systems is still null.
            ParticleEmitter emitter = new ParticleEmitter(emitterNodes[name], systems, systems.Length);
            emitters.Add(emitter);
            return emitter;
        }

        public void Update(GameTime gameTime)
        {
            foreach (ParticleEmitter emitter in emitters)
            {
                emitter.Update(gameTime);
            }
            // Emitters that became dead during this update are dropped before the systems advance.
            emitters.RemoveAll(emitter => emitter.dead);
            foreach (ParticleSystem system in systems)
            {
                system.Update(gameTime);
            }
        }

        public void ClearParticles()
        {
            // Only the emitters are forgotten; the systems and the emitter table stay, so
            // AddEmitter still works afterwards.
            emitters.Clear();
            foreach (ParticleSystem system in systems)
            {
                system.ClearAllParticles();
            }
        }

        /// <summary>
        /// Draws every particle. Emitters are placed at the negated screen position (SetPos(-pos)), as ParticleScale expects;
        /// the negation after ParticleScale brings them onto the position SpriteScale draws.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Matrix particleScale)
        {
            foreach (ParticleSystem system in systems)
            {
                // Example: a point that particleScale maps to (-120, -40) is drawn at (120, 40).
                system.Draw(spriteBatch, particleScale * Matrix.CreateScale(-1, -1, 1));
            }
        }
    }
}
