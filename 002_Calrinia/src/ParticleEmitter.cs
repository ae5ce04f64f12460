/*
 * Emits particles over time into shared ParticleSystem objects. The constructor reads particle
 * sets from an XmlNode and binds each to the system whose settingsName matches. Update advances
 * the emitter's clock, fires each set's initial burst at its start time, and spawns further
 * particles at a fixed rate while the set runs, placing them along the emitter's straight-line
 * path. AddParticle draws a random start velocity, scales and rotates it, and hands the particle
 * to the bound system. Times read from the node are in sixtieths of a second and are converted to
 * seconds.
 */
using System;
using Microsoft.Xna.Framework;
using MParticle;
using Fenvetia;




namespace Ixrero
{
    public class ParticleEmitter
    {
        //Array of sets of equal size to be random access
        ParticleSet[] Set = new ParticleSet[255];
        static Random random = new Random();
        int numberOfSets;

        /// <summary>
        /// Lifetime in sixtieths of a second, compared with timeGoing * 60; a value of zero or less
        /// means the emitter never expires by age.
        /// </summary>
        int life;
        int shape;
        int size;
        public bool dead = false;
        public bool paused = false;

        Vector3 velocity;
        Vector3 gravity;
        /// <summary>
        /// Current emitter position: new particles start here, and it moves by velocity on each
        /// Update.
        /// </summary>
        Vector3 previousPosition;
        //number of seconds the particle emitter has been on for.
        float timeGoing;

        /// <summary>
        /// Velocity scaling to apply to all velocities on this particle system (individual ParticleSet's contain their 
        /// own velocity scalings). Set to 1f by default.
        /// </summary>
        float velocityScale = 1.0f;

        /// <summary>
        /// Angles (in radians) to additionally rotate all particle velocities 
        /// for particles emitted by this emitter. Set to Vector3.Zero by default.
        /// </summary>
        Vector3 emitterRotation = Vector3.Zero;

        public ParticleSet[] GetSets()
        {
            return Set;
        }

        public int GetNumberOfSets()
        {
            return numberOfSets;
        }

        public Vector3 GetVelocity()
        {
            return velocity;
        }

        public void SetVelocity(Vector3 vel)
        {
            velocity = vel;
        }

        public Vector3 GetPos()
        {
            return previousPosition;
        }

        public void SetPos(Vector3 pos)
        { 
            previousPosition = pos;
        }

        public float VelocityScale
        {
            get { return velocityScale; }
            set { velocityScale = value; }
        }

        public Vector3 EmitterRotation
        {
            get { return emitterRotation; }
            set { emitterRotation = value; }
        }

        public ParticleEmitter(XmlNode emitter, ParticleSystem[] systems, int numberOfSystems)
        {
            dead = false;
            paused = false;
            numberOfSets = 0;
            try
            {
                for (var set = emitter.FindFirstElement("particleSet"); set != null; set = emitter.FindNextElement("particleSet"))
                {
                    // A set with a null name, or one naming no system, throws. The catch then
                    // resets numberOfSets, so the emitter ends up with no sets, including those
                    // already bound.
                    if (set.av("name").str == null)
                    {
                        throw new Exception();
                    }
                    int i;
                    for (i = 0; i < numberOfSystems; i++)
                    {
                        // The first system whose settingsName matches exactly wins, so later
                        // duplicates are ignored.
                        if (string.Compare(systems[i].settingsName, set.av("name").str) == 0)
                        {
                            Set[numberOfSets].particleTemplate = systems[i];
                            Set[numberOfSets].startVelMin = set.e("velocity").av("min").ToVector3();
                            Set[numberOfSets].startVelMax = set.e("velocity").av("max").ToVector3();
                            // Start and stop come in sixtieths of a second, so a start of 120
                            // becomes 2 seconds; a stop of 0 means the set never stops.
                            Set[numberOfSets].startTime = set.e("time").av("start").ToFloat()/60f;
                            Set[numberOfSets].stopTime = set.e("time").av("stop").ToFloat()/60f;
                            Set[numberOfSets].init = set.e("particleNumber").av("init").ToInt();
                            Set[numberOfSets].pps = set.e("particleNumber").av("perSec").ToInt();
                            Set[numberOfSets].going = false;
                            Set[numberOfSets].hasDoneInit = false;
                            // Starting lastUpdateTime at startTime places the first rate-based
                            // particle one interval after the start, after the initial burst.
                            Set[numberOfSets].lastUpdateTime = Set[numberOfSets].startTime;
                            numberOfSets++;
                            break;
                        }
                    }
                    if (i == numberOfSystems)
                    {
                        throw new Exception();
                    }
                }
                timeGoing = 0;
                life = emitter.ev("life").ToInt();
            }
            catch (Exception)
            {
                // Any failure here, including a 256th set overflowing the fixed array, leaves the
                // emitter with no sets. If the failure came before life was read, life stays 0 and
                // the emitter never expires.
                numberOfSets = 0;
            }
 
            velocity = new Vector3();
            gravity = new Vector3();
        }

