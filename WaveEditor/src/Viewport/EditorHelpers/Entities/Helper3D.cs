/*
 * Provides the shared base for 3D manipulators: a helper-tagged root entity with a Transform3D, a
 * box collider and a half-transparent white cube. Three static axis materials (red, green and
 * blue) are shared by every derived helper. LinkTo places the root at the last target's position
 * or at the centroid of all target transforms, depending on Helper3DBehavior.IsPivot. It orients
 * the root to the last target or to the view, depending on IsLocal. It then resets the attached
 * Helper3DBehavior, gives it the target list, and calls OnSelect on the last target's
 * SelectBehavior if there is one.
 */
using System.Collections.Generic;
using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Materials;

namespace WaveEditor.Viewport.EditorHelpers.Entities
{
    using WaveEditor.Viewport.EditorHelpers.Utils;

    /// <summary>
    /// Helper 3D base.
    /// </summary>
    public abstract class Helper3D : BaseHelper
    {
        /// <summary>
        /// Static, so one instance of each axis material is shared by all helpers; a color set on
        /// it shows on every helper using it.
        /// </summary>
        protected static StandardMaterial xAxisMaterial;
        protected static StandardMaterial yAxisMaterial;
        protected static StandardMaterial zAxisMaterial;

        public override bool Visible
        {
            get
            {
                return this.entity.IsVisible;
            }

            set
            {
                this.entity.IsVisible = value;

                // Showing the helper restores the shared axis materials to their base colors,
                // replacing any color assigned to them since.
                if (this.entity.IsVisible)
                {
                    Helper3D.xAxisMaterial.DiffuseColor = Color.Red;
                    Helper3D.yAxisMaterial.DiffuseColor = Color.Green;
                    Helper3D.zAxisMaterial.DiffuseColor = Color.Blue;
                }
            }
        }

        /// <summary>
        /// Initializes static members of the <see cref="Helper3D" /> class.
        /// </summary>
        static Helper3D()
        {
            var ambientColor = Color.Gray;
            // Lighting is off for all three materials, so the axes keep a flat color whatever the
            // scene lights are.
            var lightingEnabled = false;

            Helper3D.xAxisMaterial = new StandardMaterial(Color.Red, DefaultEditorLayers.Helper3D)
            {
                LightingEnabled = lightingEnabled,
                AmbientColor = ambientColor
            };

            Helper3D.zAxisMaterial = new StandardMaterial(Color.Blue, DefaultEditorLayers.Helper3D)
            {
                LightingEnabled = lightingEnabled,
                AmbientColor = ambientColor
            };

            Helper3D.yAxisMaterial = new StandardMaterial(Color.Green, DefaultEditorLayers.Helper3D)
            {
                LightingEnabled = lightingEnabled,
                AmbientColor = ambientColor
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Helper3D" /> class.
        /// </summary>
        public Helper3D(string name, float boxSize)
        {
            // Derived constructors add their own behavior and child parts to this entity; boxSize
            // sets the cube's size.
            this.entity = new Entity(name)
            {
                Tag = EditorScene.HelperTag
            }
            .AddComponent(new Transform3D())
            .AddComponent(new EditorBoxCollider3D())
            .AddComponent(new MaterialComponent()
            {
                Material = new StandardMaterial(Color.White, DefaultEditorLayers.Helper3D)
                {
                    Alpha = 0.5f
                }
            })
            .AddComponent(new CubeMesh()
            {
                Size = boxSize
            });
        }

        public override void LinkTo(List<Entity> targets)
        {
            // Null or empty input returns without changing visibility, placement or the behavior's
            // targets.
            if (targets == null || targets.Count == 0)
            {
                return;
            }

            this.Visible = true;

            var transforms = new List<Transform3D>();
            foreach (var entity in targets)
            {
                // Targets without a Transform3D are left out of placement but are still passed to
                // the behavior below.
                var transform = entity.FindComponent<Transform3D>();
                if (transform != null)
                {
                    transforms.Add(transform);
                }
            }

            var helperTransform = this.entity.FindComponent<Transform3D>();
            if (transforms.Count > 0)
            {
                // With targets A then B and IsPivot true, the helper sits at B's position;
                // otherwise it sits at the centroid of both.
                var lastTransform = transforms[transforms.Count - 1];

                if (Helper3DBehavior.IsPivot)
                {
                    helperTransform.LocalPosition = lastTransform.Position;
                }
                else
                {
                    var centroid = Helpers.Centroid(transforms);
                    helperTransform.LocalPosition = centroid;
                }

                helperTransform.LocalOrientation = Helper3DBehavior.IsLocal ? lastTransform.Orientation : Helper3DBehavior.ViewOrientation;
            }

            var helperBehavior = this.entity.FindComponent<Helper3DBehavior>(false);
            if (helperBehavior != null)
            {
                // Reset runs before the new targets are assigned.
                helperBehavior.Reset();
                helperBehavior.TargetEntities = targets;
            }

            // Only the last target in the list is told it was selected.
            var entitySelect = targets[targets.Count - 1].FindComponent<SelectBehavior>(false);
            if (entitySelect != null)
            {
                entitySelect.OnSelect();
            }
        }
    }
}
