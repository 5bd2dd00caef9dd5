/*
 * Maps each target platform to the pixel formats used for low-quality and high-quality compressed
 * texture export. The static constructor registers nine entries into a private dictionary once,
 * before the class is first used, and GetPlatformInfo later reads them by platform. Lookups return
 * the registered instance itself, so changes to its public fields are seen by every later caller.
 */
using System.Collections.Generic;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;

namespace WaveEditor.Exporter
{
    /// <summary>
    /// Platform Export Information
    /// </summary>
    public class PlatformExportInfo
    {
        /// <summary>
        /// Dictionary key for this entry, so each registered entry needs a distinct platform.
        /// </summary>
        public PlatformType Platform;
        /// <summary>
        /// Format for low-quality compressed export; some platforms, such as WindowsPhone81, set
        /// Uncompressed here.
        /// </summary>
        public PixelFormat CompressedLowQuality;
        public PixelFormat CompressedHighQuality;

        /// <summary>
        /// Static field initializers run before this body even though platforms is declared further
        /// down, so the dictionary already exists when RegisterPlatform is called here.
        /// </summary>
        static PlatformExportInfo()
        {
            RegisterPlatform(new PlatformExportInfo()
            {
                Platform = PlatformType.Android,
                CompressedLowQuality = PixelFormat.ETC1,
                CompressedHighQuality = PixelFormat.ATC257,
            });

            RegisterPlatform(new PlatformExportInfo()
            {
                Platform = PlatformType.Windows10,
                CompressedLowQuality = PixelFormat.Compressed_DXT5,
                CompressedHighQuality = PixelFormat.ATC257,
            });

            RegisterPlatform(new PlatformExportInfo()
            {
                Platform = PlatformType.WindowsPhone81,
                CompressedLowQuality = PixelFormat.Uncompressed,
                CompressedHighQuality = PixelFormat.Uncompressed,
            });

            RegisterPlatform(new PlatformExportInfo()
            {
                Platform = PlatformType.WindowsPhone10,
                CompressedLowQuality = PixelFormat.Uncompressed,
                CompressedHighQuality = PixelFormat.Uncompressed,
            });

            RegisterPlatform(new PlatformExportInfo()
            {
                Platform = PlatformType.Xamarin,
                CompressedLowQuality = PixelFormat.ETC1,
                CompressedHighQuality = PixelFormat.Uncompressed,
            });

            RegisterPlatform(new PlatformExportInfo()
            {
                Platform = PlatformType.Windows,
                CompressedLowQuality = PixelFormat.Uncompressed,
                CompressedHighQuality = PixelFormat.Compressed_PVR4BPP_4,
            });

            RegisterPlatform(new PlatformExportInfo()
            {
                Platform = PlatformType.iOS,
                CompressedLowQuality = PixelFormat.Compressed_PVR2BPP_2,
                CompressedHighQuality = PixelFormat.Compressed_PVR4BPP_4,
            });

            RegisterPlatform(new PlatformExportInfo()
            {
                Platform = PlatformType.Linux,
                CompressedLowQuality = PixelFormat.Compressed_DXT5,
                CompressedHighQuality = PixelFormat.Compressed_PVR4BPP_4,
            });

            RegisterPlatform(new PlatformExportInfo()
            {
                Platform = PlatformType.macOS,
                CompressedLowQuality = PixelFormat.Compressed_PVR2BPP_2,
                CompressedHighQuality = PixelFormat.Compressed_PVR4BPP_4,
            });
        }

        /// <summary>
        /// Gets the platform information.
        /// </summary>
        /// <param name="platform">The platform.</param>
        public static PlatformExportInfo GetPlatformInfo(WaveEngine.Common.PlatformType platform)
        {
            // The indexer throws KeyNotFoundException for any platform that the static constructor
            // did not register.
            return platforms[platform];
        }

        private static Dictionary<WaveEngine.Common.PlatformType, PlatformExportInfo> platforms = new Dictionary<WaveEngine.Common.PlatformType, PlatformExportInfo>();

        /// <summary>
        /// Registers the platform.
        /// </summary>
        /// <param name="platform">The platform.</param>
        private static void RegisterPlatform(PlatformExportInfo platform)
        {
            // Add throws ArgumentException on a duplicate platform, which would make the static
            // constructor fail and every later use of the type throw TypeInitializationException.
            platforms.Add(platform.Platform, platform);
        }
    }
}
