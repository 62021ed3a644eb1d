using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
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
			CADImage image = Load(Samples.Path("dxf/sample_AC1015_ascii.dxf"));
			CADEllipse ellipse = (CADEllipse)ByHandle(image, 0x321);
			Assert.Equal(68.00051689353697, ellipse.Point.X, 9);
			Assert.Equal(0.6403727385155383, ellipse.Ratio, 9);
			CADLeader leader = (CADLeader)ByHandle(image, 0x512);
			Assert.Equal(4, leader.Controls.Count);
			Assert.Equal(729.2681170780972, leader.Controls[1].X, 9);
			Assert.Equal("this is a Mtext\\Pwith multiple lines in it", ((CADMText)ByHandle(image, 0x3EC)).Text);
			Assert.Equal(4, ((CADSpline)ByHandle(image, 0x433)).Controls.Count);
			Assert.Equal("ANSI31", ((CADHatch)ByHandle(image, 0x35A)).HatchName);
			Assert.Equal(0x8C4, ((CADImageEnt)ByHandle(image, 0x8C6)).ImageDef);
			// ACIS data makes the edges of regions and solids
			Assert.True(ByHandle(image, 0xD69).Entities.Count > 0);
			Assert.True(ByHandle(image, 0xD65).Entities.Count > 0);
			// tables
			CADConverter c = image.Converter;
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
			Assert.Equal(4, image.LayoutsCount);
			Assert.Equal("Model", image.GetLayoutName(0));
			for (int i = 1; i < image.LayoutsCount; i++)
			{
				image.SetCurrentLayout(i);
				Assert.True(image.CurrentLayout.Box.right > image.CurrentLayout.Box.left);
				Bitmap bmp = Samples.Draw(image, 200, 150);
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
			timer.Stop();
			Assert.Equal("CADImport .Net", caption);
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
			string dir = Path.Combine(Path.GetTempPath(), "cadimport-test");
			Directory.CreateDirectory(dir);
			using (Bitmap pic = new Bitmap(4, 4))
			{
				using (Graphics g = Graphics.FromImage(pic))
					g.Clear(Color.Lime);
				pic.Save(Path.Combine(dir, "pic.png"), ImageFormat.Png);
			}
			string dxf = Path.Combine(dir, "image.dxf");
			File.WriteAllText(dxf, imageAndGradient);
			CADImage image = Load(dxf);
			CADImageEnt picture = (CADImageEnt)ByHandle(image, 0x10);
			Bitmap bmp = Samples.Draw(image, 400, 200);
			Assert.NotNull(picture.Picture);
			Point p = image.GetPoint(new DPoint(2, 2, 0));
			Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(p.X, p.Y).ToArgb());
			// the gradient runs from red on the left to blue on the right
			Color left = bmp.GetPixel(image.GetPoint(new DPoint(10.5, 5, 0)).X, image.GetPoint(new DPoint(10.5, 5, 0)).Y);
			Color right = bmp.GetPixel(image.GetPoint(new DPoint(19.5, 5, 0)).X, image.GetPoint(new DPoint(19.5, 5, 0)).Y);
			Assert.True(left.R > 200 && left.B < 50, left.ToString());
			Assert.True(right.B > 200 && right.R < 50, right.ToString());
			CADPolyLine mesh = (CADPolyLine)ByHandle(image, 0x12);
			Assert.True(mesh.IsPolygonMesh);
			Assert.True(Samples.InkNear(bmp, image.GetPoint(new DPoint(35, 10, 0)), 1));
		}
	}
}
