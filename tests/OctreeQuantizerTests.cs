/*
 * Tests for OctreeQuantizer that add colours with AddColor, build the palette with GetColorTable,
 * and map colours back to indexes with GetPaletteIndex. The tests check that duplicates are merged
 * and that the table stays within the requested size. They also check that an unseen colour maps
 * to the nearest entry and is stored in the cache. Palette lookups only work once the table has
 * been built.
 */
namespace App.Tests
{
    using System;
    using System.Drawing;
    using Xunit;

    public class OctreeQuantizerTests
    {
        [Fact]
        public void EachAddedColourGetsItsOwnEntry()
        {
            Color[] colours = { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 128, 64), Color.FromArgb(10, 20, 30) };
            OctreeQuantizer quantizer = new OctreeQuantizer(256, 8);
            foreach (Color colour in colours)
            {
                quantizer.AddColor(colour.R, colour.G, colour.B);
                // Each colour is added twice, so three table entries show that duplicates share an
                // entry.
                quantizer.AddColor(colour.R, colour.G, colour.B);
            }
            Color[] table = quantizer.GetColorTable();
            Assert.Equal(3, table.Length);
            foreach (Color colour in colours)
            {
                Assert.Equal(colour.ToArgb(), table[quantizer.GetPaletteIndex(colour.R, colour.G, colour.B)].ToArgb());
            }
        }

        [Fact]
        public void TreeIsReducedToMaxColors()
        {
            OctreeQuantizer quantizer = new OctreeQuantizer(8, 8);
            // Red takes 6 values (0 to 255 in steps of 51) and blue takes 4, giving 24 distinct
            // colours, with green set to 255 minus red.
            for (int red = 0; red < 256; red += 51)
            {
                for (int blue = 0; blue < 256; blue += 85)
                {
                    quantizer.AddColor((byte)red, (byte)(255 - red), (byte)blue);
                }
            }
            Assert.InRange(quantizer.GetColorTable().Length, 1, 8);
        }

        [Fact]
        public void FewerThanEightColorsMergesTheRoot()
        {
            OctreeQuantizer quantizer = new OctreeQuantizer(4, 8);
            Color[] colours = new Color[9];
            for (int corner = 0; corner < 8; corner++)
            {
                // Bits 4, 2 and 1 of corner pick full red, green and blue, so corner 5 is (255, 0,
                // 255), and the eight corners differ in the top bit of every channel.
                colours[corner] = Color.FromArgb((corner & 4) == 0 ? 0 : 255, (corner & 2) == 0 ? 0 : 255, (corner & 1) == 0 ? 0 : 255);
            }
            colours[8] = Color.FromArgb(100, 150, 200);
            foreach (Color colour in colours)
            {
                quantizer.AddColor(colour.R, colour.G, colour.B);
            }
            Color[] table = quantizer.GetColorTable();
            Assert.InRange(table.Length, 1, 4);
            foreach (Color colour in colours)
            {
                Assert.InRange(quantizer.GetPaletteIndex(colour.R, colour.G, colour.B), 0, table.Length - 1);
            }
        }

        [Fact]
        public void UnseenColourMapsToNearestEntryThroughTheCache()
        {
            OctreeQuantizer quantizer = new OctreeQuantizer(256, 8);
            quantizer.AddColor(0, 0, 0);
            quantizer.AddColor(255, 255, 255);
            Color[] table = quantizer.GetColorTable();
            byte index = quantizer.GetPaletteIndex(250, 250, 240);
            Assert.Equal(Color.White.ToArgb(), table[index].ToArgb());
            // The cache key packs red into bits 16 to 23, green into bits 8 to 15 and blue into
            // the low byte, giving 0xFAFAF0 here.
            Assert.Equal(index, quantizer.Cache.Lookup(250u << 16 | 250u << 8 | 240u));
            Assert.Equal(index, quantizer.GetPaletteIndex(250, 250, 240));
        }

        [Fact]
        public void PaletteIndexNeedsTheColorTableFirst()
        {
            OctreeQuantizer quantizer = new OctreeQuantizer(256, 8);
            quantizer.AddColor(1, 2, 3);
            // Assert.Throws passes only when the thrown type is exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => quantizer.GetPaletteIndex(1, 2, 3));
        }
    }
}
