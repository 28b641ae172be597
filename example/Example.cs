/*
 * A command-line front end that loads the input file into a new 32bpp ARGB bitmap, applies the
 * command named by the first argument, and saves the result to the output path. Most commands call
 * ImageProcessor directly, while resize, balance and tiff first show a dialog and take their
 * settings from it. Some operations change the bitmap in place and others return a new bitmap that
 * replaces it, so every branch ends with the current bitmap in the same variable for the shared
 * save. Any exception prints its message to standard error and returns 1; a cancelled dialog
 * returns 0 without saving.
 */
namespace App.Example
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// The caller's part of the library: loads INPUT, does COMMAND and saves OUTPUT in the format
    /// that OUTPUT's extension names.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Also serves as the message of the ArgumentException thrown for a missing argument or an
        /// unknown command, so the catch in Main prints it as the usage text.
        /// </summary>
        private const string Usage =
            "usage: Example.exe COMMAND INPUT OUTPUT [numbers]\n" +
            "commands: resize, balance, tiff, clone, crop L T R B, expand TOP BOTTOM LEFT RIGHT, blur,\n" +
            "  sharpen, brightness B C, invert, gamma G, rotate90, rotate180, rotate270, flipv, fliph,\n" +
            "  convert FORMAT, quantize N";

        /// <summary>
        /// Windows Forms dialogs need a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                // The input is loaded before the command is checked, so an unreadable file fails
                // even for an unknown command; with fewer than two arguments Argument throws here,
                // which also makes args[0] below safe to read.
                Bitmap image = Load(Argument(args, 1));
                string output = Argument(args, 2);
                switch (args[0])
                {
                    case "resize":
                        using (ResizeDialog dialog = new ResizeDialog(image.Width, image.Height, image.HorizontalResolution))
                        {
                            if (dialog.ShowDialog() != DialogResult.OK)
                            {
                                return Cancelled();
                            }
                            // ResizeBitmap returns a new bitmap at the asked pixel size and
                            // resolution, which replaces the loaded one.
                            image = ImageProcessor.ResizeBitmap(image, dialog.PixelWidth, dialog.PixelHeight, dialog.NewResolution);
                        }
                        break;
                    case "balance":
                        using (ColorBalanceForm form = new ColorBalanceForm(image))
                        {
                            if (form.ShowDialog() != DialogResult.OK)
                            {
                                return Cancelled();
                            }
                            ImageProcessor.ColorBalanceHSV(image, form.GetHue(), form.GetSaturation(), form.GetLuminosity());
                        }
                        break;
                    // This branch saves and returns on its own, so the TIFF encoder is used
                    // whatever extension the output path has.
                    case "tiff":
                        using (TiffSaveOptionsForm form = new TiffSaveOptionsForm())
                        {
                            if (form.ShowDialog() != DialogResult.OK)
                            {
                                return Cancelled();
                            }
                            EncoderParameters parameters = new EncoderParameters(1);
                            // The Compression parameter carries an EncoderValue as a long; the
                            // form's default is LZW.
                            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)form.Compression);
                            image.Save(output, EncoderFor(".tif"), parameters);
                        }
                        return 0;
                    case "clone":
                        image = ImageProcessor.CloneBitmap(image);
                        break;
                    case "crop":
                        // Bounds are inclusive left, top, right, bottom, so 1 2 3 3 on a 5x4 image
                        // gives a 3x2 crop; Crop returns null rather than throwing when they are
                        // reversed or reach past the image.
                        image = ImageProcessor.Crop(image, Number(args, 3), Number(args, 4), Number(args, 5), Number(args, 6));
                        if (image == null)
                        {
                            throw new Exception("The crop bounds are reversed or outside the image");
                        }
                        break;
                    case "expand":
                        // Margins are taken in the order top, bottom, left, right and filled with
                        // white; 1 2 3 4 on a 5x4 image gives a 12x7 canvas with the old pixels at
                        // offset (3, 1).
                        image = ImageProcessor.ExpandCanvas(image, Number(args, 3), Number(args, 4), Number(args, 5), Number(args, 6), Color.White);
                        break;
                    case "blur":
                        ImageProcessor.BlurImage(image);
                        break;
                    case "sharpen":
                        ImageProcessor.SharpenImage(image);
                        break;
                    case "brightness":
                        ImageProcessor.AdjustBrightnessContrast(image, Number(args, 3), Number(args, 4));
                        break;
                    case "invert":
                        ImageProcessor.InvertColors(image);
                        break;
                    case "gamma":
                        // The invariant culture makes "2.2" parse the same on every locale; a
                        // gamma outside the range AdjustGamma accepts leaves the image unchanged.
                        ImageProcessor.AdjustGamma(image, float.Parse(Argument(args, 3), CultureInfo.InvariantCulture));
                        break;
                    case "rotate90":
                        // The rotations and flips change the bitmap in place, and a quarter turn
                        // swaps its width and height.
                        ImageProcessor.Rotate90(image);
                        break;
                    case "rotate180":
                        ImageProcessor.Rotate180(image);
                        break;
                    case "rotate270":
                        ImageProcessor.Rotate270(image);
                        break;
                    case "flipv":
                        ImageProcessor.FlipVertical(image);
                        break;
                    case "fliph":
                        ImageProcessor.FlipHorizontal(image);
                        break;
                    case "convert":
                        // Enum.Parse takes a PixelFormat member name such as Format24bppRgb and
                        // throws for an unknown one, which the catch reports.
                        image = ImageProcessor.ConvertPixelFormat(image, (PixelFormat)Enum.Parse(typeof(PixelFormat), Argument(args, 3)));
                        break;
                    case "quantize":
                        image = Quantize(image, Number(args, 3));
                        break;
                    default:
                        throw new ArgumentException(Usage);
                }
                // The encoder is picked from the output extension; null parameters give the
                // encoder's defaults.
                image.Save(output, EncoderFor(Path.GetExtension(output)), null);
                return 0;
            }
            catch (Exception error)
            {
                // Only the message is written, so a usage error shows just the usage text.
                Console.Error.WriteLine(error.Message);
                return 1;
            }
        }

        /// <summary>
        /// A missing argument throws the usage as its message.
        /// </summary>
        private static string Argument(string[] args, int index)
        {
            if (index >= args.Length)
            {
                throw new ArgumentException(Usage);
            }
            return args[index];
        }

        private static int Number(string[] args, int index)
        {
            // A non-numeric argument makes int.Parse throw a FormatException, which Main reports
            // like any other error.
            return int.Parse(Argument(args, index), CultureInfo.InvariantCulture);
        }

        private static int Cancelled()
        {
            // Cancelling is not treated as a failure, so the exit code stays 0.
            Console.WriteLine("Cancelled: nothing was saved");
            return 0;
        }

        private static ImageCodecInfo EncoderFor(string extension)
        {
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                // FilenameExtension holds a semicolon-separated list such as "*.JPG;*.JPEG"; the
                // extension from Path.GetExtension, for example ".jpg", becomes "*.JPG" and must
                // match one entry exactly.
                if (Array.IndexOf(codec.FilenameExtension.ToUpperInvariant().Split(';'), "*" + extension.ToUpperInvariant()) >= 0)
                {
                    return codec;
                }
            }
            throw new Exception("No encoder saves " + extension + " files");
        }

        /// <summary>
        /// Under Mono a file's metadata cannot be set on a new bitmap, a file without a resolution
        /// reports 0 dpi, and a flip is lost on a 32bpp bitmap that a Graphics has drawn on. So
        /// the pixels are copied through LockBits into a new Format32bppArgb bitmap, at the file's
        /// resolution or at 96 dpi, as GDI+ reports on Windows.
        /// </summary>
        private static Bitmap Load(string path)
        {
            // Disposing the file bitmap at the end of the block releases it once its pixels have
            // been copied into the new bitmap.
            using (Bitmap file = new Bitmap(path))
            {
                Rectangle bounds = new Rectangle(0, 0, file.Width, file.Height);
                Bitmap image = new Bitmap(file.Width, file.Height, PixelFormat.Format32bppArgb);
                // Each axis is checked on its own, so a file reporting 0 on only one axis gets 96
                // on that axis alone.
                image.SetResolution(file.HorizontalResolution > 0 ? file.HorizontalResolution : 96,
                    file.VerticalResolution > 0 ? file.VerticalResolution : 96);
                // Locking with Format32bppArgb makes GDI+ convert whatever format the file has, so
                // both locked buffers share one layout and one stride.
                BitmapData fileData = file.LockBits(bounds, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                BitmapData imageData = image.LockBits(bounds, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                // The pixels pass through a managed array because Marshal.Copy has no overload
                // that copies between two unmanaged pointers; with equal strides one copy covers
                // every row.
                byte[] pixels = new byte[fileData.Stride * file.Height];
                Marshal.Copy(fileData.Scan0, pixels, 0, pixels.Length);
                Marshal.Copy(pixels, 0, imageData.Scan0, pixels.Length);
                file.UnlockBits(fileData);
                image.UnlockBits(imageData);
                return image;
            }
        }

        /// <summary>
        /// The first pass feeds every pixel's red, green and blue to the octree, alpha being
        /// ignored; the second maps each pixel to the index of its palette colour.
        /// </summary>
        private static Bitmap Quantize(Bitmap image, int colours)
        {
            OctreeQuantizer quantizer = new OctreeQuantizer(colours, 8);
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    Color pixel = image.GetPixel(x, y);
                    quantizer.AddColor(pixel.R, pixel.G, pixel.B);
                }
            }
            Color[] table = quantizer.GetColorTable();
            Bitmap result = new Bitmap(image.Width, image.Height, PixelFormat.Format8bppIndexed);
            result.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            // Palette returns a copy, so the table is copied into it and the copy is assigned
            // back; a table longer than the palette's entries makes CopyTo throw.
            ColorPalette palette = result.Palette;
            table.CopyTo(palette.Entries, 0);
            result.Palette = palette;
            BitmapData data = result.LockBits(new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    Color pixel = image.GetPixel(x, y);
                    // Each pixel is one index byte, and rows begin every Stride bytes, which can
                    // exceed the width; with width 5 and stride 8, pixel (4, 2) is at byte 20.
                    Marshal.WriteByte(data.Scan0, y * data.Stride + x, quantizer.GetPaletteIndex(pixel.R, pixel.G, pixel.B));
                }
            }
            result.UnlockBits(data);
            return result;
        }
    }
}
