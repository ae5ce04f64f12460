/*
 * Describes a vector path as a start point followed by quadratic segments, each given by a control
 * point and an anchor. Each segment begins at the previous segment's anchor, or at the start point
 * for the first. Two point structs supply the arithmetic: Point stores floats and PointDouble
 * stores doubles. Both offer component-wise operators against another point or a scalar on either
 * side, plus dot and cross products. Point widens implicitly to PointDouble, while going back
 * needs an explicit cast that rounds each coordinate to float, so a mixed expression can run in
 * double and be narrowed once at the end.
 */
using System;
using System.Collections.Generic;

namespace SwfSharp
{
    public class PathData
    {
        /// <summary>
        /// Double-precision counterpart of Point for intermediate results; unlike Point it has no
        /// indexer, length or normalise helpers.
        /// </summary>
        public struct PointDouble
        {
            public double X;
            public double Y;
            /// <summary>
            /// Integer coordinates convert to double exactly.
            /// </summary>
            public PointDouble(int x, int y)
            {
                X = x;
                Y = y;
            }
            public PointDouble(double x, double y)
            {
                X = x;
                Y = y;
            }

            /// <summary>
            /// Compares components exactly with no tolerance; a NaN component makes == false and !=
            /// true.
            /// </summary>
            public static bool operator ==(PointDouble lhs, PointDouble rhs)
            {
                return lhs.X == rhs.X && lhs.Y == rhs.Y;
            }
            public static bool operator !=(PointDouble lhs, PointDouble rhs)
            {
                return lhs.X != rhs.X || lhs.Y != rhs.Y;
            }

            public override string ToString()
            {
                return string.Format("{0}, {1}", X, Y);
            }
            /// <summary>
            /// Example: (1,2)·(3,4) = 3 + 8 = 11.
            /// </summary>
            public double Dot(PointDouble rhs)
            {
                return X * rhs.X + Y * rhs.Y;
            }
            /// <summary>
            /// The z component of the 3D cross product: positive when rhs lies counter-clockwise
            /// from this vector in a y-up frame, zero when they are parallel. Example: (1,0)×(0,1)
            /// = 1.
            /// </summary>
            public double ScalarCross(PointDouble rhs)
            {
                return X * rhs.Y - Y * rhs.X;
            }

            #region PointPairOps
            public static PointDouble operator -(PointDouble rhs)
            {
                return new PointDouble(-rhs.X,
                                       -rhs.Y);
            }
            #endregion

            #region ConvertOps
            /// <summary>
            /// Explicit because each coordinate is narrowed to float, which can lose precision or
            /// overflow to infinity.
            /// </summary>
            public static explicit operator Point(PointDouble rhs)
            {
                return new Point((float)rhs.X,
                                 (float)rhs.Y);
            }
            #endregion

            #region PointOps
            /// <summary>
            /// Multiplying or dividing two points works per component, not as a dot or cross
            /// product. Example: (2,3)*(4,5) = (8,15).
            /// </summary>
            public static PointDouble operator *(PointDouble lhs, PointDouble rhs)
            {
                return new PointDouble(lhs.X * rhs.X,
                                   lhs.Y * rhs.Y);
            }
            public static PointDouble operator /(PointDouble lhs, PointDouble rhs)
            {
                return new PointDouble(lhs.X / rhs.X,
                                   lhs.Y / rhs.Y);
            }
            public static PointDouble operator +(PointDouble lhs, PointDouble rhs)
            {
                return new PointDouble(lhs.X + rhs.X,
                                   lhs.Y + rhs.Y);
            }
            public static PointDouble operator -(PointDouble lhs, PointDouble rhs)
            {
                return new PointDouble(lhs.X - rhs.X,
                                   lhs.Y - rhs.Y);
            }

