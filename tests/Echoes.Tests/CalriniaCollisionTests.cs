using Ixrero;
using Microsoft.Xna.Framework;
using Xunit;

namespace Echoes.Tests
{
    public class CalriniaCollisionTests
    {
        static readonly Vector2[] Square = { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10) };

        // The sphere is moved by -proj to part it from the shape.
        [Fact]
        public void SphereInsideASolidShapeIsPushedOutThroughTheNearestEdge()
        {
            ColSimpleShape2D solid = new ColSimpleShape2D(ColSimpleShape2D.ShapeType.Solid, Square);
            Vector3 proj;
            Assert.True(solid.Collision(new ColSphere(new Vector3(1, 5, 0), 2), out proj));
            Assert.Equal(new Vector3(3, 0, 0), proj);
        }

        [Fact]
        public void SphereInsideAnEmptyShapeCollidesOnlyWithTheWallItOverlaps()
        {
            ColSimpleShape2D empty = new ColSimpleShape2D(ColSimpleShape2D.ShapeType.Empty, Square);
            Vector3 proj;
            Assert.True(empty.Collision(new ColSphere(new Vector3(1, 5, 0), 2), out proj));
            Assert.Equal(new Vector3(-1, 0, 0), proj);
            Assert.False(empty.Collision(new ColSphere(new Vector3(5, 5, 0), 2), out proj));
        }

        [Fact]
        public void ConcaveSolidShapeLeavesItsNotchFree()
        {
            Vector2[] l = { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 5), new Vector2(5, 5), new Vector2(5, 10), new Vector2(0, 10) };
            ColSimpleShape2D solid = new ColSimpleShape2D(ColSimpleShape2D.ShapeType.Solid, l);
            Vector3 proj;
            Assert.False(solid.Collision(new ColSphere(new Vector3(8, 8, 0), 1), out proj));
            Assert.True(solid.Collision(new ColSphere(new Vector3(2, 8, 0), 1), out proj));
        }
    }
}
