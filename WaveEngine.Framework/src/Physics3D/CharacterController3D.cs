using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// A character moved by the 3D simulation: a ghost body, shaped by the colliders of the
    /// entity, driven by the simulation's character controller, which walks it over steps and
    /// slopes and lets it jump. The simulation moves the entity.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class CharacterController3D : PhysicBody3D<IGhostBody3D, GhostBodyDef3D>
    {
        /// <summary>
        /// The character controller of the simulation.
        /// </summary>
        private ICharacterController3D characterController;

        /// <summary>
        /// Whether the next update is the first.
        /// </summary>
        private bool firstUpdate;

        /// <summary>
        /// Gets or sets the height of the steps the character climbs. It is used when the
        /// controller is created.
        /// </summary>
        [DataMember]
        public float StepHeight { get; set; }

        /// <summary>
        /// Makes the character jump. Nothing happens before the controller exists.
        /// </summary>
        public void Jump()
        {
            this.characterController?.Jump();
        }

        /// <summary>
        /// Sets the walk velocity of the character.
        /// </summary>
        /// <param name="velocity">The velocity.</param>
        public void SetVelocity(Vector3 velocity)
        {
            this.characterController?.SetVelocity(velocity);
        }

        /// <summary>
        /// Removes the controller and the body from the simulation.
        /// </summary>
        public override void Dispose()
        {
            this.RemoveCharacterController();
            base.Dispose();
        }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.StepHeight = 0.35f;
            this.firstUpdate = true;
        }

        /// <summary>
        /// Creates the ghost body and its character controller.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            if (this.physicBody != null)
            {
                this.characterController = this.Owner.Scene.PhysicsManager.Simulation3D.CreatePhysicAction<ICharacterController3D>(this.physicBody, this.StepHeight);
            }
        }

        /// <summary>
        /// Removes the controller before the body.
        /// </summary>
        protected internal override void DeleteDependencies()
        {
            this.RemoveCharacterController();
            base.DeleteDependencies();
        }

        /// <summary>
        /// Removes the controller before the body.
        /// </summary>
        protected override void Removed()
        {
            this.RemoveCharacterController();
            base.Removed();
        }

        /// <summary>
        /// Moves the entity to the place of the ghost body.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            base.Update(gameTime);

            // After the first update the simulation moves the entity, so the entity no longer
            // moves the body.
            if (this.firstUpdate)
            {
                this.Transform3D.TransformChanged -= this.OnTransformChanged;
                this.firstUpdate = false;
            }

            if (this.physicBody != null)
            {
                this.Transform3D.Position = this.physicBody.Transform.Translation;
            }
        }

        /// <summary>
        /// Removes the controller from the simulation.
        /// </summary>
        private void RemoveCharacterController()
        {
            if (this.characterController != null)
            {
                if (this.Owner != null && this.Owner.Scene != null)
                {
                    this.Owner.Scene.PhysicsManager.Simulation3D.RemovePhysicAction(this.characterController);
                }

                this.characterController.Dispose();
                this.characterController = null;
            }
        }
    }
}