            public static PointDouble operator *(PointDouble lhs, int rhs)
            {
                return new PointDouble(lhs.X * rhs,
                                   lhs.Y * rhs);
            }
            public static PointDouble operator /(PointDouble lhs, int rhs)
            {
                return new PointDouble(lhs.X / rhs,
                                   lhs.Y / rhs);
            }
            /// <summary>
            /// Adding or subtracting a scalar shifts both coordinates by the same amount. Example:
            /// (1,2)+3 = (4,5).
            /// </summary>
            public static PointDouble operator +(PointDouble lhs, int rhs)
            {
                return new PointDouble(lhs.X + rhs,
                                   lhs.Y + rhs);
            }
            public static PointDouble operator -(PointDouble lhs, int rhs)
            {
                return new PointDouble(lhs.X - rhs,
                                   lhs.Y - rhs);
            }

            public static PointDouble operator *(int lhs, PointDouble rhs)
            {
                return new PointDouble(lhs * rhs.X,
                                   lhs * rhs.Y);
            }
            /// <summary>
            /// Divides the scalar by each coordinate in floating point, so a zero coordinate gives
            /// infinity or NaN instead of an exception.
            /// </summary>
            public static PointDouble operator /(int lhs, PointDouble rhs)
            {
                return new PointDouble(lhs / rhs.X,
                                   lhs / rhs.Y);
            }
            public static PointDouble operator +(int lhs, PointDouble rhs)
            {
                return new PointDouble(lhs + rhs.X,
                                   lhs + rhs.Y);
            }
            public static PointDouble operator -(int lhs, PointDouble rhs)
            {
                return new PointDouble(lhs - rhs.X,
                                   lhs - rhs.Y);
            }

            public static PointDouble operator *(PointDouble lhs, double rhs)
            {
                return new PointDouble(lhs.X * rhs,
                                       lhs.Y * rhs);
            }
            public static PointDouble operator /(PointDouble lhs, double rhs)
            {
                return new PointDouble(lhs.X / rhs,
                                       lhs.Y / rhs);
            }
            public static PointDouble operator +(PointDouble lhs, double rhs)
            {
                return new PointDouble(lhs.X + rhs,
                                       lhs.Y + rhs);
            }
            public static PointDouble operator -(PointDouble lhs, double rhs)
            {
                return new PointDouble(lhs.X - rhs,
                                       lhs.Y - rhs);
            }

            public static PointDouble operator *(double lhs, PointDouble rhs)
            {
                return new PointDouble(lhs * rhs.X,
                                       lhs * rhs.Y);
            }
            public static PointDouble operator /(double lhs, PointDouble rhs)
            {
                return new PointDouble(lhs / rhs.X,
                                       lhs / rhs.Y);
            }
            public static PointDouble operator +(double lhs, PointDouble rhs)
            {
                return new PointDouble(lhs + rhs.X,
                                       lhs + rhs.Y);
            }
            public static PointDouble operator -(double lhs, PointDouble rhs)
            {
                return new PointDouble(lhs - rhs.X,
                                       lhs - rhs.Y);
            }
            #endregion
        }
        /// <summary>
        /// Single-precision 2D point or vector used for path coordinates; operators that take a
        /// double compute in double and round the result back to float.
        /// </summary>
        public struct Point
        {
            public float X;
            public float Y;

            /// <summary>
            /// Index 0 selects X, and any other index, negatives included, selects Y; there is no
            /// range check.
            /// </summary>
            public float this[int idx]
            {
                get
                {
                    switch (idx)
                    {
                        case 0:
                            return X;
                        default:
                            return Y;
                    }
                }
                set
                {
                    switch (idx)
                    {
                        case 0:
                            X = value;
                            break;
                        default:
                            Y = value;
                            break;
                    }
                }
            }
            /// <summary>
            /// Float version of the squared length; LengthSqaured computes the same sum through Dot
            /// and widens it to double.
            /// </summary>
            public float SquaredLength()
            {
                return X * X + Y * Y;
            }

            /// <summary>
            /// int to float rounds values above 2^24 in magnitude.
            /// </summary>
            public Point(int x, int y)
            {
                X = x;
                Y = y;
            }
            public Point(float x, float y)
            {
                X = x;
                Y = y;
            }

