using System;

namespace Ixrero
{
    public static class MathUtil
    {
        /// <summary>
        /// Wraps <paramref name="value"/> into [min, max), e.g. an angle into [0, 2pi).
        /// </summary>
        public static float Wrap(float value, float min, float max)
        {
            float range = max - min;
            // Floor keeps negative inputs inside the range: Wrap(-1, 0, 10) = -1 - 10 * (-1) = 9.
            return value - range * (float)Math.Floor((value - min) / range);
        }
    }
}
