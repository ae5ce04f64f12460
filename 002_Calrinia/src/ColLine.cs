/*
 * A line-segment collision shape whose bounds are the per-axis minimum and maximum of its two end
 * points, and whose centre is their midpoint.
 */
using System;
using Microsoft.Xna.Framework;

namespace Ixrero
{
    public class ColLine : Col
    {
        public Vector3 start;
        public Vector3 end;

        public ColLine(Vector3 start_, Vector3 end_)
        {
            start = start_;
            end = end_;
        }

        public bool Collision(Col col, out Vector3 proj)
        {
            throw new Exception("Not implemented yet, shouldn't be too hard to implement");
        }

        /// <summary>
        /// The smaller Y is Top and the larger is Bottom, the same sense ColSphere uses.
        /// </summary>
        public float Top
        {
            get { return Math.Min(start.Y, end.Y); }
        }

        public float Bottom
        {
            get { return Math.Max(start.Y, end.Y); }
        }

        public float Left
        {
            get { return Math.Min(start.X, end.X); }
        }

        public float Right
        {
            get { return Math.Max(start.X, end.X); }
        }

        public float Front
        {
            get { return Math.Min(start.Z, end.Z); }
        }

        public float Back
        {
            get { return Math.Max(start.Z, end.Z); }
        }

        public Vector3 Centre
        {
            get { return (start + end) / 2; }
            // Both ends move by the same offset, so length and direction are kept: with start
            // (0,0,0) and end (4,0,0), setting the centre to (3,1,0) moves both by (1,1,0), giving
            // (1,1,0) and (5,1,0).
            set
            {
                Vector3 move = value - Centre;
                start += move;
                end += move;
            }
        }
    }
}
