namespace WaveTestCore.Model
{
    /// <summary>
    /// Holds one captured frame; Data is filled by ScreenshotHelper as four bytes per pixel in R,
    /// G, B, A order, so its length is Width * Height * 4.
    /// </summary>
    public class ScreenShot
    {
        /// <summary>
        /// Sets the data.
        /// </summary>
        public byte[] Data { get; set; }
        
        /// <summary>
        /// Sets the width
        /// </summary>        
        public int Width { get; set; }
        
        /// <summary>
        /// Sets the hight
        /// </summary>
        public int Height { get; set; }
    }
}
