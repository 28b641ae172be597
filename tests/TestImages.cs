namespace App.Tests
{
    using System.Drawing;
    using System.Drawing.Imaging;

    internal static class TestImages
    {
        /// <summary>
        /// A bitmap filled with one colour at 96 dpi, as Windows gives a new bitmap.
        /// </summary>
        public static Bitmap Filled(int width, int height, PixelFormat format, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height, format);
            bitmap.SetResolution(96, 96);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    bitmap.SetPixel(x, y, color);
                }
            }
            return bitmap;
        }
    }
}
