using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Serialization;
using WaveEngine.Components.Animation;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Animation;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Resources;
using WaveEngine.Framework.Services;
using WaveEngine.Materials;
using WaveEngine.Tests.Framework;
using Xunit;

namespace WaveEngine.Tests.Components
{
    /// <summary>
    /// The components and materials drawn, saved, animated and loaded through the framework, as
    /// the editor, the asset viewer and the material editor use them.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class ComponentsTests
    {
        /// <summary>
        /// One draw of a lit cube, a cube the camera cannot see and a sprite, checked through what
        /// the environment recorded.
        /// </summary>
        [Fact]
        public void ACubeAndASpriteAreDrawnThroughTheRenderManagerAndACubeBehindTheCameraIsCulled()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();

            // Without batching the cube's command keeps its world matrix instead of baking it in.
            scene.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.OpaqueLayer) { IsBatchingEnabled = false });
            scene.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.AlphaLayer));
            // The camera sits at z = 10 and looks at the origin, so it faces down -Z and anything
            // at z = 50 lies behind it.
            scene.EntityManager.Add(new FixedCamera3D("camera3D", new Vector3(0, 0, 10), Vector3.Zero));
            scene.EntityManager.Add(new FixedCamera2D("camera2D"));

            // Two separate materials let each cube's draw be found by its material key among the
            // applied effects.
            var red = new StandardMaterial(Color.Red, DefaultLayers.Opaque);
            var hidden = new StandardMaterial(Color.Blue, DefaultLayers.Opaque);
            scene.EntityManager.Add(Cube("cube", new Vector3(1, 2, 3), red));
            scene.EntityManager.Add(Cube("behind", new Vector3(0, 0, 50), hidden));
            scene.EntityManager.Add(new Entity("sprite")
                .AddComponent(new Transform2D { Position = new Vector2(10, 20) })
                .AddComponent(new Sprite(StaticResources.WhitePixel))
                .AddComponent(new SpriteRenderer()));

            // The records are static and filled by every draw, so they are cleared here to count
            // only this frame.
            FrameworkEnvironment.AppliedEffects.Clear();
            FrameworkEnvironment.DrawCalls = 0;
            new ScreenContext(scene).Draw(TimeSpan.Zero);

            // Single fails if the cube was drawn twice or not at all; the value recorded with the
            // material is the world matrix it was drawn with.
            var cubeDraw = Assert.Single(FrameworkEnvironment.AppliedEffects, e => e.Key == red);
            Assert.True(Matrix.CreateTranslation(1, 2, 3) == cubeDraw.Value);
            Assert.DoesNotContain(FrameworkEnvironment.AppliedEffects, e => e.Key == hidden);
            Assert.Contains(FrameworkEnvironment.AppliedEffects, e => e.Key.GetType().Name == "SpriteBatchMaterial");
            // Two calls: one for the unbatched cube and one for the sprite batch; the culled cube
            // adds none.
            Assert.Equal(2, FrameworkEnvironment.DrawCalls);
            // Techniques are recorded under "material type.technique name"; LitColor is the lit
            // technique this material uses here.
            Assert.Contains("WorldViewProj", FrameworkEnvironment.CreatedTechniques["StandardMaterial.LitColor"]);
        }

        /// <summary>
        /// A technique made straight from shader sources, checked through the environment's record
        /// of geometry shaders.
        /// </summary>
        [Fact]
        public void ATechniqueMadeFromSourcesKeepsItsGeometryShaderAndItsSymbols()
        {
            FrameworkEnvironment.CreateInitializedScene();
            var material = new StandardMaterial();

            // The two null arguments are passed as nothing; only the geometry source and the
            // "POINTS" symbol are checked.
            WaveServices.GraphicsDevice.CreateTechnique(material, "Expanded", "vs", "ps", "gs", WaveEngine.Common.Graphics.VertexFormats.VertexPosition.VertexFormat, null, null, new[] { "POINTS" });

            // The record's key holds the geometry source and its value the symbols it was built
            // with.
            var geometry = FrameworkEnvironment.CreatedGeometryShaders["StandardMaterial.Expanded"];
            Assert.Equal("gs", geometry.Key);
            Assert.Equal(new[] { "POINTS" }, geometry.Value);
        }

        [Fact]
        public void ASpriteDrawnWithASamplerStateIsSampledWithIt()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            scene.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.AlphaLayer));
            scene.EntityManager.Add(new FixedCamera2D("camera2D"));
            scene.EntityManager.Add(new Entity("sprite").AddComponent(new PointWrapDrawable()));

            // Cleared so the single sampler below is the one PointWrapDrawable's draw used.
            FrameworkEnvironment.TextureSamplers.Clear();
            new ScreenContext(scene).Draw(TimeSpan.Zero);

            Assert.Equal(SamplerStates.PointWrap, Assert.Single(FrameworkEnvironment.TextureSamplers));
        }

        /// <summary>
        /// The mesh is replaced on an entity already in the scene, so the renderer must let go of
        /// the sphere it was bound to.
        /// </summary>
        [Fact]
        public void SwappingTheMeshComponentLeavesTheRendererDrawingTheNewShape()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var model = new Entity("model")
                .AddComponent(new Transform3D())
                .AddComponent(new SphereMesh { Tessellation = 8 })
                .AddComponent(new MaterialComponent { Material = new StandardMaterial() })
                .AddComponent(new MeshRenderer());
            scene.EntityManager.Add(model);

            model.RemoveComponent<MeshComponent>();
            model.AddComponent(new CubeMesh { Size = 4 });
            // RefreshDependencies binds the renderer's required mesh again; without it the
            // renderer could keep the removed sphere.
            model.RefreshDependencies();

            Assert.IsType<CubeMesh>(Assert.Single(model.FindComponents<MeshComponent>(false)));
            new ScreenContext(scene).Draw(TimeSpan.Zero);
            // A cube of size 4 centred on the origin spans -2 to 2 on each axis, which a sphere of
            // the default size would not give.
            Assert.Equal(new BoundingBox(new Vector3(-2), new Vector3(2)), model.FindComponent<MeshRenderer>().BoundingBox);
        }

        /// <summary>
        /// A material model written and read back with the data contract serializer, as a .wmat
        /// file holds it.
        /// </summary>
        [Fact]
        public void AStandardMaterialSavedToAWmatKeepsItsColoursAndTexturePaths()
        {
            var model = new MaterialModel
            {
                Id = "m1",
                Material = new StandardMaterial(new Color(10, 20, 30, 255), DefaultLayers.Alpha)
                {
                    AmbientColor = Color.Gray,
                    EmissiveColor = Color.Green,
                    Alpha = 0.5f,
                    LightingEnabled = false,
                    Diffuse1Path = "Content/Textures/wood.wpk",
                    NormalPath = "Content/Textures/woodNormal.wpk",
                    EmissivePath = "Content/Textures/woodGlow.wpk",
                },
            };

            // Cached serializers are dropped so the one for MaterialModel is built here with the
            // types known now.
            SerializerFactory.CleanAllCaches();
            ISerializer serializer = SerializerFactory.GetSerializer<MaterialModel>(SerializationType.DATACONTRACT);
            MaterialModel read;
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, model);
                stream.Position = 0;
                read = (MaterialModel)serializer.Deserialize(stream);
            }

            var material = Assert.IsType<StandardMaterial>(read.Material);
            Assert.Equal(new Color(10, 20, 30, 255), material.DiffuseColor);
            Assert.Equal(Color.Gray, material.AmbientColor);
            Assert.Equal(Color.Green, material.EmissiveColor);
            Assert.Equal(0.5f, material.Alpha);
            Assert.False(material.LightingEnabled);
            Assert.Equal(DefaultLayers.Alpha, material.LayerId);
            Assert.Equal("Content/Textures/wood.wpk", material.Diffuse1Path);
            Assert.Equal("Content/Textures/woodNormal.wpk", material.NormalPath);
            Assert.Equal("Content/Textures/woodGlow.wpk", material.EmissivePath);
            // With LightingEnabled false, the technique picked after reading is UnlitColor rather
            // than the LitColor of a lit material.
            Assert.Equal("UnlitColor", material.CurrentTechnique);
        }

        [Fact]
        public void Animation2DAdvancesTheFrameWithTimeAndStops()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            // ContentFiles maps a path to the bytes the asset loader reads for it; this sheet
            // holds four sprites f0 to f3.
            FrameworkEnvironment.ContentFiles["Content/walk.wpk"] = SpriteSheetFile("f0", "f1", "f2", "f3");
            var atlas = new SpriteAtlas("Content/walk.wpk", "f0");
            var animation = new Animation2D();
            scene.EntityManager.Add(new Entity("walker")
                .AddComponent(new Transform2D())
                .AddComponent(atlas)
                .AddComponent(new SpriteAtlasRenderer(DefaultLayers.Alpha))
                .AddComponent(animation));

            // A name the sheet does not hold is only the animation's label: the range plays.
            animation.PlayAnimation("Viewer", 1, 3, false, 1f, 10);
            // Playing from frame 1 to 3 at 10 frames per second, not looping.
            Assert.Equal(AnimationState.Playing, animation.State);
            scene.NextStep(TimeSpan.FromMilliseconds(150));
            // 150 ms at 10 fps is 1.5 frames; from frame 1 that reaches frame 2, and the atlas
            // shows the sprite of the same index.
            Assert.Equal(2, animation.Frame);
            Assert.Equal("f2", atlas.SpriteName);
            scene.NextStep(TimeSpan.FromMilliseconds(500));
            // 500 ms more is 5 frames, past the last frame 3; without looping it holds frame 3 and
            // stops.
            Assert.Equal(3, animation.Frame);
            Assert.Equal(AnimationState.Stopped, animation.State);

            animation.PlayAnimation("Viewer", 0, 3, true, 1f, 10);
            scene.NextStep(TimeSpan.FromMilliseconds(450));
            // Looping 0 to 3, 450 ms is 4.5 frames, past the four frames 0 to 3, so the loop has
            // wrapped back to frame 0.
            Assert.Equal(0, animation.Frame);
            animation.StopAnimation();
            scene.NextStep(TimeSpan.FromMilliseconds(300));
            // Once stopped, 300 ms more moves no frame.
            Assert.Equal(0, animation.Frame);
        }

        [Fact]
        public void AModelFileIsInstantiatedAndItsClipMovesTheNodeButAnUnknownClipStops()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            // ModelFile writes one node and a one-second clip named "slide".
            FrameworkEnvironment.ContentFiles["Content/box.wpk"] = ModelFile();
            InternalModel model = scene.Assets.LoadAsset<InternalModel>("Content/box.wpk");
            // The bounding box is the first two vectors ModelFile writes.
            Assert.Equal(new BoundingBox(-Vector3.One, Vector3.One), model.BoundingBox);

            Entity root = model.InstantiateModelHierarchy();
            scene.EntityManager.Add(root);
            var animation = root.FindComponent<Animation3D>();
            // The hierarchy has exactly one child, the written node; its transform is what the
            // clip moves.
            Transform3D node = root.ChildEntities.Single().FindComponent<Transform3D>();

            Assert.Equal("slide", animation.CurrentAnimation);
            scene.NextStep(TimeSpan.FromSeconds(0.5));
            // Half of a one-second slide from 0 to 10 gives x = 5; at 30 fps that is frame 15.
            Assert.Equal(5f, node.LocalPosition.X, 3);
            Assert.Equal(15f, animation.Frame, 3);

            // A clip name the model does not hold leaves the component stopped with no clip,
            // rather than playing anything.
            animation.PlayAnimation("missing", true, 0, 1f, 0, 30);
            Assert.Equal(AnimationState.Stopped, animation.State);
            Assert.Null(animation.Clip);
            scene.NextStep(TimeSpan.FromSeconds(0.25));
            // With nothing playing, the node stays where the last clip left it.
            Assert.Equal(5f, node.LocalPosition.X, 3);
        }

        [Fact]
        public void TheMaterialEditorListsTheBuiltInMaterials()
        {
            // As WaveMaterialEditor's MainWindow lists them: data-contract Material subclasses it can create.
            var names = Assembly.Load("WaveEngine.Materials").DefinedTypes
                .Where(t => t.IsSubclassOf(typeof(Material)) && t.IsDefined(typeof(DataContractAttribute)) && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => t.Name)
                .OrderBy(n => n);

            // Only these two types pass all three filters; a new built-in material would have to
            // be added here.
            Assert.Equal(new[] { "EnvironmentMaterial", "StandardMaterial" }, names);
        }

        /// <summary>
        /// A default cube at a position with the given material, with everything MeshRenderer needs
        /// to draw it.
        /// </summary>
        private static Entity Cube(string name, Vector3 position, Material material)
        {
            return new Entity(name)
                .AddComponent(new Transform3D { Position = position })
                .AddComponent(new CubeMesh())
                .AddComponent(new MaterialComponent { Material = material })
                .AddComponent(new MeshRenderer());
        }

        /// <summary>
        /// A sprite sheet as the exporter writes it: the sprites, no animations, no texture.
        /// </summary>
        private static byte[] SpriteSheetFile(params string[] names)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // The sprite count comes first, then each sprite's name and four ints.
                writer.Write(names.Length);
                for (int i = 0; i < names.Length; i++)
                {
                    writer.Write(names[i]);
                    // For "f2" (i = 2) the four ints are 32, 0, 16, 16.
                    writer.Write(i * 16);
                    writer.Write(0);
                    writer.Write(16);
                    writer.Write(16);
                }

                // The closing 0 is what leaves the sheet with no animations.
                writer.Write(0);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A model file as the exporter writes it: one node, no mesh, and a one-second clip at 30
        /// frames per second that slides the node from 0 to 10 along X.
        /// </summary>
        private static byte[] ModelFile()
        {
            // Keyframes is an array of value types, so its elements can be set in place; keyframe
            // 0 keeps its default time 0 and zero value.
            var curve = new AnimationCurveVector3();
            curve.KeyCount = 2;
            curve.Keyframes = new AnimationKeyframe<Vector3>[2];
            curve.Keyframes[1].Time = 1;
            curve.Keyframes[1].Value = new Vector3(10, 0, 0);
            var clip = new AnimationClip { Name = "slide", Duration = 1, Framerate = 30 };
            // The channel targets node 0 and names the component type and property the clip
            // animates on it.
            clip.AddChannel(new AnimationChannel
            {
                NodeIndex = 0,
                ComponentName = "WaveEngine.Framework.Graphics.Transform3D",
                PropertyName = "LocalPosition",
                Duration = 1,
                Curve = curve,
            });

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // The bounding box leads the file; the ints after it are counts and indices in the
                // reader's order, with the single node and the single clip written between them.
                writer.Write(-Vector3.One);
                writer.Write(Vector3.One);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                writer.Write(1);
                new NodeContent { Name = "box" }.Write(writer);
                writer.Write(1);
                writer.Write(0);
                writer.Write(1);
                clip.Write(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Draws the white pixel through the layer's sprite batch with point sampling, wrapped.
        /// </summary>
        private class PointWrapDrawable : Drawable2D
        {
            /// <summary>
            /// Draws straight to the layer's sprite batch with an explicit sampler, which the test
            /// finds in the recorded samplers.
            /// </summary>
            public override void Draw(TimeSpan gameTime)
            {
                this.layer.SpriteBatch.Draw(StaticResources.WhitePixel, new Vector2(10, 20), Color.White, SamplerStates.PointWrap);
            }

            /// <summary>
            /// Left empty: the test reads no bounding box for this drawable.
            /// </summary>
            protected override void RefreshBoundingBox()
            {
            }
        }
    }
}
