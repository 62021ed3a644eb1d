/*
 * Holds small HPGL2 data containers: a 2D point, a character set used for membership tests, a
 * saved palette and bitmap-data pair, a 256-colour palette and a wrapper around
 * System.Drawing.Bitmap. Apart from SavedPal holding an HpBmpData and a MaxLogPalette, the types
 * do not refer to one another.
 */
using System;
using System.Collections;


namespace HPGL2
{
	public struct TF2DPoint
	{
		double x, y;
		/// <summary>
		/// A public array separate from the x and y backing fields; the X and Y properties never
		/// touch it.
		/// </summary>
		public double[] v;

		public double X
		{
			set { x = value; }
			get { return x; }
		}

		public double Y
		{
			set { y = value; }
			get { return y; }
		}

        
    }

    public class HPGLSymbols
    {
        /// <summary>
        /// Holds boxed chars in an ArrayList; Contains compares them by value through char.Equals,
        /// so duplicates are kept but do not change lookups.
        /// </summary>
        public System.Collections.ArrayList symbols;

        public HPGLSymbols(char[] signs)
        {
            int i;
            symbols = new System.Collections.ArrayList();
            symbols.Clear();
            for (i = 0; i < signs.Length; i++)
            {
                symbols.Add(signs[i]);
            }
        }

        /// <summary>
        /// Appends after any existing symbols and does not remove duplicates.
        /// </summary>
        public void AddSymbols(char[] signs)
        {
            int i;
            for (i = 0; i < signs.Length; i++)
            {
                symbols.Add(signs[i]);
            }
        }

        public bool Contains(char ch)
        {
            return symbols.Contains(ch);
        }

        public void Clear()
        {
            symbols.Clear();
        }
    }

    public class SavedPal
    {
        HpBmpData data;
        MaxLogPalette pal;
        public Object previous = null;

        public HpBmpData Data
        {
            set { data = value; }
            get { return data; }
        }

        public MaxLogPalette Pal
        {
            set { pal = value; }
            get { return pal; }
        }
        public SavedPal() { }
    }

    public class MaxLogPalette
    {
        ushort palVersion;
        /// <summary>
        /// Independent of palEntry's length, which is fixed at 256; nothing here keeps the two in
        /// step.
        /// </summary>
        ushort palNumEntries;
        public System.Drawing.Color[] palEntry;

        public ushort PalVersion
        {
            set { palVersion = value; }
            get { return palVersion; }
        }

        public ushort PalNumEntries
        {
            set { palNumEntries = value; }
            get { return palNumEntries; }
        }


        public MaxLogPalette()
        {
            // Allocated at 256 entries, each starting as an empty Color.
            palEntry = new System.Drawing.Color[256];
        }
    }
    

    public class SGBitmap
    {
        System.Drawing.Bitmap bm;
        int rop;

        /// <summary>
        /// Only stored; nothing in this type applies the raster operation.
        /// </summary>
        public int ROP
        {
            get { return rop; }
            set { rop = value; }
        }

        public SGBitmap(int width, int height, System.Drawing.Imaging.PixelFormat pFormat)
        {
            bm = new System.Drawing.Bitmap(width, height, pFormat);
        }

        public void SetColors()
        { }

        public System.Drawing.Bitmap Image
        {
            // Replacing the bitmap also changes what Width, Height and SetPixel act on.
            set { bm = value; }
            get { return bm; }
        }

        public int Width
        {
            get { return bm.Width; }
        }

        public int Height
        {
            get { return bm.Height; }
        }

        /// <summary>
        /// Forwards to Bitmap.SetPixel, which throws for coordinates outside the bitmap and for
        /// indexed pixel formats.
        /// </summary>
        public void SetPixel(int x, int y, System.Drawing.Color color)
        {
            bm.SetPixel(x, y, color);
        }

        public void Rotate(int angle)
        { }
    }
}
