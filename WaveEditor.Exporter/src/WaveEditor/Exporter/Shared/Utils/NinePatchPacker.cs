/*
 * Reads nine-patch guide marks from a bitmap whose outer one-pixel border holds black pixels, and
 * turns them into rectangles in the inner image's coordinates, optionally scaled.
 * SearchNinePatchPixelAnchors does the work for both public methods: it walks one border row or
 * column and returns each run of black pixels as a Point holding its start in X and its length in
 * Y. ExtractStretchableAreas crosses the runs of the top row with those of the left column, while
 * ExtractContentArea takes the first run of the bottom row and of the right column.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WaveEngine.Common.Math;
using Point = WaveEngine.Common.Math.Point;
using Rectangle = WaveEngine.Common.Math.Rectangle;

namespace WaveEditor.Exporter.Shared.Utils
{
    public static class NinePatchPacker
    {
        /// <summary>
        /// Only an exact ARGB match counts as a mark, so only fully opaque black pixels qualify,
        /// not merely dark or semi-transparent ones.
        /// </summary>
        private static readonly int ninePatchPixelColor = Color.Black.ToArgb();

        public static List<Rectangle> ExtractStretchableAreas(Bitmap bitmap, float scaledRatioX = 1.0f, float scaledRatioY = 1.0f)
        {
            List<Rectangle> ninePatches = new List<Rectangle>();
            // Offset 0 is the top row for the horizontal scan and the left column for the vertical
            // one.
            List<Point> rectX = NinePatchPacker.SearchNinePatchPixelAnchors(bitmap, 0, true);
            List<Point> rectY = NinePatchPacker.SearchNinePatchPixelAnchors(bitmap, 0, false);

            // Every horizontal run pairs with every vertical run, so 2 top runs and 3 left runs
            // give 6 rectangles, and no runs on either edge gives an empty list; the Max keeps
            // scaled sizes at least 1, so a run of 1 at ratio 0.5 still yields width 1.
            foreach (var indexX in rectX)
            {
                foreach (var indexY in rectY)
                {
                    ninePatches.Add(new Rectangle()
                    {
                        X = (int)(indexX.X * scaledRatioX),
                        Y = (int)(indexY.X * scaledRatioY),
                        Width = (int)MathHelper.Max(indexX.Y * scaledRatioX, 1),
                        Height = (int)MathHelper.Max(indexY.Y * scaledRatioY, 1),
                    });
                }
            }

            return ninePatches;
        }

        public static Rectangle ExtractContentArea(Bitmap bitmap, float scaledRatioX = 1.0f, float scaledRatioY = 1.0f)
        {
            // With no marks, the content is the inner image minus the two border pixels per axis,
            // at origin 0, and these sizes are not scaled.
            Rectangle contentArea = new Rectangle()
            {
                Width = bitmap.Width - 2,
                Height = bitmap.Height - 2,
            };

            // Only the first closed run on the bottom row and on the right column is used.
            Point horizontalAnchor = NinePatchPacker.SearchNinePatchPixelAnchors(bitmap, bitmap.Height - 1, true, true).FirstOrDefault();
            Point verticalAnchor = NinePatchPacker.SearchNinePatchPixelAnchors(bitmap, bitmap.Width - 1, false, true).FirstOrDefault();

            // An empty search gives FirstOrDefault's default Point, and this comparison with
            // Point.Zero then leaves the defaults above in place for that axis.
            if (horizontalAnchor != Point.Zero)
            {
                contentArea.X = (int)(horizontalAnchor.X * scaledRatioX);
                contentArea.Width = (int)(horizontalAnchor.Y * scaledRatioX);
            }

            if (verticalAnchor != Point.Zero)
            {
                contentArea.Y = (int)(verticalAnchor.X * scaledRatioY);
                contentArea.Height = (int)(verticalAnchor.Y * scaledRatioY);
            }

            return contentArea;
        }

        public static List<Point> SearchNinePatchPixelAnchors(Bitmap bitmap, int offset, bool horizontalSearch, bool firstOccurrenceOnly = false)
        {
            List<Point> anchors = new List<Point>();
            bool isStretchableArea = false;
            int maxTop = horizontalSearch ? bitmap.Width : bitmap.Height;
            for (int top = 0; top < maxTop; top++)
            {
                Color pixelColor = horizontalSearch ? bitmap.GetPixel(top, offset) : bitmap.GetPixel(offset, top);
                // The XOR is true only when the pixel disagrees with the current state: a black
                // pixel while outside a run, or a non-black pixel while inside one.
                if (isStretchableArea ^ pixelColor.ToArgb() == NinePatchPacker.ninePatchPixelColor)
                {
                    if (!isStretchableArea)
                    {
                        // X is top - 1 so positions are measured inside the border; Y starts as
                        // the span up to the pixel before the far edge, and stays as the length if
                        // the run never closes.
                        anchors.Add(new Point { X = top - 1, Y = (maxTop - top) - 1 });
                        isStretchableArea = true;
                    }
                    else
                    {
                        Point openAnchor = anchors[anchors.Count - 1];
                        // Closing at top sets the length: a run over pixels 3 to 5 closes at 6,
                        // giving X 2 and Y 6 - 2 - 1 = 3.
                        openAnchor.Y = top - openAnchor.X - 1;
                        anchors[anchors.Count - 1] = openAnchor;
                        isStretchableArea = false;
                        if (firstOccurrenceOnly)
                        {
                            break;
                        }
                    }
                }
            }

            return anchors;
        }
    }
}
