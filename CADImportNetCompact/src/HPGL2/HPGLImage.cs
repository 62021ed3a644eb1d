/*
 * Loads a plotter file through HPGLReader into the inherited converter, then works out the
 * drawing's extents and page size. SetSizes relies on the width and height that GetWidth and
 * GetHeight take from zoom and the absolute size, and UsePSInstr recomputes the sizes when it
 * changes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using CADImport;

namespace HPGL2 {
	public class HPGLImage : CADImage {
		private Pen nullPen;
		private DPoint page;
		private int mmWidth;
		private int mmHeight;

		public HPGLImage() : base() {
			nullPen      = new Pen(CADConst.clNone);
			page         = new DPoint(HPGLconst.defPageWidth, HPGLconst.defPageHeight, 0);
			cBFormat     = HPGLReader.cf_HPGL;
			mmWidth      = 21000;
			mmHeight     = 29200;
		}

		public override void LoadFromFile(string path) {
			HPGLReader hpr = new HPGLReader(converter);
			if (path != null) hpr.ReadFile(path);
			GetExtents();
			SetSizes();
		}

		/// <summary>
		/// For example, with UsePSInstr off and a width of 400, mmWidth is 400*100/40 = 1000, cut
		/// to 800 when margins apply. A page width of 10 gives 10*25.4*100 = 25400.
		/// </summary>
		private void SetSizes() {
			if(usePSInstr) {
				if(page.X == 0 || page.X == HPGLconst.defPageWidth) {
					mmWidth = (int)Math.Round(GetWidth()*100/40.0);	//100 - 1mm / 25.4*4 - 4 dpmm
				} else {
					mmWidth = (int)Math.Abs(Math.Round(page.X*25.4*100));
				}
				if(page.Y == 0 || page.Y == HPGLconst.defPageHeight) {
					mmHeight = (int)Math.Round(GetHeight()*100/40.0);	//100 - 1mm / 25.4*4 - 4 dpmm
				} else {
					mmHeight = (int)Math.Abs(Math.Round(page.Y*25.4*100));
				}
			}				
			else {
				mmWidth =  (int)Math.Round(GetWidth()*100/40.0);	//100 - 1mm / 25.4*4 - 4 dpmm
				mmHeight = (int)Math.Round(GetHeight()*100/40.0);	//100 - 1mm / 25.4*4 - 4 dpmm
			}
			if(!isWithoutMargins) {
				mmWidth  = (int)Math.Round(mmWidth*0.8);
				mmHeight = (int)Math.Round(mmHeight*0.8);
			}
		}

		protected override CADConverter CreateConverter() {
			HPGLConverter conv = new HPGLConverter("");
			conv.StyleByName(CADConst.sTextStyleStandardName).PrimaryFont = "Arial.ttf";
			return(conv);
		}

		/// <summary>
		/// zoom*AbsHeight+0.5 is rounded, and 1 is used when the result is 0.
		/// </summary>
		protected int GetHeight() {
			int i = (int)Math.Round(zoom*AbsHeight+0.5);
			if (i == 0) i = 1;
			return i;
		}

		protected int GetWidth() {
			int i = (int)Math.Round(zoom*AbsWidth+0.5);
			if (i == 0) i = 1;
			return i;
		}

		private bool usePSInstr;
		public  bool UsePSInstr {
			get { return usePSInstr; }
			// Sizes are recomputed only when the value actually changes.
			set { if(value != usePSInstr) {usePSInstr = value; SetSizes();} }
		}

		/// <summary>
		/// DoScale2D updates draw by reference first, so the returned scale uses the refreshed
		/// yScale.
		/// </summary>
		protected override double GetLineScale() {
			CADConst.DoScale2D(ref draw);
			return 2*draw.yScale;
		}
	}
}
