/*
 * Image helpers for scaling, cropping and giving images softly rounded, transparent corners.
 * CreateRoundedImage draws a white-to-black gradient mask shaped like a rounded rectangle and
 * copies one color channel of that mask into the alpha channel of a copy of the image. It then
 * scales the result with DownsampleImage. The pixel-level helpers work on locked bitmap memory
 * through pointers and need unsafe code.
 */
using log4net;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Commons
{
	public class ImageUtils
	{
		//enum to handle the channels of an image
		enum ChannelARGB
		{
			/// <summary>
			/// The values are byte offsets within a 32bpp ARGB pixel, which is stored in memory as
			/// blue, green, red, alpha.
			/// </summary>
			Blue = 0,
			Green = 1,
			Red = 2,
			Alpha = 3
		}
	
		[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
		static unsafe extern int memcpy(byte* dest, byte* src, long count);


		/// <summary>
		/// A radius of 0 gives a plain rectangle; otherwise edges and corner arcs are added
		/// clockwise from the top edge, each arc bounded by a radius-by-radius square.
		/// </summary>
		static GraphicsPath createRoundRect(int x, int y, int width, int height, int radius)
		{
			GraphicsPath gp = new GraphicsPath();
			if (radius == 0)
				gp.AddRectangle(new Rectangle(x, y, width, height));
			else
			{
				// Top Line then clockwise
				gp.AddLine(x + radius, y, x + width - radius, y);
				gp.AddArc(x + width - radius, y, radius, radius, 270, 90);
				gp.AddLine(x + width, y + radius, x + width, y + height - radius);
				gp.AddArc(x + width - radius, y + height - radius, radius, radius, 0, 90);
				gp.AddLine(x + width - radius, y + height, x + radius, y + height);
				gp.AddArc(x, y + height - radius, radius, radius, 90, 90);
				gp.AddLine(x, y + height - radius, x, y + radius);
				gp.AddArc(x, y, radius, radius, 180, 90);
				gp.CloseFigure();
			}
			return gp;
		}

		static Brush createFluffyBrush(GraphicsPath gp, float[] blendPositions, float[] blendFactors)
		{
			// The gradient runs from white at the path's center to black at its edge; with factor
			// 0.99 at position 0.05, nearly all of the inside stays close to white and the fade
			// happens only near the border.
			PathGradientBrush gb = new PathGradientBrush(gp);
			Blend blend = new Blend();
			blend.Positions = blendPositions;
			blend.Factors = blendFactors;
			gb.Blend = blend;
			gb.CenterColor = Color.White;
			gb.SurroundColors = new Color[] { Color.Black };
			return gb;
		}

		static unsafe void transferOneARGBChannelFromOneBitmapToAnother(Bitmap source, Bitmap dest, ChannelARGB sourceChannel, ChannelARGB destChannel)
		{
			if (source.Size != dest.Size)
				throw new ArgumentException();

			Rectangle bounds = new Rectangle(Point.Empty, source.Size);

			BitmapData sourceData = source.LockBits(bounds, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			BitmapData destData = dest.LockBits(bounds, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

			byte* sourcePtr = (byte*)sourceData.Scan0.ToPointer();
			byte* destPtr = (byte*)destData.Scan0.ToPointer();

			// Offsetting both pointers by the channel index and then stepping 4 bytes per pixel
			// touches only that channel. 32bpp rows have no padding, so the whole image is walked
			// as one run of width × height pixels. Both bitmaps must be the same size or an
			// ArgumentException is thrown.
			sourcePtr += (int)sourceChannel;
			destPtr += (int)destChannel;

			int pixelsToCopy = bounds.Height * bounds.Width;
			while (pixelsToCopy-- > 0)
			{
				*destPtr = *sourcePtr;
				sourcePtr += 4;
				destPtr += 4;
			}

			source.UnlockBits(sourceData);
			dest.UnlockBits(destData);
		}

		public static Image DownsampleImage(Image image, int maxDim, PixelFormat format)
		{
			try
			{
				// Only an image whose larger side exceeds maxDim is scaled, keeping its aspect
				// ratio; e.g. 2000×1000 with maxDim 500 gives scale 0.25 and a 500×250 result.
				// Otherwise the same image object is returned, and on failure the error is logged
				// and null returned.
				if (maxDim > 0 && Math.Max(image.Width, image.Height) > maxDim)
				{
					float scale = Math.Min((float)maxDim / (float)image.Width, (float)maxDim / (float)image.Height);
					Bitmap downsampleImage = new Bitmap((int)((float)image.Width * scale + 0.5f), (int)((float)image.Height * scale + 0.5f), format);
					using (Graphics g = Graphics.FromImage(downsampleImage))
					{
						// A 32bpp ARGB target starts transparent, so areas the drawing doesn't
						// cover stay see-through; other formats start white.
						if (format == PixelFormat.Format32bppArgb)
							g.Clear(Color.Transparent);
						else
							g.Clear(Color.White);
						g.InterpolationMode = InterpolationMode.HighQualityBicubic;
						g.DrawImage(image, new Rectangle(0, 0, downsampleImage.Width, downsampleImage.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
					}
					return downsampleImage;
				}
				else
				{
					return image;
				}
			}
			catch (Exception e)
			{
				LogManager.GetLogger(typeof(ImageUtils)).Error("downsampleImage() failed", e);
			}
			return null;
		}

		//rounded
		public static Image CreateRoundedImage(Image image, int width, int height)
		{
			try
			{
				if (image != null)
				{
					Rectangle rect = new Rectangle(Point.Empty, image.Size);
					// The image is first drawn over white into a new bitmap, so transparent areas
					// of the source become white before the new alpha is applied.
					Bitmap bmp1 = new Bitmap(rect.Width, rect.Height);

					using (Graphics gfx = Graphics.FromImage(bmp1))
					{
						gfx.FillRectangle(Brushes.White, rect);
						gfx.DrawImage(image, rect);
					}

					//step 1 create an image to hold our target alpha channel
					using (Bitmap alphaImage = new Bitmap(rect.Width, rect.Height))
					{
						using (Graphics gfx = Graphics.FromImage(alphaImage))
						{
							//step 2, create a path that we can use to create a fluffy 'blob' in the middle of the image
							using (GraphicsPath graphPath = createRoundRect(rect.X, rect.Y, rect.Width, rect.Height, Math.Min(rect.Width, rect.Height) / 4))
							{
								//specify how our blob will look.
								using (Brush fluffyBrush = createFluffyBrush(graphPath, new float[] { 0f, 0.05f, 1f }, new float[] { 0, 0.99f, 1f }))
								{
									//clear the background target to black
									gfx.FillRectangle(Brushes.Black, rect);
									//fill the path with the fluffy brush
									gfx.SmoothingMode = SmoothingMode.HighQuality;
									gfx.FillPath(fluffyBrush, graphPath);

									//transfer the blue channel (doesn't matter which channel we use
									//as it's greyscale) to the alpha channel
									transferOneARGBChannelFromOneBitmapToAnother(alphaImage, bmp1,
										ChannelARGB.Blue, ChannelARGB.Alpha);
								}
							}
						}
					}
					Image downSampled = DownsampleImage(bmp1, Math.Max(width, height), PixelFormat.Format32bppArgb);
					// bmp1 is disposed only when scaling made a new bitmap, because otherwise it
					// is the image being returned.
					if ((object)downSampled != (object)bmp1)
					{ 
						bmp1.Dispose();
					}
					return downSampled;
				}
			}
			catch (Exception e)
			{
				LogManager.GetLogger(typeof(ImageUtils)).Error("CreateRoundedImage() failed.", e);
			}
			return null;
		}

		public static unsafe Bitmap CropBitmap(Bitmap sourceImage, Rectangle rectangle)
		{
			// The rectangle must lie inside the source. Each row copies width × 3 bytes at the
			// row's stride, since 24bpp rows can be padded to a multiple of 4 bytes; e.g. a width
			// of 5 gives 15 bytes of pixels in a 16-byte row.
			var sourceBitmapData = sourceImage.LockBits(rectangle, ImageLockMode.ReadOnly,
			                                            PixelFormat.Format24bppRgb);

			var cropped = new Bitmap(rectangle.Width, rectangle.Height, PixelFormat.Format24bppRgb);

			var croppedBitmapData = cropped.LockBits(new Rectangle(0, 0, rectangle.Width, rectangle.Height),
			                                         ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

			var sourcePtr = (byte*)sourceBitmapData.Scan0.ToPointer();
			var destPtr = (byte*)croppedBitmapData.Scan0.ToPointer();

			int rowBytes = rectangle.Width * 3;
			for (int row = 0; row < rectangle.Height; row++)
			{
				memcpy(destPtr + row * croppedBitmapData.Stride, sourcePtr + row * sourceBitmapData.Stride, rowBytes);
			}

			sourceImage.UnlockBits(sourceBitmapData);
			cropped.UnlockBits(croppedBitmapData);

			return cropped;
		}
	}
}
