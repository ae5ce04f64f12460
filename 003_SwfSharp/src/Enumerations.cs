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
}
