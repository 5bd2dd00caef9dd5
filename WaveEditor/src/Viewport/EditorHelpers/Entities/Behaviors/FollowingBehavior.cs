/*
 * Keeps an owner entity and its helper entity moving together, in both directions.
 * ResolveDependencies finds a transform on each side and records both world matrices. Each Update
 * then compares the current world matrices against those records to see which side changed, and
 * copies position and orientation from the changed side to the other. When the owner is a camera
 * with a Camera2D, scale is copied as well, and a "background" child sprite of the helper is
 * tinted with the camera's background color.
 */
using System.Linq;
using WaveEditor.Core.ViewModels;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    /// <summary>
    /// Keeps the owner's transform and its helper's transform in sync each frame.
    /// </summary>
    public class FollowingBehavior : Behavior
    {
        /// <summary>
        /// The instances
        /// </summary>
        private static int instance;

        /// <summary>
        /// The helper entity
        /// </summary>
        private Entity helper;

        /// <summary>
        /// Each holds the entity's Transform2D when it has one, otherwise its Transform3D; a
        /// Transform2D is stored through the Transform3D type.
        /// </summary>
        private Transform3D myTransform;
        private Transform3D helperTransform;
        private EntityVM.EntityTypes entityType;
        /// <summary>
        /// World matrices seen at the end of the last ResolveDependencies or Update; a difference
        /// from these marks the side that moved.
        /// </summary>
        private Matrix lastMyTransform;
        private Matrix lastHelperTransform;
        private Camera2D myCamera2D;
        private Sprite helperSprite2D;

        /// <summary>
        /// Gets the helper.
        /// </summary>
        /// <value>
        /// The helper.
        /// </value>
        public Entity Helper => this.helper;

        /// <summary>
        /// Initializes a new instance of the <see cref="FollowingBehavior"/> class.
        /// </summary>
        public FollowingBehavior(Entity helper) : base("followingBehavior" + (instance++), FamilyType.Math)
        {
            this.helper = helper;
        }

        /// <summary>
        /// Resolves the dependences.
        /// </summary>
        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();

            this.entityType = EntityVM.GetEntityType(this.Owner);
            // The Camera2D lookup runs only for camera-type owners, and the sprite lookup only
            // when the helper has at least one child.
            if (this.entityType == EntityVM.EntityTypes.Camera)
            {
                this.myCamera2D = this.Owner.FindComponent<Camera2D>(true);
                if (this.myCamera2D != null)
                {
                    if (this.helper != null && this.helper.ChildEntities.Count() > 0)
                    {
                        var entity = this.helper.FindChild("background", false);
                        this.helperSprite2D = entity.FindComponent<Sprite>(true);
                    }
                }
            }

            Transform2D transform2d = this.Owner.FindComponent<Transform2D>(true);
            if (transform2d != null)
            {
                this.myTransform = transform2d;
            }
            else
            {
                Transform3D transform3d = this.Owner.FindComponent<Transform3D>(true);
                if (transform3d != null)
                {
                    this.myTransform = transform3d;
                }
            }

            transform2d = this.helper.FindComponent<Transform2D>(true);
            if (transform2d != null)
            {
                this.helperTransform = transform2d;
            }
            else
            {
                Transform3D transform3d = this.helper.FindComponent<Transform3D>(true);
                if (transform3d != null)
                {
                    this.helperTransform = transform3d;
                }
            }

            // Seeding the baselines here keeps the first Update from reading the starting poses as
            // an edit.
            this.lastMyTransform = this.myTransform.WorldTransform;
            this.lastHelperTransform = this.helperTransform.WorldTransform;
        }

        /// <summary>
        /// Update the Behaviour
        /// </summary>
        /// <param name="gameTime">The frame game time.</param>
        protected override void Update(System.TimeSpan gameTime)
        {
            // The helper is checked first, so if both sides moved in the same frame the helper's
            // pose wins and the owner's change is overwritten.
            if (this.helperTransform.WorldTransform != this.lastHelperTransform)
            {
                this.myTransform.Position = this.helperTransform.Position;
                this.myTransform.Orientation = this.helperTransform.Orientation;

                // Scale is copied only for a camera owner with a Camera2D, so a camera helper's
                // zoom follows it while other entities keep their own scale.
                if (this.myCamera2D != null)
                {
                    // Sync the container camera zoom with its helper.
                    this.myTransform.Scale = this.helperTransform.Scale;
                }
            }
            else
            if (this.myTransform.WorldTransform != this.lastMyTransform)
            {
                this.helperTransform.Position = this.myTransform.Position;
                this.helperTransform.Orientation = this.myTransform.Orientation;

                if (this.myCamera2D != null)
                {
                    // Sync the container camera zoom with its helper.
                    this.helperTransform.Scale = this.myTransform.Scale;
                }
            }

            // Both baselines are refreshed after any copy, so the values just written are not read
            // back as a new edit next frame.
            this.lastMyTransform = this.myTransform.WorldTransform;
            this.lastHelperTransform = this.helperTransform.WorldTransform;

            // The tint is written only when it differs from the camera's background color, which
            // also puts the background child at draw order 0.
            if (this.myCamera2D != null && this.helperSprite2D != null &&
                this.helperSprite2D.TintColor != this.myCamera2D.BackgroundColor)
            {
                var sprite = this.helper.FindChild("background", false).FindComponent<Transform2D>(true);
                sprite.LocalDrawOrder = 0;
                this.helperSprite2D.TintColor = this.myCamera2D.BackgroundColor;
            }
        }
    }
}
