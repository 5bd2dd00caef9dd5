/*
 * Event data for a 2D collision: the two rigid bodies, a contact normal, and contact points that
 * are nullable and may be absent.
 */
using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// Physics2DCollisionEventArgs
    /// </summary>
    public class Physic2DCollisionEventArgs : EventArgs
    {
        public Vector2 Normal { get; set; }

        public Vector2? PointA { get; set; }

        public Vector2? PointB { get; set; }

        public RigidBody2D Body2DA { get; set; }

        public RigidBody2D Body2DB { get; set; }
    }
}