        public void ClearAllParticles()
        {
            for (int i = 0; i < numberOfSets; i++)
            {
                Set[i].particleTemplate.ClearAllParticles();
            }
        }

        public void AddParticle(Vector3 pos, ParticleSet set)
        {

            // Each axis uses its own random fraction, so velocities are spread uniformly over the
            // box between min and max rather than along the line joining them.
            var vel = new Vector3(
                MathHelper.Lerp(set.startVelMin.X, set.startVelMax.X, (float)random.NextDouble()),
                MathHelper.Lerp(set.startVelMin.Y, set.startVelMax.Y, (float)random.NextDouble()),
                MathHelper.Lerp(set.startVelMin.Z, set.startVelMax.Z, (float)random.NextDouble()));

            // Multiply by global scale - and add emitter rotation to new velocity
            vel *= velocityScale;
            // Taking the translation of this product rotates vel about X, then Y, then Z.
            vel = (
                Matrix.CreateTranslation(vel) *      // Get new translation...
                Matrix.CreateRotationX(emitterRotation.X) *         // ...rotate around x...
                Matrix.CreateRotationY(emitterRotation.Y) *         // ...rotate around y...
                Matrix.CreateRotationZ(emitterRotation.Z)           // ...rotate around z...
            ).Translation;                                          // ...return calculated translation.





            //add the particle to the template object
            set.particleTemplate.AddParticle(pos, vel);          
        }

        public void Update(GameTime gameTime)
        {
            if (dead || paused)
            {
                return;
            }
            
            // The age check uses the time before this frame. Paused or dead frames return above
            // without advancing timeGoing, so a paused emitter does not age.
            if (life < timeGoing * 60f && life > 0)
            {
                this.dead = true;
                return;
            }

            if (gameTime == null) throw new ArgumentNullException("gameTime");

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            velocity += gravity * elapsed;


            // An elapsed time of zero or less spawns nothing but still reaches the clock update
            // below.
            if (elapsed > 0)
            {
                for (int w = 0; w < numberOfSets; w++)
                {
                    if (timeGoing >= Set[w].startTime && !Set[w].hasDoneInit)
                    {
                        for (int x = 0; x < Set[w].init; x++)
                        {
                            AddParticle(previousPosition, Set[w]);
                        }
                        Set[w].hasDoneInit = true;
                    }
                    // The stop test comes first, so once past a nonzero stop time the set stays
                    // off for good.
                    if (timeGoing >= Set[w].stopTime && Set[w].stopTime != 0)
                    {
                        Set[w].going = false;
                    }
                    else if (timeGoing >= Set[w].startTime)
                    {
                        Set[w].going = true;
                    }
                    if (Set[w].going && Set[w].pps > 0)
                    {
                        // Example: pps 10 gives a 0.1 s interval. With timeGoing 1.0, elapsed 0.25
                        // and lastUpdateTime 1.0, particles spawn at 1.1 and 1.2, and
                        // lastUpdateTime becomes 1.2, so 1.3 spawns next frame.
                        float newTime = timeGoing + elapsed;
                        float timeBetweenUpdate = 1f / Set[w].pps;
                        float x = Set[w].lastUpdateTime + timeBetweenUpdate;
                        while (x < newTime && (x < Set[w].stopTime || Set[w].stopTime == 0))
                        {
                            // Each particle starts where the emitter is at that particle's own
                            // spawn time, so a fast-moving emitter leaves an evenly spaced trail
                            // instead of clumps.
                            float currentSubTime = x - timeGoing;
                            AddParticle(previousPosition + velocity * currentSubTime, Set[w]);
                            Set[w].lastUpdateTime = x;
                            x += timeBetweenUpdate;
                        }
                    }
                }
            }

            timeGoing += elapsed;
            previousPosition += (velocity * elapsed);
        }

    }
}
