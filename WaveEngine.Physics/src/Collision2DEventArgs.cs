/*
 * Carries one contact to OnCollision subscribers; PhysicsBody2D's collision handler sets every
 * property, with the normal's Y negated and both points in display units.
 */
using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Physics
{
    public class Collision2DEventArgs : EventArgs
    {
        public Collision2DEventArgs()
        {
        }

        public Vector2 Normal
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, yet PhysicsBody2D fills both points from the contact's two manifold entries.
        /// </summary>
        public Vector2? PointA
        {
            get;
            set;
        }

        public Vector2? PointB
        {
            get;
            set;
        }

        public PhysicsBody2D Body2DA
        {
            get;
            set;
        }

        public PhysicsBody2D Body2DB
        {
            get;
            set;
        }
    }
}
