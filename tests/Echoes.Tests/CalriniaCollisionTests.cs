/*
 * Checks ColSimpleShape2D against spheres. A Solid shape pushes spheres out of its whole inside,
 * an Empty shape only out of its walls, and concave outlines leave their notches free.
 */
using Ixrero;
using Microsoft.Xna.Framework;
using Xunit;

namespace Echoes.Tests
{
    public class CalriniaCollisionTests
    {
        /// <summary>
        /// A 10 by 10 square with one corner at the origin.
        /// </summary>
        static readonly Vector2[] Square = { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10) };

        // The sphere is moved by -proj to part it from the shape.
        [Fact]
        public void SphereInsideASolidShapeIsPushedOutThroughTheNearestEdge()
        {
            ColSimpleShape2D solid = new ColSimpleShape2D(ColSimpleShape2D.ShapeType.Solid, Square);
            Vector3 proj;
            Assert.True(solid.Collision(new ColSphere(new Vector3(1, 5, 0), 2), out proj));
            // The sphere at x=1 with radius 2 must move to x=-2 to clear the edge at x=0, a move
            // of -3, so proj is (3,0,0).
            Assert.Equal(new Vector3(3, 0, 0), proj);
        }

        [Fact]
        public void SphereInsideAnEmptyShapeCollidesOnlyWithTheWallItOverlaps()
        {
            ColSimpleShape2D empty = new ColSimpleShape2D(ColSimpleShape2D.ShapeType.Empty, Square);
            Vector3 proj;
            Assert.True(empty.Collision(new ColSphere(new Vector3(1, 5, 0), 2), out proj));
            // Inside the empty square the sphere reaches x=-1; moving it by +1 to x=2 clears the
            // wall, so proj is (-1,0,0).
            Assert.Equal(new Vector3(-1, 0, 0), proj);
            // At the centre every wall is 5 away, which is beyond the radius of 2.
            Assert.False(empty.Collision(new ColSphere(new Vector3(5, 5, 0), 2), out proj));
        }

        [Fact]
        public void ConcaveSolidShapeLeavesItsNotchFree()
        {
            Vector2[] l = { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 5), new Vector2(5, 5), new Vector2(5, 10), new Vector2(0, 10) };
            ColSimpleShape2D solid = new ColSimpleShape2D(ColSimpleShape2D.ShapeType.Solid, l);
            Vector3 proj;
            // (8,8) lies in the missing quarter, 3 away from both notch edges.
            Assert.False(solid.Collision(new ColSphere(new Vector3(8, 8, 0), 1), out proj));
            Assert.True(solid.Collision(new ColSphere(new Vector3(2, 8, 0), 1), out proj));
        }

        [Fact]
        public void ConcaveSolidShapeStartingInANotchKeepsItsOutlineAndNotches()
        {
            Vector2[] notched = { new Vector2(3, 10), new Vector2(0, 0), new Vector2(10, 3), new Vector2(20, 0), new Vector2(20, 20), new Vector2(0, 20) };
            ColSimpleShape2D solid = new ColSimpleShape2D(ColSimpleShape2D.ShapeType.Solid, notched);
            // The expected strip starts at the second point and comes back to it, seven points in
            // all.
            Assert.Equal(new[] { notched[1], notched[2], notched[3], notched[4], notched[5], notched[0], notched[1] }, solid.LineStrip);
            Vector3 proj;
            // (10,0.5) lies in the bottom notch, about 2.4 away from both of its edges.
            Assert.False(solid.Collision(new ColSphere(new Vector3(10, 0.5f, 0), 1), out proj));
            Assert.True(solid.Collision(new ColSphere(new Vector3(4, 15, 0), 0.5f), out proj));
        }
    }
}
