/*
 * Pairs a 0–255 gradient position with its colour; ToString shows the position as a percentage.
 */
namespace SwfSharp
{
    public struct GradientRecord
    {
        public byte Ratio;
        public RGBA Colour;
        public override string ToString()
        {
            return string.Format("{0}% == {1}", Ratio / 2.55f, Colour);
        }
    }
}
