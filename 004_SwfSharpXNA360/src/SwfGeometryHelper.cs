/*
 * Flattens quadratic Bezier paths into point lists, then builds triangle meshes for strokes and
 * fills, passing each triangle to a caller-supplied callback instead of returning a collection.
 * For fills, each path's points are given the same winding, merged by ConcatPolygons and
 * ear-clipped, with every vertex offset set to zero. For strokes, each segment becomes two
 * triangles whose vertices carry a perpendicular offset, so the vertex consumer does the widening.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SwfSharp.XNA
{
    public static class SwfGeometryHelper
    {
        #region Points
        /// <summary>
        /// Evaluates the quadratic Bezier (1-t)^2*a + 2t(1-t)*b + t^2*c and casts each coordinate
        /// to int. For example a=(0,0), b=(10,0), c=(10,10) and t=0.5 give 7.5 and 2.5, which
        /// become (7,2).
        /// </summary>
        static PathData.Point CalcCurve(
            PathData.Point a, PathData.Point b, PathData.Point c, float lerp)
        {
            float oneMinusLerp = 1 - lerp;
            float
                pa = oneMinusLerp * oneMinusLerp,
                pb = 2 * lerp * oneMinusLerp,
                pc = lerp * lerp;

            return new PathData.Point
                ( (int)(a.X * pa + b.X * pb + c.X * pc)
                , (int)(a.Y * pa + b.Y * pb + c.Y * pc)
                );
        }

        /// <summary>
        /// Each record adds its start point and then any interior curve samples, and the last
        /// anchor is appended after the loop. A path of n straight records therefore yields n+1
        /// points, and the result is returned in reverse path order.
        /// </summary>
        public static PathData.Point[] GetPoints(PathData path, int toleranceTwips)
        {
            var list = new List<PathData.Point>();
            var last = path.StartPoint;

            for (int i = 0; i < path.BezierCurves.Length; i++)
            {
                list.Add(last);

                PathData.BezierRecord bc = path.BezierCurves[i];
                if (!bc.IsStraight(last))
                {
                    PathData.PointDouble
                        a = (PathData.PointDouble)(2 * bc.Control - bc.Anchor),
                        d = (PathData.PointDouble) ( last * (last - 4*bc.Control + 2*bc.Anchor) ) + (a * a);

                    // The subdivision count is the ceiling of the fourth root of
                    // (d.X+d.Y)/tolerance^2. For example a sum of 160000 with a 20-twip tolerance
                    // gives 400, then 20, then about 4.47, rounded up to 5. That makes dt 0.2, so
                    // samples fall near t = 0.2, 0.4, 0.6 and 0.8, and the anchor itself is added
                    // as the next segment's start.
                    int accuracy = (int)Math.Ceiling(Math.Sqrt(Math.Sqrt((d.X + d.Y) / (toleranceTwips * toleranceTwips))));

                    float dt = 1.0f / accuracy;
                    for (float t = dt; t < 1; t += dt)
                        list.Add(CalcCurve(last, bc.Control, bc.Anchor, t));
                }

                last = bc.Anchor;
            }

            list.Add(last);

            return list.Reverse<PathData.Point>().ToArray();
        }
        #endregion

        #region Lines
        /// <summary>
        /// Position is the path point. Offset is a displacement applied later by the vertex
        /// consumer, and it is zero for fill triangles.
        /// </summary>
        public struct VertexInfo
        {
            public PathData.Point Position;
            public PathData.Point Offset;
        }

        public struct TriangleInfo
        {
            public VertexInfo v1, v2, v3;
        }

        public delegate void AddTriangleFunc(TriangleInfo triangle);

        public static void GenerateLineMesh
            ( PathData[] paths, int toleranceTwips
            , uint Width, JoinStyle joins, CapStyle startCap, CapStyle endCap, bool IgnoreClose
            , float miterLimit
            , AddTriangleFunc AddTriangle)
        {
            foreach (var path in paths)
                GenerateLineMesh(GetPoints(path, toleranceTwips), Width, joins, startCap, endCap, IgnoreClose, miterLimit, AddTriangle);
        }

        /// <summary>
        /// Maps (x,y) to (-y,x), a quarter turn that turns a segment direction into its normal.
        /// </summary>
        private static PathData.Point Rotate90(PathData.Point point)
        {
            float temp = point.X;
            point.X = -point.Y;
            point.Y = temp;
            return point;
        }

        /// <summary>
        /// For each consecutive pair of points, the normal is scaled by Width/sqrt(4|n|^2), which
        /// equals Width/(2|n|), so it ends up Width/2 long. For example segment (100,0) rotates to
        /// (0,100), and with Width 40 the factor is 0.2, giving (0,20). The two triangles span the
        /// quad from p0-n and p0+n to p1-n and p1+n.
        /// </summary>
        public static void GenerateLineMesh
            ( PathData.Point[] points
            , uint Width, JoinStyle joins, CapStyle startCap, CapStyle endCap, bool IgnoreClose
            , float miterLimit
            , AddTriangleFunc AddTriangle)
        {
            TriangleInfo tri = new TriangleInfo();

            for (int i = 1; i < points.Length; i++)
            {
                PathData.Point normal = Rotate90(points[i] - points[i-1]);

                // Normalize & add width
                normal *= Width / Math.Sqrt(normal.Dot(normal) * 4);

                tri.v1.Position = points[i - 1];
                tri.v1.Offset = -normal;

                tri.v2.Position = points[i];
                tri.v2.Offset = normal;

                tri.v3.Position = points[i - 1];
                tri.v3.Offset = normal;

                AddTriangle(tri);

                tri.v1.Position = points[i];
                tri.v1.Offset = normal;

                tri.v2.Position = points[i - 1];
                tri.v2.Offset = -normal;

                tri.v3.Position = points[i];
                tri.v3.Offset = -normal;

                AddTriangle(tri);
            }
        }
        #endregion

        #region Shapes
        public static void GenerateShapeMesh(PathData[] paths, int toleranceTwips, AddTriangleFunc AddTriangle)
        {
            //Convert path to polygons
            var points = new List<IList<PathData.Point>>(paths.Length);

            for(int i=0; i<paths.Length; i++)
            {
                var polygon = GetPoints(paths[i], toleranceTwips);
                if (!IsWoundClockwise(polygon))
                {
                    points.Add(polygon);
                }
                else
                {
                    // We want to force the result to be anticlockwise.
                    points.Add(polygon.Reverse().ToArray());
                }
            }

            GenerateShapeMesh(points, AddTriangle);
        }

        /// <summary>
        /// Each polygon that ConcatPolygons returns through its out list is triangulated on its
        /// own.
        /// </summary>
        public static void GenerateShapeMesh(IEnumerable<IList<PathData.Point>> points, AddTriangleFunc AddTriangle)
        {
            List<LinkedList<PathData.Point>> polygons;
            points.ConcatPolygons(out polygons);

            foreach(var poly in polygons)
                GenerateShapeMesh(poly, AddTriangle);
        }

        /// <summary>
        /// This is a barycentric inside test relative to v0. A point equal to one of the corners
        /// counts as outside, so a repeated vertex in the ring does not block an ear. The strict
        /// (u+v)&lt;1 leaves out the edge opposite v0, but points on the other two edges count as
        /// inside.
        /// </summary>
        private static bool PointInTriangle(PathData.Point point, PathData.Point v0, PathData.Point v1, PathData.Point v2)
        {
            if (point == v0 || point == v1 || point == v2)
                return false;

            v1 -= v0;
            v2 -= v0;

            float inv_det = 1 / v1.ScalarCross(v2);

            float     u = (point.ScalarCross(v2) - v0.ScalarCross(v2)) * inv_det,
                      v = (point.ScalarCross(v1) - v0.ScalarCross(v1)) * -inv_det;

            return (u >= 0 && v >= 0 && (u + v) < 1);
        }

        /// <summary>
        /// Returns the cross product of two edges, which is twice the signed area. Its sign gives
        /// the orientation, and zero means the three points are collinear.
        /// </summary>
        private static float AreaOfTri(PathData.Point p1, PathData.Point p2, PathData.Point p3)
        {
            return (p2 - p1).ScalarCross(p3 - p1);
        }

        private static bool IsWoundClockwise(PathData.Point p1, PathData.Point p2, PathData.Point p3)
        {
            return AreaOfTri(p1, p2, p3) > 0;
        }

        /// <summary>
        /// Sums the cross product of each consecutive pair, with no wrap-around term from the last
        /// point back to the first. An empty or single-point sequence sums to 0 and reports false.
        /// </summary>
        private static bool IsWoundClockwise(IEnumerable<PathData.Point> points)
        {
            float area = 0;
            using (var e = points.GetEnumerator())
            {
                if (e.MoveNext())
                {
                    var point1 = e.Current;
                    while (e.MoveNext())
                    {
                        area += point1.ScalarCross(e.Current);
                        point1 = e.Current;
                    }
                }
            }
            return area > 0;
        }

        /// <summary>
        /// Ear clipping that treats the linked list as a ring through NextLooped and PrevLooped.
        /// sp0 and the next two nodes form the candidate triangle, which is an ear when its area
        /// sign matches the polygon's sign and no other vertex lies inside it. Clipping removes the
        /// middle node, sp0's successor. A zero-area candidate drops that node without emitting a
        /// triangle.
        /// </summary>
        public static void GenerateShapeMesh(IEnumerable<PathData.Point> points, AddTriangleFunc AddTriangle)
        {
            TriangleInfo tri = new TriangleInfo();

            // Generate a 3-element version of the points, in a polygon
            // Standard triangulation by ear clipping
            bool expYSign = IsWoundClockwise(points);

            tri.v1.Offset = tri.v2.Offset = tri.v3.Offset = new PathData.Point(0,0);

            var ppoints = new LinkedList<PathData.Point>(points);
            var sp0 = ppoints.First;
            var ep0 = ppoints.Last;

            while (ppoints.Count > 2)
            {
                // Get the area from 3 elements
                tri.v1.Position = sp0.Value;
                tri.v2.Position = sp0.NextLooped().Value;
                tri.v3.Position = sp0.NextLooped().NextLooped().Value;
                
                float area = AreaOfTri(tri.v1.Position, tri.v2.Position, tri.v3.Position);
                if (area > 0 == expYSign || area == 0)
                {
                    bool isEar = true;

                    // Are there any points inside those?
                    if (area != 0)
                    {
                        // Starting past the candidate's third node, every other vertex of the ring
                        // is tested until the walk returns to sp0.
                        var chkp = sp0.NextLooped().NextLooped().NextLooped();
                        while (chkp != sp0)
                        {
                            if (PointInTriangle(chkp.Value, tri.v1.Position, tri.v2.Position, tri.v3.Position))
                            {
                                isEar = false;
                                break;
                            }

                            chkp = chkp.NextLooped();
                        }
                    }

                    if (isEar)
                    {
                        // We've got an ear, remove vertex
                        ep0 = sp0.PrevLooped();
                        ppoints.Remove(sp0.NextLooped());

                        if (area != 0)
                            AddTriangle(tri);

                        continue;
                    }
                }

                // A full lap with no ear stops the loop, and the vertices still left produce no
                // triangles.
                if (ep0 == sp0)
                    break;

                sp0 = sp0.NextLooped();
            }
        }
        #endregion
    }
}
