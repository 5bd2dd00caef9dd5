/*
 * Makes a recolored copy of a bitmap and leaves the source pixels unchanged. It copies the pixels
 * out as 32bpp ARGB bytes. For each pixel it can invert and halve the first three bytes, then
 * reorders them by the filter's swap type. The bytes are then written into a new bitmap of the
 * same size.
 */
using System.Runtime.InteropServices;

namespace WaveEditor.Extensions.Services.Exporters.Helpers
{
	using System.Drawing;
	using System.Drawing.Imaging;
	using WaveEditor.Exporter;

	public static class BitmapExtensions
	{
		public static Bitmap SwapColorsCopy(this Bitmap originalImage, ColorSwapFilter swapFilterData)
		{
			BitmapData bmData = originalImage.LockBits(new Rectangle(0, 0, originalImage.Width, originalImage.Height),
			ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			// A 32bpp row has no padding, so stepping by four walks every pixel in the array
			// exactly once.
			byte[] newvalues = new byte[bmData.Stride * bmData.Height];
			Marshal.Copy(bmData.Scan0, newvalues, 0, newvalues.Length);
			originalImage.UnlockBits(bmData);

			byte r = 0;
			byte g = 0;
			byte b = 0;

			byte rn = 0;
			byte gn = 0;
			byte bn = 0;

			byte halfRatio = 2;
			byte maxValue = 255;

			for (int i = 0; i < newvalues.Length; i += 4)
			{
				r = newvalues[i];
				g = newvalues[i + 1];
				b = newvalues[i + 2];

				// Inversion runs before halving, so a byte of 200 becomes 55 and then 27, since
				// the division is integer division.
				if (swapFilterData.InvertColorsWhenSwapping)
				{
					r = (byte)(maxValue - r);
					g = (byte)(maxValue - g);
					b = (byte)(maxValue - b);
				}

				if (swapFilterData.SwapHalfColorValues)
				{
					r /= halfRatio;
					g /= halfRatio;
					b /= halfRatio;
				}

				switch (swapFilterData.SwapType)
				{
					// ShiftRight rotates the three bytes: byte 0 takes byte 1, byte 1 takes byte
					// 2, and byte 2 takes byte 0.
					case ColorSwapFilter.ColorSwapType.ShiftRight:
						rn = g;
						bn = r;
						gn = b;
						break;
					// ShiftLeft rotates the other way: byte 0 takes byte 2, byte 1 takes byte 0,
					// and byte 2 takes byte 1.
					case ColorSwapFilter.ColorSwapType.ShiftLeft:
						rn = b;
						bn = g;
						gn = r;
						break;
					case ColorSwapFilter.ColorSwapType.SwapBlueAndRed:
						rn = b;
						gn = g;
						bn = r;
						break;
					case ColorSwapFilter.ColorSwapType.SwapBlueAndGreen:
						rn = g;
						gn = r;
						bn = b;
						break;
					case ColorSwapFilter.ColorSwapType.SwapRedAndGreen:
						bn = g;
						gn = b;
						rn = r;
						break;
					default:
						break;
				}

				// Byte 3, the alpha, is never written, so it keeps its source value.
				newvalues[i] = rn;
				newvalues[i + 1] = gn;
				newvalues[i + 2] = bn;
			}

			// now do something with the modified array
			Bitmap newImage = new Bitmap(originalImage.Width, originalImage.Height, PixelFormat.Format32bppArgb);
			// The new bitmap has the same width and 32bpp format, so its stride matches the copied
			// array and a single block copy fills it.
			BitmapData newBitmapData = newImage.LockBits(new Rectangle(0, 0, newImage.Width, newImage.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			Marshal.Copy(newvalues, 0, newBitmapData.Scan0, newvalues.Length);
			newImage.UnlockBits(newBitmapData);
			return newImage;
		}
	}
}
