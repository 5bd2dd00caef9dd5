/*
 * Draws the contacts of the owner's PhysicBody3D every update through the render manager's 3D line
 * batch. After the scene starts, a non-empty PairPath is resolved to another entity's
 * PhysicBody3D. If one is found, Update tests only that pair; otherwise it tests the body against
 * everything it touches. Each touched body's position is marked with a yellow point, and each
 * contact adds a blue line to a list that is redrawn every frame.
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
    /// Draws the contacts found by a physic body
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class ContactTestBehavior : Behavior, IDisposable
    {
        /// <summary>
        /// When true, the stored contact lines are dropped after drawing. When false they
        /// accumulate, so lines from earlier frames keep being drawn.
        /// </summary>
        [DataMember]
        public bool Clear { get; set; }

        [RequiredComponent(false)]
        public WaveEngine.Framework.Physics3D.PhysicBody3D PhysicBody;

        [RequiredComponent(false)]
        public Collider3D collider;

        [DataMember]
        [RenderPropertyAsEntity(new string[] { "WaveEngine.Framework.Physics3D.PhysicBody3D" })]
        public string PairPath { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            this.IsActive = true;
            this.contacts = new List<Line>();
            this.collisionList = new List<CollisionInfo3D>();
            // The pair path is resolved when the scene starts rather than here, so the lookup runs
            // against the started scene.
            this.Owner.Scene.Started += this.Scene_Started;
        }

        private void Scene_Started(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.PairPath))
            {
                this.pairEntity = this.Owner.Find(this.PairPath).FindComponent<PhysicBody3D>(false);
            }
        }

        private List<Line> contacts = null;
        private List<CollisionInfo3D> collisionList = null;
        private PhysicBody3D pairEntity = null;
        
        public void Dispose()
        {
        }

        protected override void Update(TimeSpan gameTime)
        {
            // Reused every frame and emptied first, so only this frame's results produce yellow
            // points and new lines.
            this.collisionList.Clear();
            if (this.pairEntity == null)
            {
                this.PhysicBody.ContactTest(this.collisionList);
            }
            else
            {
                // A null result means the pair is not in contact, which leaves the list empty for
                // this frame.
                var collInfo = this.PhysicBody.ContactPairTest(this.pairEntity);
                if (collInfo != null)
                {
                    this.collisionList.Add(collInfo);
                }
            }
            
            var matrix = this.PhysicBody.Transform3D.WorldTransform;

            foreach (var col in this.collisionList)
            {
                var p = col.OtherBody.Transform3D.Position;
                this.RenderManager.LineBatch3D.DrawPoint(p, 0.2f, Color.Yellow);

                foreach (var coll in col.Contacts)
                {
                    // The line runs from the contact point on the other body to that point plus
                    // the normal, so its length equals the normal's length.
                    this.contacts.Add(new Line(coll.PositionOnOther, coll.PositionOnOther + coll.Normal, Color.Blue));
                }
            }

            foreach (var coll in this.contacts)
            {
                // Copied to a local because DrawLine takes a ref argument, and a foreach iteration
                // variable cannot be passed by ref.
                var collT = coll;
                this.RenderManager.LineBatch3D.DrawLine(ref collT);
            }

            if (this.Clear)
            {
                this.contacts.Clear();
            }
        }
    }
}
