/*
 * Tests the HPGL/2 reader. Read feeds a plot string to an HPGLReader bound to a new HPGLConverter
 * and returns that converter; All collects the entities of one type, and Box takes the bounds of
 * the flat entities. The tests cover a sample plot file loaded and drawn through HPGLImage, pen
 * moves and scaling, encoded polylines, and clipping by IW or pen 0. They also cover arcs,
 * rectangles, wedges and fill types, pen colours, line types and labels, and a PCL raster embedded
 * in the plot.
 */
using System.IO;
using System.Drawing;
using System.Text;
using CADImport;
using HPGL2;
using Xunit;

namespace CADImportNetCompact.Tests
{
	public class HPGLTests
	{
		static CADConverter Read(string plot)
		{
			HPGLConverter conv = new HPGLConverter("");
			// Code page 28591 is ISO-8859-1, which turns each char from 0 to 255 into a byte of
			// the same value, so test strings can carry bytes such as 191 or 0xF0 unchanged.
			new HPGLReader(conv).ReadStream(new MemoryStream(Encoding.GetEncoding(28591).GetBytes(plot)));
			return conv;
		}

		static T[] All<T>(CADConverter conv) where T : CADEntity
		{
			return Samples.All<T>(conv.Entities).ToArray();
		}

		static DRect Box(CADConverter conv)
		{
			// Starts from ±1E+20 so that the first flat entity's box replaces every edge. Only
			// FlatEntity objects widen the box, and with none of them it keeps its starting
			// values.
			DRect box = new DRect(1E+20, -1E+20, -1E+20, 1E+20);
			box.z1 = 1E+20;
			box.z2 = -1E+20;
			for (int i = 0; i < conv.Entities.Count; i++)
				if (conv.Entities[i] is FlatEntity)
				{
					DRect b = conv.Entities[i].Box;
					box.left = System.Math.Min(box.left, b.left);
					box.right = System.Math.Max(box.right, b.right);
					box.bottom = System.Math.Min(box.bottom, b.bottom);
					box.top = System.Math.Max(box.top, b.top);
				}
			return box;
		}

		[Fact]
		public void LoadsAndDrawsAPlotFile()
		{
			HPGLImage image = new HPGLImage();
			image.LoadFromFile(Samples.Path("hpgl/ci.hp"));
			// circles of radius 50 to 500 around 500,500
			DRect box = Box(image.Converter);
			// The largest circle, radius 500 around 500,500, puts the left edge at 0 and the top
			// at 1000.
			Assert.Equal(0, box.left, 3);
			Assert.Equal(1000, box.top, 3);
			Bitmap bmp = Samples.Draw(image, 300, 300);
			Assert.True(Samples.InkNear(bmp, image.GetPoint(new DPoint(1000, 500, 0)), 2));
			Assert.False(Samples.InkNear(bmp, image.GetPoint(new DPoint(500, 800, 0)), 2));
		}

		[Fact]
		public void PenMovesScalingAndEncodedPolylines()
		{
			// absolute and relative moves in user units scaled onto P1-P2
			CADConverter conv = Read("IN;IP0,0,1000,1000;SC0,10,0,10;SP1;PU1,1;PD9,1;PR0,8;PU;");
			// IP maps P1-P2 to 0,0-1000,1000 and SC maps user units 0..10 onto that. PU1,1 goes to
			// 100,100, PD9,1 to 900,100, and PR0,8 moves relatively to 9,9, which is 900,900.
			DRect box = Box(conv);
			Assert.Equal(new DPoint(100, 900, 0), new DPoint(box.left, box.top, 0));
			Assert.Equal(new DPoint(900, 100, 0), new DPoint(box.right, box.bottom, 0));
			// PE: pen up to 0,0 then down by 100,0 (base 64: 200 = 8 + 3*64)
			conv = Read("IN;SP1;PE<=" + (char)191 + (char)191 + "G" + (char)194 + (char)191 + ";");
			box = Box(conv);
			Assert.Equal(0, box.left, 6);
			Assert.Equal(100, box.right, 6);
			// nothing is drawn with pen 0 or outside IW
			Assert.Empty(All<FlatPoly>(Read("IN;SP0;PD100,100;")));
			// The segment from 200,200 to 300,300 lies wholly outside IW0,0,100,100, so no
			// polyline is made.
			Assert.Empty(All<FlatPoly>(Read("IN;SP1;IW0,0,100,100;PU200,200;PD300,300;")));
			// A segment that crosses the window is cut at its edge, so the box ends at 100 rather
			// than 300.
			box = Box(Read("IN;SP1;IW0,0,100,100;PU50,50;PD300,50;"));
			Assert.Equal(100, box.right, 6);
			// a closed polyline in a flat polyline counts its closing point
			FlatPoly flat = new FlatPoly();
			CADPolyLine poly = new CADPolyLine();
			foreach (DPoint p in new DPoint[] { new DPoint(0, 0, 0), new DPoint(1, 0, 0), new DPoint(1, 1, 0) })
			{
				CADVertex v = new CADVertex();
				v.Point = p;
				poly.AddEntity(v);
			}
			poly.Closed = true;
			// Loaded is called with the converter before the polyline is added to the flat
			// polyline.
			poly.Loaded(conv);
			flat.Add(poly);
			Assert.Equal(flat.PCount(), (int)flat.Counts[0]);
		}

