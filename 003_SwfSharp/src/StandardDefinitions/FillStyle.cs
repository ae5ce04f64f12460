/*
 * Reads shape fill and line styles from a bit-packed stream and hands a fill to a renderer.
 * ReadArray reads a count and then calls Read once per entry. The tag type decides how large the
 * count may be, whether colours carry alpha and, for lines, which record layout applies. A line
 * style either holds a solid colour or embeds a full FillStyle read through FillStyle.Read, and
 * Apply later maps the decoded fill method to the matching IRenderer.SetFill overload.
 */
using System;

namespace SwfSharp.StandardDefinitions
{
    struct FillStyle
    {
        /// <summary>
        /// Values are the fill-type bytes read in Read; any other byte decodes to an unnamed value
        /// and is rejected there.
        /// </summary>
        public enum Method
        {
            Solid = 0x00,
            GradLinear = 0x10,
            GradRadial = 0x12,
            GradFocalRadial = 0x13,
            BmpRepeating = 0x40, BmpClipped = 0x41,
            BmpRepeatingPointSampled = 0x42,
            BmpClippedPointSampled = 0x43
        }
        public enum InterpolationMode
        {
            Normal = 0, Linear
        }
        public enum SpreadMode
        {
            Pad = 0, Reflect, Repeat
        }

        public Method Type;
        public RGBA Colour;
        public float FocalPoint;
        public SpreadMode Spread;
        public InterpolationMode Interpolation;
        public GradientRecord[] GradientRecords;
        /// <summary>
        /// Kept for bitmap fills; Apply does not use it and draws the image argument instead.
        /// </summary>
        public ushort BitmapId;
        /// <summary>
        /// For gradients this holds the inverted, rescaled matrix; for bitmaps it holds the matrix
        /// as read.
        /// </summary>
        public Matrix Mtx;

        /// <summary>
        /// image is used only by the four bitmap methods. The first flag passed for bitmaps is true
        /// for the Clipped methods, and the second is true for the PointSampled methods. Non-focal
        /// gradients pass 0 as focal point, and any other Type sets no fill.
        /// </summary>
        public void Apply(IRenderer renderer, IImage image)
        {
            switch (Type)
            {
                case Method.Solid:
                    renderer.SetFill(Colour);
                    break;
                case Method.BmpClipped:
                    renderer.SetFill(image, Mtx, true, false);
                    break;
                case Method.BmpClippedPointSampled:
                    renderer.SetFill(image, Mtx, true, true);
                    break;
                case Method.BmpRepeating:
                    renderer.SetFill(image, Mtx, false, false);
                    break;
                case Method.BmpRepeatingPointSampled:
                    renderer.SetFill(image, Mtx, false, true);
                    break;
                case Method.GradLinear:
                    renderer.SetFill(GradientMode.Linear, Mtx, GradientRecords, 0.0f);
                    break;
                case Method.GradRadial:
                    renderer.SetFill(GradientMode.Radial, Mtx, GradientRecords, 0.0f);
                    break;
                case Method.GradFocalRadial:
                    renderer.SetFill(GradientMode.FocalRadial, Mtx, GradientRecords, FocalPoint);
                    break;
            }
        }


        #region TagFunctionality

        /// <summary>
        /// A count byte of 255 means a 16-bit count follows, except under DefineShape, where 255 is
        /// taken literally. Example: under DefineShape2 a 255 byte followed by 300 yields 300
        /// records, while under DefineShape it yields 255.
        /// </summary>
        internal static FillStyle[] ReadArray(TagType tag, BitPacker data)
        {
            ushort count;
            {
                byte tmp;
                data.Read(out tmp);
                if (tmp < 255 || tag == TagType.DefineShape)
                {
                    count = tmp;
                }
                else
                {
                    data.Read(out count);
                }
            }
            // A zero count returns an empty array.
            var records = new FillStyle[count];
            for (int i = 0; i < count; ++i)
            {
                records[i].Read(tag, data);
            }
            return records;
        }

