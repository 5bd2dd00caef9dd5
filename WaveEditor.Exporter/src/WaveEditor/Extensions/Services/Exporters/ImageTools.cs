/*
 * Prepares bitmaps for texture export and ends with a byte array in an engine pixel format. The
 * ref methods dispose the bitmap they are given and replace the caller's reference with a new one.
 * CropImage and ResizeImage may return the very instance they received. GetRGBABytes packs
 * uncompressed formats itself. For PVRTC and ETC1 it passes the locked pixel memory to a native
 * library, and for DXT it uses a squish wrapper.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using WaveEditor.Extensions.Services.Exporters.Helpers;

namespace WaveEditor.Extensions.Services.Exporters
{
	public static class ImageTools
	{
		/// <summary>
		/// These values are marshalled as plain integers to the native Compress call, so each
		/// number must keep its value. Only the PVRTC I 2bpp and 4bpp RGBA members and ETC1 are
		/// used here.
		/// </summary>
		private enum CompressorFormat
		{
			PVRTCI_2bpp_RGB = 0,
			PVRTCI_2bpp_RGBA = 1,
			PVRTCI_4bpp_RGB = 2,
			PVRTCI_4bpp_RGBA = 3,
			PVRTCII_2bpp = 4,
			PVRTCII_4bpp = 5,
			ETC1 = 6,
			DXT1 = 7,
			DXT2 = 8,
			DXT3 = 9,
			DXT4 = 10,
			DXT5 = 11,
		}

		private const string PVRTCDLL = "WaveEditor.PVRTC.dll";
		/// <summary>
		/// Compress reads the pixel pointer and writes the byte length of the buffer it returns
		/// through dataSize. That buffer is handed back through ReleaseMemory once it has been
		/// copied.
		/// </summary>
		[DllImport(PVRTCDLL, CallingConvention = CallingConvention.Cdecl)]
		private unsafe static extern IntPtr Compress(int width, int height, IntPtr data, CompressorFormat format, int* dataSize);
		[DllImport(PVRTCDLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void ReleaseMemory(IntPtr nativeMemory);


		/// <summary>
		/// This creates a new Bitmap without a border of the given Width and Height on each side of the source.
		/// If Width and Height are both zero it returns the Source
		/// </summary>
		/// <param name="sourceBitmap">Source bitmap.</param>
		/// <param name="width">Horizontal border to remove on each side.</param>
		/// <param name="height">Vertical border to remove on each side.</param>
		/// <returns>The cropped bitmap.</returns>
		public static Bitmap CropImage(Bitmap sourceBitmap, int width, int height)
		{
			lock (sourceBitmap)
			{
				if (width == 0 && height == 0)
				{
					// The caller then holds the same instance it passed in, so disposing the
					// result also disposes the source.
					return sourceBitmap;
				}
				// Example: a 100x80 source with width 10 and height 5 gives the rectangle (10, 5,
				// 80, 70).
				int croppedWidth = sourceBitmap.Width - 2 * width;
				int croppedHeight = sourceBitmap.Height - 2 * height;
				RectangleF cropRect = new RectangleF(width, height, croppedWidth, croppedHeight);
				return sourceBitmap.Clone(cropRect, sourceBitmap.PixelFormat);
			}
		}

		public static Bitmap ResizeImage(Bitmap sourceBitmap, int width, int height, bool premultiplied)
		{
			lock (sourceBitmap)
			{
				// With a matching size the source instance itself is returned and the
				// premultiplied flag is ignored, so its pixel format stays whatever it was.
				if (sourceBitmap.Width == width &&
					sourceBitmap.Height == height)
				{
					return sourceBitmap;
				}
				// Zero or negative sizes become 1, because a Bitmap cannot be created with a
				// non-positive size. The size check above runs before this clamp.
				width = width > 0 ? width : 1;
				height = height > 0 ? height : 1;

				Bitmap result = new Bitmap(width, height, premultiplied ? PixelFormat.Format32bppPArgb : PixelFormat.Format32bppArgb);
				using (Graphics graphics = Graphics.FromImage(result))
				{
					graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
					graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
					graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

					graphics.DrawImage(sourceBitmap, 0, 0, width, height);
				}

				return result;
			}
		}

		public static void ChangeToAlphaBitmap(ref Bitmap bitmap, bool premultiplied)
		{
			PixelFormat outputFormat = premultiplied ? PixelFormat.Format32bppPArgb : PixelFormat.Format32bppArgb;
			// Only a premultiplied request triggers a conversion. A non-premultiplied request
			// leaves the bitmap as it is, whatever its format.
			if (outputFormat != bitmap.PixelFormat &&
				premultiplied)
			{
				Bitmap result = new Bitmap(bitmap.Width, bitmap.Height, outputFormat);
				using (Graphics graphics = Graphics.FromImage(result))
				{
					graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
					graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
					graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

					graphics.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
				}
				// The old bitmap is disposed and the caller's reference is replaced, so any other
				// reference to the old instance becomes unusable.
				bitmap.Dispose();
				bitmap = result;
			}
		}

		public static void SwapComponents(ref Bitmap bitmap)
		{
			// SwapBlueAndRed exchanges bytes 0 and 2 of each pixel. GDI+ stores 32bpp ARGB pixels
			// in memory as B, G, R, A, so this turns the byte order into R, G, B, A. The old
			// bitmap is disposed as in ChangeToAlphaBitmap.
			Bitmap swappedBitmap = BitmapExtensions.SwapColorsCopy(bitmap, new Exporter.ColorSwapFilter() { SwapType = Exporter.ColorSwapFilter.ColorSwapType.SwapBlueAndRed });
			bitmap.Dispose();
			bitmap = swappedBitmap;
		}

		/// <summary>
		/// Gets the image data with the specified pixel format.
		/// </summary>
		/// <param name="sourceBitmap">Source bitmap.</param>
		/// <param name="outputFormat">Output format.</param>
		/// <returns>The RGBA bytes.</returns>
		public static byte[] GetRGBABytes(Bitmap sourceBitmap, WaveEngine.Common.Graphics.PixelFormat outputFormat)
		{
			Rectangle cloneRect = new Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height);
			// Every branch below assumes four bytes per pixel, so any other format throws before
			// the lock is taken.
			if (sourceBitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppPArgb &&
				sourceBitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
			{
				throw new InvalidOperationException("Pixel format must be 32bpp, found " + sourceBitmap.PixelFormat);
			}
			// Locking in the bitmap's own format means the bytes read are exactly as stored,
			// premultiplied or not.
			BitmapData bitmapData = sourceBitmap.LockBits(
				cloneRect, 
				ImageLockMode.ReadOnly, 
				sourceBitmap.PixelFormat);
			byte[] pixels = null;

			// A 32bpp row is width * 4 bytes, so the pixel at (x, y) starts at offset (y * width +
			// x) * 4 and the whole image fills sizeTotal bytes.
			int sizeTotal = cloneRect.Width * cloneRect.Height * 4;

			unsafe
			{
				byte* pointer = (byte*)bitmapData.Scan0;
				switch (outputFormat)
				{
					// RGBA8888
					case WaveEngine.Common.Graphics.PixelFormat.RGBA8888:
						{
							pixels = new byte[sizeTotal];
							// Copy to Array.
							Marshal.Copy(bitmapData.Scan0, pixels, 0, sizeTotal);
						}
						break;
					// TEXTURE A8
					case WaveEngine.Common.Graphics.PixelFormat.TEXTURE_A8:
						{
							// Only byte 3 of each pixel, the alpha, is kept, at one byte per
							// pixel. The ALPHA and ALPHA8 branches below produce the same output.
							pixels = new byte[cloneRect.Width * cloneRect.Height];

							// Original RGBA8888 pixels
							for (int y = 0; y < sourceBitmap.Height; ++y)
							{
								for (int x = 0; x < sourceBitmap.Width; ++x)
								{
									byte a = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 3];
									pixels[x + (y * sourceBitmap.Width)] = a;
								}
							}
						}
						break;
					// ALPHA
					case WaveEngine.Common.Graphics.PixelFormat.ALPHA:
						{
							pixels = new byte[cloneRect.Width * cloneRect.Height];

							// Original RGBA8888 pixels
							for (int y = 0; y < sourceBitmap.Height; ++y)
							{
								for (int x = 0; x < sourceBitmap.Width; ++x)
								{
									byte a = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 3];
									pixels[x + (y * sourceBitmap.Width)] = a;
								}
							}
						}
						break;
					// ALPHA8
					case WaveEngine.Common.Graphics.PixelFormat.ALPHA8:
						{
							pixels = new byte[cloneRect.Width * cloneRect.Height];

							// Original RGBA8888 pixels
							for (int y = 0; y < sourceBitmap.Height; ++y)
							{
								for (int x = 0; x < sourceBitmap.Width; ++x)
								{
									byte a = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 3];
									pixels[x + (y * sourceBitmap.Width)] = a;
								}
							}
						}
						break;
					// RGBA4444
					case WaveEngine.Common.Graphics.PixelFormat.RGBA4444:
						{
							pixels = new byte[cloneRect.Width * cloneRect.Height * 2];
							// Original RGBA8888 pixels
							for (int y = 0; y < sourceBitmap.Height; ++y)
							{
								for (int x = 0; x < sourceBitmap.Width; ++x)
								{
									byte r = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 0];
									byte g = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 1];
									byte b = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 2];
									byte a = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 3];

									// Convert from RGBA8888 -> RGBA4444
									byte r2 = (byte)(r >> 4);
									byte g2 = (byte)(g >> 4);
									byte b2 = (byte)(b >> 4);
									byte a2 = (byte)(a >> 4);

									// Each channel keeps its top four bits. Example: r 0xFF, g
									// 0x80, b 0x40 and a 0x20 give nibbles F, 8, 4 and 2. So byte0
									// is 0x42 and byte1 is 0xF8, which read little-endian is
									// 0xF842, with r in the highest nibble.
									byte byte0 = (byte)((b2 << 4) | (a2));
									byte byte1 = (byte)((r2 << 4) | (g2));

									pixels[x * 2 + (y * sourceBitmap.Width * 2)] = byte0;
									pixels[x * 2 + (y * sourceBitmap.Width * 2) + 1] = byte1;
								}
							}
						}
						break;
					// RGBA5551
					case WaveEngine.Common.Graphics.PixelFormat.RGBA5551:
						{
							pixels = new byte[cloneRect.Width * cloneRect.Height * 2];
							// Original RGBA8888 pixels
							for (int y = 0; y < sourceBitmap.Height; ++y)
							{
								for (int x = 0; x < sourceBitmap.Width; ++x)
								{
									byte r = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 0];
									byte g = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 1];
									byte b = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 2];
									byte a = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 3];

									// Convert from RGBA8888 -> RGBA5551
									byte r2 = (byte)(r >> 3);
									byte g2 = (byte)(g >> 3);
									byte b2 = (byte)(b >> 3);
									byte a2 = (byte)(a >> 7);

									// As a little-endian 16-bit value, r fills bits 15-11, g bits
									// 10-6, b bits 5-1 and alpha's top bit bit 0. The byte cast
									// keeps only g's low two bits in byte0. Example: r 255, g 255,
									// b 0 and a 255 give byte0 0xC1 and byte1 0xFF.
									byte byte0 = (byte)((g2 << 6) | (b2 << 1) | a2);
									byte byte1 = (byte)((r2 << 3) | (g2 >> 2));

									pixels[x * 2 + (y * sourceBitmap.Width * 2)] = byte0;
									pixels[x * 2 + (y * sourceBitmap.Width * 2) + 1] = byte1;
								}
							}
						}
						break;
					// RGB565
					case WaveEngine.Common.Graphics.PixelFormat.RGB565:
						{
							pixels = new byte[cloneRect.Width * cloneRect.Height * 2];
							// Original RGBA8888 pixels
							for (int y = 0; y < sourceBitmap.Height; ++y)
							{
								for (int x = 0; x < sourceBitmap.Width; ++x)
								{
									byte r = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 0];
									byte g = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 1];
									byte b = pointer[x * 4 + (y * sourceBitmap.Width * 4) + 2];

									// Convert from RGBA8888 -> RGB565
									byte r2 = (byte)(r >> 3);
									byte g2 = (byte)(g >> 2);
									byte b2 = (byte)(b >> 3);

									// RGB To RGB565
									byte byte0 = (byte)((g2 << 5) | b2);
									byte byte1 = (byte)((r2 << 3) | (g2 >> 3));

									pixels[x * 2 + (y * sourceBitmap.Width * 2)] = byte0;
									pixels[x * 2 + (y * sourceBitmap.Width * 2) + 1] = byte1;
								}
							}
						}
						break;
					// PVR2
					case WaveEngine.Common.Graphics.PixelFormat.PVR2:
						{
							// The native side writes the compressed length into size through
							// sizeRef. The buffer is copied into a managed array before
							// ReleaseMemory receives it. PVR4 and ETC1 below differ only in the
							// format passed.
							int size = 0;
							int* sizeRef = &size;
							var compressedData = Compress(
								sourceBitmap.Width,
								sourceBitmap.Height,
								bitmapData.Scan0,
								CompressorFormat.PVRTCI_2bpp_RGBA,
								sizeRef);
							pixels = new Byte[*sizeRef];
							Marshal.Copy(compressedData, pixels, 0, size);
							ReleaseMemory(compressedData);
						}
						break;
					// PVR4
					case WaveEngine.Common.Graphics.PixelFormat.PVR4:
						{
							int size = 0;
							int* sizeRef = &size;
							var compressedData = Compress(
								sourceBitmap.Width,
								sourceBitmap.Height,
								bitmapData.Scan0,
								CompressorFormat.PVRTCI_4bpp_RGBA,
								sizeRef);
							pixels = new Byte[*sizeRef];
							Marshal.Copy(compressedData, pixels, 0, size);
							ReleaseMemory(compressedData);
						}
						break;
					// ETC1
					case WaveEngine.Common.Graphics.PixelFormat.ETC1:
						{
							int size = 0;
							int* sizeRef = &size;
							var compressedData = Compress(
								sourceBitmap.Width,
								sourceBitmap.Height,
								bitmapData.Scan0,
								CompressorFormat.ETC1,
								sizeRef);
							pixels = new Byte[*sizeRef];
							Marshal.Copy(compressedData, pixels, 0, size);
							ReleaseMemory(compressedData);
						}
						break;
					// DXT1
					case WaveEngine.Common.Graphics.PixelFormat.DXT1:
						{
							// The locked pixel pointer goes to the squish wrapper with the DXT1
							// flag, and its array is returned as is. DXT5 below passes the DXT5
							// flag instead.
							pixels = WaveEditor.DXTC.SquishWrapper.CompressImage(pointer, sourceBitmap.Width, sourceBitmap.Height, WaveEditor.DXTC.SquishFlags.kDxt1);
						}
						break;
					// DXT5
					case WaveEngine.Common.Graphics.PixelFormat.DXT5:
						{
							pixels = WaveEditor.DXTC.SquishWrapper.CompressImage(pointer, sourceBitmap.Width, sourceBitmap.Height, WaveEditor.DXTC.SquishFlags.kDxt5);
						}
						break;
					default:
						throw new InvalidOperationException("Sorry, the texture format \"" + outputFormat + "\" isn't supported for exporting yet.");
				}
			}

			// The lock is released only after the chosen branch has finished reading through Scan0
			// or pointer.
			sourceBitmap.UnlockBits(bitmapData);
			return pixels;
		}
	}
}