            public static bool operator ==(Point lhs, Point rhs)
            {
                return lhs.X == rhs.X && lhs.Y == rhs.Y;
            }
            public static bool operator !=(Point lhs, Point rhs)
            {
                return lhs.X != rhs.X || lhs.Y != rhs.Y;
            }

            public override string ToString()
            {
                return string.Format("{0}, {1}", X, Y);
            }
            public float Dot(Point rhs)
            {
                return X * rhs.X + Y * rhs.Y;
            }
            public float ScalarCross(Point rhs)
            {
                return X * rhs.Y - Y * rhs.X;
            }
            public double LengthSqaured
            {
                // Dot(this) is evaluated in float before widening, so the result carries only
                // float precision.
                get { return Dot(this); }
            }
            public double Length
            {
                get { return Math.Sqrt(LengthSqaured); }
            }
            /// <summary>
            /// Scales this point in place to unit length and returns its previous length. Example:
            /// (3,4) becomes (0.6,0.8) and 5 is returned. A zero point gives an infinite inverse,
            /// so its coordinates become NaN while 0 is returned.
            /// </summary>
            public double Normalise()
            {
                var len = Length;
                var invLen = 1.0 / len;

                // Goes through the Point*double operator, so the scaling is done in double and
                // then rounded back to float.
                this = this * invLen;
                return len;
            }
            /// <summary>
            /// Returns a unit-length copy and leaves this point unchanged, because the struct is
            /// copied before Normalise runs.
            /// </summary>
            public Point Normalised()
            {
                var copy = this;
                copy.Normalise();
                return copy;
            }
            /// <summary>
            /// Finds the per-axis minimum and maximum over every entry of rkPositions, so kMin and
            /// kMax bound a box whose corners need not be input points. Example: (1,5) and (3,2)
            /// give kMin (1,2) and kMax (3,5). The list must hold at least one entry, since index 0
            /// seeds both results before the loop, and the loop runs to rkPositions.Count.
            /// </summary>
            public static void ComputeExtremes(int iPQuantity,
                                               IList<Point> rkPositions,
                                               out Point kMin,
                                               out Point kMax)
            {
                kMin = rkPositions[0];
                kMax = rkPositions[0];
                for (int i = 1, iPoolSize = rkPositions.Count; i < iPoolSize; ++i)
                {
                    // float.CompareTo orders NaN below every number, so a NaN coordinate met in
                    // the loop can become the minimum and then stays there, but never becomes the
                    // maximum.
                    if (kMin.X.CompareTo(rkPositions[i].X) > 0)
                    {
                        kMin.X = rkPositions[i].X;
                    }
                    if (kMin.Y.CompareTo(rkPositions[i].Y) > 0)
                    {
                        kMin.Y = rkPositions[i].Y;
                    }
                    if (kMax.X.CompareTo(rkPositions[i].X) < 0)
                    {
                        kMax.X = rkPositions[i].X;
                    }
                    if (kMax.Y.CompareTo(rkPositions[i].Y) < 0)
                    {
                        kMax.Y = rkPositions[i].Y;
                    }
                }
            }

            #region PointSingleOps
            public static Point operator -(Point rhs)
            {
                return new Point(-rhs.X,
                                 -rhs.Y);
            }
            #endregion

            #region ConvertOps
            /// <summary>
            /// Implicit because every float is exactly representable as a double.
            /// </summary>
            public static implicit operator PointDouble(Point rhs)
            {
                return new PointDouble(rhs.X,
                                       rhs.Y);
            }
            #endregion

            #region PointOps
            public static Point operator *(Point lhs, Point rhs)
            {
                return new Point(lhs.X * rhs.X,
                                 lhs.Y * rhs.Y);
            }
            public static Point operator /(Point lhs, Point rhs)
            {
                return new Point(lhs.X / rhs.X,
                                 lhs.Y / rhs.Y);
            }
            public static Point operator +(Point lhs, Point rhs)
            {
                return new Point(lhs.X + rhs.X,
                                 lhs.Y + rhs.Y);
            }
            public static Point operator -(Point lhs, Point rhs)
            {
                return new Point(lhs.X - rhs.X,
                                 lhs.Y - rhs.Y);
            }

