/*
 * Windows Forms viewer for CAD and raster drawings. OpenFile picks an image class from the file
 * extension, loads the file, and only then replaces the shown image and rebuilds the Layouts and
 * Layers menus. The view state lives in scaleData, a scale and pixel offset that Fit, SetScale and
 * Pan change and that DrawingRect turns into the target rectangle on each paint. Dragging with the
 * left mouse button pans the view. Menu texts come from a resource manager and are set again
 * whenever the language changes.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using CADImport;

namespace CompactViewer
{
	/// <summary>
	/// Main form: the drawing in the client area, menus File, View, Layouts, Layers and Language
	/// </summary>
	public class MainForm : Form
	{
		private static readonly ResourceManager strings = new ResourceManager("CompactViewer.Strings", typeof(MainForm).Assembly);
		private CADImage image;
		private ScaleData scaleData;
		private Language language = Language.English;
		/// <summary>
		/// This is the last mouse position during a left-button drag.
		/// </summary>
		private Point dragPoint;
		private bool dragging;

		internal MenuStrip menu = new MenuStrip();
		internal ToolStripMenuItem fileMenu = new ToolStripMenuItem();
		internal ToolStripMenuItem openItem = new ToolStripMenuItem();
		internal ToolStripMenuItem exitItem = new ToolStripMenuItem();
		internal ToolStripMenuItem viewMenu = new ToolStripMenuItem();
		internal ToolStripMenuItem zoomInItem = new ToolStripMenuItem();
		internal ToolStripMenuItem zoomOutItem = new ToolStripMenuItem();
		internal ToolStripMenuItem fitItem = new ToolStripMenuItem();
		internal ToolStripMenuItem layoutsMenu = new ToolStripMenuItem();
		internal ToolStripMenuItem layersMenu = new ToolStripMenuItem();
		internal ToolStripMenuItem languageMenu = new ToolStripMenuItem();
		internal ToolStripMenuItem englishItem = new ToolStripMenuItem();
		internal ToolStripMenuItem russianItem = new ToolStripMenuItem();

		public MainForm()
		{
			ClientSize = new Size(800, 600);
			BackColor = Color.White;
			// Paints go through an off-screen buffer, so the frequent redraws while panning do not
			// flicker.
			DoubleBuffered = true;
			fileMenu.DropDownItems.AddRange(new ToolStripItem[] { openItem, exitItem });
			viewMenu.DropDownItems.AddRange(new ToolStripItem[] { zoomInItem, zoomOutItem, fitItem });
			languageMenu.DropDownItems.AddRange(new ToolStripItem[] { englishItem, russianItem });
			menu.Items.AddRange(new ToolStripItem[] { fileMenu, viewMenu, layoutsMenu, layersMenu, languageMenu });
			Controls.Add(menu);
			MainMenuStrip = menu;
			openItem.Click += delegate { OpenWithDialog(); };
			exitItem.Click += delegate { Close(); };
			zoomInItem.Click += delegate { ZoomIn(); };
			zoomOutItem.Click += delegate { ZoomOut(); };
			fitItem.Click += delegate { Fit(); };
			englishItem.Click += delegate { SetLanguage(Language.English); };
			russianItem.Click += delegate { SetLanguage(Language.Russian); };
			// Sets scale 1 and a zero offset before any image is loaded.
			Fit();
			// Also sets the window title, since no image is loaded yet.
			SetLanguage(Language.English);
		}

		public CADImage Image
		{
			get { return image; }
		}

		internal ScaleData ScaleData
		{
			get { return scaleData; }
		}

		/// <summary>
		/// The image class follows the file's extension
		/// </summary>
		internal static CADImage CreateImage(string path)
		{
			// The extension is lowercased, so ".DWG" and ".dwg" both pick the DWG reader. An
			// unknown extension gives null, which OpenFile treats as failure.
			switch (Path.GetExtension(path).ToLower())
			{
				case ".dxf":
					return new CADImage();
				case ".dwg":
					return new DWG.DWGImage();
				case ".plt":
				case ".hpg":
				case ".hpgl":
				case ".hp":
					return new HPGL2.HPGLImage();
				case ".bmp":
				case ".jpg":
				case ".jpeg":
				case ".png":
				case ".gif":
					return new RasterImage.CADRasterImage();
			}
			return null;
		}

		/// <summary>
		/// Opens a drawing; false leaves the viewer as it was
		/// </summary>
		public bool OpenFile(string path)
		{
			CADImage newImage = CreateImage(path);
			// Checked before loading, so an unsupported extension or a missing file returns false
			// without touching the current image.
			if (newImage == null || !File.Exists(path))
				return false;
			try
			{
				// Any exception while loading is caught below and also returns false, leaving the
				// image, title and menus as they were.
				newImage.LoadFromFile(path);
			}
			catch (Exception)
			{
				return false;
			}
			// Only a fully loaded image replaces the old one; the menus are then rebuilt from it
			// and the view is reset.
			image = newImage;
			Text = strings.GetString("Title", Culture) + " - " + Path.GetFileName(path);
			FillLayouts();
			FillLayers();
			Fit();
			return true;
		}

		private void OpenWithDialog()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = strings.GetString("Filter", Culture);
				// OpenFile runs only when the user presses OK, so a cancelled dialog shows no
				// message.
				if (dialog.ShowDialog(this) == DialogResult.OK && !OpenFile(dialog.FileName))
					CannotOpen(dialog.FileName);
			}
		}

		internal void CannotOpen(string path)
		{
			MessageBox.Show(this, strings.GetString("CannotOpen", Culture) + ": " + path, Text);
		}

		public void ZoomIn()
		{
			SetScale(2f);
		}

		public void ZoomOut()
		{
			SetScale(0.5f);
		}

		// zooms about the centre of the client area
		private void SetScale(float factor)
		{
			scaleData.scale *= factor;
			// Scaling the offset too keeps the drawing point at the centre of the area fixed. For
			// example, an offset of 100 becomes 200 at factor 2, as the drawing around the centre
			// doubles. The casts truncate to whole pixels.
			scaleData.position = new Point((int)(scaleData.position.X * factor), (int)(scaleData.position.Y * factor));
			Invalidate();
		}

		public void Fit()
		{
			scaleData.scale = 1f;
			scaleData.position = Point.Empty;
			Invalidate();
		}

		public void Pan(int dx, int dy)
		{
			scaleData.position.Offset(dx, dy);
			Invalidate();
		}

		/// <summary>
		/// The rectangle the drawing is drawn into: the client area fitted to the drawing's proportions, then scaled and moved
		/// </summary>
		internal Rectangle DrawingRect()
		{
			Rectangle client = ClientRectangle;
			// The menu strip covers the top of the client area, so the drawing area starts below
			// it.
			client.Y += menu.Height;
			client.Height -= menu.Height;
			double ratio = 1;
			if (image != null && image.AbsWidth > 0 && image.AbsHeight > 0)
				ratio = image.AbsWidth / image.AbsHeight;
			// Fits by width first and falls back to height. In an 800×576 area, a 2:1 drawing
			// gives 800×400, while a 1:2 drawing hits the height limit and gives 288×576.
			double w = client.Width, h = client.Width / ratio;
			if (h > client.Height)
			{
				h = client.Height;
				w = h * ratio;
			}
			w *= scaleData.scale;
			h *= scaleData.scale;
			// The scaled rectangle is centred in the area and then moved by the pan offset, so its
			// centre is always the area's centre plus position.
			return new Rectangle((int)(client.X + (client.Width - w) / 2 + scaleData.position.X),
				(int)(client.Y + (client.Height - h) / 2 + scaleData.position.Y), (int)w, (int)h);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (image != null)
				image.Draw(e.Graphics, DrawingRect(), ClientRectangle);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Only the left button starts a drag; pressing any other button ends one.
			dragging = e.Button == MouseButtons.Left;
			dragPoint = e.Location;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!dragging)
				return;
			Pan(e.X - dragPoint.X, e.Y - dragPoint.Y);
			// Storing the new position makes each move pan by the step since the last event, not
			// by the total since the press.
			dragPoint = e.Location;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			dragging = false;
		}

		private void FillLayouts()
		{
			layoutsMenu.DropDownItems.Clear();
			int current = 0;
			for (int i = 0; i < image.LayoutsCount; i++)
			{
				// Finds the current layout so its item gets the check mark; current stays 0 if
				// none matches.
				if (image.Converter.Layouts[i] == image.CurrentLayout)
					current = i;
				ToolStripMenuItem item = new ToolStripMenuItem(image.GetLayoutName(i));
				// Copied on each pass so that each click handler keeps its own index rather than
				// sharing the loop variable.
				int index = i;
				item.Click += delegate { SelectLayout(index); };
				layoutsMenu.DropDownItems.Add(item);
			}
			CheckLayout(current);
		}

		public void SelectLayout(int index)
		{
			image.SetCurrentLayout(index);
			CheckLayout(index);
			// Zoom and pan are reset for the newly shown layout.
			Fit();
		}

		private void CheckLayout(int index)
		{
			for (int i = 0; i < layoutsMenu.DropDownItems.Count; i++)
				((ToolStripMenuItem)layoutsMenu.DropDownItems[i]).Checked = i == index;
		}

		private void FillLayers()
		{
			layersMenu.DropDownItems.Clear();
			// With no layer table, the menu stays empty.
			if (image.Converter.Layers == null)
				return;
			for (int i = 0; i < image.LayersCount; i++)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(image.GetLayerName(i));
				item.Checked = image.GetLayerVisible(i);
				int index = i;
				// Reads the visibility when the item is clicked, so each click toggles it.
				item.Click += delegate { ShowLayer(index, !image.GetLayerVisible(index)); };
				layersMenu.DropDownItems.Add(item);
			}
		}

		public void ShowLayer(int index, bool visible)
		{
			image.SetLayerVisible(index, visible);
			((ToolStripMenuItem)layersMenu.DropDownItems[index]).Checked = visible;
			Invalidate();
		}

		private CultureInfo Culture
		{
			// English uses the invariant culture, so the resource manager returns the neutral
			// strings; a new CultureInfo is built on each read.
			get { return language == Language.Russian ? new CultureInfo("ru") : CultureInfo.InvariantCulture; }
		}

		public void SetLanguage(Language value)
		{
			language = value;
			CultureInfo c = Culture;
			fileMenu.Text = strings.GetString("File", c);
			openItem.Text = strings.GetString("Open", c);
			exitItem.Text = strings.GetString("Exit", c);
			viewMenu.Text = strings.GetString("View", c);
			zoomInItem.Text = strings.GetString("ZoomIn", c);
			zoomOutItem.Text = strings.GetString("ZoomOut", c);
			fitItem.Text = strings.GetString("Fit", c);
			layoutsMenu.Text = strings.GetString("Layouts", c);
			layersMenu.Text = strings.GetString("Layers", c);
			languageMenu.Text = strings.GetString("Language", c);
			englishItem.Text = strings.GetString("English", c);
			russianItem.Text = strings.GetString("Russian", c);
			englishItem.Checked = value == Language.English;
			russianItem.Checked = value == Language.Russian;
			// With a file loaded, the title keeps the file name set by OpenFile and is not changed
			// here.
			if (image == null)
				Text = strings.GetString("Title", c);
		}
	}
}
