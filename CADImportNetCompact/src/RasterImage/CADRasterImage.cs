/*
 * Wraps a bitmap as a CADImage. It loads the bitmap from a file, draws it rotated about the target
 * rectangle's center, and keeps a rotation angle that only Z-axis turns change. Exports draw the
 * bitmap into a new bitmap sized from curRect and send it to a file, a stream or the clipboard.
 * Each path checks whether a bitmap was loaded; without one, exports produce a blank bitmap and
 * Draw draws no image.
 */
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Forms;
using System.IO;


using CADImport;

namespace RasterImage
{
    public class CADRasterImage : CADImage
    {
        /// <summary>
        /// Null until LoadFromFile succeeds; Dispose releases it.
        /// </summary>
        internal Bitmap rasterImage;
        /// <summary>
        /// The last rectangle passed to Draw.
        /// </summary>
        internal RectangleF curSize;

        /// <summary>
        /// A missing file is ignored silently. A load failure shows a message and keeps any earlier
        /// bitmap.
        /// </summary>
        public override void LoadFromFile(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    rasterImage = new Bitmap(path);
                }
                catch
                {
                    MessageBox.Show("Error in to raster image!", "CADImport Net");
                }
            }
        }

        public override void Draw(System.Drawing.Graphics e, System.Drawing.Rectangle Rect, System.Drawing.Rectangle visRec)
        {
            Rectangle MainRect = new Rectangle(0, 0, Rect.Width, Rect.Height);
            // DRect is centered on the origin, so after translating to DCenter and rotating, the
            // image turns about its own center: Rect (0,0,200,100) gives DCenter (100,50) and
            // DRect (-100,-50,200,100).
            Point DCenter = new Point(Rect.Left + Rect.Width / 2, Rect.Top + Rect.Height / 2);
            Rectangle DRect = new Rectangle(-Rect.Width / 2, -Rect.Height / 2, Rect.Width, Rect.Height);

            if (rasterImage != null)
            {
                // turned by Angle about the centre of Rect
                System.Drawing.Drawing2D.GraphicsState state = e.Save();
                e.TranslateTransform(DCenter.X, DCenter.Y);
                e.RotateTransform(-Angle);
                // The source region starts at visRec's offset and spans the whole image size.
                e.DrawImage(rasterImage, DRect, new Rectangle(visRec.X, visRec.Y, rasterImage.Size.Width, rasterImage.Size.Height), GraphicsUnit.Pixel);
                e.Restore(state);
            }

            // Integer division: a width of 260 gives a font size of 10.
            float size = (Rect.Right - Rect.Left) / 25;

            Font F = new Font("Times New Roman", size, System.Drawing.FontStyle.Regular);

            string s = "";
            e.DrawString(s, F, new SolidBrush(Color.Red),
                 DCenter.X - e.MeasureString(s, F).Width / 2, DCenter.Y);


            curSize = Rect;
        }

        public override void Dispose()
        {
            if (rasterImage != null)
            {
                rasterImage.Dispose();
            }
        }

        /// <summary>
        /// Only Z-axis rotation changes Angle. Reaching 360 resets it to 0 rather than wrapping, so
        /// 350 plus 20 gives 0, not 10.
        /// </summary>
        public override void Rotate(Axes Axis, float Angle)
        {
            if (Axis == Axes.Z)
            {
                this.Angle += Angle;
                if (this.Angle >= 360.0f) this.Angle = 0.0f;
            }
        }

        public override void RotDefault()
        {
            Angle = 0.0f;
        }

        /// <summary>
        /// Each listed view maps to a fixed angle in 45-degree steps; other views leave Angle
        /// unchanged.
        /// </summary>
        public override void RotToView(CADViewDirection A3DView)
        {
            switch (A3DView)
            {
                case CADViewDirection.Top: this.Angle = 45.0f; break;
                case CADViewDirection.Bottom: this.Angle = 90.0f; break;
                case CADViewDirection.Left: this.Angle = 135.0f; break;
                case CADViewDirection.Right: this.Angle = 180.0f; break;
                case CADViewDirection.Front: this.Angle = 225.0f; break;
                case CADViewDirection.Back: this.Angle = 270.0f; break;
                case CADViewDirection.SWIsometric: this.Angle = 315.0f; break;
                default: break;
            }
        }

        /// <summary>
        /// The output size is curRect truncated to integers. The source region starts at curRect's
        /// left and top and is scaled to fill the whole output.
        /// </summary>
        public override void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect)
        {
            Bitmap b = new Bitmap((int)curRect.Width, (int)curRect.Height);
            Graphics g = Graphics.FromImage(b);
            if (this.rasterImage != null)
            {
                g.DrawImage(rasterImage, new Rectangle(0, 0, b.Size.Width, b.Size.Height),
                    new Rectangle((int)curRect.left, (int)curRect.top, rasterImage.Size.Width, rasterImage.Size.Height), GraphicsUnit.Pixel);
            }
            b.Save(FileName, ImgFormat);
            b.Dispose();
        }

        /// <summary>
        /// Draws the image unscaled at the origin, clipped to curRect's width and height.
        /// </summary>
        public override void SaveToStream(System.IO.Stream aSt, ImageFormat ImgFormat, DRect curRect)
        {
            Bitmap b = new Bitmap((int)curRect.Width, (int)curRect.Height);
            Graphics g = Graphics.FromImage(b);
            if (this.rasterImage != null)
            {
                g.DrawImage(rasterImage, 0, 0, new Rectangle(0, 0, (int)curRect.Width,
                    (int)curRect.Height), GraphicsUnit.Pixel);
            }
            b.Save(aSt, ImgFormat);
            b.Dispose();
        }

        /// <summary>
        /// Draws the same way as SaveToStream, but places the bitmap on the clipboard instead of
        /// saving it.
        /// </summary>
        public override void SaveImageToClipboard(DRect curRect)
        {
            Bitmap b = new Bitmap((int)curRect.Width, (int)curRect.Height);
            Graphics g = Graphics.FromImage(b);
           
            if (rasterImage != null)
            {
                g.DrawImage(rasterImage, 0, 0, new Rectangle(0, 0, (int)curRect.Width,
                    (int)curRect.Height), GraphicsUnit.Pixel);
            }
            Clipboard.SetDataObject(b);
        }


        /// <summary>
        /// Pixel height of the loaded bitmap, or 0 before a successful load.
        /// </summary>
        public override double AbsHeight
        {
            get
            {
                if (rasterImage != null)
                {
                    return rasterImage.Height;
                }
                else return 0;
            }
        }

        /// <summary>
        /// Pixel width of the loaded bitmap, or 0 before a successful load.
        /// </summary>
        public override double AbsWidth
        {
            get
            {
                if (rasterImage != null)
                {
                    return rasterImage.Width;
                }
                else return 0;
            }
        }

     
     
     
    }
}
