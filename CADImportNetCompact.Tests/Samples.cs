using System;
using System.Drawing;
using System.IO;
using CADImport;
using Xunit;

// CADImage draws through static state: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CADImportNetCompact.Tests
{
	// Paths of ../shared/samples and a drawing of an image onto a bitmap
	static class Samples
	{
		/// <summary>
		/// Walks up from the test binary folder until a parent holds ../shared/samples. If none
		/// does, dir ends as null and Path.Combine throws.
		/// </summary>
		public static string Path(string name)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null && !Directory.Exists(System.IO.Path.Combine(dir, "../shared/samples")))
				dir = System.IO.Path.GetDirectoryName(dir);
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(dir, "../shared/samples", name));
		}

		// a drawing of the given entities, loaded from a stream
		public static CADImage FromText(string entities, CADImage image = null)
		{
			if (image == null)
				image = new CADImage();
			// Wraps the entities in a minimal ENTITIES section closed by EOF so the loader sees a
			// complete group-code stream. The entity text must end with a newline.
			image.LoadFromStream(new MemoryStream(System.Text.Encoding.ASCII.GetBytes("0\nSECTION\n2\nENTITIES\n" + entities + "0\nENDSEC\n0\nEOF\n")));
			return image;
		}

		public static Bitmap Draw(CADImage image, int width, int height)
		{
			Bitmap bmp = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				image.Draw(g, new Rectangle(0, 0, width, height), new Rectangle(0, 0, width, height));
			}
			return bmp;
		}

		// the entities of a kind
		public static System.Collections.Generic.List<T> All<T>(CADEntityCollection entities) where T : CADEntity
		{
			System.Collections.Generic.List<T> result = new System.Collections.Generic.List<T>();
			for (int i = 0; i < entities.Count; i++)
				if (entities[i] is T)
					result.Add((T)entities[i]);
			return result;
		}

		// a pixel that is not background within r pixels of (x, y)
		public static bool InkNear(Bitmap bmp, Point p, int r)
		{
			// Scans a (2r+1)-square and skips points outside the bitmap. ARGB values are compared
			// because Color equality also compares names.
			for (int x = p.X - r; x <= p.X + r; x++)
				for (int y = p.Y - r; y <= p.Y + r; y++)
					if (x >= 0 && y >= 0 && x < bmp.Width && y < bmp.Height && bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
						return true;
			return false;
		}
	}
}
