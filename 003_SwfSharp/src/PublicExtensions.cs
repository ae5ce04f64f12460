/*
 * Extension helpers used while decoding and rendering. The dictionary helpers give get-or-create
 * access and a typed lookup. The image helpers turn an IImageDef's raw bytes into RGBA arrays for
 * three pixel formats. The polygon helpers splice inner polygons into the polygons that contain
 * them: ConcatPolygons decides containment with ContainsPoint, ContainsPoint sums edge angles with
 * Angle2D, and NextLooped walks each result list as a closed ring.
 */
using System;
using System.Collections.Generic;

namespace SwfSharp
{
    internal static class InternalExtensions
    {
        #region Dictionary

        /// <summary>
        /// Returns the stored value, or inserts a new default-constructed one and returns that;
        /// ReadPaths uses it to create each style's segment list on first use.
        /// </summary>
        public static TValue GetAutoNew<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key) where TValue : new()
        {
            TValue ret;
            if (!dict.TryGetValue(key, out ret))
            {
                ret = new TValue();
                dict.Add(key, ret);
            }
            return ret;
        }

        /// <summary>
        /// The result reports only whether the key exists: if it exists but holds a value that is
        /// not a TValue, this returns true while value is null.
        /// </summary>
        public static bool TryGetValue<TKey, TSource, TValue>(this IDictionary<TKey, TSource> dict, TKey key, out TValue value) where TValue : class, TSource
        {
            TSource s;
            var ret = dict.TryGetValue(key, out s);
            value = s as TValue;
            return ret;
        }

        #endregion

        #region  IEnumerator

        /// <summary>
        /// When the enumerator runs out it is reset and advanced once, so Current wraps to the
        /// first item; this needs an enumerator that supports Reset, and on an empty sequence
        /// Current is left undefined.
        /// </summary>
        public static void MoveNextLooped<T>(this IEnumerator<T> iter)
        {
            if (!iter.MoveNext())
            {
                iter.Reset();
                iter.MoveNext();
            }
        }

