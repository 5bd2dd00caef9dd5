// The TGA reader that WaveEditor.Exporter's TextureExporter, TexturePreprocessor and ImagePacker call. Decoding
// (uncompressed and run-length encoded true-colour and grey images, either origin)
// is handed on to the Pfim package; this wraps its pixels in a 32-bit GDI+ bitmap.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Pfim;
using ImageFormat = Pfim.ImageFormat;

namespace Paloma
{
    /// <summary>
    /// Reads Targa (.tga) images.
    /// </summary>
    public static class TargaImage
    {
        /// <summary>
        /// Loads a .tga file.
        /// </summary>
        /// <param name="filename">The file.</param>
        /// <returns>The image, 32 bits per pixel with alpha.</returns>
        public static Bitmap LoadTargaImage(string filename)
        {
            using (IImage image = global::Pfim.Pfim.FromFile(filename))
            {
                if (image.Compressed)
                {
                    image.Decompress();
                }

                var bitmap = new Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                var data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                try
                {
                    var row = new byte[image.Width * 4];
                    for (int y = 0; y < image.Height; y++)
                    {
                        for (int x = 0; x < image.Width; x++)
                        {
                            int source = (y * image.Stride) + (x * image.BitsPerPixel / 8);
                            int target = x * 4;
                            switch (image.Format)
                            {
                                case ImageFormat.Rgba32:
                                    Array.Copy(image.Data, source, row, target, 4);
                                    break;
                                case ImageFormat.Rgb24:
                                    Array.Copy(image.Data, source, row, target, 3);
                                    row[target + 3] = 255;
                                    break;
                                case ImageFormat.Rgb8:
                                    row[target] = row[target + 1] = row[target + 2] = image.Data[source];
                                    row[target + 3] = 255;
                                    break;
                                default:
                                    throw new NotSupportedException($"{filename}: Targa pixel format {image.Format} is not supported");
                            }
                        }

                        Marshal.Copy(row, 0, data.Scan0 + (y * data.Stride), row.Length);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }

                return bitmap;
            }
        }
    }
}
