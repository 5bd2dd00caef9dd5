using BulletSharp;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// Base for physics actions registered with the simulation world; subclasses assign the action
    /// field once the native action exists.
    /// </summary>
    public abstract class BulletPhysicAction3D : IPhysicAction3D
    {
        /// <summary>
        /// The simulation where the action belongs.
        /// </summary>
        internal BulletSimulation3D Simulation3D;

        /// <summary>
        /// Internal action.
        /// </summary>
        internal IAction action;

        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        /// <value>The user data.</value>
        public object UserData { get; set; }

        /// <summary>
        /// Gets the internal controller object.
        /// </summary>
        /// <value>The internal controller object.</value>
        public object InternalController { get { return this.action; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="BulletPhysicAction3D"/> class.
        /// </summary>
        /// <param name="simulation3D">The simulation where the action belongs.</param>
        public BulletPhysicAction3D(BulletSimulation3D simulation3D)
        {
            this.Simulation3D = simulation3D;
        }

        /// <summary>
        /// Destroys the action.
        /// </summary>
        internal void DestroyAction()
        {
            // The action stays null until a subclass creates it, so there is nothing to remove
            // before that; world or simulation may also be gone at teardown.
            if (this.action != null)
            {
                this.Simulation3D?.World?.RemoveAction(this.action);
            }
        }

        /// <summary>
        /// Perform release operations when is no longer needed.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