        #endregion
    }

    public static class PublicExtensions
    {
        #region Maps

        /// <summary>
        /// Pixels are stored row by row, so pixel (x, y) sits at y * Width + x; BitmapData must
        /// hold Width * Height pixels in the given format.
        /// </summary>
        public static RGBA[] GetBitmapFlat(this IImageDef image)
        {
            var ret = new RGBA[image.Width * image.Height];
            var data = image.BitmapData;
            switch (image.Format)
            {
                // Four bytes per pixel, in the order alpha, red, green, blue.
                case ImageFormat.A8R8G8B8:
                {
                    int index = 0;
                    int ret_index = 0;
                    for (int y = 0; y < image.Height; y++)
                    {
                        for (int x = 0; x < image.Width; x++)
                        {
                            ret[ret_index].A = data[index++];
                            ret[ret_index].R = data[index++];
                            ret[ret_index].G = data[index++];
                            ret[ret_index++].B = data[index++];
                        }
                    }
                    break;
                }
                case ImageFormat.X1R5G5B5:
                {
                    int index = 0;
                    int ret_index = 0;
                    for (int y = 0; y < image.Height; y++)
                    {
                        for (int x = 0; x < image.Width; x++)
                        {
                            // Two bytes per pixel, with the first as the high byte; bits 10-14 are
                            // red, 5-9 green and 0-4 blue, and bit 15 is ignored.
                            int value = data[index++] << 8;
                            value |= data[index++];
                            ret[ret_index].A = 255;
                            // Each 5-bit channel is scaled to 0-255 by multiplying by 255 and then
                            // dividing by 31. For bytes 0x7C 0x00, value is 0x7C00, red is 31,
                            // which gives 255, and green and blue are 0. A channel of 16 gives
                            // 4080 / 31, which truncates to 131.
                            ret[ret_index].R = (byte)(((value >> 10) & 0x1F) * 255 / 0x1F);
                            ret[ret_index].G = (byte)(((value >> 5) & 0x1F) * 255 / 0x1F);
                            ret[ret_index++].B = (byte)((value & 0x1F) * 255 / 0x1F);
                        }
                    }
                    break;
                }
                // One byte per pixel, used as an index into ColourTable; a byte beyond the table's
                // length throws IndexOutOfRangeException.
                case ImageFormat.Index8:
                {
                    int index = 0;
                    int ret_index = 0;
                    var table = image.ColourTable;
                    for (int y = 0; y < image.Height; y++)
                    {
                        for (int x = 0; x < image.Width; x++)
                        {
                            ret[ret_index++] = table[data[index++]];
                        }
                    }
                    break;
                }
                default:
                    throw new NotImplementedException();
            }
            return ret;
        }

        /// <summary>
        /// Decodes the same way as GetBitmapFlat, but the array is indexed [x, y], so its first
        /// dimension is the width.
        /// </summary>
        public static RGBA[,] GetBitmap(this IImageDef image)
        {
            var ret = new RGBA[image.Width, image.Height];
            var data = image.BitmapData;
            switch (image.Format)
            {
                case ImageFormat.A8R8G8B8:
                {
                    int index = 0;
                    for (int y = 0; y < image.Height; y++)
                    {
                        for (int x = 0; x < image.Width; x++)
                        {
                            ret[x, y].A = data[index++];
                            ret[x, y].R = data[index++];
                            ret[x, y].G = data[index++];
                            ret[x, y].B = data[index++];
                        }
                    }
                    break;
                }
                case ImageFormat.X1R5G5B5:
                {
                    int index = 0;
                    for (int y = 0; y < image.Height; y++)
                    {
                        for (int x = 0; x < image.Width; x++)
                        {
                            int value = data[index++] << 8;
                            value |= data[index++];
                            ret[x, y].A = 255;
                            ret[x, y].R = (byte)(((value >> 10) & 0x1F) * 255 / 0x1F);
                            ret[x, y].G = (byte)(((value >> 5) & 0x1F) * 255 / 0x1F);
                            ret[x, y].B = (byte)((value & 0x1F) * 255 / 0x1F);
                        }
                    }
                    break;
                }
                case ImageFormat.Index8:
                {
                    int index = 0;
                    var table = image.ColourTable;
                    for (int y = 0; y < image.Height; y++)
                    {
                        for (int x = 0; x < image.Width; x++)
                        {
                            ret[x, y] = table[data[index++]];
                        }
                    }
                    break;
                }
                default:
                    throw new NotImplementedException();
            }
            return ret;
        }

        #endregion

        #region Path Helpers

        /// <summary>
        /// Treats the list as a ring: the first node's predecessor is the last node.
        /// </summary>
        public static LinkedListNode<T> PrevLooped<T>(this LinkedListNode<T> node)
        {
            return node.Previous == null ? node.List.Last : node.Previous;
        }

        /// <summary>
        /// The last node's successor is the first node, so the final edge of a polygon closes back
        /// to its start.
        /// </summary>
        public static LinkedListNode<T> NextLooped<T>(this LinkedListNode<T> node)
        {
            return node.Next == null ? node.List.First : node.Next;
        }

        /// <summary>
        /// Each input polygon either becomes a new output list or is spliced into an output polygon
        /// that contains it. Polygons are handled from the largest rightmost X down, so any polygon
        /// that could contain a later one is already in the output. Every polygon needs at least
        /// one point, because the sort indexes its rightmost vertex.
        /// </summary>
        public static void ConcatPolygons(this IEnumerable<IList<PathData.Point>> polygons, out List<LinkedList<PathData.Point>> concatPolygons)
        {
            concatPolygons = new List<LinkedList<PathData.Point>>();
            //Sweep along the X axis to find out the order of tests
            var temp = new List<KeyValuePair<int, IList<PathData.Point>>>();
            // Finds the index of each polygon's rightmost vertex; on a tie the first such vertex
            // wins.
            foreach (var polygon in polygons)
            {
                float max = float.MinValue;
                int maxind = -1;
                for (int i = 0; i < polygon.Count; i++)
                {
                    if (polygon[i].X > max)
                    {
                        maxind = i;
                        max = polygon[i].X;
                    }
                }
                temp.Add(new KeyValuePair<int, IList<PathData.Point>>(maxind, polygon));
            }
            // The minus sign reverses the comparison, giving descending order of rightmost X.
            temp.Sort((left, right) => -left.Value[left.Key].X.CompareTo(right.Value[right.Key].X));
            for (int i = 0; i < temp.Count; i++)
            {
                var polygon = temp[i].Value;
                int startIndex = temp[i].Key;
                var start = polygon[startIndex];
                LinkedList<PathData.Point> test = null;
                LinkedListNode<PathData.Point> insertAfter = null;
                float testMaxXintersection = float.MaxValue;
                //Check for base polygons
                foreach (var list in concatPolygons)
                {
                    // Only output polygons that surround the start point are searched for an edge
                    // to bridge to.
                    if (list.ContainsPoint(start))
                    {
                        for (var node = list.First; node != null; node = node.Next)
                        {
                            var nextPoint = node.NextLooped().Value;
                            //Test for crossing with chosen maximum x intersection
                            if (node.Value.X < testMaxXintersection || nextPoint.X < testMaxXintersection)
                            {
                                //Test for crossing right in front
                                if (node.Value.X > start.X || nextPoint.X > start.X)
                                {
                                    // The edge straddles the horizontal line through start when
                                    // exactly one endpoint lies below start.Y.
                                    if ((node.Value.Y < start.Y) != (nextPoint.Y < start.Y))
                                    {
                                        PathData.Point delta = nextPoint - node.Value;
                                        // A is how far along the edge Y reaches start.Y. For an
                                        // edge from (10,0) to (10,10) and start (5,4), A = (0 - 4)
                                        // / -10 = 0.4, so xintersection = 10 + 0 * 0.4 = 10, which
                                        // lies to the right of 5.
                                        float A = (node.Value.Y - start.Y) / -delta.Y;
                                        if (A >= 0 && A <= 1)
                                        {
                                            float xintersection = node.Value.X + (delta.X * A);
                                            // Keeps the nearest crossing to the right of start, so
                                            // the bridge reaches the closest enclosing edge.
                                            if (xintersection < testMaxXintersection && xintersection > start.X)
                                            {
                                                testMaxXintersection = xintersection;
                                                insertAfter = node;
                                                test = list;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (test != null)
                {
                    // Every AddAfter inserts directly after insertAfter, so the points end up in
                    // reverse order. The result runs: bridge point, start, back around the polygon
                    // to start, bridge point, then the original next node. The inner polygon is
                    // traversed backwards, and polygon[Count - 1] is never copied.
                    test.AddAfter(insertAfter, new PathData.Point(testMaxXintersection, start.Y));
                    for (var n = startIndex; n < polygon.Count - 1; n++)
                    {
                        test.AddAfter(insertAfter, polygon[n]);
                    }
                    for (var n = 0; n <= startIndex; n++)
                    {
                        test.AddAfter(insertAfter, polygon[n]);
                    }
                    test.AddAfter(insertAfter, new PathData.Point(testMaxXintersection, start.Y));
                }
                else
                {
                    concatPolygons.Add(new LinkedList<PathData.Point>(polygon));
                }
            }
        }


        public static bool ContainsPoint(this IEnumerable<PathData.Point> polygon, PathData.Point point)
        {
            // Adds up the signed angle each edge subtends as seen from point; the total is near
            // ±2π when the polygon winds around the point and near 0 otherwise, so π is the
            // cut-off.
            double sum = 0;
            var iter = polygon.GetEnumerator();
            if (iter.MoveNext())
            {
                PathData.Point vertex;
                var prev = iter.Current - point;
                while (iter.MoveNext())
                {
                    vertex = prev;
                    prev = iter.Current - point;
                    sum += Angle2D(vertex.X, vertex.Y, prev.X, prev.Y);
                }
                // Enumerates the polygon a second time to pair the last vertex with the first and
                // close the loop, so the sequence must be enumerable more than once; an empty
                // polygon leaves sum at 0 and returns false.
                iter = polygon.GetEnumerator();
                iter.MoveNext();
                vertex = prev;
                prev = iter.Current - point;
                sum += Angle2D(vertex.X, vertex.Y, prev.X, prev.Y);
            }
            return Math.Abs(sum) >= Math.PI;
        }

        /// <summary>
        /// Returns the turn from the direction of (x1, y1) to the direction of (x2, y2), brought
        /// into the range -π to π. For example, 170° to -170° gives -340°, which is adjusted to
        /// +20°.
        /// </summary>
        static double Angle2D(double x1, double y1, double x2, double y2)
        {
            double dtheta, theta1, theta2;

            theta1 = Math.Atan2(y1, x1);
            theta2 = Math.Atan2(y2, x2);
            dtheta = theta2 - theta1;
            while (dtheta > Math.PI)
                dtheta -= Math.PI * 2;
            while (dtheta < -Math.PI)
                dtheta += Math.PI * 2;

            return (dtheta);
        }

        #endregion
    }
}
