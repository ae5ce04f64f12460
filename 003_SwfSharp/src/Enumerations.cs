/*
 * Declares fixed numeric codes for line caps, joins, gradient modes, bitmap formats, blend modes
 * and tag types. The values, gaps included, are compared with numbers taken from input, such as
 * TagType against tag headers in the shape reader, so renumbering a member changes how data is
 * interpreted.
 */
namespace SwfSharp
{
    public enum CapStyle
    {
        Round = 0,
        None = 1,
        Square = 2,
    }

    public enum GradientMode
    {
        Linear = 0,
        Radial = 1,
        FocalRadial = 2,
    }

    public enum ImageFormat
    {
        /// <summary>
        /// GetBitmap and GetBitmapFlat decode only these three formats and throw
        /// NotImplementedException for any other value.
        /// </summary>
        Index8 = 3,
        X1R5G5B5 = 4,
        A8R8G8B8 = 5,
    }

    public enum JoinStyle
    {
        Round = 0,
        Bevel = 1,
        Miter = 2,
    }

    public enum BlendModes
    {
        /// <summary>
        /// There is no member with value 1, so a raw 1 cast to this enum names no member.
        /// </summary>
        Normal = 0,
        Layer = 2,
        Multiply = 3,
        Screen = 4,
        Lighten = 5,
        Darken = 6,
        Difference = 7,
        Add = 8,
        Subtract = 9,
        Invert = 10,
        Alpha = 11,
        Erase = 12,
        Overlay = 13,
        Hardlight = 14,
    }

    public enum TagType
    {
        End = 0,
        ShowFrame = 1,
        DefineShape = 2,
        PlaceObject = 4,
        RemoveObject = 5,
        DefineBits = 6,
        JPEGTables = 8,
        SetBackgroundColor = 9,
        DefineBitsLossless = 20,
        DefineBitsJPEG2 = 21,
        DefineShape2 = 22,
        PlaceObject2 = 26,
        RemoveObject2 = 28,
        DefineShape3 = 32,
        DefineBitsJPEG3 = 35,
        DefineBitsLossless2 = 36,
        DefineSprite = 39,
        PlaceObject3 = 70,
        DefineShape4 = 83,
    }
}
