/*
 * Builds one instance of each editor service in a static constructor and hands them out through
 * static properties, so every part of the editor shares the same objects. The constructor runs on
 * first use of any member and assigns the fields in the order written, so a service that reads
 * this class from its own constructor sees only the services assigned before it. UIThreadService
 * is the only one not created here: the host assigns it, and reading it before that throws.
 */
using System;
using WaveEditor.Converter;
using WaveEditor.Core.Services;
using WaveEditor.Core.Shared.Services;
using WaveEditor.Exporter;
using WaveEditor.ProjectUpgrader;

namespace WaveEditor.Core
{
    /// <summary>
    /// Class to store all WaveEditor services as a singleton list.
    /// </summary>
    public static class WaveEditorServices
    {
        #region Fields

        private static LogService logService;
        private static ProjectService projectService;
        private static UserPreferencesService userPreferencesService;
        private static SerializationService serializationService;
        private static AuthenticationService authenticationService;
        private static ConverterService converterService;
        private static AUIThreadService uiThreadService;
        private static UndoRedoService undoRedoService;
        private static BuildService buildService;
        private static ProcessService processService;
        private static NameService nameService;
        private static MessengerService messengerService;
        private static ExportService exportService;
        private static DependencyService dependencyService;
        private static FontService fontService;
        private static ConfigurationService configurationService;
        private static AutoSaveService autoSaveService;
        private static AnalyticsService analyticsService;
        private static RoslynService roslynService;
        private static ClipboardService clipboardService;
        private static ProjectUpgraderService projectUpgraderService;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="WaveEditorServices" /> class.
        /// </summary>
        static WaveEditorServices()
        {
            // Order matters when a constructor uses these properties: a getter read during this
            // block returns null for any field assigned further down.
            logService = new LogService();
            serializationService = new SerializationService();
            configurationService = new ConfigurationService();
            autoSaveService = new AutoSaveService();
            analyticsService = new AnalyticsService();
            projectService = new ProjectService();
            undoRedoService = new UndoRedoService();
            processService = new ProcessService();
            buildService = new BuildService();
            // RoslynService's constructor subscribes to ProjectService.OnProjectClosed through
            // this class, so projectService must be assigned above this line; messengerService,
            // assigned below, is used by RoslynService only later, when it compiles or sees file
            // changes.
            roslynService = new RoslynService();
            messengerService = new MessengerService();
            fontService = new FontService();
            exportService = new ExportService(false, null);
            authenticationService = new AuthenticationService();
            dependencyService = new DependencyService();
            converterService = new ConverterService();
            userPreferencesService = new UserPreferencesService();
            clipboardService = new ClipboardService();
            nameService = new NameService();
            projectUpgraderService = new ProjectUpgraderService();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Log service.
        /// </summary>
        public static LogService LogService
        {
            get
            {
                // RoslynService logs compile results and errors here under its ROSLYNSERVICE tag.
                return logService;
            }
        }

        /// <summary>
        /// Gets the <see cref="ConverterService"/>.
        /// </summary>
        public static ConverterService ConverterService
        {
            get
            {
                return converterService;
            }
        }

        /// <summary>
        /// Gets the NameService ser.
        /// </summary>
        public static NameService NameService
        {
            get
            {
                return nameService;
            }
        }

        /// <summary>
        /// Gets the user preferences.
        /// </summary>
        public static UserPreferencesService UserPreferencesService
        {
            get
            {
                return userPreferencesService;
            }
        }

        /// <summary>
        /// Gets the UIThreadService.
        /// </summary>
        public static AUIThreadService UIThreadService
        {
            get
            {
                if (uiThreadService == null)
                {
                    // Throwing instead of returning null makes a missing assignment fail at its
                    // first use with a clear message.
                    throw new AccessViolationException("There is no UIThreadService.");
                }

                return uiThreadService;
            }

            // The value is not checked: assigning null makes the getter throw again, and a later
            // assignment replaces the service for every caller.
            set
            {
                uiThreadService = value;
            }
        }

        /// <summary>
        /// Gets the dependency management service.
        /// </summary>
        public static DependencyService DependencyService
        {
            get
            {
                return WaveEditorServices.dependencyService;
            }
        }

        /// <summary>
        /// Gets the Undo and Redo service.
        /// </summary>
        public static UndoRedoService UndoRedoService
        {
            get
            {
                return undoRedoService;
            }
        }

        /// <summary>
        /// Gets the serialization service.
        /// </summary>
        public static SerializationService SerializationService
        {
            get
            {
                return serializationService;
            }
        }

        /// <summary>
        /// Gets the ProjectService.
        /// </summary>
        public static ProjectService ProjectService
        {
            get
            {
                // RoslynService hooks this instance's OnProjectClosed event and reads
                // CurrentProject from it when loading a project.
                return projectService;
            }
        }

        /// <summary>
        /// Gets the Build Service.
        /// </summary>
        public static BuildService BuildService
        {
            get
            {
                return buildService;
            }
        }

        /// <summary>
        /// Gets the Process Service.
        /// </summary>
        public static ProcessService ProcessService
        {
            get
            {
                return processService;
            }
        }

        /// <summary>
        /// Gets the Messenger Service.
        /// </summary>
        public static MessengerService MessengerService
        {
            get
            {
                // RoslynService sends ReloadProjectMessage and UserPromptMessage through this
                // instance.
                return messengerService;
            }
        }

        /// <summary>
        /// Gets the font service.
        /// </summary>
        public static FontService FontService
        {
            get
            {
                return fontService;
            }
        }

        /// <summary>
        /// Gets the authentication service.
        /// </summary>
        public static AuthenticationService AuthenticationService
        {
            get
            {
                return authenticationService;
            }
        }

        /// <summary>
        /// Gets the export service.
        /// </summary>
        public static ExportService ExportService
        {
            get
            {
                return exportService;
            }
        }

        /// <summary>
        /// Gets the configuration service.
        /// </summary>
        public static ConfigurationService ConfigurationService
        {
            get
            {
                return WaveEditorServices.configurationService;
            }
        }

        /// <summary>
        /// Gets the AutoSaveService.
        /// </summary>
        public static AutoSaveService AutoSaveService
        {
            get
            {
                return autoSaveService;
            }
        }

        /// <summary>
        /// Gets the Analytics service.
        /// </summary>
        public static AnalyticsService AnalyticsService
        {
            get
            {
                return analyticsService;
            }
        }

        /// <summary>
        /// Gets the Roslyn service.
        /// </summary>
        public static RoslynService RoslynService
        {
            get
            {
                // The single RoslynService whose AssemblyList and file watcher the whole editor
                // shares; calling LoadProject on it compiles the current solution.
                return roslynService;
            }
        }

        /// <summary>
        /// Gets the clipboard service.
        /// </summary>
        public static ClipboardService ClipboardService
        {
            get
            {
                return clipboardService;
            }
        }

        /// <summary>
        /// Gets the project upgrader service.
        /// </summary>
        public static ProjectUpgraderService ProjectUpgraderService
        {
            get
            {
                return projectUpgraderService;
            }
        }
        #endregion
    }
}
