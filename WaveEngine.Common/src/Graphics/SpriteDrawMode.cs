/*
 * Ways to draw a sprite, where Simple is zero and Sliced is one.
 */
namespace WaveEngine.Common.Graphics
{
    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
    }
}
