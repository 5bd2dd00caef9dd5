/*
 * Draws a point at its transform's position, green when the position lies inside the parent
 * entity's physics shape and red otherwise. The test runs when the position changes. With
 * ShapeIndex below zero it asks the parent's PhysicBody3D; otherwise it asks the parent's
 * Collider3D at that index. If no parent, body or matching collider is found, the previous color
 * is kept.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics3D
{
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class TestPointComponent : Drawable3D, IDisposable
    {
        [RequiredComponent]
        public Transform3D Transform;

        private Color color;

        [DataMember]
        public int ShapeIndex { get; set; }

        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.color = Color.Red;
            // A negative index selects the whole-body test, and an index of zero or more picks one
            // of the parent's colliders.
            this.ShapeIndex = -1;
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Subscribed here and removed in DeleteDependencies, so the test follows position
            // changes between the two. The color stays red until the first change.
            this.Transform.PositionChanged += this.Transform_PositionChanged;
        }

        protected internal override void DeleteDependencies()
        {
            base.DeleteDependencies();
            this.Transform.PositionChanged -= this.Transform_PositionChanged;
        }

        protected internal override void Dispose(bool disposing)
        {
        }

        private void Transform_PositionChanged(object sender, EventArgs e)
        {
            this.TestInside();
        }

        private void TestInside()
        {
            if (this.ShapeIndex < 0)
            {
                PhysicBody3D physicBody = null;
                var entity = this.Owner.Parent;
                if (entity != null)
                {
                    physicBody = entity.FindComponent<PhysicBody3D>(false);
                }

                if (physicBody != null)
                {
                    var p = this.Transform.Position;
                    var test = physicBody.PointTest(p);
                    this.color = test ? Color.Green : Color.Red;
                }
            }
            else
            {
                Collider3D[] colliders = null;
                var entity = this.Owner.Parent;
                if (entity != null)
                {
                    // Collider order is whatever FindComponents returns, and ShapeIndex counts
                    // into that order.
                    colliders = entity.FindComponents<Collider3D>(false).ToArray();
                }

                // Only the upper bound is checked, since this branch runs for ShapeIndex 0 or
                // more. For example, index 2 with two colliders skips the test and keeps the old
                // color.
                if ((colliders != null) && (this.ShapeIndex < colliders.Length))
                {
                    var collider = colliders[this.ShapeIndex];
                    var p = this.Transform.Position;
                    var test = collider.PointTest(p);
                    this.color = test ? Color.Green : Color.Red;
                }
            }
        }

        public override void Draw(TimeSpan gameTime)
        {
            this.RenderManager.LineBatch3D.DrawPoint(this.Transform.Position, 0.3f, this.color);
        }
    }
}
