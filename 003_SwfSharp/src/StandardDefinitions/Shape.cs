/*
 * Reads a shape tag and turns its edge records into per-style paths. ReadFromTag reads the id,
 * bounds, optional edge bounds, and fill and line styles, then calls Path.ReadPaths and registers
 * the result in the template's character table under the id. ReadPaths tracks the pen position,
 * cuts the point stream into segments per style, and then lets MergePaths join segments that meet
 * end to end. BuildPaths turns each style's chains into PathData records. Every chain is a start
 * point followed by control and anchor pairs, because straight edges are stored as curves whose
 * control equals their anchor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SwfSharp.StandardDefinitions
{
    internal class ShapeDef : IShapeDef, ICharacterDef
    {
        /// <summary>
        /// Read directly from the tag.
        /// </summary>
        public Rect bounds;
        /// <summary>
        /// Separate edge bounds exist only for DefineShape4; for other types this is a copy of
        /// bounds.
        /// </summary>
        public Rect edgeBounds;
        /// <summary>
        /// After reading, this also holds any styles appended by NewStyles records, because
        /// ReadPaths replaces the array through ref.
        /// </summary>
        public FillStyle[] fillStyles;
        public LineStyle[] lineStyles;
        /// <summary>
        /// Fill paths come first, then line paths, each with one entry per style index that was
        /// used.
        /// </summary>
        public Path[] paths;

        #region Reading

        /// <summary>
        /// Reads in the order the data is laid out, so a step cannot be moved without shifting
        /// every later field. The shape is not returned; it is reachable only through
        /// template.Characters under id.
        /// </summary>
        public static void ReadFromTag(TagHeader header, BitPacker data, SwfTemplate template, ISpriteDef spriteDef)
        {
            ShapeDef shape = new ShapeDef();

            ushort id;
            data.Read(out id);
            shape.bounds.Read(data);
            if (header.Type == TagType.DefineShape4)
            {
                shape.edgeBounds.Read(data);
                // This byte is read so the following fields start at the right position; its value
                // is not kept.
                byte flags;
                data.ReadPacked(out flags, 8);
            }
            else
            {
                shape.edgeBounds = shape.bounds;
            }

            shape.fillStyles = FillStyle.ReadArray(header.Type, data);
            shape.lineStyles = LineStyle.ReadArray(header.Type, data);

            // Passed by ref so that NewStyles records inside the edge data can grow both style
            // arrays.
            shape.paths = Path.ReadPaths(header.Type, data, ref shape.fillStyles, ref shape.lineStyles);

            template.Characters.Add(id, shape);
        }

        #endregion

        #region Instantiate

        public ICharacter Instantiate(ISprite sprite)
        {
            return new SwfSharp.InstanceClasses.Shape(this, sprite);
        }

        #endregion
    }

    /// <summary>
    /// Geometry for one style: IsFillPath chooses whether Style indexes fillStyles or lineStyles,
    /// and Data holds one PathData per merged chain.
    /// </summary>
    internal class Path
    {
        #region Fields

        public bool IsFillPath;
        /// <summary>
        /// A zero-based index into the combined style array; a stored style index of 1 becomes 0.
        /// </summary>
        public int Style;
        public PathData[] Data = new PathData[0];

        #endregion

        #region Merge and Build Paths

        /// <summary>
        /// Joins any two open chains in which one ends where the other starts or ends. A chain that
        /// matches by its end is reversed, and a reversed chain such as start, c1, a1, c2, a2 still
        /// alternates control and anchor. After each merge the scan restarts because the list has
        /// changed, and it stops after a pass with no merge. Closed chains, whose first and last
        /// points are equal, are never merged.
        /// </summary>
        private static void MergePaths(Dictionary<int, LinkedList<IEnumerable<PathData.Point>>> paths)
        {
            foreach (KeyValuePair<int, LinkedList<IEnumerable<PathData.Point>>> shape in paths)
            {
                bool merged = true;
                while (merged)
                {
                    merged = false;
                    for (LinkedListNode<IEnumerable<PathData.Point>> a = shape.Value.First; a != null && !merged; a = a.Next)
                    {
                        PathData.Point aEnd = a.Value.Last();
                        if (aEnd != a.Value.First())
                        {
                            for (LinkedListNode<IEnumerable<PathData.Point>> b = shape.Value.First; b != null; b = b.Next)
                            {
                                PathData.Point bstart = b.Value.First();
                                PathData.Point bEnd = b.Value.Last();
                                if (a != b && bstart != bEnd)
                                {
                                    if (bstart == aEnd)
                                    {
                                        // Skip(1) drops the shared point so it is not stored
                                        // twice; Concat is deferred, so a.Value becomes a chain of
                                        // lazy sequences over the recorded point lists.
                                        a.Value = a.Value.Concat(b.Value.Skip(1));
                                        shape.Value.Remove(b);
                                        merged = true;
                                        break;
                                    }
                                    else if (bEnd == aEnd)
                                    {
                                        a.Value = a.Value.Concat(b.Value.Reverse().Skip(1));
                                        shape.Value.Remove(b);
                                        merged = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Emits one Path per style key and one PathData per chain. The first point becomes
        /// StartPoint and the points after it are read in (Control, Anchor) pairs, which depends on
        /// ReadPaths adding exactly two points for every edge.
        /// </summary>
        private static void BuildPaths(Dictionary<int, LinkedList<IEnumerable<PathData.Point>>> paths, bool isFillPath, List<Path> appendTo)
        {
            foreach (KeyValuePair<int, LinkedList<IEnumerable<PathData.Point>>> shape in paths)
            {
                Path path = new Path();
                path.IsFillPath = isFillPath;
                path.Style = shape.Key;
                path.Data = new PathData[shape.Value.Count];
                int index = 0;
                for (LinkedListNode<IEnumerable<PathData.Point>> part = shape.Value.First; part != null; part = part.Next)
                {
                    var partList = new List<PathData.BezierRecord>();
                    var point = part.Value.GetEnumerator();
                    point.MoveNext();
                    path.Data[index] = new PathData();
                    path.Data[index].StartPoint = point.Current;
                    while (point.MoveNext())
                    {
                        PathData.BezierRecord record;
                        record.Control = point.Current;
                        point.MoveNext();
                        record.Anchor = point.Current;
                        partList.Add(record);
                    }
                    path.Data[index].BezierCurves = partList.ToArray();
                    index++;
                }
                appendTo.Add(path);
            }
        }

        /// <summary>
        /// Reads edge and style-change records until an End record. current collects every point
        /// since the last MoveTo. For each active style, fill0Start, fill1Start and lineStart mark
        /// where that style's segment began in current. When the style changes, a MoveTo occurs or
        /// the records end, the slice from that mark is stored under the style's id. Segments need
        /// more than one point, so at least one edge, to be stored.
        /// </summary>
        internal static Path[] ReadPaths(TagType type, BitPacker data, ref FillStyle[] fillStyles, ref LineStyle[] lineStyles)
        {
            var fillShapes = new Dictionary<int, LinkedList<IEnumerable<PathData.Point>>>();
            var lineShapes = new Dictionary<int, LinkedList<IEnumerable<PathData.Point>>>();

            byte fillBits;
            // Widths of the style index fields in style-change records; they are read again after
            // each NewStyles record.
            data.ReadPacked(out fillBits, 4);
            byte lineBits;
            data.ReadPacked(out lineBits, 4);
            // Offsets map one-based style indices to positions in the combined arrays. With 3
            // initial fills, index 2 becomes 1. After a NewStyles record, fillOffset becomes 2, so
            // new index 1 becomes 3, the first appended style.
            int fillOffset = -1;
            int lineOffset = -1;
            int fill0Id = -1;
            int fill1Id = -1;
            int lineId = -1;
            int fill0Start = 0, fill1Start = 0, lineStart = 0;
            // Starts at the origin so that edges drawn before any MoveTo have a start point.
            List<PathData.Point> current = new List<PathData.Point> { new PathData.Point(0, 0) };
            PathData.Point position = new PathData.Point(0, 0);

            while (true)
            {
                bool isEdge;
                data.ReadPacked(out isEdge, 1);
                if (isEdge)
                {
                    //Edge
                    bool isStraightEdge;
                    data.ReadPacked(out isStraightEdge, 1);
                    if (isStraightEdge)
                    {
                        //Straight
                        int deltax = 0, deltay = 0;
                        byte numBits;
                        data.ReadPacked(out numBits, 4);
                        // The stored width is two less than the real one; a stored 4 means 6-bit
                        // deltas.
                        numBits += 2;
                        bool generalLine;
                        data.ReadPacked(out generalLine, 1);
                        // A general line has both deltas; otherwise one flag bit selects a
                        // vertical or horizontal line and the other delta stays 0.
                        if (generalLine)
                        {
                            data.ReadPacked(out deltax, numBits);
                            data.ReadPacked(out deltay, numBits);
                        }
                        else
                        {
                            bool verticalLine;
                            data.ReadPacked(out verticalLine, 1);
                            if (verticalLine)
                            {
                                data.ReadPacked(out deltay, numBits);
                            }
                            else
                            {
                                data.ReadPacked(out deltax, numBits);
                            }
                        }
                        position.X += deltax;
                        position.Y += deltay;
                        // The end point is added twice, as control and anchor, so a straight edge
                        // takes the same two slots as a curve.
                        current.Add(position);
                        current.Add(position);
                    }
                    else
                    {
                        //Curved
                        int deltax, deltay;
                        byte numBits;
                        data.ReadPacked(out numBits, 4);
                        numBits += 2;
                        // Both deltas are relative: the control point is the pen plus the first
                        // delta, and the anchor is the control point plus the second delta.
                        data.ReadPacked(out deltax, numBits);
                        data.ReadPacked(out deltay, numBits);
                        position.X += deltax;
                        position.Y += deltay;
                        current.Add(position);
                        data.ReadPacked(out deltax, numBits);
                        data.ReadPacked(out deltay, numBits);
                        position.X += deltax;
                        position.Y += deltay;
                        current.Add(position);
                    }
                }
                else
                {
                    StyleRecordType flags;
                    data.ReadPackedEnum(out flags, 5);
                    // All five flag bits being zero marks the end of the shape records.
                    if (flags == StyleRecordType.End)
                    {
                        break;
                    }
                    if ((flags & StyleRecordType.MoveTo) != 0)
                    {
                        byte numBits;
                        data.ReadPacked(out numBits, 5);
                        int deltax, deltay;
                        data.ReadPacked(out deltax, numBits);
                        data.ReadPacked(out deltay, numBits);
                        // MoveTo is absolute, so the pen is set rather than moved.
                        position.X = deltax;
                        position.Y = deltay;
                        if (current != null)
                        {
                            if (fill0Id != -1 && current.Count > fill0Start + 1)
                            {
                                // Take(current.Count) fixes the slice length now; current keeps
                                // growing afterwards, but the stored segment does not.
                                fillShapes.GetAutoNew(fill0Id).AddLast(current.Take(current.Count).Skip(fill0Start));
                            }
                            if (fill1Id != -1 && current.Count > fill1Start + 1)
                            {
                                fillShapes.GetAutoNew(fill1Id).AddLast(current.Take(current.Count).Skip(fill1Start));
                            }
                            if (lineId != -1 && current.Count > lineStart + 1)
                            {
                                lineShapes.GetAutoNew(lineId).AddLast(current.Take(current.Count).Skip(lineStart));
                            }
                        }
                        // A new chain begins at the move target. Resetting every start to 0 makes
                        // the styles that carry on after the move begin at that point. Because
                        // MoveTo is handled first, a style change in the same record finds only
                        // one point and flushes nothing.
                        current = new List<PathData.Point>();
                        fill0Start = 0;
                        fill1Start = 0;
                        lineStart = 0;
                        current.Add(position);
                    }
                    if ((flags & StyleRecordType.FillStyle0) != 0)
                    {
                        if (current != null && fill0Id != -1 && current.Count > fill0Start + 1)
                        {
                            fillShapes.GetAutoNew(fill0Id).AddLast(current.Take(current.Count).Skip(fill0Start));
                        }
                        // The new segment starts at the pen's current point, so it shares its
                        // first point with the end of the previous segment.
                        fill0Start = current.Count - 1;
                        ushort fill0;
                        data.ReadPacked(out fill0, fillBits);
                        // An index of 0 means no fill, and an id of -1 stops segments from being
                        // stored for this side.
                        if (fill0 != 0)
                        {
                            fill0Id = fill0 + fillOffset;
                        }
                        else
                        {
                            fill0Id = -1;
                        }
                    }
                    if ((flags & StyleRecordType.FillStyle1) != 0)
                    {
                        if (current != null && fill1Id != -1 && current.Count > fill1Start + 1)
                        {
                            fillShapes.GetAutoNew(fill1Id).AddLast(current.Take(current.Count).Skip(fill1Start));
                        }
                        fill1Start = current.Count - 1;
                        ushort fill1;
                        data.ReadPacked(out fill1, fillBits);
                        if (fill1 != 0)
                        {
                            fill1Id = fill1 + fillOffset;
                        }
                        else
                        {
                            fill1Id = -1;
                        }
                    }
                    // A line segment is tracked the same way as each fill side, with its own start
                    // mark and id.
                    if ((flags & StyleRecordType.LineStyle) != 0)
                    {
                        if (current != null && lineId != -1 && current.Count > lineStart + 1)
                        {
                            lineShapes.GetAutoNew(lineId).AddLast(current.Take(current.Count).Skip(lineStart));
                        }
                        lineStart = current.Count - 1;
                        ushort line;
                        data.ReadPacked(out line, lineBits);
                        if (line != 0)
                        {
                            lineId = line + lineOffset;
                        }
                        else
                        {
                            lineId = -1;
                        }
                    }
                    // Each offset grows by the old array length before the new styles are
                    // appended, so new indices refer to the appended part.
                    if ((flags & StyleRecordType.NewStyles) != 0)
                    {
                        var newFillStyles = FillStyle.ReadArray(type, data);
                        var newLineStyles = LineStyle.ReadArray(type, data);
                        data.ReadPacked(out fillBits, 4);
                        data.ReadPacked(out lineBits, 4);

                        fillOffset += fillStyles.Length;
                        lineOffset += lineStyles.Length;

                        fillStyles = fillStyles.Concat(newFillStyles).ToArray();
                        lineStyles = lineStyles.Concat(newLineStyles).ToArray();
                    }
                }
            }

            // Stores the segments still open when the End record arrives.
            if (current != null)
            {
                if (fill0Id != -1 && current.Count > fill0Start + 1)
                {
                    fillShapes.GetAutoNew(fill0Id).AddLast(current.Take(current.Count).Skip(fill0Start));
                }
                if (fill1Id != -1 && current.Count > fill1Start + 1)
                {
                    fillShapes.GetAutoNew(fill1Id).AddLast(current.Take(current.Count).Skip(fill1Start));
                }
                if (lineId != -1 && current.Count > lineStart + 1)
                {
                    lineShapes.GetAutoNew(lineId).AddLast(current.Take(current.Count).Skip(lineStart));
                }
            }

            // Merging happens after all records are read, so segments split by style changes or
            // moves can join again.
            MergePaths(fillShapes);
            MergePaths(lineShapes);

            var ret = new List<Path>();

            // Fills go in before lines, which sets the order of the returned paths.
            BuildPaths(fillShapes, true, ret);
            BuildPaths(lineShapes, false, ret);

            return ret.ToArray();
        }

        #endregion

        #region Enumerations

        /// <summary>
        /// The five flag bits of a style-change record, read together as one 5-bit value; End is
        /// the all-zero value rather than a flag.
        /// </summary>
        [Flags]
        private enum StyleRecordType
        {
            End = 0,
            MoveTo = 1 << 0,
            FillStyle0 = 1 << 1,
            FillStyle1 = 1 << 2,
            LineStyle = 1 << 3,
            NewStyles = 1 << 4,
        }

        #endregion
    }
}
