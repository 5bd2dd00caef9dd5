/*
 * Handler signature for contact events, receiving one ICollisionInfo2D per call.
 */
namespace WaveEngine.Common.Physics2D
{
    public delegate void ContactDelegate(ICollisionInfo2D contact);
}