		[Fact]
		public void ArcsRectanglesWedgesAndFills()
		{
			// From the pen at 100,0, AA0,0,90 sweeps 90 degrees about 0,0 to 0,100, so the box
			// reaches left 0 and top 100.
			CADConverter conv = Read("IN;SP1;PU100,0;PD;AA0,0,90;PU;");
			DRect box = Box(conv);
			Assert.Equal(0, box.left, 6);
			Assert.Equal(100, box.top, 6);
			// AT from 0,0 through 50,50 to 100,0 is the half circle of radius 50 about 50,0, whose
			// rightmost point is 100,0.
			box = Box(Read("IN;SP1;PU0,0;PD;AT50,50,100,0;"));
			Assert.Equal(100, box.right, 6);
			// ER20,30 at the current position 10,10 outlines a rectangle to 30,40.
			box = Box(Read("IN;SP1;PA10,10;ER20,30;"));
			Assert.Equal(30, box.right, 6);
			Assert.Equal(40, box.top, 6);
			// RA fills a rectangle to an absolute corner and WG fills a wedge; each must make
			// exactly one FlatHatch.
			Assert.Single(All<FlatHatch>(Read("IN;SP1;PA10,10;RA50,50;")));
			Assert.Single(All<FlatHatch>(Read("IN;SP1;PA0,0;WG100,0,90;")));
			// FT3: parallel lines instead of a solid fill
			conv = Read("IN;SP1;FT3,10,0;PA0,0;RA100,100;");
			Assert.Empty(All<FlatHatch>(conv));
			Assert.True(All<FlatPoly>(conv).Length > 0);
		}

		[Fact]
		public void PensLineTypesAndLabels()
		{
			// PC2 gives pen 2 the colour 10,20,30 before SP2 selects it, and the first segment is
			// drawn in it. DT* makes * the label terminator, so LBABC* writes ABC.
			CADConverter conv = Read("IN;PC2,10,20,30;SP2;PA0,0;PD100,0;PU;LT2,5;PD200,0;PU;DT*;SI0.5,1;DI0,1;LBABC*;");
			Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), All<FlatPoly>(conv)[0].Color.ToArgb());
			Assert.Single(All<CADPolyLine>(conv));	// the dashed line
			CADText text = All<CADText>(conv)[0];
			Assert.Equal("ABC", text.Text);
			// SI0.5,1 sets a character height of 1 cm, which is 400 plotter units of 0.025 mm;
			// DI0,1 points along +Y, a rotation of 90 degrees.
			Assert.Equal(400, text.Height, 6);
			Assert.Equal(90, text.Rotation, 3);
		}

		[Fact]
		public void PCLRasterDrawsItsPixels()
		{
			char esc = (char)27;
			string raster = esc + "%0A" + esc + "*t75R" + esc + "*r8S" + esc + "*r1A" + esc + "*b1W" + (char)0xF0
				+ esc + "*b2m2W" + (char)0xFE + (char)0x0F + esc + "*rB" + esc + "%0B";
			// The escape sequences around the raster leave HPGL for PCL and return to it, and SP1
			// after them must still be read.
			CADImageEnt image = All<CADImageEnt>(Read("IN;" + raster + "SP1;"))[0];
			Assert.Equal(8, image.Picture.Width);
			Assert.Equal(2, image.Picture.Height);
			Assert.Equal(Color.Black.ToArgb(), image.Picture.GetPixel(0, 0).ToArgb());
			Assert.Equal(Color.White.ToArgb(), image.Picture.GetPixel(7, 0).ToArgb());
			// PackBits: 0x0F three times, the row cut at the raster width
			Assert.Equal(Color.White.ToArgb(), image.Picture.GetPixel(0, 1).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), image.Picture.GetPixel(7, 1).ToArgb());
		}
	}
}
