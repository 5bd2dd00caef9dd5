using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEditor.WaveIntegration;
using WaveEngine.Components.Toolkit;
using WaveEngine.Framework.Services;
using WaveEngine.Tests.Adapter;
using Xunit;
using static WaveEngine.Tests.EditorViewport.ViewportTests;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// Text and particle entities made through the entity hierarchy's messages in the editor's
    /// viewport game on a new project, as <see cref="ViewportTests"/> drives it: what the frames
    /// show of them, a font asset added as the Assets panel adds one and chosen in Entity Details,
    /// and the particles in Play.
    /// </summary>
    public class TextAndParticlesViewportTests
    {
        [Fact]
        public void TextIsShownInTheDefaultFontThenInTheFontAssetChosenInEntityDetails()
        {
            string[] result = AdapterDomain.Run(TextInBothModes);

            // 3D and 2D: the default text changes the frame around the centre, and the chosen
            // font (a serif at 36 points) changes it again.
            Assert.All(result.Take(4), changed => Assert.True(int.Parse(changed) > 100, string.Join(" ", result)));
            Assert.EndsWith(".ttf.wpk", result[4]);
        }

        [Fact]
        public void ParticlesMoveInTheViewportAndInPlay()
        {
            string[] result = AdapterDomain.Run(ParticlesInBothModesAndPlay);

            // Frames a few updates apart differ where the particles fly, in 3D, 2D and Play.
            Assert.All(result.Take(3), changed => Assert.True(int.Parse(changed) > 100, string.Join(" ", result)));
            Assert.Equal("particles3D,particles2D", result[3]);
        }

        private static string[] TextInBothModes()
        {
            var app = Open();
            var folder = WaveEditorServices.ProjectService.AssetFolder;
            string serif = WaveEditorServices.FontService.FontPathListByFontFamily("DejaVu Serif").First(f => f.Style == "Book").Path;
            AssetVM font = Wait(app, folder.AddNewFont(folder.FullPath, serif, "DejaVu Serif", 36));
            var result = new List<string>();

            foreach (var mode in new[] { ModeChangedMessage.Modes.mode3D, ModeChangedMessage.Modes.mode2D })
            {
                Send(app, new ModeChangedMessage(mode));
                byte[] empty = (byte[])Frames(app, 3).Clone();
                if (mode == ModeChangedMessage.Modes.mode3D)
                {
                    Send(app, new CreateText3DMessage());
                }
                else
                {
                    Send(app, new CreateText2DMessage());
                }

                // The new entity is selected; the selection's marks are cleared so as to see the
                // text alone.
                Send(app, new SelectEntityMessage(new List<string>()));
                byte[] text = (byte[])Frames(app, 3).Clone();
                result.Add(Changed(empty, text).ToString());

                // Entity Details writes the chosen font asset's output into the property.
                EntityVM entity = WaveEditorServices.ProjectService.CurrentScene.EntitiesVM.Last();
                ComponentVM component = entity.FindComponent(typeof(TextComponent), true);
                component.InitializeProperties();
                component.Properties["FontPath"].Value = font.ExportPaths[0].Path;
                result.Add(Changed(text, Frames(app, 3)).ToString());
            }

            result.Add(font.ExportPaths[0].Path);
            return result.ToArray();
        }

        private static string[] ParticlesInBothModesAndPlay()
        {
            var app = Open();
            var result = new List<string>();

            Send(app, new CreateParticleMessage(CreateParticleMessage.Types.Particle3D));
            result.Add(Moved(app).ToString());
            Send(app, new ModeChangedMessage(ModeChangedMessage.Modes.mode2D));
            Send(app, new CreateParticleMessage(CreateParticleMessage.Types.Particle2D));
            result.Add(Moved(app).ToString());

            Send(app, new ModeChangedMessage(ModeChangedMessage.Modes.mode3D));
            Send(app, new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera3D));
            Send(app, new SimulateMessage(SimulateMessage.ActionType.Play));
            result.Add(Moved(app).ToString());
            result.Add(string.Join(",", WaveServices.ScreenContextManager.CurrentContext[0].EntityManager.AllEntities.Select(e => e.Name).Where(n => n.StartsWith("particles"))));
            Send(app, new SimulateMessage(SimulateMessage.ActionType.Stop));
            return result.ToArray();
        }

        /// <summary>
        /// Gets how many pixels change between two frames half a second of updates apart.
        /// </summary>
        private static int Moved(GameApp app)
        {
            byte[] before = (byte[])Frames(app, 5).Clone();
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(50);
                Frames(app, 1);
            }

            return Changed(before, Frames(app, 1));
        }

        /// <summary>
        /// Counts the pixels that differ in the middle half of the view.
        /// </summary>
        private static int Changed(byte[] before, byte[] after)
        {
            return ViewportTests.Changed(before, after, 80, 60, 240, 180);
        }
    }
}
