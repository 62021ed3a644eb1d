/*
 * Loads the 2000_entities-2d sample and checks the first line, circle, arc and text, and every
 * plain insert, against the values in the file. It then draws the image 400 pixels wide and checks
 * for ink at points on the drawing and for none at a point off it.
 */
using System.Drawing;
using CADImport;
using Xunit;

namespace CADImportNetCompact.Tests
{
	public class DXFLoadTests
	{
		/// <summary>
		/// Returns the first entity whose type is exactly T, so subclasses of T are passed over.
		/// Returns null when there is none.
		/// </summary>
		static T Find<T>(CADConverter c) where T : CADEntity
		{
			for (int i = 0; i < c.Entities.Count; i++)
				if (c.Entities[i].GetType() == typeof(T))
					return (T)c.Entities[i];
			return null;
		}

		[Fact]
		public void LoadsAndDrawsEntities2D()
		{
			CADImage image = new CADImage();
			image.LoadFromFile(Samples.Path("dxf/2000_entities-2d.dxf"));
			CADConverter c = image.Converter;

			CADLine line = Find<CADLine>(c);
			Assert.Equal(new DPoint(2, 3, 4), line.Point);
			Assert.Equal(new DPoint(3, 4, 5), line.Point1);
			CADCircle circle = Find<CADCircle>(c);
			Assert.Equal(new DPoint(3, 1, 2), circle.Point);
			Assert.Equal(1.0, circle.Radius);
			CADArc arc = Find<CADArc>(c);
			Assert.Equal(270.0, arc.StartAngle);
			Assert.Equal(0.0, arc.EndAngle);
			CADText text = Find<CADText>(c);
			Assert.Equal("FOO", text.Text);
			Assert.Equal(new DPoint(1, 4, 2), text.Point);
			int inserts = 0;
			for (int i = 0; i < c.Entities.Count; i++)
			{
				CADInsert ins = c.Entities[i] as CADInsert;
				// Only objects of exactly CADInsert count. Each must have its block resolved, and
				// the insert of BLOCK1 must sit at 6,1,3.
				if (ins != null && ins.GetType() == typeof(CADInsert))
				{
					inserts++;
					Assert.NotNull(ins.Block);
					if (ins.Block.Name == "BLOCK1")
						Assert.Equal(new DPoint(6, 1, 3), ins.Point);
				}
			}
			Assert.Equal(2, inserts);

			// The height follows the drawing's aspect ratio; for example, extents twice as wide as
			// high give 400 × 200 pixels.
			int w = 400, h = (int)(400 * image.AbsHeight / image.AbsWidth);
			Bitmap bmp = Samples.Draw(image, w, h);
			// the circle's rightmost point, the line's start and a point of the solid (corners 1-2-4-3)
			// outside the bow-tie that its corners make in the file's order
			Assert.True(Samples.InkNear(bmp, image.GetPoint(new DPoint(4, 1, 2)), 2));
			Assert.True(Samples.InkNear(bmp, image.GetPoint(new DPoint(2.5, 3.5, 4.5)), 2));
			Assert.True(Samples.InkNear(bmp, image.GetPoint(new DPoint(7.8, 2.5, 2)), 1));
			// 2,7,0 must show no ink within 3 pixels.
			Assert.False(Samples.InkNear(bmp, image.GetPoint(new DPoint(2, 7, 0)), 3));
		}
	}
}
