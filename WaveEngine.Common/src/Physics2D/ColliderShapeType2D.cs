/*
 * Shape kinds from 0 to 4, with TypeCount, five, equal to the number of kinds before it.
 */
namespace WaveEngine.Common.Physics2D
{
    public enum ColliderShapeType2D
    {
        Circle = 0,
        Rectangle = 1,
        Edge = 2,
        Polygon = 3,
        Chain = 4,
        TypeCount = 5
    }
}
