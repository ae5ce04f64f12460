/*
 * Holds an axis-aligned box as a centre and per-axis half-sizes. It tests the box against another
 * collider by passing both to the CollisionHelper routine chosen from that collider's runtime
 * type.
 */
using System;
using Microsoft.Xna.Framework;

namespace Ixrero
{
    public class ColAABB : Col
    {
        public Vector3 centre;					// centre of the bounding box
        public Vector3 extents;					// the maximum distance from the centre to the ends of the bounding box along each axis

        public ColAABB(Vector3 center_, Vector3 extents_)
        {
            centre	= center_;
            extents = extents_;
        }

        /// <summary>
        /// proj is zeroed first so it is assigned on every path, including the false return for
        /// unhandled types; a null col throws at the first GetType call.
        /// </summary>
        public bool Collision(Col col, out Vector3 proj)
        {
            proj = Vector3.Zero;

            // These comparisons match the exact type, so a class derived from ColAABB, ColSphere
            // or ColLine falls through to false; only the ColSimpleShape2D test uses is, so it
            // also catches subclasses.
            if (col.GetType() == typeof(ColAABB))
            {
                return CollisionHelper.ColAABBAABB(this, (ColAABB)col, out proj);
            }
            else if (col.GetType() == typeof(ColSphere))
            {
                return CollisionHelper.ColAABBSphere( this, (ColSphere)col, out proj );
            }
			else if (col.GetType() == typeof(ColLine))
			{
				return CollisionHelper.ColAABBLine(this, (ColLine)col, out proj);
			}
            else if (col is ColSimpleShape2D)
            {
                throw new Exception("Not implemented yet, shouldn't be too hard to implement");
            }

            return false;
        }

        public float Top
        {
            get
            {
                // Top is the smaller Y and Bottom the larger: with centre.Y 5 and extents.Y 3, Top
                // is 2 and Bottom is 8. Left and Front likewise take the smaller X and Z.
                return (centre.Y - extents.Y);
            }
        }

        public float Bottom
        {
            get
            {
                return (centre.Y + extents.Y);
            }
        }

        public float Left
        {
            get
            {
                return (centre.X - extents.X);
            }
        }

        public float Right
        {
            get
            {
                return (centre.X + extents.X);
            }
        }

        public float Front
        {
            get
            {
                return (centre.Z - extents.Z);
            }
        }

        public float Back
        {
            get
            {
                return (centre.Z + extents.Z);
            }
        }

        public Vector3 Centre
        {
            get
            {
                return centre;
            }
			set
			{
				centre = value;
			}
        }
    }
}
