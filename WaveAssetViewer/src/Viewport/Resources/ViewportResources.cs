/*
 * Lazily loads textures embedded in this assembly and caches each one in a static field behind its
 * property.
 */
using System.IO;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.IO;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveAssetViewer.Viewport.Resources
{
    public static class ViewportResources
    {
        private static Texture2D sound;
        public static Texture2D Sound { get { return LoadTexture(ref sound, "Sound.png"); } }

        /// <summary>
        /// Looks up "&lt;assembly&gt;.&lt;path&gt;" first, then
        /// "&lt;assembly&gt;.Resources.&lt;path&gt;". When neither stream exists it returns null
        /// and leaves the cache empty, so the next access tries again.
        /// </summary>
        private static Texture2D LoadTexture(ref Texture2D texture, string path)
        {
            if (texture == null)
            {
                var assembly = ReflectionHelper.GetTypeAssembly(typeof(ViewportResources));
                string assemblyName = assembly.GetName().Name;

                string assemblyResource = assemblyName + "." + path;
                Stream resourceStream = ResourceLoader.GetEmbeddedResourceStream(assembly, assemblyResource);

                if (resourceStream == null)
                {
                    assemblyResource = assemblyName + ".Resources." + path;
                    resourceStream = ResourceLoader.GetEmbeddedResourceStream(assembly, assemblyResource);
                }

                if (resourceStream != null)
                {
                    texture = Texture2D.FromFile(WaveServices.GraphicsDevice, resourceStream);
                    // The stream is released right after the texture has been created from it.
                    resourceStream.Dispose();
                }
            }

            return texture;
        }
    }
}
