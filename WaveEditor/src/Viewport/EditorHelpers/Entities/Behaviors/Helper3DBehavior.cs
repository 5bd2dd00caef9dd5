/*
 * Base for 3D manipulator gizmos. Each frame it builds a mouse ray from the active 3D camera, and
 * subclasses use that ray to find which child handle lies under the cursor, highlight it in yellow
 * and derive its free axes from the handle's name. It keeps the gizmo's scale proportional to the
 * camera distance and tracks the Transform3D of each target entity. Static flags are shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using WaveEditor.Viewport.EditorHelpers.Entities.Components;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.Materials;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    public abstract class Helper3DBehavior : Behavior
    {
        /// <summary>
        /// The base transforn3d.
        /// </summary>
        [RequiredComponent]
        protected WaveEngine.Framework.Graphics.Transform3D helperTransform3d;

        /// <summary>
        /// Collider covering the whole gizmo. CheckOver tests it first and looks at the individual
        /// handles only when the ray hits it.
        /// </summary>
        [RequiredComponent]
        protected EditorBoxCollider3D onwerCollider;

        /// <summary>
        /// Ray for the current mouse position
        /// </summary>
        protected Ray ray;

        /// <summary>
        /// The input
        /// </summary>
        protected WaveEngine.Framework.Services.Input input;

        /// <summary>
        /// The current free axis
        /// </summary>
        protected Vector3 currentFreeAxis;

        /// <summary>
        /// Target Entity.
        /// </summary>
        protected List<Entity> targetEntities;

        /// <summary>
        /// Target Entities.
        /// </summary>
        public List<Entity> TargetEntities
        {
            get
            {
                return this.targetEntities;
            }
            set
            {
                // Replacing the list rebuilds TargetEntitiesTransform from scratch. Entities
                // without a Transform3D are skipped, so the indices of the two lists need not line
                // up.
                this.targetEntities = value;
                this.TargetEntitiesTransform.Clear();

                foreach (Entity entity in this.targetEntities)
                {
                    Transform3D transform = entity.FindComponent<Transform3D>(true);

                    if (transform != null)
                    {
                        this.TargetEntitiesTransform.Add(transform);
                    }
                }
            }
        }

        protected List<Transform3D> initialEntitiesTransform; // Initial values of the target entities

        public List<Transform3D> TargetEntitiesTransform;    // Current values of the target entities

        /// <summary>
        /// Static value for local transform configuration.
        /// </summary>
        public static bool IsLocal;

        /// <summary>
        /// Like IsLocal, this flag and SelectionClickFlag are static and hold one value for every
        /// helper instance.
        /// </summary>
        public static bool IsPivot;

        /// <summary>
        /// A zero angle gives the identity rotation (0, 0, 0, 1) whatever the axis, because the
        /// vector part is scaled by sin 0.
        /// </summary>
        public static Quaternion ViewOrientation = Quaternion.CreateFromAxisAngle(Vector3.One, 0);

        public float MinimumUnits = 0F;

        public static bool SelectionClickFlag = false;

        /// <summary>
        /// Times to send position messages.
        /// </summary>
        protected TimeSpan updateMessageTime;
        /// <summary>
        /// Counts down towards the next message; both values start at 100 ms.
        /// </summary>
        protected TimeSpan currentTime;

        /// <summary>
        /// Check the collision with the manipulator
        /// </summary>
        /// <returns>Entity.</returns>
        protected WaveEngine.Framework.Entity CheckOver()
        {
            // The previously highlighted handle gets its original colour back before the new hit
            // test, so a handle stays yellow only while it is still under the ray.
            if (this.selectedEntityMaterial != null)
            {
                this.selectedEntityMaterial.DiffuseColor = this.originalSelectedColor;
            }

            Entity checkOver = null;

            // The whole-gizmo box works as a broad test. When it misses, no handle is checked and
            // null is returned.
            this.collisionResult = this.onwerCollider.Intersects(ref this.ray);
            if (this.collisionResult.HasValue)
            {
                this.bestValue = float.MaxValue;

                EditorBoxCollider3D collider;
                // Among the direct children that have an EditorBoxCollider3D, the one with the
                // smallest hit distance wins; hits at 4.2 and 3.9 select the one at 3.9, and a tie
                // keeps the first one found.
                foreach (Entity entity in this.Owner.ChildEntities)
                {
                    collider = entity.FindComponent<EditorBoxCollider3D>();
                    if (collider != null)
                    {
                        this.collisionResult = collider.Intersects(ref this.ray);

                        if (this.collisionResult.HasValue && this.collisionResult.Value < this.bestValue)
                        {
                            checkOver = entity;
                            this.bestValue = this.collisionResult.Value;
                        }
                    }
                }

                if (checkOver != null)
                {
                    this.Selected(checkOver);
                }
            }

            return checkOver;
        }

        /// <summary>
        /// Highlights the selected entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        protected void Selected(WaveEngine.Framework.Entity entity)
        {
            // Remembers the handle's material and its original diffuse colour so CheckOver can
            // restore them. This relies on the handle having a MaterialComponent whose material is
            // a StandardMaterial.
            this.selectedEntityMaterial = entity.FindComponent<MaterialComponent>(true).Material as StandardMaterial;
            this.originalSelectedColor = this.selectedEntityMaterial.DiffuseColor;
            this.selectedEntityMaterial.DiffuseColor = WaveEngine.Common.Graphics.Color.Yellow;
        }

        /// <summary>
        /// The selected entity material
        /// </summary>
        protected StandardMaterial selectedEntityMaterial;

        /// <summary>
        /// The colllision result.
        /// </summary>
        protected float? collisionResult;

        /// <summary>
        /// The original selected color;
        /// </summary>
        protected WaveEngine.Common.Graphics.Color originalSelectedColor;

        /// <summary>
        /// The best value.
        /// </summary>
        protected float bestValue;

        /// <summary>
        /// The active camera.
        /// </summary>
        protected Camera3D activeCamera;

        /// <summary>
        /// The mouse position
        /// </summary>
        protected Vector2 mousePosition;

        /// <summary>
        /// Every instance gets the same behavior name.
        /// </summary>
        public Helper3DBehavior()
            : base("BaseHelperBehavior")
        {
            // Update time message.
            this.updateMessageTime = TimeSpan.FromMilliseconds(100);
            this.currentTime = this.updateMessageTime;

            this.targetEntities = new List<Entity>();
            this.TargetEntitiesTransform = new List<Transform3D>();
        }

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();

            this.input = WaveServices.Input;
        }

        /// <summary>
        /// Refreshes activeCamera and the ray every frame. CheckOver and UpdateScale read both, so
        /// they reflect the latest Update.
        /// </summary>
        protected override void Update(TimeSpan gameTime)
        {
            this.activeCamera = this.RenderManager.ActiveCamera3D;

            this.mousePosition.X = this.input.MouseState.X;
            this.mousePosition.Y = this.input.MouseState.Y;
            this.activeCamera.CalculateRay(ref this.mousePosition, out this.ray);
        }

        /// <summary>
        /// Update scale of the manipulant.
        /// </summary>
        protected void UpdateScale()
        {
            var distance = Vector3.Distance(this.activeCamera.Position, this.helperTransform3d.Position);
            Vector3 scale = this.helperTransform3d.Scale;
            // Scale grows linearly with distance so the gizmo stays about the same size on screen:
            // at 90 units away the scale is 2 on every axis, and at 22.5 units it is 0.5.
            float factor = distance / 45;

            scale.X = factor;
            scale.Y = factor;
            scale.Z = factor;

            this.helperTransform3d.Scale = scale;
        }

        /// <summary>
        /// Updates the free axis.
        /// </summary>
        /// <param name="selectedEntity">The entity.</param>
        protected void UpdateFreeAxis(Entity selectedEntity)
        {
            // A null entity leaves the previous axis unchanged.
            if (selectedEntity != null)
            {
                this.currentFreeAxis = Vector3.Zero;

                // Axes come from capital letters anywhere in the handle's name; a name containing
                // X and Z gives (1, 0, 1). The match is case-sensitive.
                if (selectedEntity.Name.Contains("X"))
                {
                    this.currentFreeAxis += Vector3.UnitX;
                }

                if (selectedEntity.Name.Contains("Y"))
                {
                    this.currentFreeAxis += Vector3.UnitY;
                }

                if (selectedEntity.Name.Contains("Z"))
                {
                    this.currentFreeAxis += Vector3.UnitZ;
                }
            }
        }

        #region Entity Selected - camera2D.

        /// <summary>
        /// Clears the free axis and rescales. UpdateScale needs activeCamera, which Update sets, so
        /// this relies on at least one Update having run.
        /// </summary>
        public void Reset()
        {
            this.currentFreeAxis = Vector3.Zero;

            // reset scale
            this.UpdateScale();
        }

        #endregion
    }
}