        internal void Read(TagType tag, BitPacker data)
        {
            // Starts at a byte boundary, so any bits left over from a preceding packed read are
            // skipped.
            data.ByteAlign();
            data.ReadPackedEnum(out Type, 8);
            if (Type == Method.Solid)
            {
                // The first two shape tag versions store RGB; later tags add alpha.
                if (tag == TagType.DefineShape || tag == TagType.DefineShape2)
                {
                    Colour.ReadRGB(data);
                }
                else
                {
                    Colour.ReadRGBA(data);
                }
            }
            else if (Type == Method.GradLinear ||
                      Type == Method.GradRadial ||
                      Type == Method.GradFocalRadial)
            {
                Mtx.Read(data);
                // Inverting lets the renderer map shape coordinates into gradient space, and
                // dividing by 16384 rescales the gradient square, which spans -16384 to 16384
                // units, toward the range -1 to 1.
                Mtx = Mtx.Inverse() / 16384.0f;
                data.ByteAlign();

                // Spread and interpolation take two bits each and the stop count four, so a
                // gradient has at most 15 stops.
                data.ReadPackedEnum(out Spread, 2);
                data.ReadPackedEnum(out Interpolation, 2);
                byte count;
                data.ReadPacked(out count, 4);
                GradientRecords = new GradientRecord[count];
                for (int i = 0; i < GradientRecords.Length; ++i)
                {
                    data.Read(out GradientRecords[i].Ratio);
                    if (tag == TagType.DefineShape || tag == TagType.DefineShape2)
                    {
                        GradientRecords[i].Colour.ReadRGB(data);
                    }
                    else
                    {
                        GradientRecords[i].Colour.ReadRGBA(data);
                    }
                }
                if (Type == Method.GradFocalRadial)
                {
                    // Read only for focal radial fills, after the stops.
                    data.ReadFixedPoint16(out FocalPoint);
                }
            }
            else if (Type == Method.BmpClipped ||
                      Type == Method.BmpRepeatingPointSampled ||
                      Type == Method.BmpRepeating ||
                      Type == Method.BmpClippedPointSampled)
            {
                // Bitmap fills keep their matrix as read, without the inversion used for
                // gradients.
                data.Read(out BitmapId);
                Mtx.Read(data);
            }
            else
            {
                throw new NotImplementedException("Unknown fill type: " + Type);
            }
        }

        #endregion
    }

    struct LineStyle
    {
        public ushort Width;
        public FillStyle Style;

        public CapStyle StartCap;
        public JoinStyle Joins;
        public CapStyle EndCap;
        public float MiterLimitFactor;
        public bool NoScaleX, NoScaleY, PixelHinting, NoClose;

        #region TagFunctionality

        internal static LineStyle[] ReadArray(TagType tag, BitPacker data)
        {
            ushort count;
            {
                byte tmp;
                data.Read(out tmp);
                // Uses the same 255 escape rule as FillStyle.ReadArray.
                if (tmp < 255 || tag == TagType.DefineShape)
                {
                    count = tmp;
                }
                else
                {
                    data.Read(out count);
                }
            }
            var styles = new LineStyle[count];
            for (int i = 0; i < count; ++i)
            {
                styles[i].Read(tag, data);
            }
            return styles;
        }

        internal void Read(TagType tag, BitPacker data)
        {
            // DefineShape to DefineShape3 use the short layout: a width plus a solid colour, RGB
            // except under DefineShape3. Every other tag goes to the extended layout below.
            switch (tag)
            {
                case TagType.DefineShape:
                case TagType.DefineShape2:
                case TagType.DefineShape3:
                    data.Read(out Width);
                    Style.Type = FillStyle.Method.Solid;
                    if (tag != TagType.DefineShape3)
                    {
                        Style.Colour.ReadRGB(data);
                    }
                    else
                    {
                        Style.Colour.ReadRGBA(data);
                    }
                    break;
                default:
                    data.Read(out Width);
                    // The cap, join and flag fields read from here take sixteen bits in total:
                    // 2+2+1+1+1+1+5+1+2.
                    data.ReadPackedEnum(out StartCap, 2);
                    data.ReadPackedEnum(out Joins, 2);
                    {
                        bool hasFillFlag;
                        data.ReadPacked(out hasFillFlag, 1);
                        data.ReadPacked(out NoScaleX, 1);
                        data.ReadPacked(out NoScaleY, 1);
                        data.ReadPacked(out PixelHinting, 1);
                        int reserved;
                        data.ReadPacked(out reserved, 5);
                        data.ReadPacked(out NoClose, 1);
                        data.ReadPackedEnum(out EndCap, 2);
                        // The miter limit is stored only for miter joins; for other joins
                        // MiterLimitFactor keeps the value it already had.
                        if (Joins == JoinStyle.Miter)
                        {
                            data.ReadFixedPoint16(out MiterLimitFactor);
                        }

                        // With the fill flag set, the line is painted by a full fill style;
                        // without it, this layout stores an RGBA colour.
                        if (hasFillFlag)
                        {
                            Style.Read(tag, data);
                        }
                        else
                        {
                            Style.Type = FillStyle.Method.Solid;
                            Style.Colour.ReadRGBA(data);
                        }
                    }
                    break;
            }
        }

        #endregion
    }
}
