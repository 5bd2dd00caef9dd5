/*
 * Converts between GDK pixbufs and raw byte arrays for thumbnails, and loads image files from
 * disk. FromColorArray assumes a fixed 100×100 RGBA layout and returns null when conversion fails.
 */
using Gdk;
using System;
using System.Runtime.InteropServices;

namespace WaveEditor.GTKUtils.Helpers
{
    public class PixbufHelper
    {
        public static readonly int ThumbnailSize = 100;

        public static Pixbuf GetPixbuf(string path)
        {
            using (System.IO.FileStream fs = System.IO.File.OpenRead(path))
            {
                return new Pixbuf(fs);
            }
        }

        /// <summary>
        /// The pixbuf is decoded at the requested width and height, and the file stream is closed
        /// once loading finishes.
        /// </summary>
        public static Pixbuf GetPixbuf(string path, int width, int height)
        {
            using (System.IO.FileStream fs = System.IO.File.OpenRead(path))
            {
                return new Pixbuf(fs, width, height);
            }
        }

        /// <summary>
        /// Copies Width × Height × NChannels bytes from the pixel pointer; a 100×100 image with
        /// four channels gives 40000 bytes.
        /// </summary>
        public static byte[] ToColorArray(Pixbuf texture)
        {
            int Channel = texture.NChannels;
            IntPtr Pixels = texture.Pixels;
            var ColorSize = texture.Width * texture.Height * texture.NChannels;

            var colors = new byte[ColorSize];

            Marshal.Copy(Pixels, colors, 0, ColorSize);

            return colors;
        }

        /// <summary>
        /// Reads colors as 100×100 RGBA at 8 bits per channel with a 400-byte row stride; a
        /// scaleFactor of 0.5 yields 50×50, and any exception returns null.
        /// </summary>
        public static Pixbuf FromColorArray(byte[] colors, float scaleFactor = 1)
        {
            Pixbuf newPixbuf = null;
            try
            {
                int bufferSize = 4;
                newPixbuf = new Pixbuf(colors, true, 8, ThumbnailSize, ThumbnailSize, bufferSize * ThumbnailSize);
                if (scaleFactor != 1)
                {
                    newPixbuf = newPixbuf.ScaleSimple((int)(ThumbnailSize * scaleFactor), (int)(ThumbnailSize * scaleFactor), InterpType.Bilinear);
                }
            }
            catch (Exception)
            {
                newPixbuf = null;
            }
            return newPixbuf;
        }
    }
}
