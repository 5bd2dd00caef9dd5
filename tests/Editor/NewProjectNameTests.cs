/*
 * Creates a project on disk beside the fixture's project, then opens the New Project dialog from
 * the File menu and types a name whose folder form matches it. The dialog handler runs when the
 * dialog shows, records the OK button's state and the error text in locals, and cancels. The test
 * body waits on the answered flag before asserting. Finally the same project is written again with
 * fewer platforms, to check that its project file is replaced rather than merged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Dialogs;
using WaveEngine.Common;
using Xunit;
using static WaveEngine.Tests.Editor.EditorWindow;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.Editor
{
    /// <summary>
    /// The New Project dialog of the main window checks the project folder that the project
    /// service will make from the typed name.
    /// </summary>
    [Collection("EditorWindow")]
    public class NewProjectNameTests
    {
        private readonly MainWindowFixture fixture;

        public NewProjectNameTests(MainWindowFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ANameThatBecomesATakenProjectFolderIsRefused()
        {
            // Two levels up from the fixture's project file is the folder that holds the fixture's
            // project folder, so the new project lands beside it.
            string folder = Path.GetDirectoryName(Path.GetDirectoryName(this.fixture.ProjectFile));
            string weproj = WaveEditorServices.ConverterService.CreateProject(folder, "Alpha_Game", "2.5.0.0", new List<PlatformType> { PlatformType.Windows, PlatformType.Linux });

            bool refused = false, answered = false;
            string error = null;
            WhenShown<NewProjectDialog>(d =>
            {
                // Waits until the dialog's only combo box has its first item selected before any
                // field is typed.
                RunUntil(() => Descendants(d).OfType<ComboBox>().Single().Active == 0);
                Descendants(d).OfType<Entry>().Single(e => e.Name == "folderEntry").Text = folder;
                // The space becomes an underscore in the folder name, as the project tests show
                // for "My Game", so this name maps onto the Alpha_Game folder made above.
                Descendants(d).OfType<Entry>().Single(e => e.Name == "nameEntry").Text = "Alpha Game";
                refused = !DialogButton(d, "gtk-ok").Sensitive;
                error = Descendants(d).OfType<Label>().Single(l => l.Name == "errorLabel").Text;
                d.Respond(ResponseType.Cancel);
                answered = true;
            });

            Activate(this.fixture.Window, "_File", "_New Project...");
            RunUntil(() => answered);
            Rethrow();
            Assert.True(refused);
            Assert.Equal("Project folder not empty", error);

            // A project written again over it replaces its shorter project file whole.
            WaveEditorServices.ConverterService.CreateProject(folder, "Alpha_Game", "2.5.0.0", new List<PlatformType> { PlatformType.Linux });
            // Only Linux was passed the second time, so exactly one Platform element with that
            // value must remain; Single throws if the Windows entry survived.
            Assert.Equal("Linux", XDocument.Load(weproj).Descendants().Single(e => e.Name.LocalName == "Platform").Value);
        }
    }
}
