using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Services;
using WaveEngine.Common;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Threading;
using WaveEngine.Tests.Framework;

namespace WaveEngine.Tests.EditorCore
{
    /// <summary>
    /// What the editor has running when its jobs start, without its window: the user's settings
    /// folder in a temporary folder, the serializer the game picks without a protobuf schema, a
    /// game, the Linux platform, and a thread that runs the engine's foreground tasks each frame as
    /// the viewport's game loop does. The editor's services are the static WaveEditorServices, so
    /// the tests run one after another.
    /// </summary>
    public static class EditorEnvironment
    {
        private static readonly object Gate = new object();

        private static string root;

        /// <summary>
        /// Gets or sets a value indicating whether this environment's thread leaves the foreground
        /// tasks to the main window's viewport game, whose update runs them where its GL work runs.
        /// </summary>
        public static bool LeaveForegroundTasks { get; set; }

        /// <summary>
        /// Gets a new empty folder for a test.
        /// </summary>
        /// <returns>The folder.</returns>
        public static string NewFolder()
        {
            Start();
            return Directory.CreateDirectory(Path.Combine(root, Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Creates a Linux project in a new folder through the project service, which opens it.
        /// </summary>
        /// <param name="name">The project name.</param>
        /// <returns>The project folder.</returns>
        public static async Task<string> NewProject(string name)
        {
            string folder = NewFolder();
            await WaveEditorServices.ProjectService.NewProject(name, folder, "2.5.0.0", new List<PlatformType> { PlatformType.Linux });
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Reads the user data file that the README shows (General with the sign-in address only)
        /// as the editor does at its start; the file that stood before is put back.
        /// </summary>
        /// <returns>The configuration read from it.</returns>
        public static ConfigurationService ReadReadmesUserData()
        {
            Start();
            string userData = new ConfigurationService().UserDataFilePath;
            string saved = File.Exists(userData) ? File.ReadAllText(userData) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(userData));
            File.WriteAllText(
                userData,
                "<Information xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"WaveEditor.Core.Model\">"
                + "<Categories xmlns:a=\"http://schemas.microsoft.com/2003/10/Serialization/Arrays\" xmlns=\"WaveEngine.Framework.Models.Settings\">"
                + "<a:KeyValueOfstringanyType><a:Key>General</a:Key>"
                + "<a:Value xmlns:g=\"WaveEditor.Core.Model\" i:type=\"g:GeneralData\"><g:AuthenticationUrl>http://127.0.0.1:1/OAuth2/AccessToken</g:AuthenticationUrl></a:Value>"
                + "</a:KeyValueOfstringanyType></Categories></Information>");
            try
            {
                return new ConfigurationService();
            }
            finally
            {
                File.WriteAllText(userData, saved ?? string.Empty);
            }
        }

        /// <summary>
        /// Closes the open project and clears what it set in the game, so that the engine's tests
        /// run after these find the game as it was.
        /// </summary>
        public static void Close()
        {
            if (root == null)
            {
                return;
            }

            WaveEditorServices.ProjectService.CloseProject();
            Game.Current.GameInfo = null;
            SerializerFactory.DefaultSerializationType = SerializationType.AUTO;
        }

        /// <summary>
        /// Starts the environment once.
        /// </summary>
        public static void Start()
        {
            lock (Gate)
            {
                SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;
                if (root != null)
                {
                    return;
                }

                root = Path.Combine(Path.GetTempPath(), "EditorCoreTests", Guid.NewGuid().ToString("N"));
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));

                // As the README starts the editor: MSBuild's tools for the workspace that compiles
                // a loaded game's scripts, and the engine's assemblies for the game's references;
                // without the dotnet SDK's MSBuild folders that `dotnet test` leaves to its children.
                Environment.SetEnvironmentVariable("MSBuildExtensionsPath", null);
                Environment.SetEnvironmentVariable("MSBuildSDKsPath", null);
                Environment.SetEnvironmentVariable("MSBUILD_EXE_PATH", "/usr/lib/mono/4.5/xbuild.exe");
                Environment.SetEnvironmentVariable("WaveEngineDir", Path.GetDirectoryName(new Uri(typeof(Game).Assembly.CodeBase).LocalPath) + "/");

                if (Game.Current == null)
                {
                    new Game();
                }

                foreach (var platform in WaveServices.RegisteredServices.OfType<Platform>().ToList())
                {
                    WaveServices.UnregisterService(platform);
                }

                WaveServices.RegisterService(new Platform(new FrameworkEnvironment.FakeApplication(PlatformType.Linux)));

                // The game's task scheduler service, which the game creates and updates each frame.
                var frameworkAssembly = typeof(Game).Assembly;
                var scheduler = (UpdatableService)Activator.CreateInstance(frameworkAssembly.GetType("WaveEngine.Framework.Services.InternalTaskSchedulerService"), true);
                typeof(ForegroundTaskScheduler).GetMethod("Configure", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ForegroundTaskScheduler.Foreground, new object[] { scheduler });
                new Thread(() =>
                {
                    while (true)
                    {
                        if (!LeaveForegroundTasks)
                        {
                            scheduler.Update(TimeSpan.FromMilliseconds(16));
                        }

                        Thread.Sleep(5);
                    }
                })
                { IsBackground = true }.Start();
            }
        }
    }
}
