/*
 * Loads DXF samples and small DXF texts with CADImage and checks what the reader builds from them.
 * Every ASCII sample must load with entities and layers. Chosen entities and table entries must
 * carry the values written in the file. Paper-space layouts must draw, and a binary DXF must be
 * refused. Further tests cover images, gradient hatches, meshes, text escapes, MTEXT wrapping and
 * stacking, wide polyline arcs and ACIS regions. Entities are found by DXF handle through
 * ByHandle, and drawn results are checked in bitmaps from Samples.Draw, with drawing points mapped
 * to pixels by GetPoint.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CADImport;
using Xunit;

namespace CADImportNetCompact.Tests
{
	public class DXFKindsTests
	{
		static CADImage Load(string path)
		{
			CADImage image = new CADImage();
			image.LoadFromFile(path);
			return image;
		}

		/// <summary>
		/// Scans the converter's Entities list for the first entity with the handle and returns
		/// null when none matches. A cast of that null passes, and the first member access then
		/// throws.
		/// </summary>
		static CADEntity ByHandle(CADImage image, long handle)
		{
			CADEntityCollection entities = image.Converter.Entities;
			for (int i = 0; i < entities.Count; i++)
				if (entities[i].Handle == handle)
					return entities[i];
			return null;
		}

		[Fact]
		public void EverySampleLoads()
		{
			// Paths containing "binary" are skipped, since BinaryDXFIsRefusedWithoutEntities
			// expects such a file to load with no entities.
			foreach (string file in Directory.GetFiles(Samples.Path("dxf"), "*.dxf"))
				if (!file.Contains("binary"))
				{
					CADImage image = Load(file);
					Assert.True(image.Converter.Entities.Count > 0, file);
					Assert.True(image.LayersCount > 0, file);
				}
		}

		[Fact]
		public void KindsCarryTheValuesOfTheFile()
		{
			// Handles are the hexadecimal group 5 values of the sample. Each cast also checks that
			// the reader built the expected class for that handle.
			CADImage image = Load(Samples.Path("dxf/sample_AC1015_ascii.dxf"));
			CADEllipse ellipse = (CADEllipse)ByHandle(image, 0x321);
			Assert.Equal(68.00051689353697, ellipse.Point.X, 9);
			Assert.Equal(0.6403727385155383, ellipse.Ratio, 9);
			CADLeader leader = (CADLeader)ByHandle(image, 0x512);
			Assert.Equal(4, leader.Controls.Count);
			Assert.Equal(729.2681170780972, leader.Controls[1].X, 9);
			// The "\\P" in the C# literal is a backslash followed by P, so Text must keep the
			// MTEXT paragraph code as written in the file.
			Assert.Equal("this is a Mtext\\Pwith multiple lines in it", ((CADMText)ByHandle(image, 0x3EC)).Text);
			Assert.Equal(4, ((CADSpline)ByHandle(image, 0x433)).Controls.Count);
			Assert.Equal("ANSI31", ((CADHatch)ByHandle(image, 0x35A)).HatchName);
			Assert.Equal(0x8C4, ((CADImageEnt)ByHandle(image, 0x8C6)).ImageDef);
			// ACIS data makes the edges of regions and solids
			Assert.True(ByHandle(image, 0xD69).Entities.Count > 0);
			Assert.True(ByHandle(image, 0xD65).Entities.Count > 0);
			// tables
			CADConverter c = image.Converter;
			// Table entries are looked up by name and cast to their entry class before their
			// values are read.
			Assert.Equal(2, ((CADLineType)c.LTypes["ACAD_ISO02W100"]).Lines.Ticks.Count);
			Assert.Equal(21, image.LayersCount);
			Assert.Equal("arial.ttf", ((CADStyle)c.Styles["Standard"]).PrimaryFont);
			Assert.Equal(2.5, ((CADDimensionStyle)c.DimensionStyles["ISO-25"]).ArrowSize);
			Assert.Equal(new DPoint(0, 0, 1), c.VPort);
			// polylines with their vertices, inserts with their attributes
			image = Load(Samples.Path("dxf/r14_example.dxf"));
			int vertices = 0, attribs = 0;
			for (int i = 0; i < image.Converter.Entities.Count; i++)
			{
				CADEntity e = image.Converter.Entities[i];
				// The exact type test counts only plain CADPolyLine objects. CADDimension objects
				// are left out of the attribute count even where they pass the CADInsert test;
				// e.Count is the number of children of each insert.
				if (e.GetType() == typeof(CADPolyLine))
					vertices += ((CADPolyLine)e).Vertexes.Count;
				if (e is CADInsert && !(e is CADDimension))
					attribs += e.Count;
			}
			Assert.Equal(13, vertices);
			Assert.Equal(2, attribs);
		}

		[Fact]
		public void PaperSpaceLayoutsAreListedAndDrawn()
		{
			CADImage image = Load(Samples.Path("dxf/sample_AC1015_ascii.dxf"));
			// Layout 0 is model space. The loop starts at 1, so each paper-space layout is made
			// current, must have a box of positive width, and must draw at least one non-white
			// pixel.
			Assert.Equal(4, image.LayoutsCount);
			Assert.Equal("Model", image.GetLayoutName(0));
			for (int i = 1; i < image.LayoutsCount; i++)
			{
				image.SetCurrentLayout(i);
				Assert.True(image.CurrentLayout.Box.right > image.CurrentLayout.Box.left);
				Bitmap bmp = Samples.Draw(image, 200, 150);
				// Only every second pixel in each direction is checked, a quarter of the bitmap.
				int ink = 0;
				for (int x = 0; x < bmp.Width; x += 2)
					for (int y = 0; y < bmp.Height; y += 2)
						if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
							ink++;
				Assert.True(ink > 0, image.GetLayoutName(i));
			}
		}

		[Fact]
		public void BinaryDXFIsRefusedWithoutEntities()
		{
			string caption = null;
			// This is a System.Windows.Forms.Timer, which ticks only while a message loop runs,
			// such as that of a window opened during Load. Each tick records the caption of the
			// first open form and closes it, and Load goes on after that.
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					caption = f.Text;
					f.Close();
					break;
				}
			};
			timer.Start();
			CADImage image = Load(Samples.Path("dxf/sample_AC1009_binary.dxf"));
			// Stopping the timer once Load returns keeps it from closing forms opened later.
			timer.Stop();
			Assert.Equal("CADImport .Net", caption);
			// No entities means the binary file was refused rather than partly read.
			Assert.Empty(image.Converter.Entities);
		}

		// an IMAGE whose picture lies beside the drawing, named by a Windows path, a gradient HATCH and a 2 x 2 mesh
		const string imageAndGradient = "0\nSECTION\n2\nENTITIES\n" +
			"0\nIMAGE\n5\n10\n8\n0\n10\n0\n20\n0\n30\n0\n11\n1\n21\n0\n31\n0\n12\n0\n22\n1\n32\n0\n13\n4\n23\n4\n340\n20\n" +
			"0\nHATCH\n5\n11\n8\n0\n10\n0\n20\n0\n30\n0\n2\nSOLID\n70\n1\n91\n1\n92\n1\n93\n4\n" +
			"72\n1\n10\n10\n20\n0\n11\n20\n21\n0\n72\n1\n10\n20\n20\n0\n11\n20\n21\n10\n" +
			"72\n1\n10\n20\n20\n10\n11\n10\n21\n10\n72\n1\n10\n10\n20\n10\n11\n10\n21\n0\n97\n0\n" +
			"450\n1\n421\n16711680\n421\n255\n470\nLINEAR\n" +
			"0\nPOLYLINE\n5\n12\n8\n0\n66\n1\n70\n16\n71\n2\n72\n2\n0\nVERTEX\n8\n0\n10\n30\n20\n0\n70\n64\n" +
			"0\nVERTEX\n8\n0\n10\n30\n20\n10\n70\n64\n0\nVERTEX\n8\n0\n10\n40\n20\n0\n70\n64\n0\nVERTEX\n8\n0\n10\n40\n20\n10\n70\n64\n0\nSEQEND\n" +
			"0\nENDSEC\n0\nSECTION\n2\nOBJECTS\n0\nIMAGEDEF\n5\n20\n1\nC:\\pictures\\pic.png\n0\nENDSEC\n0\nEOF\n";

		[Fact]
		public void ImagesGradientHatchesAndMeshesDraw()
		{
			// The PNG and the DXF go into the same temp folder. Of the IMAGEDEF's path, only the
			// file name pic.png matches a file there, so Picture is set only if the reader finds
			// it beside image.dxf.
			string dir = Path.Combine(Path.GetTempPath(), "cadimport-test");
			Directory.CreateDirectory(dir);
			// A 4 x 4 bitmap cleared to lime, so any pixel inside the drawn image must read
			// exactly Lime.
			using (Bitmap pic = new Bitmap(4, 4))
			{
				using (Graphics g = Graphics.FromImage(pic))
					g.Clear(Color.Lime);
				pic.Save(Path.Combine(dir, "pic.png"), ImageFormat.Png);
			}
			string dxf = Path.Combine(dir, "image.dxf");
			File.WriteAllText(dxf, imageAndGradient);
			CADImage image = Load(dxf);
			// Group 5 values are hexadecimal, so the IMAGE written with handle 10 is found as
			// 0x10.
			CADImageEnt picture = (CADImageEnt)ByHandle(image, 0x10);
			Bitmap bmp = Samples.Draw(image, 400, 200);
			Assert.NotNull(picture.Picture);
			// The IMAGE sits at 0,0 with U and V vectors 1,0 and 0,1 and a size of 4 by 4 pixels,
			// so it spans 0..4 on both axes and 2,2 is its middle.
			Point p = image.GetPoint(new DPoint(2, 2, 0));
			Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(p.X, p.Y).ToArgb());
			// the gradient runs from red on the left to blue on the right
			Color left = bmp.GetPixel(image.GetPoint(new DPoint(10.5, 5, 0)).X, image.GetPoint(new DPoint(10.5, 5, 0)).Y);
			Color right = bmp.GetPixel(image.GetPoint(new DPoint(19.5, 5, 0)).X, image.GetPoint(new DPoint(19.5, 5, 0)).Y);
			// The limits of 200 and 50 leave room for the blend of the gradient near each edge.
			Assert.True(left.R > 200 && left.B < 50, left.ToString());
			Assert.True(right.B > 200 && right.R < 50, right.ToString());
			// Flag 16 marks a polygon mesh, and groups 71 and 72 give 2 by 2 vertices at 30,0,
			// 30,10, 40,0 and 40,10. One mesh edge runs from 30,10 to 40,10, so 35,10 must be
			// inked.
			CADPolyLine mesh = (CADPolyLine)ByHandle(image, 0x12);
			Assert.True(mesh.IsPolygonMesh);
			Assert.True(Samples.InkNear(bmp, image.GetPoint(new DPoint(35, 10, 0)), 1));
		}

		/// <summary>
		/// Returns the Text of each child of the group; any child that is not a CADText makes the
		/// cast throw.
		/// </summary>
		static string[] Texts(CADEntity group)
		{
			string[] texts = new string[group.Count];
			for (int i = 0; i < texts.Length; i++)
				texts[i] = ((CADText)group.Entities[i]).Text;
			return texts;
		}

		[Fact]
		public void TextEscapesAndMTextLinesAndStacks()
		{
			// %% followed by no code, or by a code of three digits
			Assert.Equal("ABCx", ((CADText)Samples.FromText("0\nTEXT\n8\n0\n40\n1\n1\nABC%%x\n").Converter.Entities[0]).UnicodeText);
			Assert.Equal("ABC", ((CADText)Samples.FromText("0\nTEXT\n8\n0\n40\n1\n1\n%%065BC\n").Converter.Entities[0]).UnicodeText);
			// a first word wider than the MTEXT goes on a line of its own
			string mtext = "0\nMTEXT\n8\n0\n40\n1\n41\n6\n71\n1\n1\n";
			Assert.Equal(new string[] { "ABCDEFGH", "IJ KL" }, Texts(((CADMText)Samples.FromText(mtext + "ABCDEFGH IJ KL\n").Converter.Entities[0]).Block));
			// stacked text: a subscript, and a superscript that leaves the extents whole
			Assert.Equal(new string[] { "x", "2", " y" }, Texts(((CADMText)Samples.FromText(mtext + "x\\S^2; y\n").Converter.Entities[0]).Block));
			// "x\S2^;" stacks 2 over nothing, and the left edge of the entity's box must stay
			// between 0 and 1.
			Assert.InRange(Samples.FromText(mtext + "x\\S2^; y\n").Converter.Entities[0].Box.left, 0, 1);
		}

		[Fact]
		public void WidthPolylineArcsAndACISSplines()
		{
			// a half circle from 0,0 to 10,0 whose width grows from 1 to 3, then a line 1 wide
			string polyline = "0\nLWPOLYLINE\n8\n0\n90\n3\n70\n0\n10\n0\n20\n0\n40\n1\n41\n3\n42\n1\n10\n10\n20\n0\n40\n1\n41\n1\n10\n20\n20\n0\n";
			// Bulge 1 on the first vertex makes a half circle, and groups 40 and 41 give the start
			// and end width of each segment.
			CADImage image = Samples.FromText(polyline);
			// Three quarters along the arc the width is 1 + 0.75 × (3 − 1) = 2.5. Its half width
			// of 1.25 reaches the point at radius 4 from the centre line at radius 5, so that
			// point must be inked with a search radius of 0.
			Bitmap bmp = Samples.Draw(image, 400, 200);
			// 4 from the centre 5,0, three quarters along the arc, where the half width is over 1
			Assert.True(Samples.InkNear(bmp, image.GetPoint(new DPoint(5 + 4 * Math.Cos(-Math.PI / 4), 4 * Math.Sin(-Math.PI / 4), 0)), 0));
			CADPolyLine poly = (CADPolyLine)image.Converter.Entities[0];
			// The callback does nothing; the call only has to run through the polyline without
			// throwing.
			poly.Iterate(image.Converter, delegate (CADEntity e) { });
			image = new CADImage();
			// The image is passed to Samples.FromText, so AllArcsAsCurves is already off when the
			// same text is read; Arrows must still be set.
			image.Converter.AllArcsAsCurves = false;
			Assert.NotNull(((CADPolyLine)Samples.FromText(polyline, image).Converter.Entities[0]).Arrows);

			// a REGION whose edge is a cubic spline through -1,1 and -1,2 (ACIS text, each character c written as 159 - c)
			string[] sat = { "400 112 1 0 ", "16 Autodesk AutoCAD 20 ASM 230.7.0.65535 NT 0 ", "25.4 1e-06 1e-10 ",
				"body $-1 $1 $-1 $-1 #", "lump $-1 $-1 $2 $0 #", "shell $-1 $-1 $-1 $3 $-1 $1 #", "face $-1 $-1 $4 $2 $-1 $-1 forward single #",
				"loop $-1 $-1 $5 $3 #", "coedge $-1 $5 $5 $-1 $6 forward $4 $-1 #", "edge $-1 $7 $8 $5 $11 forward #",
				"vertex $-1 $6 $9 #", "vertex $-1 $6 $10 #", "point $-1 0 0 0 #", "point $-1 0 3 0 #",
				"intcurve-curve $-1 forward { exactcur nurbs 3 open 2 0 3 1 3 0 0 0 1 -1 1 0 1 -1 2 0 1 0 3 0 1 } I I #" };
			// Group 70 is followed by one group 1 line per SAT record. Each character other than a
			// space is stored as 159 − c; for example 'b' (98) becomes '=' (61).
			string region = "0\nREGION\n8\n0\n70\n1\n";
			foreach (string line in sat)
				region += "1\n" + new string(line.Select(c => c == ' ' ? ' ' : (char)(159 - c)).ToArray()) + "\n";
			CADEntity edges = Samples.FromText(region).Converter.Entities[0];
			// The region must yield exactly one child, a spline whose second control point is
			// -1,1.
			Assert.Equal(1, edges.Count);
			Assert.Equal(new DPoint(-1, 1, 0), ((CADSpline)edges.Entities[0]).Controls[1]);
		}
	}
}
