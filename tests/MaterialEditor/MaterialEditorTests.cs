/*
 * Drives the WaveMaterialEditor program inside the test process. Each of three Facts hands a
 * runner to AdapterDomain.Run, and that runner does the following in the adapter domain: it
 * creates a project from the templates and queues GLib timeouts that poll the main window until it
 * has loaded and then act on its widgets. It then invokes the program's Main by reflection, which
 * blocks until the GTK loop quits. Afterwards the runner reads the material file back and returns
 * plain strings for the Fact to assert on. The remaining Fact instead starts the program as a
 * separate mono process with no arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Gtk;
using WaveEditor.Core;
using WaveEditor.GTKUtils.Dialogs;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Common;
using WaveEngine.Framework;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using WaveEngine.Materials;
using WaveEngine.Tests.Adapter;
using Xunit;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.MaterialEditor
{
    /// <summary>
    /// The material editor as the editor starts it (project, folder, new .wmat, no project dll),
    /// on a project made from the templates: the user sets the diffuse colour and presses Create.
    /// The program runs in an application domain of its own (its services and game are statics).
    /// </summary>
    public class MaterialEditorTests
    {
        [Fact]
        public void CreateWritesTheMaterialWithItsColourAndThumbnailAndTheProgramEnds()
        {
            // Run executes the runner in the adapter domain and hands back its string array, so
            // only strings cross between the domains.
            string[] result = AdapterDomain.Run(CreateRedMaterial);

            // Both shader names, in the order of the rows of the Shader combo, as the runner
            // joined them.
            Assert.Equal("EnvironmentMaterial,StandardMaterial", result[0]);
            // Colours are compared through ToString because the runner returns strings; opaque red
            // is what the Gdk colour (255, 0, 0) picked in the runner becomes in the saved
            // material.
            Assert.Equal(new WaveEngine.Common.Graphics.Color(255, 0, 0, 255).ToString(), result[1]);

            // 100 x 100 RGBA: a transparent background around a sphere lit red on its side.
            Assert.Equal("40000", result[2]);
            // result[3] is byte 3 of the thumbnail, the alpha of its first pixel; a corner pixel
            // lies outside the sphere.
            Assert.Equal("0", result[3]);
            // Counts pixels whose byte 0, read as red, is above 100.
            Assert.True(int.Parse(result[4]) > 100, result[4] + " red pixels");
            // Pixels with any green or blue; zero means the sphere carries no tint other than red.
            Assert.Equal("0", result[5]);
        }

        [Fact]
        public void AReopenedEnvironmentMaterialNamesItsCubeMapWhichItsRowOffersAndUpdateKeepsItOnTheSphere()
        {
            string[] result = AdapterDomain.Run(UpdateEnvironmentMaterial);

            // The text of the EnvironmentPath row shows the cube map folder's name, not the .wpk
            // path stored in the material.
            Assert.Equal("Cubemap.cubemap", result[0]);
            // Second column of each row in the picker's list: an empty choice first, then the
            // project's cube map.
            Assert.Equal("< Empty >,Cubemap.cubemap", result[1]);
            // After Update the material still stores the packed path it was opened with.
            Assert.Equal("Cubemap.cubemap.wpk", result[2]);

            // The sphere, black without a cube map, reflects the template's white faces.
            Assert.True(int.Parse(result[3]) > 1000, result[3] + " white pixels");
        }

        [Fact]
        public void TheShaderListIsFilledOnTheGtkThreadAfterTheProjectLoads()
        {
            string[] result = AdapterDomain.Run(FillShaderListAfterTheLoad);

            // The list holds the same two shaders as when a material file is given.
            Assert.Equal("EnvironmentMaterial,StandardMaterial", result[0]);
            // One entry per inserted row; both rows were added on the thread that called Main.
            Assert.Equal("True,True", result[1]);
        }

        [Fact]
        public void StartedWithoutArgumentsItEndsAtTheFirstMaterialForTheSceneNeedsAProject()
        {
            // The executable path is quoted so a base directory containing spaces stays one
            // argument to mono.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WaveMaterialEditor.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // A new config folder per run, so no settings left by another run reach the program.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = NewFolder();

            using (var process = Process.Start(start))
            {
                // Standard output is drained in the background while standard error is read to its
                // end, so neither pipe can fill up and stall the child.
                process.StandardOutput.ReadToEndAsync();
                string error = process.StandardError.ReadToEnd();
                // WaitForExit returns false if the program still runs after 60 s, which fails the
                // test.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(1, process.ExitCode);
                Assert.Contains("NullReferenceException", error);
                Assert.Contains("MaterialScene.set_ModelMaterial", error);
            }
        }

        /// <summary>
        /// Flow: new project, a polling timer that sets the diffuse colour and presses Create once
        /// the window is ready, Main blocking until the loop ends, then the .wmat read back and its
        /// shader list, colour and thumbnail statistics returned as strings.
        /// </summary>
        private static string[] CreateRedMaterial()
        {
            // GTK# names the GType of each widget class by a counter of its domain; the default
            // domain's tests have named some already.
            typeof(GLib.Object).GetField("type_uid", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 100000);
            // Per-run config folder, as in the process test.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
            // DataContract, so the file the editor writes can be read back below with the
            // DataContract serializer.
            SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;
            // CreateProject returns the project file's path; its Content folder sits beside it.
            string project = WaveEditorServices.ConverterService.CreateProject(NewFolder(), "Shaded", "2.5.0.0", new List<PlatformType> { PlatformType.Linux });
            string content = Path.Combine(Path.GetDirectoryName(project), "Content");
            string file = Path.Combine(content, "Red.wmat");

            // Set by the timer callback on the GTK thread and read after Main has returned.
            string shaders = null;
            // Returning true keeps the 100 ms timer firing; it waits until the window exists, the
            // Shader combo has a selection and the window is sensitive again, then acts once and
            // returns false.
            GLib.Timeout.Add(100, () =>
            {
                var window = Window.ListToplevels().OfType<WaveMaterialEditor.MainWindow>().SingleOrDefault();
                var shader = window == null ? null : Descendants(window).OfType<ComboBox>().Single(c => c.Name == "cShader");
                if (shader == null || shader.Active < 0 || !window.Sensitive)
                {
                    return true;
                }

                // Column 0 of each row holds the shader name.
                shaders = string.Join(",", ((ListStore)shader.Model).Cast<object[]>().Select(row => (string)row[0]));
                var diffuse = Row(Descendants(window).OfType<PropertyPanel>().Single(), "DiffuseColor").OfType<ColorButton>().Single();
                // Setting Color does not raise color-set, which GTK emits only on a user's pick,
                // so the signal is emitted by hand for the editor to apply the colour.
                diffuse.Color = new Gdk.Color(255, 0, 0);
                GLib.Signal.Emit(diffuse, "color-set");
                // Create writes the file and ends the program, so Main returns.
                Descendants(window).OfType<Button>().Single(b => b.Name == "bCreate").Click();
                return false;
            });
            // After two minutes the loop is quit regardless, so Main returns even when the window
            // never gets ready; the reads below then fail the test instead of hanging it.
            GLib.Timeout.Add(120000, () =>
            {
                Application.Quit();
                return false;
            });

            // MainClass is looked up by name in the editor's assembly and its Main called by
            // reflection.
            var main = typeof(WaveMaterialEditor.MainWindow).Assembly.GetType("WaveMaterialEditor.MainClass").GetMethod("Main");
            // Invoke blocks for the whole GTK loop; everything after it runs once the program has
            // ended.
            main.Invoke(null, new object[] { new[] { project, content, file, string.Empty } });

            MaterialModel model;
            using (var stream = File.OpenRead(file))
            {
                model = (MaterialModel)SerializerFactory.GetSerializer<MaterialModel>(SerializationType.DATACONTRACT).Deserialize(stream);
            }

            byte[] thumbnail = model.Thumbnail;
            int red = 0, other = 0;
            // Four bytes per pixel, with byte 0 taken as red and bytes 1 and 2 as green and blue.
            for (int i = 0; i < thumbnail.Length; i += 4)
            {
                red += thumbnail[i] > 100 ? 1 : 0;
                other += thumbnail[i + 1] + thumbnail[i + 2] > 0 ? 1 : 0;
            }

            // The cast fails the test if Create saved a material other than StandardMaterial.
            return new[] { shaders, ((StandardMaterial)model.Material).DiffuseColor.ToString(), thumbnail.Length.ToString(), thumbnail[3].ToString(), red.ToString(), other.ToString() };
        }

        /// <summary>
        /// Starts the program with a project alone and notes, for each row the Shader list gets,
        /// whether it was added on the thread that runs the GTK loop; Cancel ends the program.
        /// </summary>
        private static string[] FillShaderListAfterTheLoad()
        {
            // Each runner starts the counter at a different value (100000, 200000, 300000), so the
            // GTK type names used in one domain are not reused in another.
            typeof(GLib.Object).GetField("type_uid", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 300000);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
            SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;
            string project = WaveEditorServices.ConverterService.CreateProject(NewFolder(), "Listed", "2.5.0.0", new List<PlatformType> { PlatformType.Linux });

            // Main is invoked on this thread below and runs the GTK loop here, so this id
            // identifies the GTK thread.
            int gtkThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
            var onGtkThread = new List<bool>();
            string shaders = null;
            // A 0 ms timeout runs at the loop's first turn, when the window exists (Single throws
            // otherwise) but before the list is filled, so the handler sees each insert.
            GLib.Timeout.Add(0, () =>
            {
                var window = Window.ListToplevels().OfType<WaveMaterialEditor.MainWindow>().Single();
                var shader = Descendants(window).OfType<ComboBox>().Single(c => c.Name == "cShader");
                ((ListStore)shader.Model).RowInserted += (sender, args) => onGtkThread.Add(System.Threading.Thread.CurrentThread.ManagedThreadId == gtkThread);
                return false;
            });
            // Same readiness poll as in CreateRedMaterial.
            GLib.Timeout.Add(100, () =>
            {
                var window = Window.ListToplevels().OfType<WaveMaterialEditor.MainWindow>().Single();
                var shader = Descendants(window).OfType<ComboBox>().Single(c => c.Name == "cShader");
                if (shader.Active < 0 || !window.Sensitive)
                {
                    return true;
                }

                shaders = string.Join(",", ((ListStore)shader.Model).Cast<object[]>().Select(row => (string)row[0]));
                // Cancel ends the program without writing a material.
                Descendants(window).OfType<Button>().Single(b => b.Name == "bCancel").Click();
                return false;
            });
            GLib.Timeout.Add(120000, () =>
            {
                Application.Quit();
                return false;
            });

            var main = typeof(WaveMaterialEditor.MainWindow).Assembly.GetType("WaveMaterialEditor.MainClass").GetMethod("Main");
            // Only a project is passed, with no folder and no material file.
            main.Invoke(null, new object[] { new[] { project } });

            // Locking on the list guards its read against the handler that appends to it.
            lock (onGtkThread)
            {
                return new[] { shaders, string.Join(",", onGtkThread) };
            }
        }

        /// <summary>
        /// Opens a material that names the project's cube map, as Create wrote it, opens the
        /// picker of its row and presses Update. (The picker's rows are not picked here: a GTK
        /// program in a later application domain of the process gets no objects in its lists.)
        /// </summary>
        private static string[] UpdateEnvironmentMaterial()
        {
            typeof(GLib.Object).GetField("type_uid", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 200000);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
            SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;
            string project = WaveEditorServices.ConverterService.CreateProject(NewFolder(), "Shiny", "2.5.0.0", new List<PlatformType> { PlatformType.Linux });
            string content = Path.Combine(Path.GetDirectoryName(project), "Content");
            // The cube map is a folder named Cubemap.cubemap in Content, filled with the
            // template's face images.
            string cubemap = Directory.CreateDirectory(Path.Combine(content, "Cubemap.cubemap")).FullName;
            foreach (string face in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "CubemapTemplate")))
            {
                File.Copy(face, Path.Combine(cubemap, Path.GetFileName(face)));
            }

            // An asset description with one profile, saved as Cubemap.cubemap.winfo next to the
            // folder.
            var cubemapModel = new CubeMapModel();
            cubemapModel.Profiles.Add(new CubeMapProfileModel());
            WaveEditorServices.SerializationService.Serialize(cubemap + ".winfo", new AssetModel { Asset = cubemapModel });
            string file = Path.Combine(content, "Shiny.wmat");
            // The material refers to the cube map by the path of its packed .wpk, as Create writes
            // it.
            WaveEditorServices.SerializationService.Serialize(file, new MaterialModel { Material = new EnvironmentMaterial { EnvironmentPath = "Cubemap.cubemap.wpk" } });

            string named = null, offered = null;
            GLib.Timeout.Add(100, () =>
            {
                var window = Window.ListToplevels().OfType<WaveMaterialEditor.MainWindow>().SingleOrDefault();
                // Polls until the window exists, is sensitive and has a shader selected.
                if (window == null || !window.Sensitive || Descendants(window).OfType<ComboBox>().Single(c => c.Name == "cShader").Active < 0)
                {
                    return true;
                }

                var row = Row(Descendants(window).OfType<PropertyPanel>().Single(), "EnvironmentPath").OfType<IconTextButton>().Single();
                named = row.Text;
                // The click opens the FloatingExplorerDialog before it returns, so the dialog can
                // be found right after.
                row.Click();
                var explorer = Window.ListToplevels().OfType<FloatingExplorerDialog>().Single();
                offered = string.Join(",", ((ListStore)Descendants(explorer).OfType<TreeView>().Single().Model).Cast<object[]>().Select(r => (string)r[1]));
                // The picker is destroyed unpicked, leaving the material as it was loaded.
                explorer.Destroy();
                // On a reopened material, the button named bCreate is the one the class summary
                // calls Update.
                Descendants(window).OfType<Button>().Single(b => b.Name == "bCreate").Click();
                return false;
            });
            GLib.Timeout.Add(120000, () =>
            {
                Application.Quit();
                return false;
            });

            var main = typeof(WaveMaterialEditor.MainWindow).Assembly.GetType("WaveMaterialEditor.MainClass").GetMethod("Main");
            main.Invoke(null, new object[] { new[] { project, content, file, string.Empty } });

            var model = WaveEditorServices.SerializationService.Deserialize<MaterialModel>(file);
            byte[] thumbnail = model.Thumbnail;
            // White here means bytes 0 and 2 both above 200 with alpha 255; byte 1 is not checked.
            int white = Enumerable.Range(0, thumbnail.Length / 4).Count(i => thumbnail[4 * i] > 200 && thumbnail[4 * i + 2] > 200 && thumbnail[4 * i + 3] == 255);
            return new[] { named, offered, ((EnvironmentMaterial)model.Material).EnvironmentPath, white.ToString() };
        }

        private static string NewFolder()
        {
            // Each call creates a new folder under the temp path, named by a GUID in 32 hex digits
            // without hyphens.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MaterialEditorTests", Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
