using System.IO;
using System.Linq;
using Gtk;
using WaveEditor.Core;
using WaveEditor.GTKUtils.Helpers;
using WaveEngine.Tests.EditorCore;
using Xunit;
using static WaveEngine.Tests.Editor.EditorWindow;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.Editor
{
    /// <summary>
    /// The main window's Import Asset (the collection's one window and project) given a file
    /// whose asset the project's content folder already holds.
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
        public void ReimportingAFileAsksToReplaceItsAssetAndYesReplacesIt()
        {
            string first = Png(2);
            string second = Png(4);
            this.Import(first);
            var content = WaveEditorServices.ProjectService.AssetFolder;
            string copy = Path.Combine(content.FullPath, "stone.png");
            RunUntil(() => content.AssetsVM.Any(a => a.Name == "stone.png"));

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
        }

        /// <summary>
        /// A PNG named stone.png of the size in a new folder.
        /// </summary>
        private static string Png(int size)
        {
            string path = Path.Combine(EditorEnvironment.NewFolder(), "stone.png");
            new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, size, size).Save(path, "png");
            return path;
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
