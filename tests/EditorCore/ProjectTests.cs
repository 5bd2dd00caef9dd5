using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.ViewModels;
using WaveEngine.Common;
using Xunit;

namespace WaveEngine.Tests.EditorCore
{
    /// <summary>
    /// Project creation from the templates and its load, as the editor's new project dialog runs
    /// them through the project service.
    /// </summary>
    public class ProjectTests
    {
        [Fact]
        public async Task ANewLinuxProjectIsCreatedFromTheTemplatesAndOpensOnItsScene()
        {
            string folder = EditorEnvironment.NewFolder();

            await WaveEditorServices.ProjectService.NewProject("My Game", folder, "2.5.0.0", new List<PlatformType> { PlatformType.Linux });

            string projectFolder = Path.Combine(folder, "My_Game");
            Assert.True(File.Exists(Path.Combine(projectFolder, "My_Game.weproj")));
            Assert.True(File.Exists(Path.Combine(projectFolder, "My_Game.wgame")));
            Assert.True(File.Exists(Path.Combine(projectFolder, "My_Game_Linux.sln")));
            Assert.Contains("class Program : WinGLApplication", File.ReadAllText(Path.Combine(projectFolder, "Launchers/Linux/Program.cs")));
            Assert.Contains("namespace My_Game", File.ReadAllText(Path.Combine(projectFolder, "SharedSource/Main/Game.cs")));

            ProjectVM project = WaveEditorServices.ProjectService.CurrentProject;
            Assert.NotNull(project);
            Assert.Equal("My_Game", project.Name);
            Assert.Equal("Linux", project.ProfilesData.Profiles.Single().Name);
            Assert.Equal("MyScene.wscene", WaveEditorServices.ProjectService.CurrentScene.Name);
            Assert.Equal(Path.Combine(projectFolder, "My_Game.weproj").Replace('\\', '/'), WaveEditorServices.ConfigurationService.RecentProjects.First().Path);
        }
    }
}
