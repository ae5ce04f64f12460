/*
 * Names the four face buttons with distinct power-of-two values, so combinations fit one int, with
 * BUTTON_NONE as zero.
 */
namespace Ixrero.GUI
{
    public enum UIButtons
    {
        BUTTON_NONE = 0,
        BUTTON_A = 1,
        BUTTON_B = 2,
        BUTTON_X = 4,
        BUTTON_Y = 8,
    }
}
