/*
 * A sphere collision shape. It tests itself directly against another sphere and hands any other
 * shape's test back to that shape, turning the result round.
 */
using System;
using Microsoft.Xna.Framework;

namespace Ixrero
{
    public class ColSphere : Col
    {
        public Vector3 centre;
        public float radius;

        public ColSphere(Vector3 centre_, float radius_)
        {
            centre = centre_;
            radius = radius_;
        }

        /// <summary>
        /// The projection is the way <paramref name="col"/> was pushed in: move it by -proj to part them.
        /// </summary>
        public bool Collision(Col col, out Vector3 proj)
        {
            if (col is ColSphere)
            {
                ColSphere sphere = (ColSphere)col;
                // Example: this sphere at the origin with radius 2 and the other at (3,0,0) with
                // radius 2 give between (-3,0,0), distance 3, depth 1 and proj (-1,0,0); moving
                // the other by (1,0,0) leaves them just touching.
                Vector3 between = centre - sphere.centre;
                float distance = between.Length();
                float depth = radius + sphere.radius - distance;
                // With equal centres there is no direction and the division would be by zero, so
                // the push goes along Y by the full depth.
                proj = distance > 0 ? between * (depth / distance) : new Vector3(0, depth, 0);
                return depth > 0;
            }

            // The other shape's projection is the way this sphere was pushed in, so it is negated
            // to match the rule above.
            bool ret = col.Collision(this, out proj);
            proj = -proj;
            return ret;
        }

        public float Top
        {
            get { return centre.Y - radius; }
        }

        public float Bottom
        {
            get { return centre.Y + radius; }
        }

        public float Left
        {
            get { return centre.X - radius; }
        }

        public float Right
        {
            get { return centre.X + radius; }
        }

        public float Front
        {
            get { return centre.Z - radius; }
        }

        public float Back
        {
            get { return centre.Z + radius; }
        }

        public Vector3 Centre
        {
            get { return centre; }
            set { centre = value; }
        }
    }
}
