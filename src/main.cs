/*
 * Static bitmap operations for GDI+ images: resizing, cloning, cropping, expanding the canvas,
 * lookup-table and convolution adjustments, byte-scaled RGB/HSL conversion, and rotating or
 * flipping in place. Next to them are an octree color quantizer and a small dialog for choosing
 * TIFF compression. The pixel-copy methods follow one pattern: validate the input, create a result
 * in the same format, carry over resolution and property items, lock both bitmaps, copy rows
 * through pointer structs laid out in blue-green-red(-alpha) memory order, then unlock. The
 * quantizer needs AddColor for each color to be represented, then GetColorTable, and only then
 * GetPaletteIndex. The dialog exposes its choice through a public field that is read after it
 * closes.
 */
namespace App
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    public sealed partial class ImageProcessor
    {
        /// <summary>
        /// Upper clamp for 8-bit channel values when building lookup tables, and the base that
        /// InvertColors subtracts from.
        /// </summary>
        private const int MaxChannelValue = 255;

        private const int MaxHslValue = 255;

        /// <summary>
        /// Draws the source at width by height into a new bitmap of the same pixel format using
        /// bicubic sampling, then stamps the requested resolution on both axes. Formats other than
        /// the four 24- and 32-bit ones are rejected, which also keeps indexed bitmaps away from
        /// Graphics.FromImage, which throws for them. Property items are copied so the metadata
        /// travels with the result.
        /// </summary>
        public static Bitmap ResizeBitmap(Bitmap source, int width, int height, float resolution)
        {
            // A null source or a non-positive size or resolution throws a general Exception
            // instead of returning null.
            if (source == null || width <= 0 || height <= 0 || resolution <= 0)
            {
                throw new Exception("illegal arguement");
            }
            if (source.PixelFormat != PixelFormat.Format24bppRgb &&
                source.PixelFormat != PixelFormat.Format32bppArgb &&
                source.PixelFormat != PixelFormat.Format32bppRgb &&
                source.PixelFormat != PixelFormat.Format32bppPArgb)
            {
                throw new Exception("This operation cannot be applied to " +
                    source.PixelFormat + " pixel format");
            }
            Bitmap result = new Bitmap(width, height, source.PixelFormat);
            result.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            foreach (System.Drawing.Imaging.PropertyItem item in source.PropertyItems)
            {
                result.SetPropertyItem(item);
            }
            Graphics graphics = Graphics.FromImage(result);
            // Bicubic sampling mixes neighbouring source pixels, giving smoother results than
            // nearest-neighbour when the image is enlarged or shrunk.
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bicubic;
            graphics.DrawImage(source, 0, 0, width, height);
            graphics.Dispose();
            // The requested resolution replaces the source's, so passing 300 makes the result
            // report 300 DPI horizontally and vertically.
            result.SetResolution(resolution, resolution);
            return result;
        }

        /// <summary>
        /// Makes a pixel-for-pixel copy in the source's own format and returns null for a null
        /// source. 8bpp indexed images are handed to CloneIndexedBitmap. 24- and 32-bit images are
        /// copied here row by row, and any other format throws after both locks are released.
        /// </summary>
        public static Bitmap CloneBitmap(Bitmap source)
        {
            if (source == null)
            {
                return null;
            }
            int width = source.Width;
            int height = source.Height;
            if (source.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                return CloneIndexedBitmap(source);
            }
            Bitmap result = new Bitmap(width, height, source.PixelFormat);
            result.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            foreach (System.Drawing.Imaging.PropertyItem item in source.PropertyItems)
            {
                result.SetPropertyItem(item);
            }
            // Rows are addressed as Scan0 plus y times Stride, not y times width, because GDI+
            // pads each row. A 3-pixel 24bpp row holds 9 bytes of pixels but has a stride of 12.
            System.Drawing.Imaging.BitmapData sourceData = source.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly, source.PixelFormat);
            System.Drawing.Imaging.BitmapData resultData = result.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.WriteOnly, result.PixelFormat);
            unsafe
            {
                switch (source.PixelFormat)
                {
                    // Each RgbPixel is three bytes, so incrementing the pointer moves exactly one
                    // pixel and each assignment copies a whole pixel.
                    case PixelFormat.Format24bppRgb:
                        for (int y = 0; y < height; y++)
                        {
                            RgbPixel* src = (RgbPixel*)((byte*)sourceData.Scan0 + y * sourceData.Stride);
                            RgbPixel* dst = (RgbPixel*)((byte*)resultData.Scan0 + y * resultData.Stride);
                            for (int x = 0; x < width; x++)
                            {
                                *dst = *src;
                                ++dst;
                                ++src;
                            }
                        }
                        break;
                    case PixelFormat.Format32bppRgb:
                    case PixelFormat.Format32bppPArgb:
                    // All three 32-bit formats share one four-byte layout, so the alpha byte, or
                    // the unused byte in 32bppRgb, is copied unchanged along with the colors.
                    case PixelFormat.Format32bppArgb:
                        for (int y = 0; y < height; y++)
                        {
                            RgbaPixel* src = (RgbaPixel*)((byte*)sourceData.Scan0 + y * sourceData.Stride);
                            RgbaPixel* dst = (RgbaPixel*)((byte*)resultData.Scan0 + y * resultData.Stride);
                            for (int x = 0; x < width; x++)
                            {
                                *dst = *src;
                                ++dst;
                                ++src;
                            }
                        }
                        break;
                    // Both locks are released before throwing, so neither the caller's source nor
                    // the discarded result is left locked.
                    default:
                        source.UnlockBits(sourceData);
                        result.UnlockBits(resultData);
                        throw new Exception(source.PixelFormat + " Unsupported pixel format");
                }
            }
            source.UnlockBits(sourceData);
            result.UnlockBits(resultData);
            return result;
        }

        /// <summary>
        /// Copies the inclusive rectangle from (left, top) to (right, bottom) into a new bitmap, so
        /// left 10 and right 19 give a width of 10. Out-of-range or inverted bounds return null
        /// rather than throwing, while an unsupported format throws.
        /// </summary>
        public static Bitmap Crop(Bitmap source, int left, int top, int right, int bottom)
        {
            if (source == null)
            {
                return null;
            }
            int width = source.Width;
            int height = source.Height;
            if (left < 0 || top < 0 || right >= width || bottom >= height ||
                left > right || top > bottom)
            {
                return null;
            }
            Bitmap result = new Bitmap(right - left + 1, bottom - top + 1, source.PixelFormat);
            result.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            foreach (System.Drawing.Imaging.PropertyItem item in source.PropertyItems)
            {
                result.SetPropertyItem(item);
            }
            // The whole source is locked, and the crop offset is applied through pointer
            // arithmetic within each row.
            System.Drawing.Imaging.BitmapData sourceData = source.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly, source.PixelFormat);
            System.Drawing.Imaging.BitmapData resultData = result.LockBits(
                new Rectangle(0, 0, result.Width, result.Height),
                ImageLockMode.WriteOnly, result.PixelFormat);
            unsafe
            {
                switch (source.PixelFormat)
                {
                    case PixelFormat.Format8bppIndexed:
                    {
                        // Indexed pixels are palette positions, so the result needs the same
                        // palette for those bytes to mean the same colors.
                        result.Palette = source.Palette;
                        for (int y = top, row = 0; y <= bottom; ++y, ++row)
                        {
                            // At one byte per pixel the horizontal offset is simply left bytes
                            // into row y, and the destination row is y minus top.
                            byte* src = (byte*)sourceData.Scan0 + y * sourceData.Stride + left;
                            byte* dst = (byte*)resultData.Scan0 + (y - top) * resultData.Stride;
                            for (int x = left; x <= right; ++x)
                            {
                                *dst = *src;
                                ++dst;
                                ++src;
                            }
                        }
                    }
                        break;
                    case PixelFormat.Format24bppRgb:
                    {
                        for (int y = top, row = 0; y <= bottom; ++y, ++row)
                        {
                            // The left offset is scaled by the three-byte pixel size, so with left
                            // 10 the row pointer starts 30 bytes in.
                            RgbPixel* src = (RgbPixel*)((byte*)sourceData.Scan0 + y * sourceData.Stride + left *
                                          sizeof(RgbPixel));
                            RgbPixel* dst = (RgbPixel*)((byte*)resultData.Scan0 + row * resultData.Stride);
                            for (int x = left; x <= right; ++x)
                            {
                                *dst = *src;
                                ++dst;
                                ++src;
                            }
                        }
                    }
                        break;
                    case PixelFormat.Format32bppRgb:
                    case PixelFormat.Format32bppPArgb:
                    case PixelFormat.Format32bppArgb:
                    {
                        for (int y = top, row = 0; y <= bottom; ++y, ++row)
                        {
                            // Same as the 24-bit case with four-byte pixels, so left 10 starts 40
                            // bytes into the row.
                            RgbaPixel* src = (RgbaPixel*)((byte*)sourceData.Scan0 +
                                            y * sourceData.Stride + left * sizeof(RgbaPixel));
                            RgbaPixel* dst = (RgbaPixel*)((byte*)resultData.Scan0 + row * resultData.Stride);
                            for (int x = left; x <= right; ++x)
                            {
                                *dst = *src;
                                ++dst;
                                ++src;
                            }
                        }
                    }
                        break;
                    default:
                        source.UnlockBits(sourceData);
                        result.UnlockBits(resultData);
                        throw new Exception("This operation cannot be applied to " +
                            source.PixelFormat + " pixel format");
                }
            }
            source.UnlockBits(sourceData);
            result.UnlockBits(resultData);
            return result;
        }

        /// <summary>
        /// Returns a larger bitmap with the given pixel margins on each side, filled with
        /// background, and the source copied unchanged into the interior. A null source or a
        /// negative margin throws. For example, a 100x50 image with margins of 10 left and right
        /// and 5 top and bottom becomes 120x60, with the source placed at (10, 5).
        /// </summary>
        public static Bitmap ExpandCanvas(Bitmap source, int top, int bottom, int left,
                               int right, Color background)
        {
            if (source == null || top < 0 || bottom < 0 || left < 0 || right < 0)
            {
                throw new Exception("Invalid arguments");
            }
            int width = source.Width;
            int height = source.Height;
            Bitmap result = new Bitmap(left + source.Width + right, top + source.Height + bottom, source.PixelFormat);
            result.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            foreach (System.Drawing.Imaging.PropertyItem item in source.PropertyItems)
            {
                result.SetPropertyItem(item);
            }
            // Clearing happens before LockBits, and the lock is ReadWrite so the cleared pixels are
            // read in. Only the margins keep the background colour once the copy below overwrites
            // the interior. Indexed formats fail here, since Graphics.FromImage rejects them.
            Graphics graphics = Graphics.FromImage(result);
            graphics.Clear(background);
            graphics.Dispose();
            System.Drawing.Imaging.BitmapData sourceData = source.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly, source.PixelFormat);
            System.Drawing.Imaging.BitmapData resultData = result.LockBits(
                new Rectangle(0, 0, result.Width, result.Height),
                ImageLockMode.ReadWrite, result.PixelFormat);
            unsafe
            {
                switch (source.PixelFormat)
                {
                    case PixelFormat.Format24bppRgb:
                        for (int y = 0; y < height; ++y)
                        {
                            RgbPixel* src = (RgbPixel*)((byte*)sourceData.Scan0 + y * sourceData.Stride);
                            // Destination rows start top rows down and left pixels in. With top 5
                            // and left 10 on 24bpp, source row 0 lands in result row 5 starting at
                            // byte 30.
                            RgbPixel* dst = (RgbPixel*)((byte*)resultData.Scan0 + (y + top) *
                                          resultData.Stride + left * sizeof(RgbPixel));
                            for (int x = 0; x < width; ++x)
                            {
                                *dst = *src;
                                ++dst;
                                ++src;
                            }
                        }
                        break;
                    case PixelFormat.Format32bppRgb:
                    case PixelFormat.Format32bppPArgb:
                    case PixelFormat.Format32bppArgb:
                        for (int y = 0; y < height; ++y)
                        {
                            RgbaPixel* src = (RgbaPixel*)((byte*)sourceData.Scan0 + y * sourceData.Stride);
                            // Same offsets with four-byte pixels, so left 10 begins 40 bytes into
                            // the destination row.
                            RgbaPixel* dst = (RgbaPixel*)((byte*)resultData.Scan0 + (y + top) *
                                          resultData.Stride + left * sizeof(RgbaPixel));
                            for (int x = 0; x < width; ++x)
                            {
                                *dst = *src;
                                ++dst;
                                ++src;
                            }
                        }
                        break;
                    // Formats other than 24- and 32-bit have no copy loop here; both locks are
                    // released before the exception.
                    default:
                        source.UnlockBits(sourceData);
                        result.UnlockBits(resultData);
                        throw new Exception("This operation cannot be applied to " +
                            source.PixelFormat + " pixel format");
                }
            }
            source.UnlockBits(sourceData);
            result.UnlockBits(resultData);
            return result;
        }

        /// <summary>
        /// Blurs in place with a 3x3 kernel that weights the center 4, edge neighbours 2 and
        /// corners 1. The weights add up to 16, the divisor, so a flat region of 100s gives a
        /// weighted sum of 1600, which divides back to 100.
        /// </summary>
        public static void BlurImage(Bitmap bitmap)
        {
            ConvolutionKernel cFilter = new ConvolutionKernel(
                1, 2, 1,
                2, 4, 2,
                1, 2, 1);

            cFilter.Divisor = 16;
            cFilter.Offset = 0;

            ApplyConvolution(bitmap, cFilter);
        }

        /// <summary>
        /// Sharpens in place by weighting the center 5 and subtracting each of the four direct
        /// neighbours. The weights sum to 1, equal to the divisor, so a flat area of 100s gives 500
        /// − 400 = 100, while differences across edges are amplified.
        /// </summary>
        public static void SharpenImage(Bitmap bitmap)
        {
            ConvolutionKernel cFilter = new ConvolutionKernel(
                0, -1, 0,
                -1, 5, -1,
                0, -1, 0);

            cFilter.Divisor = 1;
            cFilter.Offset = 0;

            ApplyConvolution(bitmap, cFilter);
        }

        /// <summary>
        /// Returns a new bitmap in the given format with the source drawn into it. The source is
        /// left as it was, and indexed formats fail, since Graphics.FromImage rejects them.
        /// </summary>
        public static Bitmap ConvertPixelFormat(Bitmap bitmap, System.Drawing.Imaging.PixelFormat format)
        {
            if (bitmap == null)
            {
                return null;
            }
            int width = bitmap.Width;
            int height = bitmap.Height;
            Bitmap result = new Bitmap(width, height, format);
            // Resolution is copied so the physical size stays the same, but unlike the other
            // methods here, property items are not carried over.
            result.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
            Graphics graphics = Graphics.FromImage(result);
            graphics.DrawImage(bitmap, 0, 0, width, height);
            graphics.Dispose();
            return result;
        }

        /// <summary>
        /// adjusts picture brightness and contrast
        /// </summary>
        public static void AdjustBrightnessContrast(Bitmap bitmap, int brightness, int contrast)
        {
            float factor = ((contrast + 100.0F) / 100.0F);//[-100,100]->[0,2]
            // Builds a 256-entry table that stretches each value around 128 by the contrast
            // factor, shifts it by brightness and clamps it to 0..255. Contrast 50 gives a factor
            // of 1.5, so with brightness 10, input 200 maps to 1.5 × 72 + 128 + 10 = 246, and
            // input 20 maps to −24, which is clamped to 0.
            byte[] table = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                // Math.Round rounds midpoints to the even neighbour by default, so an exact 130.5
                // becomes 130.
                int value = Convert.ToInt32(Math.Round(
                                                   (factor * (i - 128) + 128 + brightness)));
                if (value > MaxChannelValue)
                {
                    value = MaxChannelValue;
                }
                if (value < 0)
                {
                    value = 0;
                }
                table[i] = (byte)value;
            }
            ApplyLookupTable(bitmap, table);
        }

        /// <summary>
        /// Maps each channel value i to 255 − i through a lookup table, so 0 becomes 255 and 200
        /// becomes 55. A null bitmap is ignored.
        /// </summary>
        public static void InvertColors(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return;
            }
            byte[] table = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                table[i] = (byte)(MaxChannelValue - i);
            }
            ApplyLookupTable(bitmap, table);
        }

        /// <summary>
        /// Applies a power curve through a lookup table; a null bitmap or a gamma outside 0.1 to 5
        /// returns without changes. The exponent is 1/gamma, so a gamma above 1 lifts midtones.
        /// With gamma 2, input 64 gives 255 × sqrt(64/255) ≈ 127.75, and adding 0.5 then flooring
        /// yields 128.
        /// </summary>
        public static void AdjustGamma(Bitmap bitmap, float gamma)
        {
            if ((bitmap == null) || (gamma < 0.1F) || (gamma > 5))
            {
                return;
            }
            byte[] table = new byte[256];// create gamma curve
            for (int i = 0; i < 256; i++)
            {
                int value = (int)System.Math.Floor(255.0 *
                                               System.Math.Pow(i / 255.0F, 1.0F / gamma) + 0.5);
                if (value > MaxChannelValue)
                {
                    value = MaxChannelValue;
                }
                table[i] = (byte)value;
            }
            ApplyLookupTable(bitmap, table);
        }

        private static byte Min(byte first, byte second)
        {
            if (first < second)
            {
                return first;
            }
            else
            {
                return second;
            }
        }

        private static byte Max(byte first, byte second)
        {
            if (first > second)
            {
                return first;
            }
            else
            {
                return second;
            }
        }

        /// <summary>
        /// Converts a pixel to HSL with every component on a 0..255 byte scale, using integer
        /// arithmetic where half-divisor terms make each division round to nearest. For red 200,
        /// green 100, blue 50, luminance is (250 × 255 + 255) / 510 = 125, saturation is (150 × 255
        /// + 125) / 250 = 153, and hue is 42 − 28 = 14. Grays, where max equals min, get zero
        /// saturation and hue.
        /// </summary>
        public static void RgbToHsl(ref RgbPixel rgb, ref HslPixel hsl)
        {
            byte red = rgb.Red;
            byte green = rgb.Green;
            byte blue = rgb.Blue;
            byte hue;
            byte luminance;
            byte saturation;
            byte max = Max(Max(red, green), blue);
            byte min = Min(Min(red, green), blue);

            luminance = (byte)(((max + min) * 255 + 255) / (2 * 255));

            if (max == min)
            {
                saturation = 0;
                hue = 0;
            }
            else
            {
                // At or below the midpoint, saturation is the spread divided by max plus min;
                // above it the divisor becomes 510 minus max minus min, which is the two-branch
                // HSL rule scaled to bytes.
                if (luminance <= 127)
                {
                    saturation = (byte)(((max - min) * 255 + (max + min) / 2) / (max + min));
                }
                else
                {
                    saturation = (byte)(((max - min) * 255 + (2 * 255 - max - min) / 2) /
                               (2 * 255 - max - min));
                }

                // Each delta measures how far a channel sits below the maximum, scaled to 0..42,
                // about one sixth of the 255-step hue circle. The branches then add 0, 85 or 170
                // for a red, green or blue maximum, a third of the circle apart. A negative
                // difference wraps modulo 256 through the uint subtraction and the byte cast.
                uint deltaRed = (uint)(((max - red) * 42 + (max - min) / 2) / (max - min));
                uint deltaGreen = (uint)(((max - green) * 42 + (max - min) / 2) / (max - min));
                uint deltaBlue = (uint)(((max - blue) * 42 + (max - min) / 2) / (max - min));
                if (red == max)
                {
                    hue = (byte)(deltaBlue - deltaGreen);
                }
                else if (green == max)
                {
                    hue = (byte)(85 + deltaRed - deltaBlue);
                }
                else
                {
                    hue = (byte)(170 + deltaGreen - deltaRed);
                }
                if (hue > 255)
                {
                    hue -= 255;
                }
            }

            hsl.Hue = hue;
            hsl.Saturation = saturation;
            hsl.Luminance = luminance;
        }

        /// <summary>
        /// Returns one channel in 0..1 from the two intermediate levels and a hue in degrees,
        /// wrapping the hue once into 0..360. The channel rises from value1 to value2 over 0..60,
        /// holds value2 until 180, falls back over 180..240 and stays at value1 after that. With
        /// value1 0.2, value2 0.8 and hue 30, the result is 0.2 + 0.6 × 30/60 = 0.5.
        /// </summary>
        private static float HueToRgb(float value1, float value2, float hue)
        {
            if (hue > 360.0F)
            {
                hue -= 360.0F;
            }
            else if (hue < 0.0F)
            {
                hue += 360.0F;
            }
            float result;
            if (hue < 60.0F)
            {
                result = value1 + (value2 - value1) * hue / 60.0F;
            }
            else if (hue < 180.0F)
            {
                result = value2;
            }
            else if (hue < 240.0F)
            {
                result = value1 + (value2 - value1) * (240.0F - hue) / 60.0F;
            }
            else
            {
                result = value1;
            }
            return result;
        }

        /// <summary>
        /// Reverses RgbToHsl on the same byte scales: hue becomes degrees, with 255 mapping to 360,
        /// and the other two become fractions. temp2 is the upper level and temp1 = 2L − temp2 the
        /// lower. Red, green and blue read the curve at hue + 120, hue and hue − 120, and each
        /// result is truncated to a byte.
        /// </summary>
        public static void HslToRgb(ref HslPixel hsl, ref RgbPixel rgb)
        {
            float hue = hsl.Hue * 360.0F / 255;
            float saturation = (float)hsl.Saturation / 255;
            float luminance = (float)hsl.Luminance / 255;
            float temp1;
            float temp2;

            if (luminance <= 0.5)
            {
                temp2 = luminance * (1 +
                         saturation);
            }
            else
            {
                temp2 = luminance + saturation - luminance * saturation;
            }
            temp1 = 2 *
                                                                 luminance - temp2;
            byte red;
            byte green;
            byte blue;

            // Zero saturation sets all three channels to the luminance, and the hue is ignored.
            if (saturation == 0)
            {
                byte gray = (byte)(luminance * 255);
                blue = gray;
                green = gray;
                red = gray;
            }
            else
            {
                red = (byte)(HueToRgb(temp1, temp2, hue + 120.0F) * 255);
                green = (byte)(HueToRgb(temp1, temp2, hue) * 255);
                blue = (byte)(HueToRgb(temp1, temp2, hue - 120.0F) * 255);
            }

            rgb.Red = red;
            rgb.Green = green;
            rgb.Blue = blue;
        }

        /// <summary>
        /// RotateFlip changes the bitmap in place, so the caller keeps the same object, and the 90
        /// and 270 degree variants swap its width and height. Each of the five rotate and flip
        /// methods ignores a null bitmap.
        /// </summary>
        public static void Rotate270(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return;
            }
            bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
        }

        public static void Rotate90(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return;
            }
            bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
        }

        public static void Rotate180(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return;
            }
            bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
        }

        public static void FlipVertical(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return;
            }
            // FlipY mirrors the image top to bottom; FlipHorizontal below uses FlipX to mirror it
            // left to right.
            bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);
        }

        public static void FlipHorizontal(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return;
            }
            bitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
        }

        /// <summary>
        /// Nine weights named by position, plus Divisor and Offset, passed to ApplyConvolution. The
        /// constructor takes the weights row by row, top row first, even though the fields are
        /// declared in a different order. It leaves Divisor and Offset at zero, so callers assign
        /// Divisor afterwards, as BlurImage and SharpenImage do.
        /// </summary>
        public struct ConvolutionKernel
        {
            public int TopLeft;

            public int TopCenter;

            public int TopRight;

            public int MiddleLeft;

            public int BottomLeft;

            public int BottomCenter;

            public int BottomRight;

            public int MiddleRight;

            public int Center;

            public int Divisor;

            public int Offset;

            public ConvolutionKernel(int topLeft, int topCenter, int topRight, int middleLeft, int center,
                      int middleRight, int bottomLeft, int bottomCenter, int bottomRight)
            {
                TopLeft = topLeft;
                TopCenter = topCenter;
                TopRight = topRight;
                MiddleLeft = middleLeft;
                Center = center;
                MiddleRight = middleRight;
                BottomLeft = bottomLeft;
                BottomCenter = bottomCenter;
                BottomRight = bottomRight;
                Divisor = 0;
                Offset = 0;
            }
        }

        /// <summary>
        /// Three-byte overlay for 24bpp rows. GDI+ stores these pixels in blue, green, red order,
        /// and the field order mirrors that so pointer copies and field reads line up.
        /// </summary>
        public struct RgbPixel
        {
            public byte Blue;

            public byte Green;

            public byte Red;
        }

        /// <summary>
        /// HSL triple on byte scales, written by RgbToHsl and read by HslToRgb.
        /// </summary>
        public struct HslPixel
        {
            public byte Hue;

            public byte Saturation;

            public byte Luminance;
        }

        /// <summary>
        /// Four-byte overlay for the 32-bit formats, in the GDI+ memory order blue, green, red,
        /// alpha; in 32bppRgb the last byte is not used as transparency.
        /// </summary>
        public struct RgbaPixel
        {
            public byte Blue;

            public byte Green;

            public byte Red;

            public byte Alpha;
        }
    }

    /// <summary>
    /// Reduces a set of colors to at most maxColors with an octree in which each level splits on
    /// one more bit of red, green and blue. Leaves collect pixel counts and channel sums. When
    /// there are too many leaves, the deepest reducible node folds its children into itself and
    /// becomes a leaf. GetColorTable averages each leaf into a numbered palette entry, and
    /// GetPaletteIndex maps a color to that number, either by walking the tree or by searching the
    /// table for the nearest entry.
    /// </summary>
    public class OctreeQuantizer
    {
        private class OctreeNode
        {
            /// <summary>
            /// Set once a node is created at maxDepth or absorbs its children in ReduceTree;
            /// AddColor and GetPaletteIndex stop descending at a leaf.
            /// </summary>
            public bool IsLeaf = false;

            /// <summary>
            /// Count of colors added into this node, including those merged from children; dividing
            /// each sum below by it gives the average color.
            /// </summary>
            public uint PixelCount = 0;

            public uint RedSum = 0;

            public uint GreenSum = 0;

            public uint BlueSum = 0;

            /// <summary>
            /// Position in the table built by the latest GetColorTable call; it has meaning only
            /// for leaves.
            /// </summary>
            public int PaletteIndex = 0;

            public OctreeNode[] Children = new OctreeNode[8];

            /// <summary>
            /// Links inner nodes of the same depth into a singly linked list whose head is held in
            /// reducibleNodes for that depth.
            /// </summary>
            public OctreeNode nextReducible = null;
        }

        private OctreeNode root;

        /// <summary>
        /// Number of leaves currently in the tree. AddColor brings it back to maxColors or below
        /// before returning, and it sizes the color table.
        /// </summary>
        private int leafCount;


        /// <summary>
        /// One list head per inner depth 0..maxDepth−1. New inner nodes are pushed on the front, so
        /// ReduceTree takes the most recently created node at the deepest non-empty depth.
        /// </summary>
        private OctreeNode[] reducibleNodes;

        private int maxColors;

        private int maxDepth;

        private Color[] colorTable;

        /// <summary>
        /// Remembers nearest-match results for colors whose path leaves the tree, keyed by the
        /// packed 24-bit RGB value.
        /// </summary>
        public ColorCache Cache;

        private byte[] levelMasks;

        /// <summary>
        /// Level 0 reads the top bit of each channel (0x80) and each deeper level the next bit
        /// down. Leaves sit at maxDepth, and each inner level keeps its own list of reducible nodes.
        /// </summary>
        public OctreeQuantizer(int maxColors, int maxDepth)
        {
            this.maxColors = maxColors;
            this.maxDepth = maxDepth;
            root = new OctreeNode();
            reducibleNodes = new OctreeNode[maxDepth];
            reducibleNodes[0] = root;
            levelMasks = new byte[maxDepth];
            for (int level = 0; level < maxDepth; level++)
            {
                levelMasks[level] = (byte)(0x80 >> level);
            }
            Cache = new ColorCache();
        }

        public void AddColor(byte red, byte green, byte blue)
        {
            int index = 0;
            int shift = 0;
            int level = 0;
            OctreeNode node = root;
            while (!node.IsLeaf)
            {
                // The child index packs the current bit of red, green and blue into three bits,
                // red highest. For red 0xC0, green 0x40, blue 0x80, level 0 reads 1, 0, 1 and
                // picks child 5; level 1 reads 1, 1, 0 and picks child 6.
                shift = 7 - level;
                index = ((red & levelMasks[level]) >> shift << 2 | (green & levelMasks[level]) >> shift << 1 |
                     (blue & levelMasks[level]) >> shift);
                level++;
                // A missing child is created. At maxDepth it is a leaf and counts toward
                // leafCount; otherwise it joins its depth's reducible list so ReduceTree can find
                // it later.
                if (node.Children[index] == null)
                {
                    node.Children[index] = new OctreeNode();
                    node = node.Children[index];
                    node.IsLeaf = level == maxDepth;
                    if (node.IsLeaf)
                    {
                        leafCount++;
                    }
                    else
                    {
                        node.nextReducible = reducibleNodes[level];
                        reducibleNodes[level] = node;
                    }
                }
                else
                {
                    node = node.Children[index];
                }
            }
            // The color is summed into the leaf it reached, which may be a merged node above
            // maxDepth.
            node.PixelCount++;
            node.RedSum += red;
            node.GreenSum += green;
            node.BlueSum += blue;
            // Reductions repeat until the leaf count is within maxColors again; one reduction can
            // remove several leaves at once.
            while (leafCount > maxColors)
            {
                ReduceTree();
            }
        }

        /// <summary>
        /// Merges one inner node's children into it. The search runs from the deepest inner level
        /// upward to the first non-empty list, stopping at level 0 where the root sits; since
        /// deeper lists are empty, the chosen node's children are already leaves. The node is
        /// unlinked, its children's sums and counts are added and the children dropped. Because n
        /// leaves become one, leafCount falls by n − 1, so three children lower it by 2.
        /// </summary>
        private void ReduceTree()
        {
            int level = 0;
            int merged = 0;
            for (level = maxDepth - 1; level > 0 && reducibleNodes[level] == null; level--)
            {
            }
            OctreeNode node = reducibleNodes[level];
            reducibleNodes[level] = node.nextReducible;
            for (int child = 0; child < 8; child++)
            {
                if (node.Children[child] != null)
                {
                    merged++;
                    node.RedSum += node.Children[child].RedSum;
                    node.GreenSum += node.Children[child].GreenSum;
                    node.BlueSum += node.Children[child].BlueSum;
                    node.PixelCount += node.Children[child].PixelCount;
                    node.Children[child] = null;
                }
            }
            node.IsLeaf = true;
            leafCount -= merged - 1;
        }

        /// <summary>
        /// Builds the palette with a stack-based depth-first walk that stores each leaf's average
        /// color and records the entry's position in PaletteIndex. Leaf sums of 300, 600 and 90
        /// over 3 pixels give the color (100, 200, 30). Siblings are pushed from index 0 to 7, so
        /// higher child indices are taken first. Throws when no color has been added.
        /// </summary>
        public Color[] GetColorTable()
        {
            if (leafCount == 0)
            {
                throw new Exception("Generate color tree first");
            }
            System.Collections.Stack stack = new System.Collections.Stack();
            int index = 0;
            int child = 0;
            colorTable = new Color[leafCount];
            OctreeNode node = null;
            stack.Push(root);
            while (stack.Count > 0)
            {
                node = (OctreeNode)stack.Pop();
                if (node.IsLeaf)
                {
                    colorTable[index] = Color.FromArgb((int)(node.RedSum / node.PixelCount),
                                           (int)(node.GreenSum / node.PixelCount),
                                           (int)(node.BlueSum / node.PixelCount));
                    node.PaletteIndex = index;
                    index++;
                }
                else
                {
                    for (child = 0; child < 8; child++)
                    {
                        if (node.Children[child] != null)
                        {
                            stack.Push(node.Children[child]);
                        }
                    }
                }
            }
            return colorTable;
        }

        /// <summary>
        /// Returns the palette position for a color and throws until GetColorTable has run. A color
        /// whose bit path reaches a leaf gets that leaf's index directly. One whose path hits a
        /// missing child falls back first to the cache and then to a linear search for the smallest
        /// squared RGB distance, and that result is cached.
        /// </summary>
        public byte GetPaletteIndex(byte red, byte green, byte blue)
        {
            if (leafCount == 0)
            {
                throw new Exception("Generate color tree first");
            }
            if (colorTable == null)
            {
                throw new Exception("Invoke GetColorTable() before invoking " +
                    "this method");
            }
            OctreeNode node = root;
            int paletteIndex = 0;
            int index = 0;
            int level = 0;
            int shift = 0;
            while (node != null)
            {
                if (node.IsLeaf)
                {
                    return (byte)node.PaletteIndex;
                }
                shift = 7 - level;
                index = ((red & levelMasks[level]) >> shift << 2 | (green & levelMasks[level]) >> shift << 1 |
                     (blue & levelMasks[level]) >> shift);
                node = node.Children[index];
                level++;
            }
            // Packs the color as 0xRRGGBB; red 1, green 2, blue 3 become 0x010203, so each color
            // has its own key.
            uint key = (uint)red << 16 | (uint)green << 8 | (uint)blue;
            paletteIndex = Cache.Lookup(key);
            // A negative result from Lookup is treated as a miss.
            if (paletteIndex >= 0)
            {
                return (byte)paletteIndex;
            }
            int minDistance = int.MaxValue;
            int distance = 0;
            int deltaRed = 0;
            int deltaGreen = 0;
            int deltaBlue = 0;
            // Squared distance needs no square root for comparison; (10, 20, 30) against (12, 18,
            // 35) gives 4 + 4 + 25 = 33. Because the comparison is strict less-than, ties keep the
            // lower index.
            for (int i = 0; i < leafCount; i++)
            {
                deltaRed = red - colorTable[i].R;
                deltaGreen = green - colorTable[i].G;
                deltaBlue = blue - colorTable[i].B;

                distance = deltaRed * deltaRed + deltaGreen * deltaGreen + deltaBlue * deltaBlue;
                if (distance < minDistance)
                {
                    paletteIndex = i;
                    minDistance = distance;
                }
            }
            Cache.Add(key, paletteIndex);

            return (byte)paletteIndex;
        }

    }

    /// <summary>
    /// Dialog with two radio buttons for TIFF compression. The Compression field holds the matching
    /// EncoderValue, LZW by default, and OK and Cancel close the dialog through their DialogResult
    /// values.
    /// </summary>
    public class TiffSaveOptionsForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.GroupBox grpCompression;
        private System.Windows.Forms.RadioButton radioLZW;
        private System.Windows.Forms.RadioButton radioNone;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Read by the caller after the dialog closes; the constructor and the two CheckedChanged
        /// handlers keep it in step with the checked button.
        /// </summary>
        public System.Drawing.Imaging.EncoderValue Compression;

        private System.ComponentModel.Container components = null;

        public TiffSaveOptionsForm()
        {
            this.InitializeComponent();

            // InitializeComponent checks the LZW button before attaching its CheckedChanged
            // handler, so that change never reaches the handler and the field is set here from the
            // initial state instead.
            if (radioLZW.Checked)
            {
                Compression = EncoderValue.CompressionLZW;
            }
            else if (radioNone.Checked)
            {
                Compression = EncoderValue.CompressionNone;
            }
        }

        /// <summary>
        /// Disposes the component container if one exists, then lets the base form release its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the group box with the LZW and None buttons, the OK and Cancel buttons and the
        /// fixed dialog frame. SuspendLayout and ResumeLayout bracket the setup so layout runs once
        /// at the end.
        /// </summary>
        private void InitializeComponent()
        {
            grpCompression = new System.Windows.Forms.GroupBox();
            radioLZW = new System.Windows.Forms.RadioButton();
            radioNone = new System.Windows.Forms.RadioButton();
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            grpCompression.SuspendLayout();
            SuspendLayout();

            grpCompression.Controls.Add(radioNone);
            grpCompression.Controls.Add(radioLZW);
            grpCompression.FlatStyle = System.Windows.Forms.FlatStyle.System;
            grpCompression.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            grpCompression.Location = new System.Drawing.Point(16, 8);
            grpCompression.Name = "grpCompression";
            grpCompression.Size = new System.Drawing.Size(104, 88);
            grpCompression.TabIndex = 0;
            grpCompression.TabStop = false;
            grpCompression.Text = "Compression";

            radioLZW.Checked = true;
            radioLZW.FlatStyle = System.Windows.Forms.FlatStyle.System;
            radioLZW.ForeColor = System.Drawing.SystemColors.ControlText;
            radioLZW.Location = new System.Drawing.Point(16, 24);
            radioLZW.Name = "radioLZW";
            radioLZW.Size = new System.Drawing.Size(56, 24);
            radioLZW.TabIndex = 0;
            radioLZW.TabStop = true;
            radioLZW.Text = "LZW";
            radioLZW.CheckedChanged += new System.EventHandler(this.OnLzwCheckedChanged);

            radioNone.FlatStyle = System.Windows.Forms.FlatStyle.System;
            radioNone.ForeColor = System.Drawing.SystemColors.ControlText;
            radioNone.Location = new System.Drawing.Point(16, 48);
            radioNone.Name = "radioNone";
            radioNone.Size = new System.Drawing.Size(56, 24);
            radioNone.TabIndex = 1;
            radioNone.Text = "None";
            radioNone.CheckedChanged += new System.EventHandler(this.OnNoneCheckedChanged);

            btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            btnOK.Location = new System.Drawing.Point(142, 8);
            btnOK.Name = "btnOK";
            btnOK.TabIndex = 1;
            btnOK.Text = "OK";

            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            btnCancel.Location = new System.Drawing.Point(142, 35);
            btnCancel.Name = "btnCancel";
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Cancel";

            AcceptButton = btnOK;
            AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            BackColor = System.Drawing.SystemColors.ControlLight;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(226, 105);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(grpCompression);
            Font = new System.Drawing.Font("Microsoft Sans Serif",
                                           9.75F, System.Drawing.FontStyle.Regular,
                                           System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SaveTiffOption";
            ShowInTaskbar = false;
            Text = "Tiff Save Options";
            grpCompression.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Each handler writes Compression only when its own button becomes checked; the button
        /// losing its check also raises CheckedChanged, and that event changes nothing.
        /// </summary>
        private void OnLzwCheckedChanged(object sender, EventArgs e)
        {
            if (radioLZW.Checked)
            {
                Compression = EncoderValue.CompressionLZW;
            }
        }

        private void OnNoneCheckedChanged(object sender, EventArgs e)
        {
            if (radioNone.Checked)
            {
                Compression = EncoderValue.CompressionNone;
            }
        }

    }
}
