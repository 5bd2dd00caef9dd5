namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// Receives the contacts of a body. The back end calls BeginContactProcess, then AddContact
    /// for every contact point, then EndContactProcess.
    /// </summary>
    public interface ICollisionInfoStore3D
    {
        /// <summary>
        /// Gets a value indicating whether the contacts of the body are processed after each
        /// step.
        /// </summary>
        bool ProcessCollision { get; }

        /// <summary>
        /// Starts a pass of contacts.
        /// </summary>
        void BeginContactProcess();

        /// <summary>
        /// Adds a contact point between a collider of this body and one of another body.
        /// </summary>
        /// <param name="bodyA">This body.</param>
        /// <param name="colliderA">The collider of this body.</param>
        /// <param name="bodyB">The other body.</param>
        /// <param name="colliderB">The collider of the other body.</param>
        /// <param name="internalContact">The contact point.</param>
        void AddContact(IPhysicBody3D bodyA, IColliderShape3D colliderA, IPhysicBody3D bodyB, IColliderShape3D colliderB, ref InternalContactPoint3D internalContact);

        /// <summary>
        /// Ends a pass of contacts.
        /// </summary>
        /// <param name="fireEvents">if set to <c>true</c> the collision events are raised.</param>
        void EndContactProcess(bool fireEvents);
    }
}
