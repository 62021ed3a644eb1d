/*
 * Exercises the public calls of CADImage and related classes on loaded drawings. These cover draw
 * modes, colours and line weights, 3D axes, hidden dimensions and text, and GDI+ arcs. They also
 * cover turning the view, saving to files, streams and the clipboard, selecting an entity, and
 * view coordinates. The rest insert one drawing into another, use SHX fonts found on search paths,
 * load raster images, and change converter settings that rebuild entity points. Helpers write
 * temporary files under one temp folder, load them, and measure drawn bitmaps by counting
 * non-white pixels, over the whole bitmap or in one column. Tests that change SelectionMode or
 * SHXSearchPaths restore them in finally blocks.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using CADImport;
using RasterImage;
using Xunit;

namespace CADImportNetCompact.Tests
{
	public class LibraryCallsTests
	{
		// a red LINE of line weight 0.50 mm and a TEXT of the STANDARD style (font txt)
		const string lineAndText = "0\nSECTION\n2\nENTITIES\n" +
			"0\nLINE\n8\n0\n62\n1\n370\n50\n10\n0\n20\n0\n11\n10\n21\n0\n" +
			"0\nTEXT\n8\n0\n10\n0\n20\n2\n40\n6\n1\nIII\n0\nENDSEC\n0\nEOF\n";

		/// <summary>
		/// Creates the folder on each call so callers can write at once. Subfolders inside name are
		/// not created, which SavingPictures uses to make a save fail.
		/// </summary>
		static string TempFile(string name)
		{
			string dir = Path.Combine(Path.GetTempPath(), "cadimport-calls");
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		static CADImage Load(string path)
		{
			CADImage image = new CADImage();
			image.LoadFromFile(path);
			return image;
		}

		/// <summary>
		/// Gives each LineAndText call a new file name. The counter is static and so shared by all
		/// tests of the class; the first call writes line0.dxf.
		/// </summary>
		static int loads;

		// a file of its own each time: the reader keeps the file it read open
		static CADImage LineAndText()
		{
			string path = TempFile("line" + loads++ + ".dxf");
			File.WriteAllText(path, lineAndText);
			return Load(path);
		}

		/// <summary>
		/// Counts every pixel whose ARGB value is not exactly white, alpha included.
		/// </summary>
		static int Ink(Bitmap bmp)
		{
			int ink = 0;
			for (int x = 0; x < bmp.Width; x++)
				for (int y = 0; y < bmp.Height; y++)
					if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
						ink++;
			return ink;
		}

		// pixels of ink in the column through a point of the drawing
		static int Thickness(CADImage image, Bitmap bmp, DPoint p)
		{
			// The whole column at that x is counted, so any entity crossing the column adds to the
			// result.
			Point pt = image.GetPoint(p);
			int ink = 0;
			for (int y = 0; y < bmp.Height; y++)
				if (bmp.GetPixel(pt.X, y).ToArgb() != Color.White.ToArgb())
					ink++;
			return ink;
		}

		[Fact]
		public void DrawOptions()
		{
			CADImage image = LineAndText();
			DPoint mid = new DPoint(5, 0, 0);
			Bitmap bmp = Samples.Draw(image, 300, 200);
			Point p = image.GetPoint(mid);
			Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(p.X, p.Y).ToArgb());
			// Black mode draws in DefaultColor, and Gray mode in gray.
			image.DrawMode = CADDrawMode.Black;
			image.DefaultColor = Color.Blue;
			Assert.Equal(Color.Blue.ToArgb(), Samples.Draw(image, 300, 200).GetPixel(p.X, p.Y).ToArgb());
			image.DrawMode = CADDrawMode.Gray;
			Assert.Equal(Color.Gray.ToArgb(), Samples.Draw(image, 300, 200).GetPixel(p.X, p.Y).ToArgb());
			image.DrawMode = CADDrawMode.Normal;
			image.BackgroundColor = Color.Yellow;
			Assert.Equal(Color.Yellow.ToArgb(), Samples.Draw(image, 300, 200).GetPixel(1, 1).ToArgb());
			// White is restored because Ink and Thickness count every non-white pixel.
			image.BackgroundColor = Color.White;

			// line weights: shown and scaled, or the null width
			int weight = Thickness(image, Samples.Draw(image, 300, 200), mid);
			image.LineWeightScale = 4;
			Assert.True(Thickness(image, Samples.Draw(image, 300, 200), mid) > weight);
			image.LineWeightScale = 1;
			image.IsShowLineWeight = false;
			image.NullWidth = 9;
			Assert.InRange(Thickness(image, Samples.Draw(image, 300, 200), mid), 8, 10);

			image.IsDraw3DAxes = true;
			bmp = Samples.Draw(image, 300, 200);
			bool axes = false;
			// Both loops stop at the first pixel that has the Y axis colour.
			for (int x = 0; x < bmp.Width && !axes; x++)
				for (int y = 0; y < bmp.Height && !axes; y++)
					axes = bmp.GetPixel(x, y).ToArgb() == Color.FromArgb(68, 235, 140).ToArgb();	// the Y axis
			Assert.True(axes);

			CADImage dims = Load(Samples.Path("dxf/2000_entities-2d.dxf"));
			int with = Ink(Samples.Draw(dims, 200, 300));
			dims.DimensionsVisible = false;
			// Hiding dimensions must leave fewer inked pixels than the draw with them.
			Assert.True(Ink(Samples.Draw(dims, 200, 300)) < with);

			// GDI+ arcs: a quarter circle of radius 5 at 0,0 and the upper half of an ellipse 10 by 5 at 20,0
			CADImage arcs = Samples.FromText("0\nARC\n8\n0\n10\n0\n20\n0\n40\n5\n50\n0\n51\n90\n" +
				"0\nELLIPSE\n8\n0\n10\n20\n20\n0\n11\n5\n21\n0\n40\n0.5\n41\n0\n42\n3.14159265\n0\nLINE\n8\n0\n10\n-6\n20\n-6\n11\n26\n21\n6\n");
			// With UseWinEllipse on, the curves must still pass through their points. 0.5 radians
			// lies inside the arc's 0 to 90 degrees at radius 5. 20,2.5 is the top of the ellipse,
			// whose minor semi-axis is 5 × 0.5.
			arcs.UseWinEllipse = true;
			bmp = Samples.Draw(arcs, 400, 150);
			Assert.True(Samples.InkNear(bmp, arcs.GetPoint(new DPoint(5 * Math.Cos(0.5), 5 * Math.Sin(0.5), 0)), 2));
			Assert.True(Samples.InkNear(bmp, arcs.GetPoint(new DPoint(20, 2.5, 0)), 2));
		}

		[Fact]
		public void TurningTheView()
		{
			CADImage image = Load(Samples.Path("dxf/2000_entities-3d.dxf"));
			// Every value of CADViewDirection is tried. Only Top counts as not rotated, and each
			// view must draw some ink.
			foreach (CADViewDirection view in Enum.GetValues(typeof(CADViewDirection)))
			{
				image.RotToView(view);
				Assert.Equal(view != CADViewDirection.Top, image.IsDrawingRotated);
				Assert.True(Ink(Samples.Draw(image, 100, 100)) > 0, view.ToString());
			}
			image.RotDefault();
			Assert.False(image.IsDrawingRotated);
			Samples.Draw(image, 100, 100);
			// In the default view Z does not move a point on screen, so 2,3,0 and 2,3,5 map to the
			// same pixel; after a turn of 90 degrees about X they must not.
			Assert.Equal(image.GetPoint(new DPoint(2, 3, 0)), image.GetPoint(new DPoint(2, 3, 5)));
			image.Rotate(Axes.X, 90);
			Assert.True(image.IsDrawingRotated);
			Samples.Draw(image, 100, 100);
			Assert.NotEqual(image.GetPoint(new DPoint(2, 3, 0)), image.GetPoint(new DPoint(2, 3, 5)));
			// After the turn about X, the Z of the real point for 1,2,3 has magnitude 2, the old
			// Y.
			DPoint real = image.GetRealImagePoint(new DPoint(1, 2, 3));
			Assert.Equal(2, Math.Abs(real.Z), 6);
		}

		[Fact]
		public void SavingPictures()
		{
			CADImage image = Load(Samples.Path("dxf/2000_entities-2d.dxf"));
			string path = TempFile("saved.jpg");
			// The drawing is fitted into 300 by 200 pixels; being taller than wide, it fills the
			// height of 200 and stays narrower than 300.
			image.SaveToFile(path, ImageFormat.Jpeg, new DRect(0, 0, 300, 200));
			using (Bitmap saved = new Bitmap(path))
			{
				Assert.Equal(ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
				Assert.Equal(200, saved.Height);	// the drawing is taller than wide
				Assert.True(saved.Width < 300);
			}
			MemoryStream stream = new MemoryStream();
			image.SaveToStream(stream, ImageFormat.Png, new DRect(0, 0, 120, 80));
			// The position goes back to 0 so that Bitmap reads from the start of what was written.
			stream.Position = 0;
			using (Bitmap saved = new Bitmap(stream))
				Assert.Equal(80, saved.Height);
			image.SaveImageToClipboard(new DRect(0, 0, 60, 40));
			// Saving into a folder that does not exist must throw; any exception type passes.
			Assert.ThrowsAny<Exception>(() => image.SaveToFile(TempFile("missing/saved.jpg"), ImageFormat.Jpeg, new DRect(0, 0, 30, 20)));
		}

		[Fact]
		public void SelectingAnEntity()
		{
			CADImage image = Load(Samples.Path("dxf/2000_entities-2d.dxf"));
			// SelectionMode is static, so it is set back to Disabled in finally even when an
			// assertion fails.
			CADImage.SelectionMode = ObjectsSelection.SelectionEntityMode.Enabled;
			try
			{
				Samples.Draw(image, 200, 300);
				// The circle has centre 3,1 and radius 1, so 4,1,2 is its rightmost point.
				Point p = image.GetPoint(new DPoint(4, 1, 2));	// on the circle
				CADEntity selected = CADImage.Select(p.X, p.Y, true);
				Assert.IsType<CADCircle>(selected);
				Assert.NotNull(image.GetSelectEntityRegion(1, new Rectangle(0, 0, 200, 300)));
				using (Panel panel = new Panel())
					image.InvalidateSelectEntity(panel, 1);
				// Pixel 1,1 must hit no entity, so Select returns null.
				Assert.Null(CADImage.Select(1, 1, true));
			}
			finally
			{
				CADImage.SelectionMode = ObjectsSelection.SelectionEntityMode.Disabled;
			}
		}

		[Fact]
		public void DrawingCoordinatesOfTheView()
		{
			CADImage image = Load(Samples.Path("dxf/2000_entities-2d.dxf"));
			DRect extents = image.Extents;
			// GetCADCoords takes fractions of the view: 0,0 must give the lower left and 1,1 the
			// upper right corner of the extents.
			DPoint lowerLeft = image.GetCADCoords(0, 0), upperRight = image.GetCADCoords(1, 1);
			Assert.Equal(extents.left, lowerLeft.X, 6);
			Assert.Equal(extents.bottom, lowerLeft.Y, 6);
			Assert.Equal(extents.right, upperRight.X, 6);
			Assert.Equal(extents.top, upperRight.Y, 6);
			// With no turn, GetRealImagePoint must return the point unchanged.
			Assert.Equal(new DPoint(1, 2, 3), image.GetRealImagePoint(new DPoint(1, 2, 3)));
		}

		[Fact]
		public void InsertingAnotherDrawing()
		{
			CADImage image = Load(Samples.Path("dxf/2000_entities-2d.dxf"));
			CADImage other = Load(Samples.Path("dxf/2000_entities-2d.dxf"));
			// The other drawing is added under the name "other" at 20,0, scaled by 2 with no
			// rotation, which must push the right of the extents past 30.
			image.AddScaledDXF(other, "other", new DPoint(20, 0, 0), new DPoint(2, 2, 2), 0);
			Assert.True(image.Extents.right > 30);
			Bitmap bmp = Samples.Draw(image, 400, 300);
			// the circle of the other drawing, centre 3,1 and radius 1, scaled by 2 at 20,0 (its text at the centre)
			Assert.True(Samples.InkNear(bmp, image.GetPoint(new DPoint(28, 2, 0)), 2));
			// 26,3 lies 1 unit inside that circle, away from its outline.
			Assert.False(Samples.InkNear(bmp, image.GetPoint(new DPoint(26, 3, 0)), 2));
			CADImage turned = Load(Samples.Path("dxf/2000_entities-2d.dxf"));
			// Same arguments as AddScaledDXF, but with a rotation of 90 degrees about the
			// insertion point 0,-20.
			turned.AddScaledDXFEx(other, "other", new DPoint(0, -20, 0), new DPoint(1, 1, 1), 90);
			bmp = Samples.Draw(turned, 300, 400);
			// turned by 90 degrees: the circle's rightmost point 4,1 goes to -1,4
			Assert.True(Samples.InkNear(bmp, turned.GetPoint(new DPoint(-1, -16, 0)), 2));
			// sorting by a SORTENTSTABLE keeps the insert, which has no handle
			CADImage sorted = Load(Samples.Path("dxf/sample_AC1015_ascii.dxf"));
			sorted.AddScaledDXF(other, "other", new DPoint(20, 0, 0), new DPoint(1, 1, 1), 0);
			int count = sorted.Converter.Entities.Count;
			sorted.Converter.SortEntities();
			Assert.Equal(count, sorted.Converter.Entities.Count);
			// a reference that is not found leaves the folder of the drawing as it was
			CADImage.currentDir = "C:\\a\\b\\";
			Assert.False(new CADXRef().AddCADImage("..\\missing.dxf"));
			Assert.Equal("C:\\a\\b\\", CADImage.currentDir);
		}

		// a font in the SHX format: shape 0 names it, the letter I is a stroke 6 high and 2 wide,
		// N a stroke to 3,6 in half steps (1/2 right, 1 up)
		static void WriteFont(string path)
		{
			// Writes the header line, a run of 16-bit values, then the info, letter and slant
			// bytes and 128 zero bytes, and saves everything to path. The byte lengths are taken
			// from the arrays themselves.
			MemoryStream s = new MemoryStream();
			BinaryWriter w = new BinaryWriter(s);
			w.Write(System.Text.Encoding.ASCII.GetBytes("AutoCAD-86 shapes 1.0\r\n\x1a"));
			byte[] info = { (byte)'T', (byte)'X', (byte)'T', 0, 6, 2, 0, 0 };
			byte[] letter = { 0, 1, 0x64, 2, 0x6C, 0x20, 0 };
			byte[] slant = { 0, 1, 0x13, 0x13, 0x13, 0x13, 0x13, 0x13, 2, 0x6C, 0 };
			w.Write((ushort)0);
			w.Write((ushort)'N');
			w.Write((ushort)3);
			w.Write((ushort)0);
			w.Write((ushort)info.Length);
			w.Write((ushort)'I');
			w.Write((ushort)letter.Length);
			w.Write((ushort)'N');
			w.Write((ushort)slant.Length);
			w.Write(info);
			w.Write(letter);
			w.Write(slant);
			w.Write(new byte[128]);
			File.WriteAllBytes(path, s.ToArray());
		}

		[Fact]
		public void SHXFontsFromTheSearchPaths()
		{
			// no font on the search paths: the built-in txt.shx, whose I is a stroke 4/21 of the height from the left
			CADImage image = LineAndText();
			CADText text = (CADText)image.Converter.Entities[1];
			// The TEXT sits at 0,2 with height 6, so its top is 8.
			Assert.Equal(8, text.Box.top, 6);
			Bitmap bmp = Samples.Draw(image, 300, 300);
			// 4/21 of the height 6 is 8/7, the x of the built-in I's stroke.
			Assert.True(Samples.InkNear(bmp, image.GetPoint(new DPoint(8 / 7.0, 5, 0)), 1));
			image.TextVisible = false;
			Assert.False(Samples.InkNear(Samples.Draw(image, 300, 300), image.GetPoint(new DPoint(8 / 7.0, 5, 0)), 1));
			string dir = Path.GetDirectoryName(TempFile("txt.shx"));
			WriteFont(TempFile("txt.shx"));
			// The old search paths are kept and restored in finally, since SHXSearchPaths is
			// static.
			string paths = CADConst.SHXSearchPaths;
			CADConst.SHXSearchPaths = dir;
			try
			{
				// A new file is loaded so the font is looked up again with the new search path.
				image = LineAndText();
				text = (CADText)image.Converter.Entities[1];
				Assert.Equal(0, text.Box.left, 6);
				Assert.Equal(4, text.Box.right, 6);
				Assert.Equal(8, text.Box.top, 6);
				bmp = Samples.Draw(image, 300, 300);
				// With the written font, the stroke at x 2 must be inked and x 1 left blank.
				Assert.True(Samples.InkNear(bmp, image.GetPoint(new DPoint(2, 5, 0)), 1));
				Assert.False(Samples.InkNear(bmp, image.GetPoint(new DPoint(1, 5, 0)), 1));
				// A single N at height 6 must end at x 3, where its slanted stroke ends.
				Assert.Equal(3, Samples.FromText("0\nTEXT\n8\n0\n40\n6\n1\nN\n").Converter.Entities[0].Box.right, 6);
			}
			finally
			{
				CADConst.SHXSearchPaths = paths;
			}
		}

		[Fact]
		public void RasterImages()
		{
			string path = TempFile("raster.png");
			using (Bitmap picture = new Bitmap(2, 1))
			{
				picture.SetPixel(0, 0, Color.Red);
				picture.SetPixel(1, 0, Color.Blue);
				picture.Save(path, ImageFormat.Png);
			}
			CADRasterImage image = new CADRasterImage();
			// A 2 by 1 PNG, red then blue. AbsWidth and AbsHeight must give its size in pixels.
			image.LoadFromFile(path);
			Assert.Equal(2, image.AbsWidth);
			Assert.Equal(1, image.AbsHeight);
			image.RotDefault();
			Bitmap bmp = Samples.Draw(image, 200, 100);
			// Drawn at 200 by 100, the left half must be red and the right half blue; after a turn
			// of 180 degrees about Z they swap.
			Assert.Equal(255, bmp.GetPixel(20, 50).R);
			Assert.Equal(255, bmp.GetPixel(180, 50).B);
			image.Rotate(Axes.Z, 180);
			bmp = Samples.Draw(image, 200, 100);
			Assert.Equal(255, bmp.GetPixel(20, 50).B);
			image.RotToView(CADViewDirection.Bottom);
			// RotToView then RotDefault returns the image to its unturned view before saving.
			image.RotDefault();
			string saved = TempFile("raster-saved.bmp");
			// The saved bitmap must have the rect's exact size of 40 by 20, the same 2:1 aspect as
			// the picture.
			image.SaveToFile(saved, ImageFormat.Bmp, new DRect(0, 0, 40, 20));
			using (Bitmap b = new Bitmap(saved))
				Assert.Equal(new Size(40, 20), b.Size);
			MemoryStream stream = new MemoryStream();
			image.SaveToStream(stream, ImageFormat.Png, new DRect(0, 0, 8, 4));
			Assert.True(stream.Length > 0);
			image.SaveImageToClipboard(new DRect(0, 0, 8, 4));
		}

		[Fact]
		public void ConverterSettingsReloadEntities()
		{
			CADImage image = Load(Samples.Path("dxf/2000_entities-2d.dxf"));
			CADCircle circle = null;
			for (int i = 0; i < image.Converter.Entities.Count; i++)
				if (image.Converter.Entities[i].GetType() == typeof(CADCircle))
					circle = (CADCircle)image.Converter.Entities[i];
			int parts = circle.PolyPoints.Count;
			// Setting NumberOfPartsInCircle to 8 must rebuild the PolyPoints of the circle already
			// loaded, leaving fewer points.
			image.Converter.NumberOfPartsInCircle = 8;
			Assert.True(circle.PolyPoints.Count < parts);

			CADImage splines = Load(Samples.Path("dxf/sample_AC1015_ascii.dxf"));
			CADSpline spline = null;
			for (int i = 0; i < splines.Converter.Entities.Count; i++)
				if (splines.Converter.Entities[i] is CADSpline && !(splines.Converter.Entities[i] is CADLeader))
					spline = (CADSpline)splines.Converter.Entities[i];
			parts = spline.PolyPoints.Count;
			splines.Converter.NumberOfPartsInSpline = 4;
			Assert.True(spline.PolyPoints.Count < parts);

			ArrayList names = new ArrayList();
			image.Converter.GetLayerNames(names, true, true);
			// The sample's layer names must come back as 0 and Defpoints, in that order.
			Assert.Equal(new string[] { "0", "Defpoints" }, names.ToArray(typeof(string)));

			// without a SORTENTSTABLE entities are sorted by their depth
			image = Load(Samples.Path("dxf/2000_entities-3d.dxf"));
			image.Converter.SortEntities();
			double last = double.MinValue;
			for (int i = 0; i < image.Converter.Entities.Count; i++)
			{
				DRect box = image.Converter.Entities[i].Box;
				// Entities whose z2 is below z1 are skipped. For the rest, z1 + z2, twice the
				// middle depth, must never fall by more than 1e-6 from one entity to the next.
				if (box.z2 < box.z1)
					continue;
				Assert.True(box.z1 + box.z2 >= last - 1e-6);
				last = box.z1 + box.z2;
			}
		}
	}
}
