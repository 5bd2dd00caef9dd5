/*
 * Builds a 2D manipulator entity from eight child handle dots set on a square around a centred
 * Transform2D. The entity also gets a drawable and one behavior, chosen by the helper type (move,
 * rotate or scale). LinkTo attaches the helper to the first target entity, subscribes to that
 * target's Transform2D RectangleChanged event and asks the behavior to refresh its manipulator.
 * Every later LinkTo first unsubscribes from whatever was linked before. The same dots array is
 * handed to both the drawable and the behavior, so they work with the same handles. Mouse hit
 * testing is passed straight to the behavior.
 */
using System.Collections.Generic;
using WaveEditor.Core;
using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;
using WaveEditor.Viewport.EditorHelpers.Entities.Drawables;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;

namespace WaveEditor.Viewport.EditorHelpers.Entities
{
    using WaveEngine.Framework.Graphics;
    using System;

    /// <summary>
    /// Helper 2D base.
    /// </summary>
    public class Helper2D : BaseHelper
    {
        /// <summary>
        /// Handle dots indexed by the DotPosition values; created once in the constructor and
        /// shared with the drawable and the behavior.
        /// </summary>
        private Dot[] dots;
        private Helper2DBehavior behavior;
        private Transform2D transform2D;
        /// <summary>
        /// Transforms whose RectangleChanged event this helper is subscribed to, kept so Clear can
        /// unsubscribe exactly those.
        /// </summary>
        private List<Transform2D> linkedTransforms;

        /// <summary>
        /// Values index into dots; the first eight match the handles created in the constructor.
        /// </summary>
        public enum DotPosition
        {
            LeftUpCorner,
            RightUpCorner,
            LeftDownCorner,
            RightDownCorner,
            UpMiddle,
            RightMiddle,
            DownMiddle,
            LeftMiddle,
            Pivot
        }

        public enum Helper2DTypes
        {
            Move,
            Rotate,
            Scale
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Helper2D" /> class.
        /// </summary>
        public Helper2D(Helper2DTypes type)
        {
            this.dots = new Dot[8];

            // Half the side of the handle square: corners sit at plus or minus size on both axes
            // and midpoints at zero on one, e.g. RightUpCorner at (80, -80) and LeftMiddle at
            // (-80, 0).
            var size = 80.0f;

            var leftUpDot = new Dot(new Vector2(-size, -size));
            this.dots[(int)DotPosition.LeftUpCorner] = leftUpDot;

            var rightUpDot = new Dot(new Vector2(size, -size));
            this.dots[(int)DotPosition.RightUpCorner] = rightUpDot;

            var leftDownDot = new Dot(new Vector2(-size, size));
            this.dots[(int)DotPosition.LeftDownCorner] = leftDownDot;

            var rightDownDot = new Dot(new Vector2(size, size));
            this.dots[(int)DotPosition.RightDownCorner] = rightDownDot;

            var upMiddleDot = new Dot(new Vector2(0, -size));
            this.dots[(int)DotPosition.UpMiddle] = upMiddleDot;

            var rightMiddleDot = new Dot(new Vector2(size, 0));
            this.dots[(int)DotPosition.RightMiddle] = rightMiddleDot;

            var downMiddleDot = new Dot(new Vector2(0, size));
            this.dots[(int)DotPosition.DownMiddle] = downMiddleDot;

            var leftMiddleDot = new Dot(new Vector2(-size, 0));
            this.dots[(int)DotPosition.LeftMiddle] = leftMiddleDot;

            this.entity = new Entity()
            {
                Tag = EditorScene.HelperTag
            }
            .AddComponent(new Transform2D()
            {
                Origin = Vector2.Center
            })
            .AddComponent(new Helper2DDrawable(dots));

            // Each behavior receives the dots array by reference, so it works on the same handles
            // the drawable draws.
            switch (type)
            {
                case Helper2DTypes.Move:
                    this.entity.AddComponent(new MoveHelper2DBehavior(ref this.dots));
                    break;

                case Helper2DTypes.Rotate:
                    this.entity.AddComponent(new RotateHelper2DBehavior(ref this.dots));
                    break;

                case Helper2DTypes.Scale:
                    this.entity.AddComponent(new ScaleHelper2DBehavior(ref this.dots));
                    break;
            }

            // The dots' entities become children of the helper entity, so they move with it.
            this.entity.AddChild(leftUpDot.Entity);
            this.entity.AddChild(rightUpDot.Entity);
            this.entity.AddChild(leftDownDot.Entity);
            this.entity.AddChild(rightDownDot.Entity);
            this.entity.AddChild(upMiddleDot.Entity);
            this.entity.AddChild(rightMiddleDot.Entity);
            this.entity.AddChild(downMiddleDot.Entity);
            this.entity.AddChild(leftMiddleDot.Entity);

            this.transform2D = this.entity.FindComponent<Transform2D>();
            // The behavior is looked up as Helper2DBehavior, so LinkTo, OnRectangleChanged and
            // CheckMouseCollision can use it whichever of the three kinds was added.
            this.behavior = this.entity.FindComponent<Helper2DBehavior>(false);
            // Starts hidden; LinkTo shows it once a target is given.
            this.entity.IsVisible = false;

            this.linkedTransforms = new List<Transform2D>();
        }

        /// <summary>
        /// Links the specified targets.
        /// </summary>
        /// <param name="targets">The targets.</param>
        public override void LinkTo(List<Entity> targets)
        {
            // Clear runs before the empty check, so a null or empty list still detaches from the
            // previous target but leaves visibility as it was.
            Clear();

            if (targets == null || targets.Count == 0)
            {
                return;
            }
            
            this.IsVisible = true;
            // Only the first target is manipulated; any further entries are ignored.
            this.behavior.TargetEntity = targets[0];

            var targetTransform = this.behavior.TargetEntity.FindComponent<Transform2D>();
            if (targetTransform != null)
            {
                // Removing before adding keeps a single subscription even if this transform was
                // already hooked.
                targetTransform.RectangleChanged -= this.OnRectangleChanged;
                targetTransform.RectangleChanged += this.OnRectangleChanged;

                this.linkedTransforms.Add(targetTransform);
            }

            // Runs whether or not the target has a Transform2D, so the handles are refreshed
            // straight away.
            this.behavior.UpdateManipulator();
        }

        private void Clear()
        {
            foreach (Transform2D transform in this.linkedTransforms)
            {
                transform.RectangleChanged -= this.OnRectangleChanged;
            }

            this.linkedTransforms.Clear();
        }

        /// <summary>
        /// Called when the rectangle is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnRectangleChanged(object sender, EventArgs e)
        {
            // Keeps the handles in step with the target when its rectangle changes from elsewhere.
            this.behavior.UpdateManipulator();
        }

        public bool CheckMouseCollision(Vector2 worldLocation)
        {
            // worldLocation is a by-value copy, so passing it by ref cannot change the caller's
            // vector.
            return this.behavior.CheckMouseCollision(ref worldLocation);
        }
    }
}
