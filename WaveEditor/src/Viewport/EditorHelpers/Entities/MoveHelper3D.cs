/*
 * Builds the 3D move manipulator on top of the Helper3D root: a MoveHelper3DBehavior plus, for
 * each axis, a cone tip and a thin cylinder shaft that use the shared axis material of that color.
 * It also adds three small half-transparent squares for the XY, XZ and YZ planes. The Y parts are
 * left unrotated, while the X and Z parts get quarter-turn quaternions that carry local +Y onto +X
 * or +Z. Shafts and planes are named X, Y, Z, XY, XZ and YZ and carry colliders; the cones have
 * neither a name nor a collider. Every part is tagged as an inner helper, and the whole helper
 * starts hidden.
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
    using WaveEditor.Core.Helpers;

    /// <summary>
    /// Move helper 3D.
    /// </summary>
    public class MoveHelper3D : Helper3D
    {
        /// <summary>
        /// The default offset.
        /// </summary>
        private const int DefaultOffset = 5;

        /// <summary>
        /// The default thin.
        /// </summary>
        private const float DefaultThin = 0.1f;

        /// <summary>
        /// The size of the default plane.
        /// </summary>
        private const float DefaultPlaneSize = 1.5f;

        /// <summary>
        /// The default cone height.
        /// </summary>
        private const float DefaultConeHeight = 1.5f;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveHelper3D" /> class.
        /// </summary>
        public MoveHelper3D()
            : base("moveHelper", DefaultOffset * 2)
        {
            // The base constructor received DefaultOffset * 2, so the root cube is 10 units in
            // size, twice the distance of each cone tip from the origin.
            this.entity.AddComponent(new MoveHelper3DBehavior());
            // Length of each shaft. It differs from DefaultConeHeight (1.5), which scales the
            // cones along Y and offsets the shafts, so each shaft centre lies at 1.5 + 2.75 / 2 =
            // 2.875.
            var coneHeight = 2.75f;

            #region X Axis

            // Red cone
            var puntaRoja = new Entity()
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalScale = new Vector3(0.8f, DefaultConeHeight, 0.8f),
                LocalPosition = new Vector3(DefaultOffset, 0f, 0f),
                LocalOrientation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -1.570796f)
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.xAxisMaterial
            })
            .AddComponent(new ConeMesh())            
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            // Red tip: a cone scaled 0.8 by 1.5 by 0.8, placed 5 units along X and rotated -90
            // degrees (about -1.570796 radians) around Z, which turns local +Y onto +X.
            this.entity.AddChild(puntaRoja);

            // X shaft: centred at 2.875 on X with the same quarter turn as its cone, a three-sided
            // cylinder 0.1 across. Its collider gets an explicit 20 by 1 by 20 local size, while
            // the plane colliders keep their default.
            var xAxis = new Entity("X")
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3((DefaultConeHeight + coneHeight / 2f), 0f, 0f),
                LocalOrientation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -1.570796f)
            })
            .AddComponent(new EditorBoxCollider3D()
            {
                Size = new Vector3(20f, 1f, 20f)
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.xAxisMaterial
            })
            .AddComponent(new CylinderMesh()
            {
                Height = coneHeight,
                Diameter = MoveHelper3D.DefaultThin,
                Tessellation = 3
            })
            .AddComponent(new MeshRenderer()
            { 
                DebugBoundingbox = false
            });

            this.entity.AddChild(xAxis);

            #endregion

            #region Y Axis
            // Green cone
            var puntaVerde = new Entity()
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalScale = new Vector3(0.8f, DefaultConeHeight, 0.8f),
                LocalPosition = new Vector3(0f, DefaultOffset, 0f)
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.yAxisMaterial
            })
            .AddComponent(new ConeMesh())
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            // Green tip: no rotation is needed; it sits 5 units up Y with the same scale as the
            // other cones.
            this.entity.AddChild(puntaVerde);


            // Y shaft: same dimensions and collider as the X shaft, unrotated and centred at 2.875
            // on Y.
            var yAxis = new Entity("Y")
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3(0f, (DefaultConeHeight + coneHeight / 2f), 0f)
            })
            .AddComponent(new EditorBoxCollider3D()
            {
                Size = new Vector3(20f, 1f, 20f)
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.yAxisMaterial
            })
            .AddComponent(new CylinderMesh()
            {
                Height = coneHeight,
                Diameter = MoveHelper3D.DefaultThin,
                Tessellation = 3
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            this.entity.AddChild(yAxis);
            #endregion

            #region Z Axis

            // Blue cone
            var puntaAzul = new Entity()
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalScale = new Vector3(0.8f, DefaultConeHeight, 0.8f),
                LocalPosition = new Vector3(0f, 0f, DefaultOffset),
                LocalOrientation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, 1.570796f)
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.zAxisMaterial
            })
            .AddComponent(new ConeMesh())            
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            // Blue tip: rotated +90 degrees around X, which carries local +Y onto +Z, and placed 5
            // units along Z.
            this.entity.AddChild(puntaAzul);

            // Z shaft: same quarter turn as its cone, centred on Z at 2.875. coneHeight / 2
            // divides a float by an int, which still yields 1.375.
            var zAxis = new Entity("Z")
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3(0f, 0f, (DefaultConeHeight + coneHeight / 2)),
                LocalOrientation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, 1.570796f)
            })
            .AddComponent(new EditorBoxCollider3D()
            {
                Size = new Vector3(20f, 1f, 20f)
            })
            .AddComponent(new MaterialComponent()
            {
                Material = Helper3D.zAxisMaterial
            })
            .AddComponent(new CylinderMesh()
            {
                Height = coneHeight,
                Diameter = MoveHelper3D.DefaultThin,
                Tessellation = 3
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            this.entity.AddChild(zAxis);

            #endregion

            #region XY Helper
            // Red Helper
            var helperXY = new Entity("XY")
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3(DefaultPlaneSize / 2f, DefaultPlaneSize / 2f, 0f)
            })

            .AddComponent(new EditorBoxCollider3D())
            .AddComponent(new MaterialComponent()
            {
                Material = new StandardMaterial(Color.Red, DefaultEditorLayers.Helper3D)
                {
                    LightingEnabled = false,
                    Alpha = 0.5f
                }
            })
            .AddComponent(new PlaneMesh()
            {
                Normal = Vector3.UnitZ,
                TwoSides = true,
                Width = DefaultPlaneSize,
                Height = DefaultPlaneSize
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            // XY square: centred at (0.75, 0.75, 0), half of DefaultPlaneSize on each in-plane
            // axis, with its normal along Z. It gets its own new material rather than a shared
            // axis material, so the Helper3D Visible setter never recolors it.
            this.entity.AddChild(helperXY);
            #endregion

            #region XZ Helper
            // Green Helper
            var helperXZ = new Entity("XZ")
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3(DefaultPlaneSize / 2f, 0f, DefaultPlaneSize / 2f)
            })

            .AddComponent(new EditorBoxCollider3D())
            .AddComponent(new MaterialComponent()
            {
                Material = new StandardMaterial(Color.Green, DefaultEditorLayers.Helper3D)
                {
                    LightingEnabled = false,
                    Alpha = 0.5f
                }
            })
            .AddComponent(new PlaneMesh()
            {
                Normal = Vector3.UnitY,
                TwoSides = true,
                Width = DefaultPlaneSize,
                Height = DefaultPlaneSize
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            // XZ square: centre (0.75, 0, 0.75), normal along Y, with its own half-alpha green
            // material.
            this.entity.AddChild(helperXZ);
            #endregion

            #region YZ Helper
            // Blue Helper
            var helperYZ = new Entity("YZ")
            {
                Tag = EditorScene.InnerHelperTag
            }
            .AddComponent(new Transform3D()
            {
                LocalPosition = new Vector3(0f, DefaultPlaneSize / 2f, DefaultPlaneSize / 2f)
            })

            .AddComponent(new EditorBoxCollider3D())
            .AddComponent(new MaterialComponent()
            {
                Material = new StandardMaterial(Color.Blue, DefaultEditorLayers.Helper3D)
                {
                    LightingEnabled = false,
                    Alpha = 0.5f
                }
            })
            .AddComponent(new PlaneMesh()
            {
                Normal = Vector3.UnitX,
                TwoSides = true,
                Width = DefaultPlaneSize,
                Height = DefaultPlaneSize
            })
            .AddComponent(new MeshRenderer()
            {
                DebugBoundingbox = false
            });

            // YZ square: centre (0, 0.75, 0.75), normal along X, with its own half-alpha blue
            // material; like the others it is two-sided, so it shows from either side.
            this.entity.AddChild(helperYZ);
            #endregion

            // Stays hidden until Helper3D.LinkTo sets Visible for a non-empty target list.
            this.entity.IsVisible = false;
        }
    }
}
