/*
 * Groups an emitter's particle system with its timing window, emission rate, start-velocity range
 * and init flags; it holds data only.
 */
using Microsoft.Xna.Framework;
using MParticle;

namespace Ixrero
{
    public struct ParticleSet
    {
        public ParticleSystem particleTemplate;
        public float startTime;
        public float stopTime;
        public float lastUpdateTime;
        public int pps;// particles per second;
        public int init;
        public bool going;

        public Vector3 startVelMin;
        public Vector3 startVelMax;

        public bool hasDoneInit;


    }

}
