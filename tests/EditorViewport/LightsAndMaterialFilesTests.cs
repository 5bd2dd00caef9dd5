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
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Threading;
using WaveEngine.Tests.Adapter;
using Xunit;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// The editor's viewport game on a new project, as <see cref="ViewportTests"/> runs it: the
    /// lights that the + menu creates light a cube and a plane (the scene has no directional
    /// light), read back from the frames the viewport shows.
    /// </summary>
    public class LightsAndMaterialFilesTests
    {
        private const int Width = 320;

        private const int Height = 240;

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
        /// Starts the viewport's game and opens a new project in it, as the viewport widget joins
        /// the project service (see <see cref="ViewportTests"/>).
        /// </summary>
        private static GameApp Open()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "EditorViewportTests", Guid.NewGuid().ToString("N")));
            SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;

            var app = new GameApp(Width, Height);
            app.Run();
            WaveEditorServices.ProjectService.OnProjectLoading += (s, e) => WaveForegroundTask.Run(() => app.Adapter.IOManager.Location = WaveEditorServices.ProjectService.TempWPKDirectory);
            WaveEditorServices.ProjectService.OnProjectLoaded += (s, e) => app.Game.LoadProject();

            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "EditorViewportTests", Guid.NewGuid().ToString("N"))).FullName;
            Task created = WaveEditorServices.ProjectService.NewProject("Lights", folder, "2.5.0.0", new List<PlatformType> { PlatformType.Linux });
            while (!created.IsCompleted)
            {
                Frames(app, 1);
                Thread.Sleep(20);
            }

            Frames(app, 3);
            return app;
        }

        private static void Send<T>(GameApp app, T message)
            where T : IMessage
        {
            WaveEditorServices.MessengerService.Send(message);
            Frames(app, 3);
        }

        private static byte[] Frames(GameApp app, int count)
        {
            byte[] frame = null;
            for (int i = 0; i < count; i++)
            {
                frame = app.RenderFrame();
            }

            return frame;
        }

        /// <summary>
        /// Gets the brightest channel of the pixel where the viewport camera shows a point.
        /// </summary>
        private static int Brightness(byte[] frame, Vector3 point)
        {
            var camera = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>().ViewportCamera3D.Entity.FindComponent<Camera3D>(false);
            Vector3 pixel = camera.Project(ref point);
            int i = (((int)pixel.Y * Width) + (int)pixel.X) * 4;
            return Math.Max(frame[i], Math.Max(frame[i + 1], frame[i + 2]));
        }
    }
}
