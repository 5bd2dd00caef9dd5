using BulletSharp;
using System;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// Kinematic character controller driven by a ghost body; the native controller is rebuilt
    /// whenever the step height or the ghost's colliders change.
    /// </summary>
    public class BulletCharacterController3D : BulletPhysicAction3D, ICharacterController3D
    {
        /// <summary>
        /// Internal character controller.
        /// </summary>
        internal KinematicCharacterController characterController;

        /// <summary>
        /// Cached settings outlive the native controller so that a rebuilt controller can be given
        /// the same values again.
        /// </summary>
        private float stepHeight;
        private float jumpSpeed;
        private float fallSpeed;
        private float maxSlope;
        private float gravity;
        private BulletGhostBody3D ghostBody;

        /// <summary>
        /// Gets or sets the step height.
        /// </summary>
        /// <value>The step height.</value>
        public float StepHeight
        {
            get
            {
                return this.stepHeight;
            }

            set
            {
                this.stepHeight = value;
                // Step height is a constructor argument of the native controller, so a change
                // needs a full rebuild rather than a setter.
                this.RefreshCharacter();
            }
        }

        /// <summary>
        /// Gets or sets the fall speed.
        /// </summary>
        /// <value>The fall speed.</value>
        public float FallSpeed
        {
            get
            {
                return this.fallSpeed;
            }

            set
            {
                this.fallSpeed = value;
                // Before a convex collider exists there is no controller; the value is only cached
                // and is applied when one is created.
                if (this.characterController != null)
                {
                    this.characterController.SetFallSpeed(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the jump speed.
        /// </summary>
        /// <value>The jump speed.</value>
        public float JumpSpeed
        {
            get
            {
                return this.jumpSpeed;
            }

            set
            {
                this.jumpSpeed = value;
                if (this.characterController != null)
                {
                    this.characterController.SetJumpSpeed(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the max slope.
        /// </summary>
        /// <value>The max slope.</value>
        public float MaxSlope
        {
            get
            {
                return this.maxSlope;
            }

            set
            {
                this.maxSlope = value;
                if (this.characterController != null)
                {
                    this.characterController.MaxSlope = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the gravity.
        /// </summary>
        /// <value>The gravity.</value>
        public float Gravity
        {
            get
            {
                return this.gravity;
            }

            set
            {
                this.gravity = value;
                if (this.characterController != null)
                {
                    this.characterController.Gravity = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [on ground].
        /// </summary>
        /// <value><c>true</c> if [on ground]; otherwise, <c>false</c>.</value>
        public bool OnGround { get { return this.characterController != null && this.characterController.OnGround; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="BulletCharacterController3D"/> class.
        /// </summary>
        /// <param name="simulation3D">The simulation where the action belongs.</param>
        /// <param name="ghostBody">The ghost body.</param>
        /// <param name="stepHeight">Step height.</param>
        public BulletCharacterController3D(
            BulletSimulation3D simulation3D,
            BulletGhostBody3D ghostBody,
            float stepHeight) : base(simulation3D)
        {
            this.stepHeight = stepHeight;
            this.ghostBody = ghostBody;
            // Flags the ghost as a character object, which the native library treats differently
            // from plain ghosts during contact handling.
            this.ghostBody.Body.CollisionFlags |= CollisionFlags.CharacterObject;

            // Creates no controller if the ghost has no convex collider yet; the collider-changed
            // handler below creates it later.
            this.InstantiateAction();

            // Removing before adding keeps a single subscription, so one collider change triggers
            // one rebuild only.
            this.ghostBody.OnColliderCollectionChanged -= this.OnColliderCollectionChanged;
            this.ghostBody.OnColliderCollectionChanged += this.OnColliderCollectionChanged;
        }

        /// <summary>
        /// Jump into the air
        /// </summary>
        public void Jump()
        {
            // Movement calls are silently ignored while no controller exists.
            this.characterController?.Jump();
        }

        /// <summary>
        /// Jump into the air with a direction
        /// </summary>
        /// <param name="jumpDirection">Jump direction</param>
        public void Jump(Vector3 jumpDirection)
        {
            this.characterController?.Jump(jumpDirection);
        }

        /// <summary>
        /// Teleports the character to a new position.
        /// </summary>
        /// <param name="newPosition">The new position.</param>
        public void Teleport(Vector3 newPosition)
        {
            this.characterController?.Warp(ref newPosition);
        }

        /// <summary>
        /// Sets the speed vector.
        /// </summary>
        /// <param name="velocity">The velocity.</param>
        public void SetVelocity(Vector3 velocity)
        {
            // The value is passed as the per-step walk direction, not as a velocity integrated
            // over time.
            this.characterController?.SetWalkDirection(velocity);
        }

        /// <summary>
        /// Perform release operations when is no longer needed.
        /// </summary>
        public override void Dispose()
        {
            // Only unsubscribes; the native action stays in the world until the action is
            // destroyed.
            this.ghostBody.OnColliderCollectionChanged -= this.OnColliderCollectionChanged;
        }

        /// <summary>
        /// Instantiates the action.
        /// </summary>
        private void InstantiateAction()
        {
            // The controller needs a convex shape; with no convex collider none is built and the
            // previous field value is kept.
            var convexCollider = this.ghostBody.GetConvexCollider();
            if (convexCollider != null)
            {
                this.characterController = new KinematicCharacterController(
                    this.ghostBody.Body,
                    convexCollider.InternalShape as ConvexShape,
                    this.stepHeight,
                    1);

                // The field is published to the base class so that the base can later remove this
                // action from the world.
                this.action = this.characterController;
                this.Simulation3D.World.AddAction(this.characterController);

                // Routing the cached values through the setters pushes them into the newly created
                // controller.
                this.FallSpeed = this.fallSpeed;
                this.JumpSpeed = this.jumpSpeed;
                this.Gravity = this.gravity;
                this.MaxSlope = this.maxSlope;
            }
        }

        /// <summary>
        /// Refreshes the character.
        /// </summary>
        private void RefreshCharacter()
        {
            // The old action must leave the world before the new one is added, or both would act
            // on the same ghost body.
            this.DestroyAction();
            this.InstantiateAction();
        }

        /// <summary>
        /// Called when [collider collection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnColliderCollectionChanged(object sender, EventArgs e)
        {
            this.RefreshCharacter();
        }
    }
}
