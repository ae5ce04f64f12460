using Microsoft.Xna.Framework;

namespace Ixrero
{
    /// <summary>
    /// A shape that can be tested for collisions.
    /// </summary>
    public interface Col
    {
        /// <summary>
        /// Implementations must assign proj on every return, since it is an out parameter.
        /// </summary>
        bool Collision(Col col, out Vector3 proj);

        float Top { get; }
        float Bottom { get; }
        float Left { get; }
        float Right { get; }
        float Front { get; }
        float Back { get; }

        Vector3 Centre { get; set; }
    }
}
