/*
 * Builds the 3D rotate manipulator on the Helper3D root: a RotateHelper3DBehavior and three tori
 * named X, Y and Z. Each torus uses the shared axis material of its color, has a default box
 * collider and is tagged as an inner helper. The Y ring is left unrotated, while the X and Z rings
 * get a quarter turn around Z and X respectively. DefaultDiameter sets both the root cube's size
 * and each ring's in-plane scale, and the helper starts hidden.
 */
using WaveEditor.Core;
using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Materials;

namespace WaveEditor.Viewport.EditorHelpers.Entities
{
    /// <summary>
    /// Rotate helper 3D.
    /// </summary>
    public class RotateHelper3D : Helper3D
    {
        /// <summary>
        /// Used both as the base cube size and as each ring's X and Z scale.
        /// </summary>
        private const float DefaultDiameter = 10.0f;
        /// <summary>
        /// Tube thickness of every ring; also the X ring's Y scale.
        /// </summary>
        private const float DefaultThin = 0.025f;
        /// <summary>
        /// Segment count passed to each torus mesh.
        /// </summary>
        private const int DefaultTesselation = 25;

        /// <summary>
        /// Initializes a new instance of the <see cref="RotateHelper3D" /> class.
        /// </summary>
        public RotateHelper3D()
            : base("rotateHelper", DefaultDiameter)
        {
            this.entity.AddComponent(new RotateHelper3DBehavior());

            // Red Circle
            var torusXAxis = new Entity("X")
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalOrientation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -1.570796f),
                LocalScale = new Vector3(DefaultDiameter, DefaultThin, DefaultDiameter)
            })
            .AddComponent(new EditorBoxCollider3D())
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.xAxisMaterial
            })
            .AddComponent(new TorusMesh()
            {
                Thickness = DefaultThin,
                Tessellation = DefaultTesselation
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            // X ring: rotated -90 degrees (about -1.570796 radians) around Z, which turns the
            // ring's axis from Y onto X. Its Y scale is 0.025, where the other two rings use 1.
            this.entity.AddChild(torusXAxis);

            // Green Circle
            var torusYAxis = new Entity("Y")
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalScale = new Vector3(DefaultDiameter, 1, DefaultDiameter)
            })
            .AddComponent(new EditorBoxCollider3D())
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.yAxisMaterial
            })
            .AddComponent(new TorusMesh()
            {
                Thickness = DefaultThin,
                Tessellation = DefaultTesselation
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            // Y ring: unrotated, scaled 10 by 1 by 10.
            this.entity.AddChild(torusYAxis);

            // Blue Circle
            var torusZAxis = new Entity("Z")
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalOrientation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, 1.570796f),
                LocalScale = new Vector3(DefaultDiameter, 1, DefaultDiameter)
            })
            .AddComponent(new EditorBoxCollider3D())
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.zAxisMaterial
            })
            .AddComponent(new TorusMesh()
            {
                Thickness = DefaultThin,
                Tessellation = DefaultTesselation
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            // Z ring: rotated +90 degrees around X, which turns the ring's axis from Y onto Z.
            this.entity.AddChild(torusZAxis);
            // Stays hidden until Helper3D.LinkTo shows it for a non-empty target list.
            this.entity.IsVisible = false;
        }
    }
}
