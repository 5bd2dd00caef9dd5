using System.IO;
using System.Linq;
using System.Reflection;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.GTKUtils.Helpers;
using WaveEditor.WaveIntegration;
using WaveEngine.Tests.EditorCore;
using Xunit;
using static WaveEngine.Tests.Editor.EditorWindow;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.Editor
{
    /// <summary>
    /// The main window's Import Asset (the collection's one window and project) given a file
    /// whose asset the project's content folder already holds, and a sprite of the scene that
    /// shows it in the viewport.
    /// </summary>
    [Collection("EditorWindow")]
    public class ReimportAssetTests
    {
        private readonly MainWindowFixture fixture;

        public ReimportAssetTests(MainWindowFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ReimportingAFileAsksToReplaceItsAssetAndYesReplacesItAndTheViewportShowsItsNewPixels()
        {
            string first = Png(16, 0xff0000ff);
            string second = Png(32, 0x0000ffff);
            this.Import(first);
            var content = WaveEditorServices.ProjectService.AssetFolder;
            string copy = Path.Combine(content.FullPath, "stone.png");
            RunUntil(() => content.AssetsVM.Any(a => a.Name == "stone.png"));

            // The texture in the scene: a sprite dropped on the 2D view's centre.
            var viewport = this.fixture.Panel<WaveEditor.DockPanels.Viewport>();
            WaveEditorServices.MessengerService.Send(new ModeChangedMessage(ModeChangedMessage.Modes.mode2D));
            WaveEditorServices.MessengerService.Send(new LoadAssetMessage(content.AssetsVM.Single(a => a.Name == "stone.png"), new WaveEngine.Common.Math.Vector2(viewport.Allocation.Width / 2, viewport.Allocation.Height / 2)));
            WaveEditorServices.MessengerService.Send(new SelectEntityMessage(new System.Collections.Generic.List<string>()));
            RunUntil(() => Pixels(viewport, 0) > 0);
            var console = Descendants(this.fixture.Panel<WaveEditor.DockPanels.Console>()).OfType<TextView>().Single();
            int logged = console.Buffer.CharCount;

            // The refresh runs on the viewport game's foreground tasks, as in the editor.
            EditorEnvironment.LeaveForegroundTasks = true;
            try
            {
                string question = null;
                WhenShown<MessageDialog>(d =>
                {
                    question = d.Text;
                    d.Respond(ResponseType.Yes);
                });
                this.Import(second);
                RunUntil(() => question != null);
                Rethrow();
                Assert.Equal("There is a file with the same name. Do you want replace it?", question);

                RunUntil(() => content.AssetsVM.Any(a => a.Name == "stone.png") && File.ReadAllBytes(copy).SequenceEqual(File.ReadAllBytes(second)));
                Assert.Single(content.AssetsVM, a => a.Name == "stone.png");
                Assert.True(File.Exists(copy + ".winfo"));

                RunUntil(() => Pixels(viewport, 2) > 0);
            }
            finally
            {
                EditorEnvironment.LeaveForegroundTasks = false;
            }

            Assert.Equal(0, Pixels(viewport, 0));
            WaveEditorServices.MessengerService.Send(new SelectEntityMessage("stone"));
            WaveEditorServices.MessengerService.Send(new RemoveSelectedEntityMessage());
            WaveEditorServices.MessengerService.Send(new ModeChangedMessage(ModeChangedMessage.Modes.mode3D));
            Assert.DoesNotContain("ERROR", console.Buffer.Text.Substring(logged));
        }

        /// <summary>
        /// A PNG named stone.png of the size and colour (RGBA) in a new folder.
        /// </summary>
        private static string Png(int size, uint colour)
        {
            string path = Path.Combine(EditorEnvironment.NewFolder(), "stone.png");
            using (var pixbuf = new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, size, size))
            {
                pixbuf.Fill(colour);
                pixbuf.Save(path, "png");
            }

            return path;
        }

        /// <summary>
        /// Counts the pixels of the frame the viewport shows that are red (channel 0) or blue (2).
        /// </summary>
        private static int Pixels(DirectXWidget viewport, int channel)
        {
            var frame = (byte[])typeof(DirectXWidget).GetField("frame", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewport) ?? new byte[0];
            return Enumerable.Range(0, frame.Length / 4).Count(i => Enumerable.Range(0, 3).All(c => c == channel ? frame[(i * 4) + c] > 200 : frame[(i * 4) + c] < 60));
        }

        /// <summary>
        /// Chooses the file in the dialog that Assets > Import Asset opens.
        /// </summary>
        private void Import(string file)
        {
            WhenShown<FileChooserDialog>(d =>
            {
                d.SetFilename(file);
                RunUntil(() => FileChooserHelper.GetFilenames(d).Length == 1);
                d.Respond(ResponseType.Accept);
            });
            Activate(this.fixture.Window, "_Assets", "_Import Asset...");
            Rethrow();
        }
    }
}
