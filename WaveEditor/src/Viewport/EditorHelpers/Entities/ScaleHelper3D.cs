/*
 * Builds the scale gizmo as a tree of child entities under the entity from Helper3D, with a
 * ScaleHelper3DBehavior on that root. A half-transparent light-gray cube sits at the centre. Each
 * axis gets a thin cylinder plus a small cube at its end, both using the shared per-axis material
 * from Helper3D. Colliders sit on the central cube and the three cylinders; the end cubes have
 * none. Every child carries EditorScene.InnerHelperTag, and the whole helper is hidden once
 * construction finishes.
 */
using WaveEditor.Viewport.EditorHelpers.Entities;
using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics3D;
using WaveEditor.Core.Helpers;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Materials;

namespace WaveEditor.Viewport.EditorHelpers.Entities
{
    public class ScaleHelper3D : Helper3D
    {
        #region Fields
        /// <summary>
        /// Distance from the centre to each end cube. These statics are read only in the
        /// constructor, so changing them affects only helpers built afterwards.
        /// </summary>
        public static float DefaultOffset = 5.5f;
        /// <summary>
        /// Diameter of the axis cylinders.
        /// </summary>
        public static float DefaultThin = 0.1f;
        /// <summary>
        /// Edge size of each end cube; it is doubled for the central cube's scale.
        /// </summary>
        public static float CubeAxisScale = 0.8f;
        #endregion

        #region Constructor
        /// <summary>
        /// All three axes are laid out the same way: the end cube is centred at 5.5 along the axis,
        /// and the cylinder is centred halfway, at 2.75, and stretched along its local Y by 5.5 -
        /// 0.8 = 4.7.
        /// </summary>
        public ScaleHelper3D() : base("scaleHelper", 12f)
        {
            // Add a behavior for scale
            this.entity.AddComponent(new ScaleHelper3DBehavior());

            // xyz cube
            var cubeXYZ = new Entity("XYZ")
            {
                Tag = EditorScene.InnerHelperTag,
            }
            .AddComponent(new Transform3D()
            {
                LocalScale = new Vector3(CubeAxisScale * 2),
            })
            .AddComponent(new EditorBoxCollider3D()
            {
                Size = new Vector3(2),
            })
            .AddComponent(new MaterialComponent()
            {
                Material = new StandardMaterial(Color.LightGray, DefaultEditorLayers.Helper3D)
                {
                    LightingEnabled = false,
                    Alpha = 0.5f,
                },
            })
            .AddComponent(new CubeMesh())
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false,
            });

            // Central cube: LocalScale 0.8 * 2 = 1.6 on every axis, unlit, alpha 0.5, and the only
            // cube part with a collider.
            this.entity.AddChild(cubeXYZ);

            // X part

            // We calculate the new scale for the X and Y axis, this is the real values the the helper needs
            float secondaryAxisOffset = DefaultOffset - CubeAxisScale;

            // AxisX cube
            var axisXCubeEntity = new Entity("cubeX")
            {
                Tag = EditorScene.InnerHelperTag,
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3(DefaultOffset, 0, 0),
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.xAxisMaterial,
            })
            .AddComponent(new CubeMesh()
            {
                Size = CubeAxisScale
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            // The end cube and the cylinder of an axis share one static material instance from
            // Helper3D, so changing it recolours both.
            this.entity.AddChild(axisXCubeEntity);

            // Axis X
            var axisXEntity = new Entity("X")
            {
                Tag = EditorScene.InnerHelperTag,
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3(DefaultOffset / 2, 0, 0),
                // Needed to point in the X axis
                LocalOrientation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -MathHelper.PiOver2),
                // Scale in X, to avoid colliding with other cubes
                LocalScale = new Vector3(1, secondaryAxisOffset, 1),
            })
            .AddComponent(new EditorBoxCollider3D()
            {
                Size = new Vector3(20f, 1f, 20f),
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.xAxisMaterial,
            })
            .AddComponent(new CylinderMesh()
            {
                Diameter = DefaultThin,
                Tessellation = 3,
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false,
            });

            // The X cylinder is turned -90 degrees about Z, which carries its local +Y onto world
            // +X, so the 4.7 stretch runs along X; all cylinders use tessellation 3, giving a
            // triangular cross-section.
            this.entity.AddChild(axisXEntity);

            // Y part

            // AxisY cube
            var axisYCubeEntity = new Entity("cubeY")
            {
                Tag = EditorScene.InnerHelperTag,
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3(0, DefaultOffset, 0),
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.yAxisMaterial,
            })
            .AddComponent(new CubeMesh()
            {
                Size = CubeAxisScale
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            this.entity.AddChild(axisYCubeEntity);

            // Axis Y
            var axisYEntity = new Entity("Y")
            {
                Tag = EditorScene.InnerHelperTag,
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3(0, DefaultOffset / 2, 0),
                // Scale in X, to avoid colliding with other cubes
                LocalScale = new Vector3(1, secondaryAxisOffset, 1),
            })
            .AddComponent(new EditorBoxCollider3D()
            {
                Size = new Vector3(20f, 1f, 20f),
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.yAxisMaterial,
            })
            .AddComponent(new CylinderMesh()
            {
                Diameter = DefaultThin,
                Tessellation = 3
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            // The Y cylinder needs no rotation because its local Y already lies along Y, which is
            // why one LocalScale serves all three axes.
            this.entity.AddChild(axisYEntity);

            // Z part

            // AxisZ cube
            var axisZCubeEntity = new Entity("cubeZ")
            {
                Tag = EditorScene.InnerHelperTag,
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3(0, 0, DefaultOffset),
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.zAxisMaterial,
            })
            .AddComponent(new CubeMesh()
            {
                Size = CubeAxisScale
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            this.entity.AddChild(axisZCubeEntity);

            // Axis Z
            var axisZEntity = new Entity("Z")
            {
                Tag = EditorScene.InnerHelperTag,
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3(0, 0, DefaultOffset / 2),
                LocalOrientation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.PiOver2),

                // Scale in X, to avoid colliding with other cubes
                LocalScale = new Vector3(1, secondaryAxisOffset, 1),
            })
            .AddComponent(new EditorBoxCollider3D()
            {
                Size = new Vector3(20f, 1f, 20f),
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.zAxisMaterial,
            })
            .AddComponent(new CylinderMesh()
            {
                Diameter = DefaultThin,
                Tessellation = 3,
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false,
            });

            // The Z cylinder is turned +90 degrees about X, which carries local +Y onto +Z.
            this.entity.AddChild(axisZEntity);

            // The helper starts hidden; nothing in this constructor makes it visible again.
            this.entity.IsVisible = false;
        }
        #endregion
    }
}
