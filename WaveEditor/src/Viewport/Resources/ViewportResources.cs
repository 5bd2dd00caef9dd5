/*
 * Loads the editor viewport's icon and view textures from PNG files embedded in this assembly, on
 * first use, and keeps each one in its own static field. Every property passes its field and file
 * name to LoadTexture, which fills the field by reference, so later reads return the same texture.
 * A texture that cannot be found leaves its field null and is looked up again on the next read.
 */
using System.IO;

using WaveEngine.Common.Helpers;
using WaveEngine.Common.IO;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Resources;
using WaveEngine.Framework.Services;

namespace WaveEditor.Viewport.Resources
{
    public static class ViewportResources
    {
        static public Texture2D Back
        {
            get
            {
                return LoadTexture(ref back, "Back.png");
            }

        }

        static public Texture2D Bottom
        {
            get
            {
                return LoadTexture(ref bottom, "Bottom.png");
            }
        }

        static public Texture2D Camera
        {
            get
            {
                return LoadTexture(ref camera, "Camera.png");
            }
        }

        static public Texture2D CameraPreviewShadow
        {
            get
            {
                return LoadTexture(ref cameraePreviewShadow, "cameraPreviewShadow.png");
            }
        }
        static public Texture2D DirectionalLight
        {
            get
            {
                return LoadTexture(ref directionalLight, "DirectionalLight.png");
            }
        }

        static public Texture2D Front
        {
            get
            {
                return LoadTexture(ref front, "Front.png");
            }
        }

        static public Texture2D Left
        {
            get
            {
                return LoadTexture(ref left, "Left.png");
            }
        }

        static public Texture2D Particles
        {
            get
            {
                return LoadTexture(ref particles, "Particles.png");
            }
        }

        static public Texture2D PointDisable
        {
            get
            {
                // PointDisable and PointEnable are the two textures a Dot swaps between when its
                // selection changes.
                return LoadTexture(ref pointDisable, "pointDisable.png");
            }
        }

        static public Texture2D PointEnable
        {
            get
            {
                return LoadTexture(ref pointEnable, "pointEnable.png");
            }
        }

        static public Texture2D PointLight
        {
            get
            {
                return LoadTexture(ref pointLight, "PointLight.png");
            }

        }
        static public Texture2D Right
        {
            get
            {
                return LoadTexture(ref right, "Right.png");
            }
        }

        static public Texture2D Sound
        {
            get
            {
                return LoadTexture(ref sound, "Sound.png");
            }
        }

        static public Texture2D SpotLight
        {
            get
            {
                return LoadTexture(ref spotLight, "SpotLight.png");
            }

        }

        static public Texture2D Top
        {
            get
            {
                return LoadTexture(ref top, "Top.png");
            }

        }

        static public Texture2D TriggerVolume
        {
            get
            {
                return LoadTexture(ref triggerVolume, "TriggerVolume.png");
            }

        }


        /// <summary>
        /// One cache slot per property. Null means the texture is not loaded yet or was not found.
        /// </summary>
        private static Texture2D back;
        private static Texture2D bottom;
        private static Texture2D camera;
        private static Texture2D cameraePreviewShadow;
        private static Texture2D directionalLight;
        private static Texture2D front;
        private static Texture2D left;
        private static Texture2D particles;
        private static Texture2D pointDisable;
        private static Texture2D pointEnable;
        private static Texture2D pointLight;
        private static Texture2D right;
        private static Texture2D sound;
        private static Texture2D spotLight;
        private static Texture2D top;
        private static Texture2D triggerVolume;


        /// <summary>
        /// Returns the cached texture when the field is set. Otherwise it tries two embedded
        /// resource names and decodes the first stream found on WaveServices.GraphicsDevice, so the
        /// first read of any property needs the graphics device ready.
        /// </summary>
        private static Texture2D LoadTexture(ref Texture2D texture, string path)
        {
            if (texture == null)
            {
                var sourceAssembly = ReflectionHelper.GetTypeAssembly(typeof(ViewportResources));
                string projectName = sourceAssembly.GetName().Name;
                // Resource names are built from the assembly name. For an assembly named A, Camera
                // tries A.Camera.png first and then A.Resources.Camera.png.
                var resource = projectName + "." + path;
                Stream resourceStream = ResourceLoader.GetEmbeddedResourceStream(sourceAssembly, resource);
                if (resourceStream == null)
                {
                    resource = projectName + ".Resources." + path;
                    resourceStream = ResourceLoader.GetEmbeddedResourceStream(sourceAssembly, resource);
                }

                // Writing through the ref parameter stores the texture in the caller's static
                // field, and the stream is disposed once the texture exists. If neither name is
                // found, null is returned and nothing is cached.
                if (resourceStream != null)
                {
                    texture = Texture2D.FromFile(WaveServices.GraphicsDevice, resourceStream);
                    resourceStream.Dispose();
                }
            }

            return texture;

        }
    }
}
