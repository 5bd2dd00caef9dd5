using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using WaveEngine.Framework.Graphics;
using Rectangle = WaveEngine.Common.Math.Rectangle;

namespace WaveEditor.Exporter.Utils
{
    /// <summary>
    /// Packs the images of a sprite sheet folder into one atlas: <see cref="Pack"/> places them
    /// (row after row, tallest first unless the order is kept) and gives their rectangles and the
    /// atlas size; <see cref="GenerateImage"/> draws the atlas from those rectangles.
    /// </summary>
    public class ImagePacker
    {
        /// <summary>
        /// Places images in an atlas.
        /// </summary>
        /// <param name="imageFiles">The image files; each sprite is named after its file without extension.</param>
        /// <param name="requirePowerOfTwo">Whether the atlas sides are powers of two.</param>
        /// <param name="requireSquareImage">Whether the atlas is square.</param>
        /// <param name="maximumWidth">The largest atlas width (0: no limit).</param>
        /// <param name="maximumHeight">The largest atlas height (0: no limit).</param>
        /// <param name="imagePadding">The free pixels around each image.</param>
        /// <param name="keepOrder">Whether the images are placed in the given order.</param>
        /// <param name="resources">The sprites by name, with their rectangles (an empty map when there are no images).</param>
        /// <param name="outputWidth">The atlas width.</param>
        /// <param name="outputHeight">The atlas height.</param>
        /// <returns>0 when the images were packed, else the <see cref="FailCode"/>.</returns>
        public int Pack(IEnumerable<string> imageFiles, bool requirePowerOfTwo, bool requireSquareImage, int maximumWidth, int maximumHeight, int imagePadding, bool keepOrder, ref Dictionary<string, SpriteSheetResource> resources, ref int outputWidth, ref int outputHeight)
        {
            var sizes = new List<KeyValuePair<string, Size>>();
            foreach (string file in imageFiles)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (sizes.Any(s => s.Key == name))
                {
                    return (int)FailCode.ImageNameCollision;
                }

                try
                {
                    using (Bitmap bitmap = LoadImage(file))
                    {
                        sizes.Add(new KeyValuePair<string, Size>(name, bitmap.Size));
                    }
                }
                catch (Exception)
                {
                    return (int)FailCode.FailedToLoadImage;
                }
            }

            if (sizes.Count == 0)
            {
                resources = new Dictionary<string, SpriteSheetResource>();
                return (int)FailCode.NoImages;
            }

            if (!keepOrder)
            {
                sizes = sizes.OrderByDescending(s => s.Value.Height).ThenByDescending(s => s.Value.Width).ToList();
            }

            int limitWidth = maximumWidth > 0 ? maximumWidth : Math.Max(
                sizes.Max(s => s.Value.Width) + (2 * imagePadding),
                MiscHelper.FindNextPowerOfTwo((int)Math.Ceiling(Math.Sqrt(sizes.Sum(s => (double)(s.Value.Width + (2 * imagePadding)) * (s.Value.Height + (2 * imagePadding)))))));
            int limitHeight = maximumHeight > 0 ? maximumHeight : int.MaxValue;

            var packed = new Dictionary<string, SpriteSheetResource>();
            int width = 0;
            int height = 0;
            try
            {
                int x = 0;
                int y = 0;
                int rowHeight = 0;
                foreach (var size in sizes)
                {
                    int cellWidth = size.Value.Width + (2 * imagePadding);
                    int cellHeight = size.Value.Height + (2 * imagePadding);
                    if (x > 0 && x + cellWidth > limitWidth)
                    {
                        x = 0;
                        y += rowHeight;
                        rowHeight = 0;
                    }

                    if (x + cellWidth > limitWidth || y + cellHeight > limitHeight)
                    {
                        throw new OutOfSpaceException($"{size.Key} does not fit in {limitWidth}x{limitHeight}");
                    }

                    packed[size.Key] = new SpriteSheetResource()
                    {
                        Index = packed.Count,
                        Name = size.Key,
                        Rectangle = new Rectangle(x + imagePadding, y + imagePadding, size.Value.Width, size.Value.Height),
                    };

                    x += cellWidth;
                    rowHeight = Math.Max(rowHeight, cellHeight);
                    width = Math.Max(width, x);
                    height = Math.Max(height, y + cellHeight);
                }
            }
            catch (OutOfSpaceException)
            {
                return (int)FailCode.FailedToPackImage;
            }

            if (requirePowerOfTwo)
            {
                width = MiscHelper.FindNextPowerOfTwo(width);
                height = MiscHelper.FindNextPowerOfTwo(height);
            }

            if (requireSquareImage)
            {
                width = height = Math.Max(width, height);
            }

            if ((maximumWidth > 0 && width > maximumWidth) || (maximumHeight > 0 && height > maximumHeight))
            {
                return (int)FailCode.FailedToPackImage;
            }

            resources = packed;
            outputWidth = width;
            outputHeight = height;
            return 0;
        }

        /// <summary>
        /// Draws the atlas: each image of the folder that names a sprite is drawn in the sprite's
        /// rectangle.
        /// </summary>
        /// <param name="directory">The sprite sheet folder.</param>
        /// <param name="resources">The sprites by name.</param>
        /// <param name="width">The atlas width.</param>
        /// <param name="height">The atlas height.</param>
        /// <param name="image">The atlas.</param>
        public void GenerateImage(string directory, Dictionary<string, SpriteSheetResource> resources, int width, int height, out Bitmap image)
        {
            image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(System.Drawing.Color.Transparent);
                foreach (string file in Directory.GetFiles(directory))
                {
                    SpriteSheetResource resource;
                    if (resources == null
                        || !Preprocessor.TexturePreprocessor.TextureExtension.Contains(Path.GetExtension(file).ToLowerInvariant())
                        || !resources.TryGetValue(Path.GetFileNameWithoutExtension(file), out resource))
                    {
                        continue;
                    }

                    using (Bitmap sprite = LoadImage(file))
                    {
                        var rectangle = resource.Rectangle;
                        graphics.DrawImage(sprite, new System.Drawing.Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
                    }
                }
            }
        }

        private static Bitmap LoadImage(string file)
        {
            if (Path.GetExtension(file).ToLowerInvariant() == ".tga")
            {
                return Paloma.TargaImage.LoadTargaImage(file);
            }

            using (var stream = File.OpenRead(file))
            using (var loaded = Image.FromStream(stream))
            {
                return new Bitmap(loaded);
            }
        }
    }
}
