/*
 * Separating tests between axis-aligned boxes and spheres; the sphere test falls back on the box
 * test when the sphere's centre lies inside the box.
 */
using System;
using Microsoft.Xna.Framework;

namespace Ixrero
{
    /// <summary>
    /// Tests between shape pairs. The projection is the way b was pushed into a: move b by -proj to part them.
    /// </summary>
    public static class CollisionHelper
    {
        public static bool ColAABBAABB(ColAABB a, ColAABB b, out Vector3 proj)
        {
            Vector3 between = b.centre - a.centre;
            // Example: both boxes with extents (1,1,1), a at the origin and b at (1.5,0.2,0), give
            // overlap (0.5,1.8,2); X is chosen, proj.X is -0.5, and moving b by +0.5 leaves the
            // faces touching.
            Vector3 overlap = a.extents + b.extents - new Vector3(Math.Abs(between.X), Math.Abs(between.Y), Math.Abs(between.Z));
            proj = Vector3.Zero;
            // Touching faces, where an overlap is exactly 0, count as no collision.
            if (overlap.X <= 0 || overlap.Y <= 0 || overlap.Z <= 0)
                return false;

            // part them along the axis that overlaps least
            if (overlap.X <= overlap.Y && overlap.X <= overlap.Z)
                proj.X = -Math.Sign(between.X) * overlap.X;
            else if (overlap.Y <= overlap.Z)
                proj.Y = -Math.Sign(between.Y) * overlap.Y;
            else
                proj.Z = -Math.Sign(between.Z) * overlap.Z;
            return true;
        }

        public static bool ColAABBSphere(ColAABB a, ColSphere b, out Vector3 proj)
        {
            // Clamping the sphere's centre into the box gives the box point nearest to it.
            Vector3 nearest = Vector3.Clamp(b.centre, a.centre - a.extents, a.centre + a.extents);
            Vector3 outward = b.centre - nearest;
            float distance = outward.Length();
            proj = Vector3.Zero;
            if (distance >= b.radius)
                return false;

            // Example: a unit box at the origin and a sphere of radius 1 at (1.5,0,0) give nearest
            // (1,0,0), distance 0.5 and proj (-0.5,0,0).
            if (distance > 0)
                proj = outward * ((distance - b.radius) / distance);
            else
                ColAABBAABB(a, new ColAABB(b.centre, new Vector3(b.radius)), out proj);
            return true;
        }

        public static bool ColAABBLine(ColAABB a, ColLine b, out Vector3 proj)
        {
            throw new Exception("Not implemented yet, shouldn't be too hard to implement");
        }
    }
}
