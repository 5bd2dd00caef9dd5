using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Entity that acts like an trigger volume.
    /// </summary>
    [DataContractAttribute(Namespace = "WaveEngine.Framework.Physics3D")]
    public class TriggerVolume3D : Drawable3D
    {        
        /// <summary>
        /// Occurs when a camera has entered the volume of the trigger.
        /// </summary>
        public event EventHandler<Camera> TriggerEnter;

        /// <summary>
        /// Occurs when a camera has left the volume of the trigger.
        /// </summary>
        public event EventHandler<Camera> TriggerExit;

        /// <summary>
        /// A collider component of the Box type that defines the volume of this trigger.
        /// </summary>
        [RequiredComponent]
        public BoxCollider3D BoxCollider;

        /// <summary>
        /// Cameras currently inside the volume; enter and exit are reported only when a camera
        /// joins or leaves this list.
        /// </summary>
        private List<Camera> containingCameras;
        private List<Lens> lenses;

        /// <summary>
        /// Override this method in order to initialize the instance of the class.
        /// This method is invoked one time only and before the first call to the method Update().
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();         
            containingCameras = new List<Camera>();
            lenses = new List<Lens>();
        }   
        
              
        /// <summary>
        /// Resolve the nessecary dependency. This method is invoked when the component must resolve the cross-references
        /// with another components, before the first call to the Update() method.
        /// </summary>
        internal protected override void ResolveDependencies()
        {
            base.ResolveDependencies();

            // Components that are not a Lens give null, which AddLens ignores.
            foreach (Component component in Owner.Components)
            {
                Lens lens = component as Lens;
                this.AddLens(lens);
            }
        }

        public void AddLens(Lens lens)
        {
            // Inactive or duplicate lenses are rejected, and calls made before Initialize are
            // ignored because the list is still null.
            if (lens != null && lenses != null && !lenses.Contains(lens) && lens.Active)
            {
                lenses.Add(lens);

                // Cameras already inside get the new lens at once rather than waiting to re-enter.
                foreach (Camera camera in containingCameras)
                {
                    camera.Lenses.Add(lens);                
                }
            }
        }

        public void RemoveLens(Lens lens)
        {
            if (lens != null && lenses != null && lenses.Contains(lens))
            {
                lenses.Remove(lens);
                foreach (Camera camera in containingCameras)
                {
                    camera.Lenses.Remove(lens);
                }
            }
        }

        /// <summary>
        /// Free the resolved dependency. This method is invoked when a dependent component has been removed,
        /// used in many case for to clear the resolved dependency.
        /// </summary>
        internal protected override void DeleteDependencies()
        {
            base.DeleteDependencies();
            
            foreach(Lens lens in new List<Lens>(lenses))
            {
                if (!Owner.Components.Contains(lens))
                {
                    this.RemoveLens(lens);
                }
            }
        }

        /// <summary>
        /// Checks whether the current drawing camera is inside the volume.
        /// </summary>
        /// <param name="gameTime">Current game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            // Only the camera now drawing is tested, so each camera's membership changes only
            // during its own draw pass.
            Camera currentCamera = RenderManager.CurrentDrawingCamera;

            var position = currentCamera.Position;
            var isInVolume = this.BoxCollider.PointTest(position);
            if (isInVolume)
            {             
                // Lenses are added and TriggerEnter fires only on the transition into the volume,
                // not on every frame spent inside.
                if (!this.containingCameras.Contains(currentCamera))
                {
                    this.containingCameras.Add(currentCamera);

                    foreach (Lens lens in lenses)
                    {
                        currentCamera.Lenses.Add(lens);
                    }

                    if (this.TriggerEnter != null)
                    {
                        this.TriggerEnter(this, currentCamera);
                    }
                }
                
            }
            else
            {
                // Removing the lenses on exit undoes what was added on entry, so a camera carries
                // them only while inside.
                if (this.containingCameras.Contains(currentCamera))
                {
                    this.containingCameras.Remove(currentCamera);

                    foreach (Lens lens in lenses)
                    {
                        currentCamera.Lenses.Remove(lens);
                    }

                    if (this.TriggerExit != null)
                    {
                        this.TriggerExit(this, currentCamera);
                    }
                }
            }
        }

        internal protected override void Dispose(bool disposing)
        {
        }
    }
}
