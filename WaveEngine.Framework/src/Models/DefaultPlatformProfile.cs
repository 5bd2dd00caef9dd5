/*
 * Keeps a fixed table of build profiles, one per platform and launcher type, each naming the
 * texture compression formats for images with and without alpha. The static constructor fills the
 * table once, before any lookup runs, and nothing here changes it afterwards. Lookups search it in
 * registration order and hand back a new ProfileModel with the fields copied, so a caller can edit
 * the result without altering the shared table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Models
{
    /// <summary>
    /// Default platform profile class.
    /// </summary>
    public class DefaultPlatformProfile
    {
        /// <summary>
        /// Registered entries in insertion order; that order decides which entry the first-match
        /// lookups return.
        /// </summary>
        private static List<ProfileModel> profiles;

        /// <summary>
        /// Launcher type for platforms registered with a single launcher, and for the first
        /// WindowsPhone entry.
        /// </summary>
        private const string Default = "Default";

        /// <summary>
        /// Initializes static members of the <see cref="DefaultPlatformProfile"/> class.
        /// </summary>
        static DefaultPlatformProfile()
        {
            profiles = new List<ProfileModel>();
            // Android is the only entry whose alpha and non-alpha formats differ.
            RegisterPlatform(PlatformType.Android, PixelFormat.ETC2_RGBA, PixelFormat.ETC1, Default, "AndroidProfile");
            RegisterPlatform(PlatformType.iOS, PixelFormat.PVR_4bpp_RGBA, PixelFormat.PVR_4bpp_RGBA, Default, "iOSProfile");
            RegisterPlatform(PlatformType.Linux, PixelFormat.DXT5, PixelFormat.DXT5, Default, "LinuxProfile");
            RegisterPlatform(PlatformType.MacOS, PixelFormat.DXT5, PixelFormat.DXT5, Default, "MacOSProfile");
            // Registered first among the Windows entries, so it is what GetDefaultPlatformProfile
            // returns for Windows.
            RegisterPlatform(PlatformType.Windows, PixelFormat.DXT5_SRGB, PixelFormat.DXT5_SRGB, "DirectX", "WindowsProfile");
            RegisterPlatform(PlatformType.Windows, PixelFormat.DXT5, PixelFormat.DXT5, "OpenGL", "WindowsOpenGLProfile");
            RegisterPlatform(PlatformType.Windows, PixelFormat.DXT5_SRGB, PixelFormat.DXT5_SRGB, "WpfInterop", "WindowsWPFProfile");
            RegisterPlatform(PlatformType.Windows, PixelFormat.DXT5_SRGB, PixelFormat.DXT5_SRGB, "FormInterop", "WindowsFormProfile");
            RegisterPlatform(PlatformType.Windows, PixelFormat.DXT5_SRGB, PixelFormat.DXT5_SRGB, "GTKInterop", "WindowsGTKProfile");
            RegisterPlatform(PlatformType.WindowsPhone, PixelFormat.DXT5_SRGB, PixelFormat.DXT5_SRGB, Default, "UWPProfile");
            RegisterPlatform(PlatformType.WindowsPhone, PixelFormat.DXT5_SRGB, PixelFormat.DXT5_SRGB, "MixedReality", "UWPMixedRealityProfile");
        }

        private static void RegisterPlatform(PlatformType platform, PixelFormat alphaCompressed, PixelFormat nonAlphaCompressed, string launcherType, string defaultName)
        {
            // Name is the platform enum's name, so all five Windows entries share the Name
            // "Windows" and differ only by LauncherType.
            profiles.Add(new ProfileModel()
            {
                Name = platform.ToString(),
                Platform = platform,
                LauncherType = launcherType,
                AlphaCompressionFormat = alphaCompressed,
                NonAlphaCompressionFormat = nonAlphaCompressed,
            });
        }

        /// <summary>
        /// Gets the default platform profile.
        /// </summary>
        /// <param name="platform">The platform.</param>
        /// <returns>The platform profile.</returns>
        public static ProfileModel GetDefaultPlatformProfile(PlatformType platform)
        {
            // Takes the first entry for the platform; a platform with no entry leaves profile null
            // and the next statement throws NullReferenceException.
            var profile = profiles.FirstOrDefault(p => p.Platform == platform);

            var result = new ProfileModel()
            {
                Name = profile.Name,
                Platform = profile.Platform,
                AlphaCompressionFormat = profile.AlphaCompressionFormat,
                NonAlphaCompressionFormat = profile.NonAlphaCompressionFormat,
                LauncherType = profile.LauncherType,
            };

            return result;
        }

        /// <summary>
        /// Gets the platform profile.
        /// </summary>
        /// <param name="platform">The platform.</param>
        /// <param name="launcherType">Type of the launcher.</param>
        /// <returns>The platform profile.</returns>
        public static ProfileModel GetPlatformProfile(PlatformType platform, string launcherType)
        {
            // Both fields must match; string == is ordinal and case-sensitive, so (Windows,
            // "OpenGL") finds the DXT5 entry but "opengl" finds none and throws when profile is
            // read.
            var profile = profiles.FirstOrDefault(p => p.Platform == platform && p.LauncherType == launcherType);

            var result = new ProfileModel()
            {
                Name = profile.Name,
                Platform = profile.Platform,
                AlphaCompressionFormat = profile.AlphaCompressionFormat,
                NonAlphaCompressionFormat = profile.NonAlphaCompressionFormat,
                LauncherType = profile.LauncherType,
            };

            return result;
        }

        /// <summary>
        /// Gets the platform launchers.
        /// </summary>
        /// <param name="platform">The platform.</param>
        /// <returns>The string collection.</returns>
        public static IEnumerable<string> GetPlatformLaunchers(PlatformType platform)
        {
            // Deferred query yielding launcher types in registration order, e.g. Windows gives
            // DirectX, OpenGL, WpfInterop, FormInterop, GTKInterop; an unregistered platform gives
            // an empty sequence.
            return profiles.Where(p => p.Platform == platform).Select(p => p.LauncherType);
        }
    }
}
