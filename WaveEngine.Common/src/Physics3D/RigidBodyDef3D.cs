/*
 * Extends the physic body settings with rigid-body values: mass, local inertia, damping, sleeping
 * thresholds, body type, starting velocities, per-axis factors and a gravity override, all public
 * fields with defaults.
 */
using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    public class RigidBodyDef3D : PhysicBodyDef3D<IRigidBody3D>
    {
        public float Mass = 1.0f;

        public Vector3 LocalInertia = Vector3.Zero;

        public float LinearDamping;

        public float AngularDamping;

        public float LinearSleepingThreshold = 0.8f;

        public float AngularSleepingThreshold = 1f;

        public RigidBodyType3D Type = RigidBodyType3D.Dynamic;

        public bool AdditionalDamping = false;

        public float AdditionalDampingFactor = 0.005f;

        public float AdditionalLinearDampingThresholdSqr = 0.01f;

        public float AdditionalAngularDampingThresholdSqr = 0.01f;

        public float AdditionalAngularDampingFactor = 0.01f;

        public Vector3 LinearVelocity = new Vector3();

        public Vector3 AngularVelocity = new Vector3();

        /// <summary>
        /// LinearFactor and AngularFactor start at one on every axis, while both starting
        /// velocities start at zero.
        /// </summary>
        public Vector3 LinearFactor = Vector3.One;

        public Vector3 AngularFactor = Vector3.One;

        public bool OverrideGravity = false;

        public Vector3 Gravity = new Vector3();
    }
}
