/*
 * Builds a clickable view cube from child entities of one root: eight corner cubes, twelve edge
 * bars and six textured face planes, arranged in a unit box centred on the origin. Each piece is
 * named with the string of a CameraView value and gets an EditorBoxCollider3D, so its name is what
 * tells the pieces apart. The constructor stores the colour before adding any pieces, because
 * AddNewCube and AddNewPlane read it for every material they create.
 */
using WaveEditor.Viewport.EditorHelpers.Cameras;
using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;
using WaveEditor.Viewport.Resources;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Materials;

namespace WaveEditor.Viewport.EditorHelpers.Entities
{
    public class ViewHelper : BaseDecorator
    {
        #region Constants
        /// <summary>
        /// Thickness of the corner cubes and edge bars; a corner centred at 0.5 spans 0.4 to 0.6.
        /// </summary>
        private const float SmallCubeSide = 0.2f;
        /// <summary>
        /// Half the box size: corner and edge centres sit at ±0.5.
        /// </summary>
        private const float HalfUnit = 0.5f;
        /// <summary>
        /// Edge bar length; 0.8 exactly fills the gap between two corners, from -0.4 to 0.4. It is
        /// also the scale given to each face plane.
        /// </summary>
        private const float RectangleSide = 0.8f;
        /// <summary>
        /// Face planes sit at ±0.6, level with the outer faces of the corners and bars (0.5 + 0.2 /
        /// 2).
        /// </summary>
        private const float SidePlaneOffset = 0.6f;
        #endregion

        /// <summary>
        /// Tint used by every material created for this cube.
        /// </summary>
        private Color defaultColor;

        public ViewHelper(Color defaultColor)
        {
            this.defaultColor = defaultColor;
            this.entity = new Entity("ViewHelper")
                .AddComponent(new Transform3D());

            this.AddSmallCornerCubes();
            this.AddSidePlanes();
            this.AddSideRectangles();
        }

        /// <summary>
        /// Adds the twelve edge bars; each is long on the one axis where its centre coordinate is 0
        /// and thin on the other two.
        /// </summary>
        private void AddSideRectangles()
        {
            // Bottom rectangles
            AddNewCube(CameraView.Back_Bottom.ToString(), new Vector3(0, -HalfUnit, -HalfUnit), new Vector3(RectangleSide, SmallCubeSide, SmallCubeSide));
            AddNewCube(CameraView.Bottom_Left.ToString(), new Vector3(-HalfUnit, -HalfUnit, 0), new Vector3(SmallCubeSide, SmallCubeSide, RectangleSide));
            AddNewCube(CameraView.Bottom_Right.ToString(), new Vector3(HalfUnit, -HalfUnit, 0), new Vector3(SmallCubeSide, SmallCubeSide, RectangleSide));
            AddNewCube(CameraView.Front_Bottom.ToString(), new Vector3(0, -HalfUnit, HalfUnit), new Vector3(RectangleSide, SmallCubeSide, SmallCubeSide));

            // Middle rectangles
            AddNewCube(CameraView.Back_Left.ToString(), new Vector3(-HalfUnit, 0, -HalfUnit), new Vector3(SmallCubeSide, RectangleSide, SmallCubeSide));
            AddNewCube(CameraView.Back_Right.ToString(), new Vector3(HalfUnit, 0, -HalfUnit), new Vector3(SmallCubeSide, RectangleSide, SmallCubeSide));
            AddNewCube(CameraView.Front_Left.ToString(), new Vector3(-HalfUnit, 0, HalfUnit), new Vector3(SmallCubeSide, RectangleSide, SmallCubeSide));
            AddNewCube(CameraView.Front_Right.ToString(), new Vector3(HalfUnit, 0, HalfUnit), new Vector3(SmallCubeSide, RectangleSide, SmallCubeSide));

            // Top rectangles
            AddNewCube(CameraView.Back_Top.ToString(), new Vector3(0, HalfUnit, -HalfUnit), new Vector3(RectangleSide, SmallCubeSide, SmallCubeSide));
            AddNewCube(CameraView.Top_Left.ToString(), new Vector3(-HalfUnit, HalfUnit, 0), new Vector3(SmallCubeSide, SmallCubeSide, RectangleSide));
            AddNewCube(CameraView.Top_Right.ToString(), new Vector3(HalfUnit, HalfUnit, 0), new Vector3(SmallCubeSide, SmallCubeSide, RectangleSide));
            AddNewCube(CameraView.Front_Top.ToString(), new Vector3(0, HalfUnit, HalfUnit), new Vector3(RectangleSide, SmallCubeSide, SmallCubeSide));
        }

