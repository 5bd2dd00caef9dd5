using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Viewport;
using WaveEditor.WaveIntegration;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Threading;
using WaveEngine.Materials;
using WaveEngine.Tests.Adapter;
using Xunit;
using static WaveEngine.Tests.EditorViewport.ViewportTests;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// The editor's viewport game on a new project, as <see cref="ViewportTests"/> runs it, read
    /// back from the frames the viewport shows: a hand-made glTF imported and dropped draws with
    /// the materials its import wrote, mapped by its materials-map row; the lights that the + menu
    /// creates light a cube and a plane (the scene has no directional light); a material dropped
    /// on a cube names its .wmat and follows its changes, and a .wmat gone from the project ends
    /// as the property's code says.
    /// </summary>
    public class LightsAndMaterialFilesTests
    {
        [Fact]
        public void APointLightLightsTheSideOfACubeItFacesAndASpotLightLightsACone()
        {
            int[] result = AdapterDomain.Run(LightACubeAndAPlane);

            // Without a light the cube is black; the point light in front of it lights its front
            // face and not its top.
            Assert.True(result[0] < 10 && result[1] < 10, $"unlit: front {result[0]}, top {result[1]}");
            Assert.True(result[2] > 100, $"front face {result[2]}");
            Assert.True(result[3] < 10, $"top face {result[3]}");

            // The spot light above the plane lights the plane below it and not a point outside
            // its cone.
            Assert.True(result[4] > 100, $"inside the cone {result[4]}");
            Assert.True(result[5] < 10, $"outside the cone {result[5]}");
        }

        [Fact]
        public void ADroppedModelDrawsItsColoursAndTextureAndRedrawsWithTheMapItsRowWrites()
        {
            var result = AdapterDomain.Run(DropAModelAndMapARedMaterialToGreen);
            var drawn = result[0];
            var redrawn = result[1];

            // Left to right: the red, the green and the textured square, blue then yellow.
            Assert.True(drawn.All(c => c.Value.Count > 100), string.Join(", ", drawn.Select(c => c.Key + " " + c.Value.Count)));
            Assert.True(drawn["red"].X < drawn["green"].X && drawn["green"].X < drawn["blue"].X && drawn["blue"].X < drawn["yellow"].X);

            // The square of the model's "Red" material mapped to Green.wmat draws green.
            Assert.Equal(0, redrawn["red"].Count);
            Assert.True(redrawn["green"].Count > drawn["green"].Count * 3 / 2, redrawn["green"].Count + " green");
            Assert.Equal(drawn["blue"].Count, redrawn["blue"].Count);
        }

        [Fact]
        public void ACubeDrawsTheWmatDroppedOnItAsItChangesAndAWmatGoneFromTheProjectEndsAsThePropertySays()
        {
            string[] result = AdapterDomain.Run(DropAMaterialThenDeleteItsFile);

            // The dropped material names its file and draws blue; written again in red, it
            // redraws red.
            Assert.Equal("Content/Materials/Blue.wmat", result[0]);
            Assert.Equal("0,0,255", result[1]);
            Assert.Equal("255,0,0", result[2]);

            // Reopened without the file: the property warns and lets the path go (as its code
            // does with any asset it cannot find), and the cube draws the material saved with it.
            Assert.Contains("Could not load asset 'Content/Materials/Blue.wmat' on the property 'MaterialPath'", result[3]);
            Assert.Equal(string.Empty, result[4]);
            Assert.Equal("255,0,0", result[5]);
        }

        private static Dictionary<string, (int Count, double X)>[] DropAModelAndMapARedMaterialToGreen()
        {
            var app = Open();
            Send(app, new CreateLightMessage(CreateLightMessage.LightType.Directional));
            var model = Wait(app, HandMadeGltf.Import("tiles.gltf"));
            Send(app, new LoadAssetMessage(model, new Vector2(Width / 2, Height / 2)));
            Send(app, new SelectEntityMessage(new List<string>()));
            var drawn = HandMadeGltf.Colours(Frames(app, 2), Width);

            // The map as the materials-map dialog's OK has the row write it (see MaterialsMapRowTests).
            var property = WaveEditorServices.ProjectService.CurrentScene.FindEntity("tiles").ComponentsVM.Single(c => c.Model is MaterialsMap).Properties["Materials"];
            property.Value = new Dictionary<string, string>((Dictionary<string, string>)property.Value) { ["Red"] = "Content/Materials/Green.wmat" };
            return new[] { drawn, HandMadeGltf.Colours(Frames(app, 2), Width) };
        }

        private static string[] DropAMaterialThenDeleteItsFile()
        {
            var app = Open();
            var result = new List<string>();
            var folder = Wait(app, WaveEditorServices.ProjectService.AssetFolder.AddNewFolder("Materials"));
            string file = Path.Combine(folder.FullPath, "Blue.wmat");
            // A material file as the material editor writes it; once that program ends the editor
            // reads the project's materials again.
            WaveEditorServices.SerializationService.Serialize(file, new MaterialModel { Material = new StandardMaterial(Color.Blue, DefaultLayers.Opaque) { LightingEnabled = false } });
            Wait(app, WaveEditorServices.ProjectService.RefreshOnlyAssetsAndMaterials());

            Send(app, new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cube));
            Send(app, new LoadMaterialMessage(folder.MaterialsVM.Single(), new Vector2(Width / 2, Height / 2)));
            Send(app, new SelectEntityMessage(new List<string>()));
            result.Add(Cube().MaterialPath);
            result.Add(Colour(Frames(app, 2), new Vector3(-0.3f, -0.3f, 0.5f)));

            // The material editor writes the file again in red.
            WaveEditorServices.SerializationService.Serialize(file, new MaterialModel { Id = folder.MaterialsVM.Single().Id, Material = new StandardMaterial(Color.Red, DefaultLayers.Opaque) { LightingEnabled = false } });
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
            Wait(app, WaveEditorServices.ProjectService.RefreshOnlyAssetsAndMaterials());
            result.Add(Colour(Frames(app, 2), new Vector3(-0.3f, -0.3f, 0.5f)));

            // Saved, the file deleted outside the editor, and the project opened again.
            WaveEditorServices.ProjectService.SaveProject();
            File.Delete(file);
            var log = new StringWriter();
            Console.SetOut(log);
            Wait(app, WaveEditorServices.ProjectService.LoadProject(WaveEditorServices.ProjectService.CurrentProject.FullPath));
            Send(app, new SelectEntityMessage(new List<string>()));
            result.Add(log.ToString());
            result.Add(Cube().MaterialPath ?? string.Empty);
            result.Add(Colour(Frames(app, 2), new Vector3(-0.3f, -0.3f, 0.5f)));
            return result.ToArray();
        }

        private static MaterialComponent Cube()
        {
            return WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>().EntityManager.Find("cube").FindComponent<MaterialComponent>();
        }


        private static string Colour(byte[] frame, Vector3 point)
        {
            int i = Pixel(point);
            return $"{frame[i]},{frame[i + 1]},{frame[i + 2]}";
        }

        private static int[] LightACubeAndAPlane()
        {
            var app = Open();
            var result = new List<int>();

            Send(app, new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cube));
            Send(app, new SelectEntityMessage(new List<string>()));
            byte[] frame = Frames(app, 2);
            result.Add(Brightness(frame, new Vector3(-0.3f, -0.3f, 0.5f)));
            result.Add(Brightness(frame, new Vector3(0.3f, 0.5f, -0.3f)));

            Send(app, new CreateLightMessage(CreateLightMessage.LightType.Point));
            Send(app, new MoveEntity3DMessage("pointLight", new Vector3(0, 0, 2)));
            Send(app, new SelectEntityMessage(new List<string>()));
            frame = Frames(app, 2);
            result.Add(Brightness(frame, new Vector3(-0.3f, -0.3f, 0.5f)));
            result.Add(Brightness(frame, new Vector3(0.3f, 0.5f, -0.3f)));

            // The cube and the point light go; a wide plane comes, and a spot light two units
            // above it shines down (its 45° cone reaches 0.83 units from the centre); the samples miss the grid lines.
            Send(app, new SelectEntityMessage(new List<string> { "cube", "pointLight" }));
            Send(app, new RemoveSelectedEntityMessage());
            Send(app, new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Plane));
            Send(app, new ScaleEntity3DMessage("plane", new Vector3(8, 1, 8)));
            Send(app, new CreateLightMessage(CreateLightMessage.LightType.Spot));
            Send(app, new SelectEntityMessage(new List<string>()));
            frame = Frames(app, 2);
            result.Add(Brightness(frame, new Vector3(0.4f, 0, 0.4f)));
            result.Add(Brightness(frame, new Vector3(2.5f, 0, 0.5f)));
            return result.ToArray();
        }

        /// <summary>
        /// Gets the brightest channel of the pixel where the viewport camera shows a point.
        /// </summary>
        private static int Brightness(byte[] frame, Vector3 point)
        {
            int i = Pixel(point);
            return Math.Max(frame[i], Math.Max(frame[i + 1], frame[i + 2]));
        }

        /// <summary>
        /// Gets the index in the frame of the pixel where the viewport camera shows a point.
        /// </summary>
        private static int Pixel(Vector3 point)
        {
            var camera = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>().ViewportCamera3D.Entity.FindComponent<Camera3D>(false);
            Vector3 pixel = camera.Project(ref point);
            return (((int)pixel.Y * Width) + (int)pixel.X) * 4;
        }
    }
}
