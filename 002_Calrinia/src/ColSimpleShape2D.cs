/*
 * Tests points and spheres against a 2D polygon given as a strip of points. It reports whether
 * they are inside and gives the shortest vector from the outline to them. The constructor drops
 * repeated points, records the winding from the signed area, and SubDivide moves concave stretches
 * of the strip into nested shapes of the same type. Each nested shape is keyed by the strip
 * position it replaces, and the Type setter keeps the nested shapes on the parent's type.
 * Collision walks the edges, recursing into a nested shape wherever one sits, and keeps the
 * nearest projection. LineStrip splices the nested points back in to rebuild the full outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Ixrero
{
    public class ColSimpleShape2D : Col
    {
        /// <summary>
        /// Solid reports points inside the outline as hits and Empty reports points outside it.
        /// Boundary never reports a hit and leaves the strip open, skipping the edge from the last
        /// point back to the first.
        /// </summary>
        public enum ShapeType { Solid, Empty, Boundary }

        /// <summary>
        /// Outline points with no repeated closing point; after SubDivide it holds only what is
        /// left once pocket points move into subCollisions.
        /// </summary>
        private List<Vector2> lineStrip = new List<Vector2>();
        // index is the position in the linestrip where the subcollision is.
        private Dictionary<int, ColSimpleShape2D> subCollisions = new Dictionary<int, ColSimpleShape2D>();

        /// <summary>
        /// Offset added only by the bounds properties and Centre; the point tests below work in the
        /// strip's own coordinates.
        /// </summary>
        private Vector2 centre;
        /// <summary>
        /// Box around every input point, pockets included, in the strip's own coordinates.
        /// </summary>
        private ColAABB bounds;
        private ShapeType type;
        /// <summary>
        /// Shoelace sum of the strip before subdivision, which is twice its signed area; its sign
        /// gives the winding.
        /// </summary>
        private float totalDeterminant;
        /// <summary>
        /// Point count before subdivision, used only as the starting capacity when LineStrip
        /// rebuilds the outline.
        /// </summary>
        private int totalPoints;

        public float Top
        {
            get { return bounds.Top + centre.Y; }
        }

        public float Bottom
        {
            get { return bounds.Bottom + centre.Y; }
        }

        public float Left
        {
            get { return bounds.Left + centre.X; }
        }

        public float Right
        {
            get { return bounds.Right + centre.X; }
        }

        /// <summary>
        /// Front and Back take the extreme float values, so the shape reaches through all depths.
        /// </summary>
        public float Front
        {
            get { return float.MinValue; }
        }

        public float Back
        {
            get { return float.MaxValue; }
        }

        public Vector3 Centre
        {
            get { return new Vector3(centre, 0); }
            set { centre = new Vector2(value.X, value.Y); }
        }

        public ShapeType Type
        {
            get { return type; }
            // Recurses through every nested pocket, so each level takes the parent's type.
            set
            {
                type = value;

                foreach (KeyValuePair<int, ColSimpleShape2D> subCol in subCollisions)
                    subCol.Value.Type = type;
            }
        }

        public Vector2[] LineStrip
        {
            get
            {
                // Main points are copied up to each key, then the pocket's inner points follow.
                // Example: strip A,B,C,D with pocket B,X,Y,C under key 2 gives A,B,X,Y,C,D, then A
                // again unless the type is Boundary.
                int nextSubColLocation = 0;
                List<Vector2> joinedLineStrip = new List<Vector2>(totalPoints);

                foreach (KeyValuePair<int, ColSimpleShape2D> col in subCollisions)
                {
                    for (; nextSubColLocation < col.Key; ) // increments are done manually!
                        joinedLineStrip.Add(lineStrip[nextSubColLocation++]);

                    // As a Boundary, the pocket's own getter leaves its loop open. The field is
                    // set rather than Type, so only this level changes, and it is restored below.
                    col.Value.type = ShapeType.Boundary;
                    Vector2[] subLine = col.Value.LineStrip;

                    // just add all points, except first and last!
                    for (int i = 1; i < subLine.Length - 1; i++)
                        joinedLineStrip.Add(subLine[i]);

                    col.Value.type = type;
                }

                for (; nextSubColLocation < lineStrip.Count; ) // increments are done manually!
                    joinedLineStrip.Add(lineStrip[nextSubColLocation++]);

                // Closes the loop by repeating the first point; Boundary shapes stay open.
                if (type != ShapeType.Boundary)
                    joinedLineStrip.Add(joinedLineStrip[0]);

                return joinedLineStrip.ToArray();
            }
        }

        public bool LineStripIsClockwise
        {
            get { return totalDeterminant < 0; }
        }

        /// <summary>
        /// Z part of the 3D cross product. Example: (1,0) x (0,1) = 1.
        /// </summary>
        private static float ScalarCross(Vector2 a, Vector2 b)
        {
            return (a.X * b.Y) - (b.X * a.Y);
        }

        /// <summary>
        /// The closing edge is summed first because previousPoint starts at the last point.
        /// Example: square (0,0),(1,0),(1,1),(0,1) gives 0+0+1+1 = 2, twice its area, so
        /// LineStripIsClockwise is false.
        /// </summary>
        private static float CalculateTotalDeterminant(IList<Vector2> points)
        {
            float total = 0;
            Vector2 previousPoint = points[points.Count - 1];

            for (int i = 0; i < points.Count; i++)
            {
                total += ScalarCross(previousPoint, points[i]);
                previousPoint = points[i];
            }
            return total;
        }

        /// <summary>
        /// Needs at least one point, because the first and last points are compared directly.
        /// Consecutive repeats are dropped, so A,A,B becomes A,B.
        /// </summary>
        public ColSimpleShape2D(ShapeType shapeType, IEnumerable<Vector2> points)
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, 0);
            Vector3 max = new Vector3(float.MinValue, float.MinValue, 0);

            type = shapeType;

            Vector2? last = new Vector2(float.NaN, float.NaN);

            // sorting out duplicate points
            // first, all points are added
            // second, consecutive points that are the same are merged
            // third, the bounding box is calculated
            foreach (Vector2 point in points)
            {
                if (lineStrip.Count == 0 || lineStrip[lineStrip.Count - 1] != point)
                {
                    if (point != last)
                    {
                        last = point;
                        lineStrip.Add(point);

                        if (point.X < min.X)
                            min.X = point.X;

                        if (point.X > max.X)
                            max.X = point.X;

                        if (point.Y < min.Y)
                            min.Y = point.Y;

                        if (point.Y > max.Y)
                            max.Y = point.Y;                        
                    }
                }
            }

            // A strip given closed, ending on its first point, is stored open.
            if (lineStrip[0] == lineStrip[lineStrip.Count - 1])
                lineStrip.RemoveAt(lineStrip.Count - 1);

            totalPoints = lineStrip.Count;
            // The winding comes from the whole outline before pockets are cut away; SubDivide
            // reads it through PointCausesConcavity.
            totalDeterminant = CalculateTotalDeterminant(lineStrip);

            SubDivide();

            // Centre and half-size of the box, with z 0 in both.
            bounds = new ColAABB((max + min) / 2, (max - min) / 2);
        }

        /// <summary>
        /// Used to get items from a list as if it wraps.
        /// e.g. Wrap(-1,0,9) = 9
        /// e.g. Wrap(10,0,9) = 0
        /// e.g. Wrap(5,0,9) = 5
        /// </summary>
        private static int Wrap(int val, int min, int max)
        {
            // Corrects only one step past either end, so Wrap(-2,0,9) gives 9, not 8; every caller
            // here steps by one.
            if (val < min)
                return max;
            else if (val > max)
                return min;
            return val;
        }

        /// <summary>
        /// Using the lineStart and lineEnd as the boundary, return true if all points in lineStrip are on
        /// the same side of the boundary.
        /// </summary>
        private bool AllPointsOnOneSide(Vector2 lineStart, Vector2 lineEnd)
        {
            // The cross product's sign gives the side, and zero means on the line, which is
            // ignored. Example: line (0,0)-(1,0) puts (0,1) at +1 and (0,-1) at -1.
            Vector2 line = lineEnd - lineStart;

            bool firstSide = ScalarCross(line, lineStrip[0] - lineStart) < 0;

            for (int i = 1; i < lineStrip.Count; i++)
            {
                float val = ScalarCross(line, lineStrip[i] - lineStart);
                bool side = val < 0;

                if (side != firstSide && val != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Is the point at <paramref name="idx"/> on the outside on the shape, which is worked out using
        /// <see cref="AllPointsOnOneSide"/>
        /// </summary>
        private bool IsOnOutside(int idx)
        {
            int prevIdx = Wrap(idx - 1, 0, lineStrip.Count - 1);
            int nextIdx = Wrap(idx + 1, 0, lineStrip.Count - 1);

            Vector2 pt1 = lineStrip[idx];

            // A point counts as outside when some line from it to another vertex has the whole
            // strip on one side, which puts it on the convex hull. A point in a dent has no such
            // line.
            while (nextIdx != idx)
            {
                Vector2 pt2 = lineStrip[nextIdx];

                if (AllPointsOnOneSide(pt1, pt2))
                    return true;
                nextIdx = Wrap(nextIdx + 1, 0, lineStrip.Count - 1);
            }
            return false;
        }

        /// <summary>
        /// Determines if a point is going to cause the shape to become concave.
        /// </summary>
        private bool PointCausesConcavity(int idx)
        {
            // Scans every vertex except idx and its predecessor, ignoring those exactly on the
            // line. Returns true once one lies strictly on the outer side, by the winding, of the
            // line from idx to its predecessor.
            bool isClockwise = totalDeterminant < 0;
            int prevIdx = Wrap(idx - 1, 0, lineStrip.Count - 1);

            Vector2 pt1 = lineStrip[idx];

            Vector2 line = lineStrip[prevIdx] - pt1;
            int nextIdx = Wrap(idx + 1, 0, lineStrip.Count - 1);

            while (nextIdx != prevIdx)
            {
                Vector2 pt2 = lineStrip[nextIdx];

                float val = ScalarCross(line, pt2 - pt1);

                if ((val < 0) == isClockwise && val != 0)
                    return true;
                nextIdx = Wrap(nextIdx + 1, 0, lineStrip.Count - 1);
            }
            return false;
        }

        private void SubDivide()
        {
            // points before the first outside one only join a sub collision that wraps round from the strip's end, so a
            // strip that starts inside may not end on an outside point: its first point goes to the end
            if (!IsOnOutside(0) && IsOnOutside(lineStrip.Count - 1))
            {
                lineStrip.Add(lineStrip[0]);
                lineStrip.RemoveAt(0);
            }

            int idx = 0;
            int prevIdx = lineStrip.Count - 1;

            // prevIdx ends as the point just before the first outside one.
            while (!IsOnOutside(idx))
                prevIdx = idx++;

            int nextIdx = idx;

            // The strip shrinks as pocket points move out, so Count is re-read on each pass and
            // IsOnOutside is judged on what remains.
            while (nextIdx < lineStrip.Count)
            {
                if (!IsOnOutside(nextIdx))
                {
                    // The last kept point before the pocket becomes its first anchor.
                    List<Vector2> newLineStrip = new List<Vector2>();

                    newLineStrip.Add(lineStrip[prevIdx]);

                    // At least one point is taken. More follow while the next remaining point
                    // still leaves some vertex on the outer side of its line to the anchor.
                    do
                    {
                        newLineStrip.Add(lineStrip[nextIdx]);
                        lineStrip.RemoveAt(nextIdx);
                    }
                    while (nextIdx < lineStrip.Count && PointCausesConcavity(nextIdx));

                    // The first point after the pocket closes it and also stays in the main strip.
                    if (nextIdx < lineStrip.Count)
                        newLineStrip.Add(lineStrip[nextIdx]);
                    else
                    {
                        // The pocket ran past the end, so it continues through the leading points
                        // up to idx, the first outside point, which closes it. The points before
                        // idx then leave the main strip.
                        for (int i = 0; i <= idx || i == 0; i++)
                            newLineStrip.Add(lineStrip[i]);

                        if (idx > 0)
                            lineStrip.RemoveRange(0, idx);
                    }
                    // The key subtracts idx, the number of leading points the wrap-around branch
                    // removes; in that branch it equals the new Count. The nested constructor
                    // subdivides the pocket in turn.
                    subCollisions[nextIdx - idx] = new ColSimpleShape2D(type, newLineStrip);
                }
                // A point that closed a pocket is not tested again and becomes the next anchor.
                prevIdx = nextIdx;
                nextIdx++;
            }
        }

        /// <summary>
        /// Projects pt onto the segment and clamps it to the ends. Example: p1 (0,0), p2 (4,0), pt
        /// (6,3): offs 6 clamps to 4, giving (4,0). p1 and p2 must differ, or the division yields
        /// NaN.
        /// </summary>
        private static Vector2 GetNearestPointOnLine(Vector2 pt, Vector2 p1, Vector2 p2)
        {
            Vector2 lineVec = p2 - p1;
            Vector2 pointVec = pt - p1;

            float lineLen = lineVec.Length();
            lineVec = lineVec / lineLen;

            float offs = Vector2.Dot(lineVec, pointVec);
            offs = Math.Min(Math.Max(offs, 0), lineLen);

            return p1 + lineVec * offs;
        }

        public bool Collision(Vector2 point, out Vector2 proj)
        {
            return Collision(point, out proj, false);
        }

        public bool Collision(Vector3 point, out Vector3 proj)
        {
            Vector2 proj2D;
            bool ret = Collision(new Vector2(point.X, point.Y), out proj2D, false);
            proj = new Vector3(proj2D.X, proj2D.Y, 0);

            return ret;
        }

        /// <summary>
        /// boundary stays true only while the point is on the interior side of every edge by the
        /// winding. proj is the shortest vector from the outline to the point, taken from plain
        /// edges or nested pockets.
        /// </summary>
        bool Collision(Vector2 point, out Vector2 proj, bool isSubCollision)
        {
            bool clockwise = LineStripIsClockwise;
            bool boundary = true;

            float minDist = float.MaxValue;
            proj = Vector2.Zero;

            // make last point
            Vector2 lastPoint = lineStrip[lineStrip.Count - 1];
            Vector2 nextPoint;

            // The edge into point i is looked up under key i, but the closing edge into point 0
            // uses key Count. That is where a pocket running past the strip's end is stored.
            for (int i = 0, subColIndex = lineStrip.Count; i < lineStrip.Count; subColIndex = ++i)
            {
                nextPoint = lineStrip[i];

                Vector2 line = nextPoint - lastPoint;
                Vector2 pt = point - lastPoint;

                bool inside = ScalarCross(line, pt) < 0;

                boundary = boundary && (inside == clockwise);

                ColSimpleShape2D subCol;
                bool hasSubCollision = subCollisions.TryGetValue(subColIndex, out subCol);

                if (!hasSubCollision)
                {
                    // The closing edge is skipped for Boundary shapes and for pockets, whose
                    // first-to-last edge is the chord shared with the parent.
                    if ((i > 0) || (type != ShapeType.Boundary && !isSubCollision))
                    {
                        // if we use this boundary, the length of the line will be the penetration.
                        Vector2 lineProj = (point - GetNearestPointOnLine(point, lastPoint, nextPoint));

                        float lineProjDist = lineProj.LengthSquared();

                        if (lineProjDist < minDist)
                        {
                            proj = lineProj;
                            minDist = lineProjDist;
                        }
                    }
                }
                else
                {
                    Vector2 subProjection;
                    // An Empty pocket reports the inverse of a Solid one. So in both cases
                    // boundary stays true only if the point is outside the pocket, and only when
                    // the pocket is the nearest so far.
                    bool subInside = subCol.Collision(point, out subProjection, true);
                    float subProjDist = subProjection.LengthSquared();

                    if (subProjDist < minDist)
                    {
                        switch (type)
                        {
                            case ShapeType.Solid:
                                boundary = boundary && !subInside;
                                break;
                            case ShapeType.Empty:
                                boundary = boundary && subInside;
                                break;
                        }

                        proj = subProjection;
                        minDist = subProjDist;
                    }
                }

                lastPoint = nextPoint;
            }


            switch (type)
            {
                case ShapeType.Boundary:
                    return false; // so isn't inside!
                case ShapeType.Solid:
                    return boundary;
                case ShapeType.Empty:
                    return !boundary;
            }

            throw (new Exception("Unhandled ShapeType: " + type.ToString()));
        }

        public bool Collision(Col col, out Vector3 proj)
        {
            // The centre is tested as a point. The push is then lengthened by the radius if the
            // centre is inside, or shortened if it is not. Example: centre outside at distance 3,
            // radius 5: newLen -2 flips proj to length 2 in the other direction and reports a hit.
            if (col is ColSphere)
            {
                ColSphere sphere = col as ColSphere;
                bool ret = Collision(col.Centre, out proj);
                float projLen = proj.Length();
                float newLen = ret ? projLen + sphere.radius : projLen - sphere.radius;
                // A zero projection is left unchanged rather than divided by zero.
                if (projLen > 0)
                    proj = proj * (newLen / projLen);

                if (newLen < 0)
                    return true;
                return ret;
            }
            if (col is ColLine)
            {
                throw (new Exception("Not implemented yet, shouldn't be too hard to implement"));
            }
            if (col is ColAABB)
            {
                throw (new Exception("Not implemented yet, shouldn't be too hard to implement"));
            }
            if (col is ColSimpleShape2D)
            {
                throw (new Exception("Slightly too complex for now, shouldn't be TOO hard to implement, just calulating the"
                     + " projection vector could be a little hard!"));
            }
            throw (new Exception("Unknown collidable type!"));
        }


    }
}
