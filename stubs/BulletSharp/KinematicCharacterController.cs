// Stand-in for the BulletSharp binding's KinematicCharacterController that WaveEngine.Bullet
// uses. On each world step it moves its ghost object by the walk direction and by a vertical speed
// that gravity lowers, and it stands on the highest object bounds below it (within the step
// height); no collision solver runs.
using System;
using WaveEngine.Common.Math;

namespace BulletSharp
{
    /// <summary>
    /// Moves a ghost object as a character: walking, jumping and falling.
    /// </summary>
    public class KinematicCharacterController : IAction
    {
        private readonly PairCachingGhostObject ghostObject;
        private readonly ConvexShape convexShape;
        private readonly float stepHeight;
        private readonly Vector3 up;
        private Vector3 walkDirection;
        private float verticalVelocity;
        private float fallSpeed = 55;
        private float jumpSpeed = 10;

        public KinematicCharacterController(PairCachingGhostObject ghostObject, ConvexShape convexShape, float stepHeight, int upAxis)
        {
            this.ghostObject = ghostObject;
            this.convexShape = convexShape;
            this.stepHeight = stepHeight;
            this.up = BM.Set(BM.Zero, Math.Max(0, Math.Min(2, upAxis)), 1);
        }

        /// <summary>
        /// Gets or sets the downward acceleration.
        /// </summary>
        public float Gravity { get; set; } = 29.4f;

        /// <summary>
        /// Gets or sets the steepest slope, in radians, the character can walk up.
        /// </summary>
        public float MaxSlope { get; set; } = (float)(Math.PI / 4);

        /// <summary>
        /// Gets whether the character stood on something after the last step.
        /// </summary>
        public bool OnGround { get; private set; }

        public void SetFallSpeed(float fallSpeed)
        {
            this.fallSpeed = fallSpeed;
        }

        public void SetJumpSpeed(float jumpSpeed)
        {
            this.jumpSpeed = jumpSpeed;
        }

        /// <summary>
        /// Sets the displacement added on every step.
        /// </summary>
        public void SetWalkDirection(Vector3 walkDirection)
        {
            this.walkDirection = walkDirection;
        }

        /// <summary>
        /// Jumps at the jump speed, from the ground only.
        /// </summary>
        public void Jump()
        {
            this.Jump(BM.Zero);
        }

        /// <summary>
        /// Jumps from the ground at the speed of the given vector's length (the jump speed for a
        /// zero vector).
        /// </summary>
        public void Jump(Vector3 v)
        {
            if (!this.OnGround)
            {
                return;
            }

            float length = BM.Length(v);
            this.verticalVelocity = length > 0 ? length : this.jumpSpeed;
            this.OnGround = false;
        }

        /// <summary>
        /// Moves the character to a position and stops its fall.
        /// </summary>
        public void Warp(ref Vector3 origin)
        {
            this.ghostObject.WorldTransform = BM.WithTranslation(this.ghostObject.WorldTransform, origin);
            this.verticalVelocity = 0;
        }

        public void UpdateAction(CollisionWorld collisionWorld, float deltaTimeStep)
        {
            this.verticalVelocity -= this.Gravity * deltaTimeStep;
            this.verticalVelocity = Math.Max(-this.fallSpeed, Math.Min(this.jumpSpeed, this.verticalVelocity));

            Matrix transform = this.ghostObject.WorldTransform;
            Vector3 position = BM.Add(BM.GetTranslation(transform), this.walkDirection);
            position = BM.Add(position, BM.Mul(this.up, this.verticalVelocity * deltaTimeStep));

            // The character's lowest point along the up axis, and the ground below it.
            Vector3 min;
            Vector3 max;
            this.convexShape.GetAabb(BM.WithTranslation(transform, position), out min, out max);
            float bottom = BM.Dot(min, this.up);
            float ground;
            this.OnGround = false;
            if (this.verticalVelocity <= 0 && this.FindGround(collisionWorld, min, max, bottom, out ground) && bottom <= ground)
            {
                position = BM.Add(position, BM.Mul(this.up, ground - bottom));
                this.verticalVelocity = 0;
                this.OnGround = true;
            }

            this.ghostObject.WorldTransform = BM.WithTranslation(transform, position);
        }

        /// <summary>
        /// Highest top (along up) of the other solid objects whose bounds lie under the character
        /// and reach no higher than a step above its bottom.
        /// </summary>
        private bool FindGround(CollisionWorld world, Vector3 min, Vector3 max, float bottom, out float ground)
        {
            ground = float.MinValue;
            bool found = false;
            foreach (CollisionObject other in world.Objects)
            {
                if (other == this.ghostObject || !other.HasContactResponse || other.CollisionShape == null || !other.CollisionShape.HasVolume)
                {
                    continue;
                }

                Vector3 otherMin;
                Vector3 otherMax;
                other.GetAabb(out otherMin, out otherMax);
                bool under = true;
                for (int axis = 0; axis < 3; axis++)
                {
                    if (BM.Get(this.up, axis) == 0 && (BM.Get(otherMax, axis) < BM.Get(min, axis) || BM.Get(otherMin, axis) > BM.Get(max, axis)))
                    {
                        under = false;
                    }
                }

                float top = BM.Dot(otherMax, this.up);
                if (under && top <= bottom + this.stepHeight && BM.Dot(otherMin, this.up) <= bottom && top > ground)
                {
                    ground = top;
                    found = true;
                }
            }

            return found;
        }
    }
}
