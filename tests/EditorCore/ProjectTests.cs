/*
 * Creates projects through the project service from its templates and then inspects the files, the
 * current project and scene, the recent-projects list and the compiled script types. Another test
 * writes assets straight into Content and reloads the project repeatedly, checking that the asset
 * count stays fixed. A third test checks the folder and name rules and a load of a file that is
 * not a project. Dispose closes the editor environment after each test.
 */
using System;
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
    /// them through the project service, and the mistakes that the dialog and the load check for.
    /// </summary>
    public class ProjectTests : IDisposable
    {
        public void Dispose()
        {
            EditorEnvironment.Close();
        }

        [Fact]
        public async Task ANewLinuxProjectIsCreatedFromTheTemplatesAndOpensOnItsScene()
        {
            string folder = EditorEnvironment.NewFolder();

            // The space in "My Game" becomes an underscore in every generated file name and in the
            // namespace.
            await WaveEditorServices.ProjectService.NewProject("My Game", folder, "2.5.0.0", new List<PlatformType> { PlatformType.Linux });

            string projectFolder = Path.Combine(folder, "My_Game");
            Assert.True(File.Exists(Path.Combine(projectFolder, "My_Game.weproj")));
            Assert.True(File.Exists(Path.Combine(projectFolder, "My_Game.wgame")));
            Assert.True(File.Exists(Path.Combine(projectFolder, "My_Game_Linux.sln")));
            Assert.True(File.Exists(Path.Combine(projectFolder, "Launchers/Linux/My_Game.csproj")));
            Assert.Contains("class Program : WinGLApplication", File.ReadAllText(Path.Combine(projectFolder, "SharedSource/Main/Program.cs")));
            Assert.Contains("namespace My_Game", File.ReadAllText(Path.Combine(projectFolder, "SharedSource/Main/Game.cs")));

            ProjectVM project = WaveEditorServices.ProjectService.CurrentProject;
            Assert.NotNull(project);
            Assert.Equal("My_Game", project.Name);
            Assert.Equal("Linux", project.ProfilesData.Profiles.Single().Name);
            Assert.Equal("MyScene.wscene", WaveEditorServices.ProjectService.CurrentScene.Name);
            // The recent-projects list stores forward slashes, so the expected path is normalised
            // the same way.
            Assert.Equal(Path.Combine(projectFolder, "My_Game.weproj").Replace('\\', '/'), WaveEditorServices.ConfigurationService.RecentProjects.First().Path);

            // The game's own scripts are compiled on load, so the editor can offer their types.
            Assert.Contains(WaveEditorServices.RoslynService.GetTypes(), t => t.FullName == "My_Game.MyScene");
        }

        [Fact]
        public async Task EveryAssetOfAProjectOfManyIsLoadedEachTimeItIsOpened()
        {
            string folder = await EditorEnvironment.NewProject("Many");
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
            // Forty images are written straight into Content without the asset folder API, so only
            // a load can find them.
            for (int i = 0; i < 40; i++)
            {
                File.WriteAllBytes(Path.Combine(folder, "Content", $"tile{i}.png"), png);
            }

            // Each of twelve reloads must find exactly 40 assets, no more and no fewer.
            for (int open = 0; open < 12; open++)
            {
                await WaveEditorServices.ProjectService.LoadProject(Path.Combine(folder, "Many.weproj"), false);
                Assert.Equal(40, WaveEditorServices.ProjectService.AssetFolder.AssetsVM.Count);
            }
        }

        [Fact]
        public async Task ATakenProjectFolderABadNameAndAFileThatIsNoProjectAreRefused()
        {
            string projectFolder = await EditorEnvironment.NewProject("Taken");
            // In this parent folder the name Taken now maps to an existing project folder.
            string folder = Path.GetDirectoryName(projectFolder);

            string error;
            Assert.False(ProjectVM.CheckPath(folder, "Taken", out error));
            Assert.Equal("Project folder not empty", error);
            Assert.True(ProjectVM.CheckPath(folder, "Free", out error));
            // A slash in the name is refused, and an error message is set.
            Assert.False(ProjectVM.CheckName("a/b", out error));
            Assert.NotNull(error);

            // A .wgame file is not a project file, so the load leaves no current project.
            await WaveEditorServices.ProjectService.LoadProject(Path.Combine(projectFolder, "Taken.wgame"));
            Assert.Null(WaveEditorServices.ProjectService.CurrentProject);
        }
    }
}
