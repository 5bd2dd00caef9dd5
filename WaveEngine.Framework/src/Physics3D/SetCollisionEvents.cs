/*
 * Visualizes the collisions of the entity's PhysicBody3D for debugging. Initialize subscribes
 * handlers to the body's begin, update and end collision events, and Dispose removes them. Each
 * handler immediately draws a yellow point at the other body's position and appends lines to a
 * shared list. Begin adds red contact normals, update adds blue ones while the contact persists,
 * and end adds a yellow line along this body's forward axis. Update redraws the whole list every
 * frame and empties it only when Clear is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Set collision events from the rigidbody component to the entity.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class SetCollisionEvents : Behavior, IDisposable
    {
        [RequiredComponent(false)]
        public PhysicBody3D PhysicBody;

        /// <summary>
        /// Created in Initialize; unless Clear is set, lines from every collision event accumulate
        /// and are redrawn on each Update.
        /// </summary>
        private List<Line> contacts;

        /// <summary>
        /// Gets or sets a value indicating whether to clear the lines.
        /// </summary>
        [DataMember]
        public bool Clear { get; set; }

        protected override void DefaultValues()
        {
            base.DefaultValues();

            Clear = false;
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.IsActive = true;           

            this.contacts = new List<Line>();

            this.PhysicBody.BeginCollision += this.RigidBody3D_BeginCollision;
            this.PhysicBody.UpdateCollision += this.RigidBody3D_UpdateCollision;
            this.PhysicBody.EndCollision += this.RigidBody3D_EndCollision;
        }       

        public void Dispose()
        {
            this.PhysicBody.BeginCollision -= this.RigidBody3D_BeginCollision;
            this.PhysicBody.UpdateCollision -= this.RigidBody3D_UpdateCollision;
            this.PhysicBody.EndCollision -= this.RigidBody3D_EndCollision;
        }

        /// <summary>
        /// Event raised when a collision begins.
        /// </summary>
        /// <param name="sender">Sender from event.</param>
        /// <param name="collision">Collision information.</param>
        private void RigidBody3D_BeginCollision(object sender, CollisionInfo3D collision)
        {
            Vector3 othercollider = collision.OtherBody.Transform3D.Position;
            RenderManager.LineBatch3D.DrawPoint(othercollider, 0.2f, Color.Yellow);

            foreach (ContactPoint3D contactPoint in collision.Contacts)
            {
                // Each line starts at the contact point on the other body and ends at that point
                // plus the contact normal.
                this.contacts.Add(new Line(contactPoint.PositionOnOther, contactPoint.PositionOnOther + contactPoint.Normal, Color.Red));
            }
        }

        /// <summary>
        /// Event raised when the collision ends.
        /// </summary>
        /// <param name="sender">Sender from event.</param>
        /// <param name="collision">Collision information.</param>
        private void RigidBody3D_EndCollision(object sender, CollisionInfo3D collision)
        {
            Vector3 othercollider = collision.OtherBody.Transform3D.Position;
            RenderManager.LineBatch3D.DrawPoint(othercollider, 0.2f, Color.Yellow);

            var worldTransform = this.PhysicBody.Transform3D.WorldTransform;
            // Marks where this body was when the contact ended, with a line from its world
            // position along its forward vector.
            this.contacts.Add(new Line(worldTransform.Translation, worldTransform.Translation + worldTransform.Forward, Color.Yellow));
        }

        /// <summary>
        /// Event raised when the collision still exists.
        /// </summary>
        /// <param name="sender">Sender from event.</param>
        /// <param name="collision">Collision information.</param>
        private void RigidBody3D_UpdateCollision(object sender, CollisionInfo3D collision)
        {
            Vector3 othercollider = collision.OtherBody.Transform3D.Position;
            RenderManager.LineBatch3D.DrawPoint(othercollider, 0.2f, Color.Yellow);

            foreach (ContactPoint3D contactPoint in collision.Contacts)
            {
                this.contacts.Add(new Line(contactPoint.PositionOnOther, contactPoint.PositionOnOther + contactPoint.Normal, Color.Blue));
            }
        }

        protected override void Update(TimeSpan gameTime)
        {
            foreach (Line line in this.contacts)
            {
                // A foreach iteration variable is read-only and cannot be passed by ref, so the
                // line is copied to a local first.
                Line lineAux = line;
                RenderManager.LineBatch3D.DrawLine(ref lineAux);
            }

            // Clearing after drawing means that, with Clear on, lines added by events since the
            // last Update are shown for one frame only.
            if (this.Clear)
            {
                this.contacts.Clear();
            }
        }
    }
}
