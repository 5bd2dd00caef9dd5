namespace WaveEditor.Exporter.Utils
{
    /// <summary>
    /// Exporter error codes
    /// </summary>
    public enum FailCode
    {
        /// <summary>
        /// Failed to parse arguments
        /// </summary>
        FailedParsingArguments = 1,

        /// <summary>
        /// Exporting images
        /// </summary>
        ImageExporter = 2,

        /// <summary>
        /// Exporting maps
        /// </summary>
        MapExporter = 3,

        /// <summary>
        /// Source contains no images
        /// </summary>
        NoImages = 4,

        /// <summary>
        /// Source contains repeated images
        /// </summary>
        ImageNameCollision = 5,

        /// <summary>
        /// Failed to load image
        /// </summary>
        FailedToLoadImage = 6,

        /// <summary>
        /// Failed to pack image
        /// </summary>
        FailedToPackImage = 7,

        /// <summary>
        /// Failed to create image
        /// </summary>
        FailedToCreateImage = 8,

        /// <summary>
        /// Failed to save image
        /// </summary>
        FailedToSaveImage = 9,

        /// <summary>
        /// Failed to save map
        /// </summary>
        FailedToSaveMap = 10
    }
}
