namespace App
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;

    public sealed partial class ImageProcessor
    {
        /// <summary>
        /// Turns hue by hue/100 of half the hue circle and moves saturation and luminance by
        /// saturation/100 and luminosity/100 of the full scale, each value in -100..100 as the
        /// colour balance form gives it.
        /// </summary>
        public static void ColorBalanceHSV(Bitmap bitmap, int hue, int saturation, int luminosity)
        {
            int pixelSize = GetPixelSize(bitmap);
            int hueShift = hue * MaxHslValue / 200;
            int saturationShift = saturation * MaxHslValue / 100;
            int luminosityShift = luminosity * MaxHslValue / 100;
            HslPixel hsl = new HslPixel();
            System.Drawing.Imaging.BitmapData data = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadWrite, bitmap.PixelFormat);
            unsafe
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        // RgbaPixel starts with the fields of RgbPixel, so both formats are read
                        // through RgbPixel and the alpha byte of 32bpp pixels stays as it was.
                        RgbPixel* pixel = (RgbPixel*)((byte*)data.Scan0 + y * data.Stride + x * pixelSize);
                        RgbToHsl(ref *pixel, ref hsl);
                        // The circle runs 0..MaxHslValue, where MaxHslValue stands for a full turn.
                        hsl.Hue = (byte)(((hsl.Hue + hueShift) % MaxHslValue + MaxHslValue) % MaxHslValue);
                        hsl.Saturation = (byte)Math.Max(0, Math.Min(MaxHslValue, hsl.Saturation + saturationShift));
                        hsl.Luminance = (byte)Math.Max(0, Math.Min(MaxHslValue, hsl.Luminance + luminosityShift));
                        HslToRgb(ref hsl, ref *pixel);
                    }
                }
            }
            bitmap.UnlockBits(data);
        }

        /// <summary>
        /// Each result is computed from a copy of the original pixels. Neighbours outside the image
        /// take the nearest pixel inside, so a flat image stays flat.
        /// </summary>
        private static void ApplyConvolution(Bitmap bitmap, ConvolutionKernel kernel)
        {
            int pixelSize = GetPixelSize(bitmap);
            int width = bitmap.Width;
            int height = bitmap.Height;
            int[] weights = new int[] {
                kernel.TopLeft, kernel.TopCenter, kernel.TopRight,
                kernel.MiddleLeft, kernel.Center, kernel.MiddleRight,
                kernel.BottomLeft, kernel.BottomCenter, kernel.BottomRight};
            System.Drawing.Imaging.BitmapData data = bitmap.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite, bitmap.PixelFormat);
            byte[] original = new byte[data.Stride * height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, original, 0, original.Length);
            unsafe
            {
                fixed (byte* source = original)
                {
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            int red = 0;
                            int green = 0;
                            int blue = 0;
                            for (int i = 0; i < 9; i++)
                            {
                                int sourceX = Math.Max(0, Math.Min(width - 1, x + i % 3 - 1));
                                int sourceY = Math.Max(0, Math.Min(height - 1, y + i / 3 - 1));
                                RgbPixel* src = (RgbPixel*)(source + sourceY * data.Stride + sourceX * pixelSize);
                                red += weights[i] * src->Red;
                                green += weights[i] * src->Green;
                                blue += weights[i] * src->Blue;
                            }
                            RgbPixel* dst = (RgbPixel*)((byte*)data.Scan0 + y * data.Stride + x * pixelSize);
                            dst->Red = (byte)Math.Max(0, Math.Min(MaxChannelValue, red / kernel.Divisor + kernel.Offset));
                            dst->Green = (byte)Math.Max(0, Math.Min(MaxChannelValue, green / kernel.Divisor + kernel.Offset));
                            dst->Blue = (byte)Math.Max(0, Math.Min(MaxChannelValue, blue / kernel.Divisor + kernel.Offset));
                        }
                    }
                }
            }
            bitmap.UnlockBits(data);
        }

        private static void ApplyLookupTable(Bitmap bitmap, byte[] table)
        {
            int pixelSize = GetPixelSize(bitmap);
            System.Drawing.Imaging.BitmapData data = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadWrite, bitmap.PixelFormat);
            unsafe
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        RgbPixel* pixel = (RgbPixel*)((byte*)data.Scan0 + y * data.Stride + x * pixelSize);
                        pixel->Red = table[pixel->Red];
                        pixel->Green = table[pixel->Green];
                        pixel->Blue = table[pixel->Blue];
                    }
                }
            }
            bitmap.UnlockBits(data);
        }

        /// <summary>
        /// A crop of the whole image copies the size, resolution, property items, palette and
        /// index rows, which is all a clone needs.
        /// </summary>
        private static Bitmap CloneIndexedBitmap(Bitmap source)
        {
            return Crop(source, 0, 0, source.Width - 1, source.Height - 1);
        }

        /// <summary>
        /// Bytes per pixel of the 24bpp and 32bpp formats that the per-pixel filters accept.
        /// </summary>
        private static int GetPixelSize(Bitmap bitmap)
        {
            unsafe
            {
                switch (bitmap.PixelFormat)
                {
                    case PixelFormat.Format24bppRgb:
                        return sizeof(RgbPixel);
                    case PixelFormat.Format32bppRgb:
                    case PixelFormat.Format32bppPArgb:
                    case PixelFormat.Format32bppArgb:
                        return sizeof(RgbaPixel);
                    default:
                        throw new Exception("This operation cannot be applied to " +
                            bitmap.PixelFormat + " pixel format");
                }
            }
        }
    }
}