        /// <summary>
        /// Adds the eight corners, one for each sign combination of (±0.5, ±0.5, ±0.5).
        /// </summary>
        private void AddSmallCornerCubes()
        {
            // Front cubes
            AddNewCube(CameraView.Front_Top_Left.ToString(), new Vector3(-HalfUnit, HalfUnit, HalfUnit), Vector3.One * SmallCubeSide);
            AddNewCube(CameraView.Front_Top_Right.ToString(), new Vector3(HalfUnit, HalfUnit, HalfUnit), Vector3.One * SmallCubeSide);
            AddNewCube(CameraView.Front_Bottom_Left.ToString(), new Vector3(-HalfUnit, -HalfUnit, HalfUnit), Vector3.One * SmallCubeSide);
            AddNewCube(CameraView.Front_Bottom_Right.ToString(), new Vector3(HalfUnit, -HalfUnit, HalfUnit), Vector3.One * SmallCubeSide);

            // Back cubes
            AddNewCube(CameraView.Back_Bottom_Left.ToString(), new Vector3(-HalfUnit, -HalfUnit, -HalfUnit), Vector3.One * SmallCubeSide);
            AddNewCube(CameraView.Back_Bottom_Right.ToString(), new Vector3(HalfUnit, -HalfUnit, -HalfUnit), Vector3.One * SmallCubeSide);
            AddNewCube(CameraView.Back_Top_Left.ToString(), new Vector3(-HalfUnit, HalfUnit, -HalfUnit), Vector3.One * SmallCubeSide);
            AddNewCube(CameraView.Back_Top_Right.ToString(), new Vector3(HalfUnit, HalfUnit, -HalfUnit), Vector3.One * SmallCubeSide);
        }

        /// <summary>
        /// Rotations are Euler angles in radians. Top uses none, and the other faces are quarter or
        /// half turns about X and Z. Back, Top and Bottom also flip the texture coordinates both
        /// ways.
        /// </summary>
        private void AddSidePlanes()
        {
            // Sides plane
            this.AddNewPlane(CameraView.Front.ToString(), Vector3.UnitZ * SidePlaneOffset, Vector3.UnitX * MathHelper.PiOver2, ViewportResources.Front);
            this.AddNewPlane(CameraView.Right.ToString(), Vector3.UnitX * SidePlaneOffset, Vector3.UnitZ * -MathHelper.PiOver2 + Vector3.UnitX * MathHelper.PiOver2, ViewportResources.Right);
            this.AddNewPlane(CameraView.Left.ToString(), Vector3.UnitX * -SidePlaneOffset, Vector3.UnitZ * MathHelper.PiOver2 + Vector3.UnitX * MathHelper.PiOver2, ViewportResources.Left);
            this.AddNewPlane(CameraView.Back.ToString(), Vector3.UnitZ * -SidePlaneOffset, Vector3.UnitX * -MathHelper.PiOver2, ViewportResources.Back, true, true);
            this.AddNewPlane(CameraView.Top.ToString(), Vector3.UnitY * SidePlaneOffset, Vector3.Zero, ViewportResources.Top, true, true);
            this.AddNewPlane(CameraView.Bottom.ToString(), Vector3.UnitY * -SidePlaneOffset, Vector3.UnitX * MathHelper.Pi, ViewportResources.Bottom, true, true);
        }

        /// <summary>
        /// With no texture the material is plain defaultColor; with a texture, defaultColor tints
        /// it and lighting is switched off. All six calls in AddSidePlanes pass a texture, so the
        /// first branch runs only if a resource is null.
        /// </summary>
        private void AddNewPlane(string name, Vector3 position, Vector3 rotation, Texture2D diffuseMap = null, bool uvHFlip = false, bool uvVFlip = false)
        {
            MaterialComponent materialComponent;

            if (diffuseMap == null)
            {
                materialComponent = new MaterialComponent()
                {
                    Material = new StandardMaterial(this.defaultColor, DefaultLayers.Opaque),
                };
            }
            else
            {
                materialComponent = new MaterialComponent()
                {
                    Material = new StandardMaterial(DefaultLayers.Opaque)
                    {
                        Diffuse1 = diffuseMap,
                        DiffuseColor = this.defaultColor,
                        LightingEnabled = false,
                    },
                };
            }

            Entity newPlane = new Entity(name)
                .AddComponent(new PlaneMesh() { UVHorizontalFlip = uvHFlip, UVVerticalFlip = uvVFlip })
                .AddComponent(new MeshRenderer())
                .AddComponent(materialComponent);

            // The chain returns the plane entity, now carrying its transform and collider, and
            // that entity becomes a child of the root.
            Entity emptyEntity = newPlane.AddComponent(new Transform3D()
            {
                Position = position,
                Scale = Vector3.One * RectangleSide,
                Rotation = rotation,
            }).AddComponent(new EditorBoxCollider3D());

            this.entity.AddChild(emptyEntity);
        }

        /// <summary>
        /// Shared by corners and edge bars: a CubeMesh shaped only by the given scale, for example
        /// (0.8, 0.2, 0.2) for a bar along X, with an unlit material.
        /// </summary>
        private void AddNewCube(string name, Vector3 position, Vector3 scale)
        {
            var newCube = new Entity(name)
                .AddComponent(new CubeMesh())
                .AddComponent(new MeshRenderer())
                .AddComponent(new MaterialComponent()
                {
                    Material = new StandardMaterial(this.defaultColor, DefaultLayers.Opaque)
                    {
                        LightingEnabled = false
                    }
                });

            Entity emptyEntity = newCube.AddComponent(new Transform3D()
            {
                Position = position,
                Scale = scale,
            }).AddComponent(new EditorBoxCollider3D());

            this.entity.AddChild(emptyEntity);
        }
    }
}
