/*
 * Drives the viewer form end to end: a failed open, then a DXF through zoom, pan, fit, the layout
 * and layer menus and language switching, then a DWG opened over it. Each assertion builds on the
 * state the steps before it left, so their order matters.
 */
using System.Drawing;
using System.Windows.Forms;
using CompactViewer;
using Xunit;

namespace CADImportNetCompact.Tests
{
	public class ViewerTests
	{
		[Fact]
		public void OpensZoomsPansAndSwitchesLayersAndLanguage()
		{
			using (MainForm form = new MainForm())
			{
				Assert.False(form.OpenFile(Samples.Path("dxf/no_such_file.dxf")));
				Assert.Null(form.Image);
				Assert.True(form.OpenFile(Samples.Path("dxf/2000_entities-2d.dxf")));
				Assert.IsType<CADImport.CADImage>(form.Image);

				Rectangle fit = form.DrawingRect();
				form.ZoomIn();
				// DrawingRect is an integer Rectangle, so one zoom-in is expected to double the
				// width only to within one pixel.
				Assert.InRange(form.DrawingRect().Width, fit.Width * 2 - 1, fit.Width * 2 + 1);
				form.Pan(10, -5);
				Assert.Equal(new Point(10, -5), form.ScaleData.position);
				form.ZoomOut();
				form.Fit();
				// Fit has to undo both the pan and the zoom and give back exactly the rectangle
				// taken before them.
				Assert.Equal(fit, form.DrawingRect());

				ToolStripItemCollection layouts = form.layoutsMenu.DropDownItems;
				Assert.Equal(form.Image.LayoutsCount, layouts.Count);
				Assert.Equal("Model", layouts[0].Text);
				Assert.True(((ToolStripMenuItem)layouts[0]).Checked);

				ToolStripItemCollection layers = form.layersMenu.DropDownItems;
				Assert.Equal(form.Image.LayersCount, layers.Count);
				layers[0].PerformClick();
				Assert.False(form.Image.GetLayerVisible(0));
				Assert.False(((ToolStripMenuItem)layers[0]).Checked);
				// The second click toggles layer 0 back, so the drawing is left as it was loaded.
				layers[0].PerformClick();
				Assert.True(form.Image.GetLayerVisible(0));

				form.SetLanguage(Language.Russian);
				Assert.Equal("&Файл", form.fileMenu.Text);
				Assert.Equal("С&лои", form.layersMenu.Text);
				form.SetLanguage(Language.English);
				Assert.Equal("&File", form.fileMenu.Text);

				Assert.True(form.OpenFile(Samples.Path("dwg/sample_AC1015.dwg")));
				Assert.IsType<DWG.DWGImage>(form.Image);
				Assert.Equal(4, form.layoutsMenu.DropDownItems.Count);
			}
		}
	}
}