            public static Point operator *(Point lhs, int rhs)
            {
                return new Point(lhs.X * rhs,
                                 lhs.Y * rhs);
            }
            public static Point operator /(Point lhs, int rhs)
            {
                return new Point(lhs.X / rhs,
                                 lhs.Y / rhs);
            }
            public static Point operator +(Point lhs, int rhs)
            {
                return new Point(lhs.X + rhs,
                                 lhs.Y + rhs);
            }
            public static Point operator -(Point lhs, int rhs)
            {
                return new Point(lhs.X - rhs,
                                 lhs.Y - rhs);
            }

            public static Point operator *(int lhs, Point rhs)
            {
                return new Point(lhs * rhs.X,
                                 lhs * rhs.Y);
            }
            public static Point operator /(int lhs, Point rhs)
            {
                return new Point(lhs / rhs.X,
                                 lhs / rhs.Y);
            }
            public static Point operator +(int lhs, Point rhs)
            {
                return new Point(lhs + rhs.X,
                                 lhs + rhs.Y);
            }
            public static Point operator -(int lhs, Point rhs)
            {
                return new Point(lhs - rhs.X,
                                 lhs - rhs.Y);
            }

            /// <summary>
            /// Computed in double and cast to float, so the result can round or overflow to
            /// infinity.
            /// </summary>
            public static Point operator *(Point lhs, double rhs)
            {
                return new Point((float)(lhs.X * rhs),
                                 (float)(lhs.Y * rhs));
            }
            public static Point operator /(Point lhs, double rhs)
            {
                return new Point((float)(lhs.X / rhs),
                                 (float)(lhs.Y / rhs));
            }
            public static Point operator +(Point lhs, double rhs)
            {
                return new Point((float)(lhs.X + rhs),
                                 (float)(lhs.Y + rhs));
            }
            public static Point operator -(Point lhs, double rhs)
            {
                return new Point((float)(lhs.X - rhs),
                                 (float)(lhs.Y - rhs));
            }

            public static Point operator *(double lhs, Point rhs)
            {
                return new Point((float)(lhs * rhs.X),
                                 (float)(lhs * rhs.Y));
            }
            public static Point operator /(double lhs, Point rhs)
            {
                return new Point((float)(lhs / rhs.X),
                                 (float)(lhs / rhs.Y));
            }
            public static Point operator +(double lhs, Point rhs)
            {
                return new Point((float)(lhs + rhs.X),
                                 (float)(lhs + rhs.Y));
            }
            public static Point operator -(double lhs, Point rhs)
            {
                return new Point((float)(lhs - rhs.X),
                                 (float)(lhs - rhs.Y));
            }
            #endregion
        }

        /// <summary>
        /// One quadratic segment that runs from the previous anchor to Anchor and is pulled toward
        /// Control.
        /// </summary>
        public struct BezierRecord
        {
            public Point Control;
            public Point Anchor;
            /// <summary>
            /// True when the control point coincides with either endpoint, in which case the
            /// quadratic traces a straight line. Example: previous anchor (0,0), control (0,0),
            /// anchor (10,0) is straight; with control (5,5) it is not. Equality is exact, so a
            /// control point a tiny distance from an endpoint counts as curved.
            /// </summary>
            public bool IsStraight(Point PrevAnchorPoint)
            {
                return (Anchor == Control || PrevAnchorPoint == Control);
            }
        }
        /// <summary>
        /// First point of the path; the first segment starts here.
        /// </summary>
        public PathData.Point StartPoint;
        /// <summary>
        /// Segments in drawing order; each one starts at the previous element's Anchor, or at
        /// StartPoint for the first.
        /// </summary>
        public PathData.BezierRecord[] BezierCurves;
    }
}
