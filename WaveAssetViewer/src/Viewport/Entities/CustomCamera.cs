/*
 * Fixed 3D camera entity that attaches a CustomCameraBehavior when it is constructed and forwards
 * LookAt, Zoom, Orbit and Pan to it, so callers drive the orbit camera through the entity.
 */
using WaveAssetViewer.Viewport.Components;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;

namespace WaveAssetViewer.Viewport.Entities
{
    public class CustomCamera : FixedCamera3D
    {
        private CustomCameraBehavior behavior;

        public CustomCamera(string name, Vector3 position, Vector3 lookAt)
            : base(name, position, lookAt)
        {
            this.behavior = new CustomCameraBehavior();
            entity.AddComponent(behavior);
        }

        public Vector3 LookAt
        {
            get { return this.behavior.LookAt; }
            set { this.behavior.LookAt = value; }
        }

        /// <summary>
        /// Passes an absolute distance; the change shows up on the behavior's next Update.
        /// </summary>
        public void Zoom(float zoom)
        {
            this.behavior.Zoom(zoom);
        }

        public void Orbit(Vector2 rotation)
        {
            this.behavior.Orbit(rotation);
        }

        public void Pan(Vector2 pan)
        {
            this.behavior.Pan(pan);
        }
    }
}
