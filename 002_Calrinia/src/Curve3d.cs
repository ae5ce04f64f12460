using Microsoft.Xna.Framework;

namespace Ixrero
{
    /// <summary>
    /// A path through 3D space: one XNA Curve per axis, over t from 0 to 1.
    /// </summary>
    public class Curve3d
    {
        public Curve X = new Curve();
        public Curve Y = new Curve();
        public Curve Z = new Curve();

        /// <summary>
        /// t goes unchanged to each axis curve. Outside its keys, each Curve follows its own loop
        /// settings.
        /// </summary>
        public Vector3 GetPosition(float t)
        {
            return new Vector3(X.Evaluate(t), Y.Evaluate(t), Z.Evaluate(t));
        }
    }
}
