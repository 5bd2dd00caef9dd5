/*
 * Sort orders for drawing, stored in one byte, where None is zero.
 */
namespace WaveEngine.Common.Graphics
{
    public enum SortMode : byte
    {
        None = 0,
        FrontToBack = 1,
        BackToFront = 2,
    }
}
