namespace App
{
    /// <summary>
    /// Remembers the palette index found for a colour that is not in the octree, keyed by the
    /// colour packed into 24 bits. Lookup returns -1 for a colour not cached yet.
    /// </summary>
    public class ColorCache
    {
        private System.Collections.Hashtable table = new System.Collections.Hashtable();

        public int Lookup(uint key)
        {
            object paletteIndex = table[key];
            if (paletteIndex == null)
            {
                return -1;
            }
            return (int)paletteIndex;
        }

        public void Add(uint key, int paletteIndex)
        {
            table[key] = paletteIndex;
        }
    }
}
