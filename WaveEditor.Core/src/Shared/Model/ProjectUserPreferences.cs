/*
 * Holds the per-project editor preferences that UserPreferencesService reads from and writes to
 * User.prefs through the serialization service, with every field marked for data-contract
 * serialization. The constructor supplies the defaults used when no file exists: 3D scene mode,
 * grid and error pause on, and a 3D camera raised above the origin.
 */
using System.Runtime.Serialization;
using WaveEditor.Core.Messages;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Shared.Model
{
    [DataContract]
    public class ProjectUserPreferences
    {
        [DataMember]
        public string SceneId;

        [DataMember]
        public ModeChangedMessage.Modes SceneMode;

        [DataMember]
        public Vector3 Camera3dPosition;

        [DataMember]
        public Vector3 Camera3dRotation;

        [DataMember]
        public float Camera3dNearPlane;

        [DataMember]
        public float Camera3dFarPlane;

        [DataMember]
        public float Camera3dFOV;

        [DataMember]
        public float Camera3dSpeed;

        [DataMember]
        public Vector2 Camera2dPosition;

        [DataMember]
        public Vector2 Camera2dZoom;

        [DataMember]
        public bool GridEnabled;

        [DataMember]
        public bool ErrorPauseEnabled;

        public ProjectUserPreferences()
        {
            this.SceneId = null;
            this.SceneMode = ModeChangedMessage.Modes.mode3D;
            // 3.535 is about 5 × sin 45°, so the camera sits 5 units from the origin at 45 degrees
            // of elevation; the -0.7853981 radian (-45°) pitch below and the 45° FOV use the same
            // π/4 value.
            this.Camera3dPosition = new Vector3(0, 3.535f, 3.535f);
            this.Camera3dRotation = new Vector3(-0.7853981f, 0, 0);
            this.Camera3dNearPlane = 0.1f;
            this.Camera3dFarPlane = 12000;
            this.Camera3dFOV = 0.7853981f;
            this.Camera3dSpeed = 10f;
            this.Camera2dPosition = Vector2.Zero;
            this.Camera2dZoom = Vector2.One;
            this.GridEnabled = true;
            this.ErrorPauseEnabled = true;
        }
    }
}
