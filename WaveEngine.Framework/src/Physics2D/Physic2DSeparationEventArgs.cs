/*
 * Event data naming the two 2D rigid bodies involved when a separation is reported.
 */
using System;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// Physics2DSeparationEventArgs
    /// </summary>
    public class Physic2DSeparationEventArgs : EventArgs
    {
        public RigidBody2D Body2DA { get; set; }

        public RigidBody2D Body2DB { get; set; }
    }
}
