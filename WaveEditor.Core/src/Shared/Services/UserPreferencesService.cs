/*
 * Wraps a ProjectUserPreferences model for the current project, loading it from User.prefs under
 * the solution's Intermediate/UserPreferences folder and saving it back there. Several setters
 * write the model and then broadcast a messenger message so the editor follows the change, and the
 * near and far plane setters first refuse values that would put near beyond far. Load must run
 * before any property is used, since every getter reads the model and Save needs the path Load
 * builds. When the project service reports a loaded project, the preferences are re-sent to
 * listeners.
 */
using System;
using System.IO;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Shared.Model;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Shared.Services
{
    public class UserPreferencesService
    {
        private const string UserPreferencesDirectory = "Intermediate/UserPreferences";
        private const string UserPreferencesFilename = "User.prefs";

        private ProjectUserPreferences model;
        private string filePath;

        public UserPreferencesService()
        {
            // Subscription happens at construction, so WaveEditorServices.ProjectService must
            // already exist when this service is created.
            WaveEditorServices.ProjectService.OnProjectLoaded += this.OnProjectLoaded;
        }

        private void OnProjectLoaded(object sender, EventArgs e)
        {
            // Assigning each property to itself runs its setter, which re-broadcasts the stored
            // value so listeners pick up this project's preferences; the model must already be
            // loaded or the first getter throws. Near plane, far plane and SceneId are not re-sent
            // here, and ErrorPauseEnabled sends only once Loaded is true.
            this.SceneMode = this.SceneMode;
            this.GridEnabled = this.GridEnabled;
            this.Camera2dPosition = this.Camera2dPosition;
            this.Camera2dZoom = this.Camera2dZoom;
            this.Camera3dPosition = this.Camera3dPosition;
            this.Camera3dRotation = this.Camera3dRotation;
            this.Camera3dFOV = this.Camera3dFOV;
            this.Camera3dSpeed = this.Camera3dSpeed;
            this.ErrorPauseEnabled = this.ErrorPauseEnabled;
        }

        public void Load()
        {
            // The path is captured once here from the current project's solution directory, and
            // Save keeps writing to it until Load runs again.
            this.filePath = FileUtils.PathCombine(
                WaveEditorServices.ProjectService.CurrentProject.SolutionDirectory,
                UserPreferencesService.UserPreferencesDirectory,
                UserPreferencesService.UserPreferencesFilename);

            if (File.Exists(this.filePath))
            {
                this.model = WaveEditorServices.SerializationService.Deserialize<ProjectUserPreferences>(this.filePath);
            }
            else
            {
                // Without a file, the constructor defaults are used and nothing is written until
                // Save is called.
                this.model = new ProjectUserPreferences();
            }

            // Set last, after the model is ready, so OnLoaded handlers can read any property; each
            // call to Load raises the event again.
            this.Loaded = true;
        }

        public void Save()
        {
            // The directory is checked and created only when the file is missing, so the first
            // Save for a project builds Intermediate/UserPreferences before serializing into it.
            if (!File.Exists(this.filePath))
            {
                var directory = Path.GetDirectoryName(this.filePath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }

            WaveEditorServices.SerializationService.Serialize<ProjectUserPreferences>(this.filePath, this.model);
        }

        public string SceneId
        {
            get => this.model.SceneId;
            set => this.model.SceneId = value;
        }

        public ModeChangedMessage.Modes SceneMode
        {
            get => this.model.SceneMode;
            set
            {
                this.model.SceneMode = value;
                WaveEditorServices.MessengerService.Send(this, new ModeChangedMessage(value));
            }
        }

        public Vector3 Camera3dPosition
        {
            get => this.model.Camera3dPosition;
            set => this.model.Camera3dPosition = value;
        }

        public Vector3 Camera3dRotation
        {
            get => this.model.Camera3dRotation;
            set => this.model.Camera3dRotation = value;
        }

        public Vector2 Camera2dPosition
        {
            get => this.model.Camera2dPosition;
            set => this.model.Camera2dPosition = value;
        }

        public Vector2 Camera2dZoom
        {
            get => this.model.Camera2dZoom;
            set => this.model.Camera2dZoom = value;
        }

        public bool GridEnabled
        {
            get => this.model.GridEnabled;
            set
            {
                this.model.GridEnabled = value;
                WaveEditorServices.MessengerService.Send(this, new ShowHideGridMessage(value));
            }
        }

        public float Camera3dNearPlane
        {
            get => this.model.Camera3dNearPlane;
            set
            {
                // Equal values pass; only a near plane strictly greater than the far plane is
                // refused, leaving the model unchanged and sending a Warning prompt. With far
                // 12000, near 0.1 is stored and broadcast, while near 15000 is refused.
                if ((value > Camera3dFarPlane))
                {
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Camera Options", "NearPlane value must be higher than FarPlane value", UserPromptMessage.MessageType.Warning));
                    return;
                }

                this.model.Camera3dNearPlane = value;
                WaveEditorServices.MessengerService.Send(new CameraNearPlaneMessage(value));
            }
        }

        public float Camera3dFarPlane
        {
            get => this.model.Camera3dFarPlane;
            set
            {
                // Mirror check: with near 0.1, a far value of 0.05 is refused with the same
                // Warning, while 0.1 is accepted.
                if ((value < Camera3dNearPlane))
                {
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Camera Options", "NearPlane value must be higher than FarPlane value", UserPromptMessage.MessageType.Warning));
                    return;
                }

                this.model.Camera3dFarPlane = value;
                WaveEditorServices.MessengerService.Send(new CameraFarPlaneMessage(value));
            }
        }

        public float Camera3dFOV
        {
            get => this.model.Camera3dFOV;
            set
            {
                this.model.Camera3dFOV = value;
                WaveEditorServices.MessengerService.Send(new CameraFOVMessage(value));
            }
        }

        public float Camera3dSpeed
        {
            get => this.model.Camera3dSpeed;
            set
            {
                this.model.Camera3dSpeed = value;
                WaveEditorServices.MessengerService.Send(new CameraSpeedMessage(value));
            }
        }

        public bool ErrorPauseEnabled
        {
            get => this.model.ErrorPauseEnabled;
            set
            {
                // Before Load has set Loaded, the value is dropped silently, neither stored nor
                // broadcast.
                if (Loaded)
                {
                    this.model.ErrorPauseEnabled = value;
                    WaveEditorServices.MessengerService.Send(new ErrorPauseMessage(value));
                }
            }
        }

        public event EventHandler OnLoaded;

        private bool loaded;
        public bool Loaded
        {
            get => loaded;
            // Only Load sets Loaded, always to true; every assignment raises OnLoaded with null
            // event args when anyone is subscribed.
            private set
            {
                this.loaded = value;

                if (this.OnLoaded != null)
                {
                    this.OnLoaded(this, null);
                }
            }
        }
    }
}
