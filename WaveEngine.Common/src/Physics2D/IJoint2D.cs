/*
 * Base of 2D joints: links BodyA and BodyB at local anchors, reports reaction force and torque,
 * and exposes an OnBroke event. BreakPoint and IsActive are settable.
 */
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    public interface IJoint2D
    {
        event OnBrokeEventHandler OnBroke;

        object InternalJoint { get; }

        IRigidBody2D BodyA { get; }

        IRigidBody2D BodyB { get; }

        Vector2 LocalAnchorA { get; }

        Vector2 LocalAnchorB { get; }

        Vector2 ReactionForce { get; }

        float ReactionTorque { get; }

        bool IsActive { get; set; }

        float BreakPoint { get; set; }
    }
}
