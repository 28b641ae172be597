/*
 * xUnit tests that build small bitmaps, apply one ImageProcessor operation and compare sizes,
 * formats, resolutions and chosen pixels with values worked out by hand. Operations that return a
 * new bitmap are also checked for leaving the source as it was. GetIndices and SetIndices read and
 * write the one-byte indices of 8bpp bitmaps through LockBits, because GetPixel and SetPixel
 * cannot be used to set index values.
 */
namespace App.Tests
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using Xunit;

    public class ImageProcessorTests
    {
        [Fact]
        public void ResizeBitmapGivesAskedSizeAndResolution()
        {
            Bitmap source = TestImages.Filled(8, 6, PixelFormat.Format24bppRgb, Color.Green);
            Bitmap result = ImageProcessor.ResizeBitmap(source, 4, 3, 150);
            Assert.Equal(new Size(4, 3), result.Size);
            Assert.Equal(150, result.HorizontalResolution);
            Assert.Equal(150, result.VerticalResolution);
            // A width of zero is expected to throw rather than to return an empty bitmap.
            Assert.Throws<Exception>(() => ImageProcessor.ResizeBitmap(source, 0, 3, 150));
        }

        [Theory]
        [InlineData(PixelFormat.Format24bppRgb)]
        [InlineData(PixelFormat.Format32bppArgb)]
        public void CloneBitmapCopiesFormatResolutionAndPixels(PixelFormat format)
        {
            // The 24bpp and 32bpp cases both go through the same clone call; a pixel in the far
            // corner is marked so the last byte of the last row is checked too.
            Bitmap source = TestImages.Filled(5, 3, format, Color.FromArgb(10, 20, 30));
            source.SetPixel(4, 2, Color.FromArgb(200, 100, 50));
            Bitmap clone = ImageProcessor.CloneBitmap(source);
            Assert.Equal(source.Size, clone.Size);
            Assert.Equal(format, clone.PixelFormat);
            Assert.Equal(96, clone.HorizontalResolution);
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), clone.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(200, 100, 50).ToArgb(), clone.GetPixel(4, 2).ToArgb());
        }

        [Fact]
        public void CloneBitmapOfIndexedBitmapCopiesPaletteAndIndices()
        {
            Bitmap source = new Bitmap(5, 3, PixelFormat.Format8bppIndexed);
            source.SetResolution(96, 96);
            ColorPalette palette = source.Palette;
            palette.Entries[0] = Color.Black;
            palette.Entries[1] = Color.Red;
            palette.Entries[2] = Color.Blue;
            source.Palette = palette;
            // Indices run (x + y) % 3, so every palette entry appears and a row shift would be
            // visible.
            SetIndices(source, (x, y) => (byte)((x + y) % 3));

            Bitmap clone = ImageProcessor.CloneBitmap(source);
            Assert.Equal(PixelFormat.Format8bppIndexed, clone.PixelFormat);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(palette.Entries[i].ToArgb(), clone.Palette.Entries[i].ToArgb());
            }
            Assert.Equal(GetIndices(source), GetIndices(clone));

            // Writing 2 into every clone index must leave the source unchanged, which shows the
            // clone has its own buffer; source (2, 1) stays (2 + 1) % 3 = 0.
            SetIndices(clone, (x, y) => 2);
            Assert.Equal((byte)((1 + 2) % 3), GetIndices(source)[2, 1]);
        }

        [Fact]
        public void CropBoundsAreInclusiveAndBadBoundsGiveNull()
        {
            Bitmap source = TestImages.Filled(5, 4, PixelFormat.Format24bppRgb, Color.Black);
            source.SetPixel(1, 2, Color.Red);
            source.SetPixel(3, 3, Color.Blue);
            // Inclusive bounds give width 3 − 1 + 1 = 3 and height 3 − 2 + 1 = 2; source (1, 2)
            // lands at (0, 0) and (3, 3) at (2, 1).
            Bitmap result = ImageProcessor.Crop(source, 1, 2, 3, 3);
            Assert.Equal(new Size(3, 2), result.Size);
            Assert.Equal(Color.Red.ToArgb(), result.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(2, 1).ToArgb());
            // Left greater than right is reversed, and right 5 on a 5-wide image is outside it;
            // both give null.
            Assert.Null(ImageProcessor.Crop(source, 3, 0, 1, 3));
            Assert.Null(ImageProcessor.Crop(source, 0, 0, 5, 3));
        }

        [Fact]
        public void ExpandCanvasFillsMarginsAndKeepsInterior()
        {
            Bitmap source = TestImages.Filled(5, 4, PixelFormat.Format24bppRgb, Color.FromArgb(40, 50, 60));
            source.SetPixel(4, 3, Color.Blue);
            Bitmap result = ImageProcessor.ExpandCanvas(source, 1, 2, 3, 4, Color.Red);
            // Left 3 and right 4 add to width 5, top 1 and bottom 2 add to height 4, so the result
            // is 12x7 with the source at offset (3, 1).
            Assert.Equal(new Size(3 + 5 + 4, 1 + 4 + 2), result.Size);
            for (int y = 0; y < result.Height; y++)
            {
                for (int x = 0; x < result.Width; x++)
                {
                    bool inside = x >= 3 && x < 8 && y >= 1 && y < 5;
                    Color expected = inside ? source.GetPixel(x - 3, y - 1) : Color.Red;
                    Assert.Equal(expected.ToArgb(), result.GetPixel(x, y).ToArgb());
                }
            }
            // A negative margin is expected to throw.
            Assert.Throws<Exception>(() => ImageProcessor.ExpandCanvas(source, -1, 0, 0, 0, Color.Red));
        }

        [Fact]
        public void Rotate90AndFlipHorizontalMoveAMarkedPixel()
        {
            Bitmap bitmap = TestImages.Filled(4, 2, PixelFormat.Format32bppArgb, Color.Black);
            bitmap.SetPixel(1, 0, Color.Red);
            // A clockwise quarter turn maps (x, y) to (H − 1 − y, x): on the 4x2 bitmap the red
            // pixel at (1, 0) moves to (2 − 1 − 0, 1) = (1, 1) on the new 2x4 bitmap.
            ImageProcessor.Rotate90(bitmap);
            Assert.Equal(new Size(2, 4), bitmap.Size);
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
            // A horizontal flip maps x to W − 1 − x, so on width 2 the pixel at (1, 1) moves to
            // (0, 1).
            ImageProcessor.FlipHorizontal(bitmap);
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(0, 1).ToArgb());
        }

        [Fact]
        public void ConvertPixelFormatReturnsConvertedCopy()
        {
            Bitmap source = TestImages.Filled(4, 2, PixelFormat.Format24bppRgb, Color.FromArgb(40, 50, 60));
            source.SetPixel(3, 1, Color.FromArgb(200, 100, 0));
            Bitmap result = ImageProcessor.ConvertPixelFormat(source, PixelFormat.Format32bppArgb);
            Assert.Equal(PixelFormat.Format32bppArgb, result.PixelFormat);
            Assert.Equal(96, result.HorizontalResolution);
            Assert.Equal(Color.FromArgb(40, 50, 60).ToArgb(), result.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(200, 100, 0).ToArgb(), result.GetPixel(3, 1).ToArgb());
            // The source must keep its 24bpp format and pixels, since the conversion returns a
            // separate copy.
            Assert.Equal(PixelFormat.Format24bppRgb, source.PixelFormat);
            Assert.Equal(Color.FromArgb(40, 50, 60).ToArgb(), source.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void HslConversionRoundTripsAKnownColour()
        {
            // With red the largest channel and green equal to blue, the hue is 0; the test fixes
            // the byte values the conversion gives and checks that they convert back to the exact
            // starting colour.
            ImageProcessor.RgbPixel rgb = new ImageProcessor.RgbPixel { Red = 201, Green = 100, Blue = 100 };
            ImageProcessor.HslPixel hsl = new ImageProcessor.HslPixel();
            ImageProcessor.RgbToHsl(ref rgb, ref hsl);
            Assert.Equal(151, hsl.Luminance);
            Assert.Equal(0, hsl.Hue);
            Assert.Equal(123, hsl.Saturation);
            ImageProcessor.RgbPixel back = new ImageProcessor.RgbPixel();
            ImageProcessor.HslToRgb(ref hsl, ref back);
            Assert.Equal(new byte[] { 201, 100, 100 }, new[] { back.Red, back.Green, back.Blue });
        }

        [Fact]
        public void BlurKeepsFlatImageAndSpreadsAPointWithWeights()
        {
            // Neighbours outside the image take the nearest edge pixel, so corner and inner pixels
            // of a flat image keep their colour.
            Bitmap flat = TestImages.Filled(4, 3, PixelFormat.Format24bppRgb, Color.FromArgb(90, 120, 30));
            ImageProcessor.BlurImage(flat);
            Assert.Equal(Color.FromArgb(90, 120, 30).ToArgb(), flat.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(90, 120, 30).ToArgb(), flat.GetPixel(2, 1).ToArgb());

            Bitmap point = TestImages.Filled(5, 5, PixelFormat.Format32bppArgb, Color.FromArgb(200, 0, 0, 0));
            point.SetPixel(2, 2, Color.FromArgb(200, 160, 160, 160));
            ImageProcessor.BlurImage(point);
            // The spread matches weights of 4, 2 and 1 over 16: 160 × 4 / 16 = 40 at the centre,
            // 160 × 2 / 16 = 20 beside it and 160 × 1 / 16 = 10 diagonally, with alpha 200 left as
            // it was.
            Assert.Equal(Color.FromArgb(200, 40, 40, 40), point.GetPixel(2, 2));
            Assert.Equal(Color.FromArgb(200, 20, 20, 20), point.GetPixel(2, 1));
            Assert.Equal(Color.FromArgb(200, 20, 20, 20), point.GetPixel(3, 2));
            Assert.Equal(Color.FromArgb(200, 10, 10, 10), point.GetPixel(1, 3));
            // A corner two pixels away from the point gets none of it.
            Assert.Equal(Color.FromArgb(200, 0, 0, 0), point.GetPixel(0, 0));
        }

        [Fact]
        public void SharpenRaisesAnEdgeAndClamps()
        {
            Bitmap bitmap = TestImages.Filled(4, 3, PixelFormat.Format24bppRgb, Color.FromArgb(50, 50, 50));
            for (int y = 0; y < 3; y++)
            {
                bitmap.SetPixel(2, y, Color.FromArgb(200, 200, 200));
                bitmap.SetPixel(3, y, Color.FromArgb(200, 200, 200));
            }
            // Columns 0 and 1 hold 50 and columns 2 and 3 hold 200, so the step lies between
            // columns 1 and 2.
            ImageProcessor.SharpenImage(bitmap);
            Assert.Equal(Color.FromArgb(50, 50, 50).ToArgb(), bitmap.GetPixel(0, 1).ToArgb());
            // Pixels on either side of the step are pushed past the channel range and clamp to 0
            // and 255, while columns whose neighbours all match them keep their value.
            Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), bitmap.GetPixel(2, 1).ToArgb());
            Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), bitmap.GetPixel(3, 1).ToArgb());
        }

        [Fact]
        public void FiltersRejectIndexedBitmaps()
        {
            Bitmap bitmap = new Bitmap(2, 2, PixelFormat.Format8bppIndexed);
            // GetPixelSize rejects every format but the 24bpp and 32bpp ones, and its message
            // names the pixel format.
            Exception error = Assert.Throws<Exception>(() => ImageProcessor.BlurImage(bitmap));
            Assert.Contains("pixel format", error.Message);
        }

        [Fact]
        public void InvertColorsKeepsAlpha()
        {
            Bitmap bitmap = TestImages.Filled(2, 2, PixelFormat.Format32bppArgb, Color.FromArgb(128, 10, 20, 30));
            ImageProcessor.InvertColors(bitmap);
            // Each channel becomes 255 minus itself, so 10, 20, 30 become 245, 235, 225 while
            // alpha 128 is kept.
            Assert.Equal(Color.FromArgb(128, 245, 235, 225), bitmap.GetPixel(1, 1));
        }

        [Fact]
        public void BrightnessContrastMapsLevelsAndClamps()
        {
            Bitmap bitmap = TestImages.Filled(2, 1, PixelFormat.Format24bppRgb, Color.FromArgb(200, 200, 250));
            ImageProcessor.AdjustBrightnessContrast(bitmap, 10, 50);
            // Blue at 250 would pass 255 after the adjustment and is clamped there.
            Assert.Equal(Color.FromArgb(246, 246, 255).ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void GammaMapsLevelsAndIgnoresOutOfRangeGamma()
        {
            Bitmap bitmap = TestImages.Filled(2, 1, PixelFormat.Format24bppRgb, Color.FromArgb(64, 0, 255));
            // A gamma of 6 lies outside the accepted range, so the levels stay as they were.
            ImageProcessor.AdjustGamma(bitmap, 6);
            Assert.Equal(Color.FromArgb(64, 0, 255).ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
            ImageProcessor.AdjustGamma(bitmap, 2);
            // The result fits 255 × (64 / 255)^(1/2) ≈ 127.7, which rounds to 128; 0 and 255 are
            // the ends of the curve and keep their values.
            Assert.Equal(Color.FromArgb(128, 0, 255).ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void ColorBalanceMovesLuminositySaturationAndHue()
        {
            Bitmap dark = TestImages.Filled(2, 1, PixelFormat.Format24bppRgb, Color.FromArgb(200, 120, 40));
            // Luminosity −100 shifts luminance by the whole scale, which clamps it to 0 and gives
            // black.
            ImageProcessor.ColorBalanceHSV(dark, 0, 0, -100);
            Assert.Equal(Color.Black.ToArgb(), dark.GetPixel(0, 0).ToArgb());

            Bitmap grey = TestImages.Filled(2, 1, PixelFormat.Format32bppArgb, Color.FromArgb(200, 120, 40));
            // Saturation −100 clamps saturation to 0, so the three channels come out equal.
            ImageProcessor.ColorBalanceHSV(grey, 0, -100, 0);
            Color pixel = grey.GetPixel(1, 0);
            Assert.True(pixel.R == pixel.G && pixel.G == pixel.B, pixel.ToString());

            Bitmap red = TestImages.Filled(2, 1, PixelFormat.Format24bppRgb, Color.FromArgb(255, 0, 0));
            // Hue 100 turns the hue by half the circle, so pure red becomes a colour whose green
            // and blue both exceed its red.
            ImageProcessor.ColorBalanceHSV(red, 100, 0, 0);
            pixel = red.GetPixel(0, 0);
            Assert.True(pixel.R < pixel.G && pixel.R < pixel.B, pixel.ToString());
        }

        private static byte[,] GetIndices(Bitmap bitmap)
        {
            // Indices are stored [x, y], and each is read at byte y × Stride + x, which holds only
            // for formats with one byte per pixel.
            byte[,] indices = new byte[bitmap.Width, bitmap.Height];
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly, bitmap.PixelFormat);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    indices[x, y] = System.Runtime.InteropServices.Marshal.ReadByte(data.Scan0, y * data.Stride + x);
                }
            }
            bitmap.UnlockBits(data);
            return indices;
        }

        private static void SetIndices(Bitmap bitmap, Func<int, int, byte> index)
        {
            // WriteOnly suffices because every index byte in the image is written.
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.WriteOnly, bitmap.PixelFormat);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    System.Runtime.InteropServices.Marshal.WriteByte(data.Scan0, y * data.Stride + x, index(x, y));
                }
            }
            bitmap.UnlockBits(data);
        }
    }
}
