/*
 * Turns an HPGL or HPGL/2 plot, with the PCL escape sequences and raster data around it, into
 * converter entities. ReadStream decodes the bytes to one char per byte, then Parse walks the
 * text, passing two-letter mnemonics to Command and ESC sequences to Escape. Both update shared
 * state that later commands read: scaling points, the SC mapping, pens, line type, label settings,
 * the polygon buffer and raster rows. Pen-down moves gather in a stroke that Flush turns into
 * polylines on pen up, before pen, colour, width, line type or window changes, and once more after
 * parsing. Geometry stays in unrotated plotter units; Clip applies the IW window and Rotated
 * applies RO only as entities are built.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using CADImport;

namespace HPGL2
{
	/// <summary>
	/// Converter of HPGL plots: the entities of the plot in plotter units (1016 to the inch)
	/// </summary>
	public class HPGLConverter : CADConverter
	{
		/// <summary>
		/// Adds nothing to the base converter; the reader fills it.
		/// </summary>
		public HPGLConverter(string FileName) : base(FileName)
		{
		}
	}

	/// <summary>
	/// Reads HPGL and HPGL/2 plots, the PCL escape sequences around them and PCL raster
	/// graphics, into the converter: pen strokes, fills, labels and raster images
	/// </summary>
	public class HPGLReader
	{
		/// <summary>
		/// Clipboard format of HPGL data
		/// </summary>
		public static readonly int cf_HPGL = System.Windows.Forms.DataFormats.GetFormat("HPGL").Id;

		/// <summary>
		/// Default pen colours, cycled by pen index modulo eight, so pen 0 is white, pen 1 black
		/// and pen 8 white again.
		/// </summary>
		private static readonly Color[] defaultColors = { Color.White, Color.Black, Color.Red, Color.Lime,
			Color.Yellow, Color.Blue, Color.Magenta, Color.Cyan };
		// line type patterns in percent of the pattern length: dash, gap, dash, gap...
		private static readonly double[][] patterns = {
			new double[] { 0, 100 }, new double[] { 50, 50 }, new double[] { 70, 30 },
			new double[] { 80, 10, 0, 10 }, new double[] { 70, 10, 10, 10 }, new double[] { 50, 10, 10, 10, 10, 10 },
			new double[] { 70, 10, 0, 10, 0, 10 }, new double[] { 50, 10, 0, 10, 10, 10, 0, 10 } };
		/// <summary>
		/// Characters that may separate numeric parameters; Number skips them before reading a
		/// value.
		/// </summary>
		private static readonly HPGLSymbols separators = new HPGLSymbols(new char[] { ' ', ',', '\t', '\r', '\n' });

		/// <summary>
		/// The converter that receives every entity, layer and style lookup.
		/// </summary>
		private CADConverter conv;
		/// <summary>
		/// The whole plot as text, with one char per input byte, so char codes equal byte values
		/// for PE and raster decoding.
		/// </summary>
		private string data;
		/// <summary>
		/// Read position in data, shared by every parsing method; each method leaves it just past
		/// what it consumed.
		/// </summary>
		private int pos;
		/// <summary>
		/// End of the readable text, set to data.Length by Parse.
		/// </summary>
		private int plotEnd;

		// page, scaling points, user scale, rotation and window, in plotter units
		private DPoint page;
		/// <summary>
		/// P1 and P2 are the scaling points that SC maps onto and that relative sizes, default line
		/// type length and hatch spacing are measured from.
		/// </summary>
		private DPoint p1, p2;
		/// <summary>
		/// SC parameters (xmin, xmax, ymin, ymax, optional type and margins), or null for user
		/// units equal to plotter units.
		/// </summary>
		private double[] scale;
		/// <summary>
		/// RO angle, held in 0 to 359; only 90, 180 and 270 change output.
		/// </summary>
		private int rotation;
		/// <summary>
		/// IW clipping window in plotter units; a bad rect means no clipping.
		/// </summary>
		private DRect window;

		// pen
		private DPoint point;
		/// <summary>
		/// Pen point in unrotated plotter units; all relative moves start from it.
		/// </summary>
		private bool penDown;
		private bool relative;
		private int pen;
		/// <summary>
		/// Per-pen colour and width in millimetres; pen numbers are taken modulo the array length.
		/// </summary>
		private HPPen[] pens = new HPPen[HPGLconst.hpMaxPens];
		private CADLineType lineType;
		/// <summary>
		/// Points of the pen-down stroke not yet turned into entities; the first entry is the pen
		/// point where drawing began.
		/// </summary>
		private ArrayList stroke = new ArrayList();
		/// <summary>
		/// Current flat polyline and flat hatch that gather solid lines and fills while they accept
		/// them, so consecutive output is merged.
		/// </summary>
		private FlatPoly flat;
		private FlatHatch flatHatch;

		// labels
		private char terminator;
		/// <summary>
		/// Set by DT mode 0: the terminator is printed as part of the label.
		/// </summary>
		private bool terminatorPrinted;
		private double charWidth, charHeight;
		/// <summary>
		/// SR percentages of P2-P1 for width and height, or null when SI gives an absolute size.
		/// </summary>
		private double[] relativeSize;
		private double direction;
		private double extraSpace, extraLine;
		/// <summary>
		/// SM character drawn at every point the pen reaches, or '\0' when off.
		/// </summary>
		private char symbol;

		// polygon mode (the rings while it is on, then the buffer of EP and FP) and fills
		private ArrayList polygon;
		/// <summary>
		/// The finished polygon after PM2, kept for any later EP or FP, which do not clear it.
		/// </summary>
		private ArrayList polygonBuffer;
		private int fillType;
		private double fillSpacing, fillAngle;

		// PCL raster
		private HpBmpData bmpData;
		private MaxLogPalette palette;
		/// <summary>
		/// Stack of palettes pushed by ESC *p0P, linked through previous.
		/// </summary>
		private SavedPal savedPal;
		private int compression;
		private int rasterWidth;
		private int resolution;
		/// <summary>
		/// PCL cursor in plotter units, measured from the top of the page.
		/// </summary>
		private DPoint cursor;
		/// <summary>
		/// Raster rows collected between ESC *r#A and ESC *rB or *rC, each a byte array of decoded
		/// data.
		/// </summary>
		private ArrayList rows;

		/// <summary>
		/// The page size is set before Initialize so P2 starts at the default page corner.
		/// </summary>
		public HPGLReader(CADConverter converter)
		{
			conv = converter;
			page = new DPoint(HPGLconst.defPageWidth, HPGLconst.defPageHeight, 0);
			// Field initializers have already run, so the empty stroke exists when Initialize
			// calls Flush.
			Initialize();
		}

		public void ReadFile(string path)
		{
			// Reads the whole file into memory and passes it on as a stream.
			ReadStream(new MemoryStream(File.ReadAllBytes(path)));
		}

		public void ReadStream(Stream stream)
		{
			// Reads from the current position to the end, so the stream must report its Length.
			byte[] bytes = new byte[stream.Length - stream.Position];
			stream.Read(bytes, 0, bytes.Length);
			// Code page 28591 is ISO-8859-1, which maps each byte to the char of the same value,
			// keeping binary PE and raster data intact.
			data = Encoding.GetEncoding(28591).GetString(bytes);
			conv.OnBeforeRead(conv);
			Parse();
			// Draws any stroke still open when the plot ends without a pen up.
			Flush();
			conv.OnAfterRead(conv);
		}

		// IN, DF: the default state
		private void Initialize()
		{
			// Draws the pending stroke with the old settings before they are reset; the page size
			// from PS survives.
			Flush();
			p1 = new DPoint(0, 0, 0);
			p2 = page;
			scale = null;
			rotation = 0;
			window = CADConst.BadRect();
			penDown = false;
			relative = false;
			pen = 1;
			for (int i = 0; i < pens.Length; i++)
			{
				pens[i] = new HPPen();
				// Pen 0 gets white, and Outline and Fill draw nothing for pen 0.
				pens[i].Color = defaultColors[i % defaultColors.Length];
				pens[i].Width = 0.35;
			}
			lineType = null;
			// ETX, char 3, is the default label terminator.
			terminator = (char)3;
			terminatorPrinted = false;
			relativeSize = new double[] { 0.75, 1.5 };
			direction = 0;
			extraSpace = extraLine = 0;
			symbol = '\0';
			polygon = polygonBuffer = null;
			// Fill type 1 is a solid fill.
			fillType = 1;
			palette = new MaxLogPalette();
			// Two-entry default palette: index 0 white, index 1 black, one bit per pixel.
			palette.PalNumEntries = 2;
			palette.palEntry[0] = Color.White;
			palette.palEntry[1] = Color.Black;
			bmpData = new HpBmpData();
			bmpData.BitsNdx = 1;
			resolution = 75;
			compression = 0;
		}

		#region Parsing

		private void Parse()
		{
			// A mnemonic is two letters in a row; any other char is skipped singly, so semicolons,
			// separators and stray bytes between commands are passed over.
			plotEnd = data.Length;
			while (pos < plotEnd)
			{
				char c = data[pos];
				if (c == (char)27)
				{
					pos++;
					Escape();
					continue;
				}
				// A single letter followed by a non-letter is skipped; the mnemonic comparison in
				// Command is case-insensitive through ToUpper.
				if (!char.IsLetter(c) || pos + 1 >= plotEnd || !char.IsLetter(data[pos + 1]))
				{
					pos++;
					continue;
				}
				string command = data.Substring(pos, 2).ToUpper();
				pos += 2;
				Command(command);
			}
		}

		// a number parameter, or null at the end of the parameters
		private double? Number()
		{
			// Reads an optional sign and digits or dots; when nothing parses (a semicolon, a
			// letter, a lone sign) pos goes back to the first non-separator and null ends the
			// list.
			while (pos < plotEnd && separators.Contains(data[pos]))
				pos++;
			int start = pos;
			if (pos < plotEnd && (data[pos] == '+' || data[pos] == '-'))
				pos++;
			while (pos < plotEnd && (char.IsDigit(data[pos]) || data[pos] == '.'))
				pos++;
			double result;
			if (pos > start && double.TryParse(data.Substring(start, pos - start), System.Globalization.NumberStyles.Float,
				System.Globalization.CultureInfo.InvariantCulture, out result))
				return result;
			pos = start;
			return null;
		}

		/// <summary>
		/// Collects numbers until one fails, then consumes one semicolon. For "PA10,20;PD" it
		/// returns {10, 20} and leaves pos at the P of PD.
		/// </summary>
		private double[] Numbers()
		{
			ArrayList list = new ArrayList();
			for (double? d = Number(); d != null; d = Number())
				list.Add(d.Value);
			if (pos < plotEnd && data[pos] == ';')
				pos++;
			return (double[])list.ToArray(typeof(double));
		}

		private void SkipTo(char end)
		{
			while (pos < plotEnd && data[pos] != end)
				pos++;
			// Steps past the end char itself, or one past plotEnd if it was not found; the loop
			// guards in callers check pos against plotEnd.
			pos++;
		}

		private void Command(string command)
		{
			double[] p;
			switch (command)
			{
				case "IN":
				case "DF":
					Numbers();
					// IN and DF ignore their parameters and reset all state.
					Initialize();
					break;
				case "PS":
					p = Numbers();
					if (p.Length > 0)
						page = new DPoint(p[0], p.Length > 1 ? p[1] : p[0], 0);
					p1 = new DPoint(0, 0, 0);
					p2 = page;
					break;
				case "IP":
					p = Numbers();
					if (p.Length >= 2)
					{
						// With only P1 given, P2 keeps its previous offset from P1. For P1 (0,0),
						// P2 (1000,500) and IP 100,100, P2 becomes (1100,600).
						DPoint d = new DPoint(p2.X - p1.X, p2.Y - p1.Y, 0);
						p1 = new DPoint(p[0], p[1], 0);
						p2 = p.Length >= 4 ? new DPoint(p[2], p[3], 0) : new DPoint(p[0] + d.X, p[1] + d.Y, 0);
					}
					else
					{
						p1 = new DPoint(0, 0, 0);
						p2 = page;
					}
					break;
				case "IR":
					p = Numbers();
					if (p.Length >= 2)
					{
						// IR gives P1 and P2 as percentages of the page: with a 10000 by 8000
						// page, IR 10,20 puts P1 at (1000,1600).
						DPoint o = new DPoint(page.X * p[0] / 100, page.Y * p[1] / 100, 0);
						p2 = p.Length >= 4 ? new DPoint(page.X * p[2] / 100, page.Y * p[3] / 100, 0)
							: new DPoint(o.X + p2.X - p1.X, o.Y + p2.Y - p1.Y, 0);
						p1 = o;
					}
					break;
				case "SC":
					p = Numbers();
					// Fewer than four numbers turn scaling off.
					scale = p.Length >= 4 ? p : null;
					break;
				case "RO":
					p = Numbers();
					// Normalizes to 0 to 359: RO -90 gives ((-90 % 360) + 360) % 360 = 270.
					rotation = p.Length > 0 ? ((int)p[0] % 360 + 360) % 360 : 0;
					break;
				case "IW":
					p = Numbers();
					// Strokes drawn so far are clipped by the old window before it changes.
					Flush();
					window = CADConst.BadRect();
					if (p.Length >= 4)
					{
						// The window corners are given in user units and stored in plotter units.
						CADConst.ExpandDRect(ref window, ToPlotter(p[0], p[1]));
						CADConst.ExpandDRect(ref window, ToPlotter(p[2], p[3]));
					}
					break;
				case "PU":
				case "PD":
					// PU and PD may carry coordinates, which are moved to in the current absolute
					// or relative mode.
					PenDown(command == "PD");
					Moves(Numbers());
					break;
				case "PA":
				case "PR":
					// PA and PR also change the mode for later PU and PD coordinates.
					relative = command == "PR";
					Moves(Numbers());
					break;
				case "PE":
					Encoded();
					break;
				case "CI":
					p = Numbers();
					// The chord angle defaults to 5 degrees.
					if (p.Length > 0)
						Circle(p[0], p.Length > 1 ? p[1] : 5);
					break;
				case "AA":
				case "AR":
					p = Numbers();
					if (p.Length >= 3)
					{
						// AA takes an absolute centre, AR one relative to the pen point.
						DPoint c = command == "AA" ? ToPlotter(p[0], p[1]) : Shift(point, p[0], p[1]);
						Arc(c, p[2], p.Length > 3 ? p[3] : 5, penDown);
					}
					break;
				case "AT":
				case "RT":
					p = Numbers();
					// AT and RT pass a point on the arc and its end; the arc starts at the pen
					// point.
					if (p.Length >= 4)
						ThreePointArc(command == "AT" ? ToPlotter(p[0], p[1]) : Shift(point, p[0], p[1]),
							command == "AT" ? ToPlotter(p[2], p[3]) : Shift(point, p[2], p[3]), p.Length > 4 ? p[4] : 5);
					break;
				case "BZ":
				case "BR":
					Bezier(Numbers(), command == "BR");
					break;
				case "EA":
				case "ER":
				case "RA":
				case "RR":
					p = Numbers();
					// Each coordinate pair makes a rectangle from the pen point to that corner; R
					// commands fill and E commands outline, A means absolute and R relative, and
					// the pen does not move.
					for (int i = 0; i + 1 < p.Length; i += 2)
					{
						DPoint corner = command[1] == 'A' ? ToPlotter(p[i], p[i + 1]) : Shift(point, p[i], p[i + 1]);
						Shape(command[0] == 'R', new ArrayList(new DPoint[] { point, new DPoint(corner.X, point.Y, 0), corner, new DPoint(point.X, corner.Y, 0), point }));
					}
					break;
				case "EW":
				case "WG":
					p = Numbers();
					if (p.Length >= 3)
						Wedge(p[0], p[1], p[2], p.Length > 3 ? p[3] : 5, command == "WG");
					break;
				case "PM":
					PolygonMode(Numbers());
					break;
				case "EP":
				case "FP":
					Numbers();
					// FP fills the buffered polygon, EP draws its rings as outlines; with no
					// buffer, neither does anything.
					if (polygonBuffer != null && command == "FP")
						Fill(polygonBuffer);
					else if (polygonBuffer != null)
						foreach (ArrayList ring in polygonBuffer)
							Outline(ring);
					break;
				case "FT":
					p = Numbers();
					fillType = p.Length > 0 ? (int)p[0] : 1;
					fillSpacing = p.Length > 1 ? p[1] : 0;
					fillAngle = p.Length > 2 ? p[2] : 0;
					break;
				case "SP":
					p = Numbers();
					// SP without a number selects pen 0, which draws nothing.
					SelectPen(p.Length > 0 ? (int)p[0] : 0);
					break;
				case "PC":
					p = Numbers();
					if (p.Length >= 4)
						pens[(int)p[0] % HPGLconst.hpMaxPens].Color = Color.FromArgb(Byte(p[1]), Byte(p[2]), Byte(p[3]));
					// Flushes after the colour change, so a stroke drawn with this pen before PC
					// takes the new colour.
					Flush();
					break;
				case "PW":
					p = Numbers();
					Flush();
					for (int i = 0; i < pens.Length; i++)
						if (p.Length < 2 || (int)p[1] == i)
							pens[i].Width = p.Length > 0 ? p[0] : 0.35;
					break;
				case "LT":
					LineType(Numbers());
					break;
				case "LB":
					Label();
					break;
				case "DT":
					// The char right after DT is the terminator; DT; restores ETX. A following
					// mode 0 makes the terminator printed.
					if (pos < plotEnd && data[pos] != ';')
						terminator = data[pos++];
					else
						terminator = (char)3;
					p = Numbers();
					terminatorPrinted = p.Length > 0 && p[0] == 0;
					break;
				case "SI":
					p = Numbers();
					relativeSize = null;
					// Centimetres times 400 give plotter units; the default is 0.19 by 0.27 cm.
					// Clearing relativeSize makes CharSize use these absolute values.
					charWidth = p.Length >= 2 ? p[0] * 400 : 0.19 * 400;
					charHeight = p.Length >= 2 ? p[1] * 400 : 0.27 * 400;
					break;
				case "SR":
					p = Numbers();
					relativeSize = p.Length >= 2 ? p : new double[] { 0.75, 1.5 };
					break;
				case "DI":
				case "DR":
					p = Numbers();
					// The angle comes from the run and rise: DI 0,1 gives 90 degrees; a zero
					// vector gives 0. DR is handled the same as DI.
					direction = p.Length >= 2 && (p[0] != 0 || p[1] != 0) ? Math.Atan2(p[1], p[0]) * 180 / Math.PI : 0;
					break;
				case "ES":
					p = Numbers();
					extraSpace = p.Length > 0 ? p[0] : 0;
					extraLine = p.Length > 1 ? p[1] : 0;
					break;
				case "SM":
					// A semicolon or control char right after SM turns symbol mode off.
					symbol = pos < plotEnd && data[pos] != ';' && data[pos] > ' ' ? data[pos++] : '\0';
					if (pos < plotEnd && data[pos] == ';')
						pos++;
					break;
				case "CO":
					// Comments are skipped either as a quoted string or up to the next semicolon.
					while (pos < plotEnd && data[pos] == ' ')
						pos++;
					if (pos < plotEnd && data[pos] == '"')
					{
						pos++;
						SkipTo('"');
					}
					else
						SkipTo(';');
					break;
				case "PG":
				case "BP":
				case "NP":
				default:
					// Other commands, known or not, only consume their numbers.
					Numbers();
					break;
			}
		}

		private static int Byte(double v)
		{
			// Clamps and truncates to a byte value: 300 becomes 255, -4 becomes 0.
			return Math.Max(0, Math.Min(255, (int)v));
		}

		#endregion

		#region Coordinates

		/// <summary>
		/// A point in user units to plotter units: SC maps its range onto P1-P2
		/// (anisotropic, isotropic with the left and bottom margins in percent, or point factor)
		/// </summary>
		private DPoint ToPlotter(double x, double y)
		{
			double kx, ky, ox, oy;
			Mapping(out kx, out ky, out ox, out oy);
			return new DPoint(ox + x * kx, oy + y * ky, 0);
		}

		/// <summary>
		/// The inverse of ToPlotter; with type 2 a zero factor in SC would divide by zero here.
		/// </summary>
		private DPoint FromPlotter(DPoint p)
		{
			double kx, ky, ox, oy;
			Mapping(out kx, out ky, out ox, out oy);
			return new DPoint((p.X - ox) / kx, (p.Y - oy) / ky, 0);
		}

		// plotter = o + user * k
		private void Mapping(out double kx, out double ky, out double ox, out double oy)
		{
			kx = ky = 1;
			ox = oy = 0;
			if (scale == null)
				return;
			// Type 0 stretches the user range over P1-P2; type 2 takes SC's second and fourth
			// numbers as plotter units per user unit.
			int type = scale.Length > 4 ? (int)scale[4] : 0;
			if (type == 2)
			{
				kx = scale[1];
				ky = scale[3];
			}
			else
			{
				// Example: P1 (0,0), P2 (1000,500), SC 0,100,0,50 give kx = ky = 10, so user (5,5)
				// maps to plotter (50,50).
				kx = (p2.X - p1.X) / (scale[1] - scale[0]);
				ky = (p2.Y - p1.Y) / (scale[3] - scale[2]);
			}
			ox = p1.X;
			oy = p1.Y;
			if (type == 1)
			{
				// Isotropic: both axes take the smaller factor, and the spare space is split by
				// the margin percentages. With P2 (1000,1000) and SC 0,100,0,50,1, kx = 10, ky =
				// 20, k = 10 and oy gains (20-10)*50*50/100 = 250, centring y.
				double k = Math.Min(Math.Abs(kx), Math.Abs(ky));
				double left = scale.Length > 5 ? scale[5] : 50, bottom = scale.Length > 6 ? scale[6] : 50;
				ox += (Math.Abs(kx) - k) * (scale[1] - scale[0]) * left / 100 * Math.Sign(kx);
				oy += (Math.Abs(ky) - k) * (scale[3] - scale[2]) * bottom / 100 * Math.Sign(ky);
				kx = k * Math.Sign(kx);
				ky = k * Math.Sign(ky);
			}
			// Moves the origin so the range minimum lands on P1.
			ox -= scale[0] * kx;
			oy -= scale[2] * ky;
		}

		// a point moved by a distance in user units
		private DPoint Shift(DPoint from, double dx, double dy)
		{
			// Subtracting the mapped origin keeps only the scale part of the mapping, so relative
			// distances ignore the SC offset.
			DPoint origin = ToPlotter(0, 0), d = ToPlotter(dx, dy);
			return new DPoint(from.X + d.X - origin.X, from.Y + d.Y - origin.Y, 0);
		}

		// the plot turned by RO
		private DPoint Rotated(DPoint p)
		{
			// Applied only as entities are built; every other angle leaves points unchanged.
			switch (rotation)
			{
				case 90: return new DPoint(-p.Y, p.X, 0);
				case 180: return new DPoint(-p.X, -p.Y, 0);
				case 270: return new DPoint(p.Y, -p.X, 0);
			}
			return p;
		}

		#endregion

		#region Pen moves

		private void PenDown(bool down)
		{
			// Lifting the pen ends the stroke; putting it down keeps the stroke empty until MoveTo
			// adds the start point.
			if (down == penDown)
				return;
			if (!down)
				Flush();
			penDown = down;
		}

		private void Moves(double[] p)
		{
			for (int i = 0; i + 1 < p.Length; i += 2)
				MoveTo(relative ? Shift(point, p[i], p[i + 1]) : ToPlotter(p[i], p[i + 1]));
			// A pen-down command with no coordinates repeats the pen point, so the stroke gets a
			// zero-length segment that draws a dot.
			if (p.Length < 2 && penDown && polygon == null)
				MoveTo(point);	// a dot
		}

		private void MoveTo(DPoint p)
		{
			// In polygon mode points go to the last ring; a pen-up move on a ring with at most its
			// start point moves that start, otherwise it opens a new ring.
			if (polygon != null)
			{
				ArrayList ring = (ArrayList)polygon[polygon.Count - 1];
				if (penDown)
					ring.Add(p);
				else if (ring.Count <= 1)
				{
					ring.Clear();
					ring.Add(p);
				}
				else
					polygon.Add(new ArrayList(new DPoint[] { p }));
			}
			else if (penDown)
			{
				// The first point of a stroke is the pen point the move started from.
				if (stroke.Count == 0)
					stroke.Add(point);
				stroke.Add(p);
			}
			point = p;
			// Symbol mode places its character at every point reached, pen up or down.
			if (symbol != '\0')
				AddText(symbol.ToString(), point);
		}

		/// <summary>
		/// PE: flags (: pen, &lt; pen up, &gt; fractional bits, = absolute, 7 seven-bit mode) and
		/// coordinate pairs in base 64 (base 32 in seven-bit mode), the lowest bit the sign
		/// </summary>
		private void Encoded()
		{
			bool up = false, absolute = false, sevenBit = false;
			int fraction = 0;
			while (pos < plotEnd && data[pos] != ';')
			{
				char c = data[pos];
				switch (c)
				{
					case ':': pos++; SelectPen((int)EncodedNumber(sevenBit)); continue;
					case '<': pos++; up = true; continue;
					case '>': pos++; fraction = (int)EncodedNumber(sevenBit); continue;
					case '=': pos++; absolute = true; continue;
					case '7': pos++; sevenBit = true; continue;
				}
				// Chars below 63 (separators and other bytes) carry no number and are skipped.
				if (c < 63)
				{
					pos++;
					continue;
				}
				// A coordinate pair is two encoded numbers divided by two to the power of the
				// fractional bits given after '>'.
				double x = EncodedNumber(sevenBit) / (1 << fraction), y = EncodedNumber(sevenBit) / (1 << fraction);
				// Each pair draws unless '<' came before it; '<' and '=' apply to one pair only
				// and are cleared after it.
				PenDown(!up);
				MoveTo(absolute ? ToPlotter(x, y) : Shift(point, x, y));
				up = absolute = false;
			}
			pos++;
			// PE always ends with the pen up, past its semicolon.
			PenDown(false);
		}

		private double EncodedNumber(bool sevenBit)
		{
			long value = 0;
			int shift = 0;
			int bits = sevenBit ? 5 : 6;
			while (pos < plotEnd)
			{
				int c = data[pos++];
				// Digits are 6 bits from char 63 up, the last one from 191 up; in seven-bit mode 5
				// bits from 63, the last from 95 to 126. Digits come lowest first.
				bool last = sevenBit ? c >= 95 && c <= 126 : c >= 191;
				value |= (long)((last ? c - (sevenBit ? 95 : 191) : c - 63) & ((1 << bits) - 1)) << shift;
				shift += bits;
				if (last)
					break;
			}
			// The lowest bit is the sign. A single char 196 in eight-bit mode gives value 5, odd,
			// so the number is -(5 >> 1) = -2.
			return (value & 1) != 0 ? -(value >> 1) : value >> 1;
		}

		private void SelectPen(int number)
		{
			// The stroke so far keeps the old pen's colour and width.
			Flush();
			pen = number % HPGLconst.hpMaxPens;
		}

		// arc points around a centre, from a point, the sweep and chord angles in degrees; in user units
		private ArrayList ArcPoints(DPoint from, DPoint centre, double sweep, double chord)
		{
			ArrayList result = new ArrayList();
			// Computes in user units and maps each point back, so a circle under unequal axis
			// factors comes out as an ellipse in plotter units.
			from = FromPlotter(from);
			centre = FromPlotter(centre);
			double r = Math.Sqrt(CADConst.Sqr(from.X - centre.X) + CADConst.Sqr(from.Y - centre.Y));
			double start = Math.Atan2(from.Y - centre.Y, from.X - centre.X);
			// The chord angle is kept in 0.5 to 180 degrees; the segment count rounds up, so a 90
			// degree sweep with chord 5 gives 18 points. The start point itself is not included.
			chord = Math.Max(0.5, Math.Min(Math.Abs(chord), 180));
			int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweep) / chord));
			for (int i = 1; i <= n; i++)
			{
				double a = start + sweep * Math.PI / 180 * i / n;
				result.Add(ToPlotter(centre.X + r * Math.Cos(a), centre.Y + r * Math.Sin(a)));
			}
			return result;
		}

		private void Arc(DPoint centre, double sweep, double chord, bool draw)
		{
			// Draws with the given pen state and restores the caller's state afterwards.
			bool down = penDown;
			penDown = draw;
			foreach (DPoint p in ArcPoints(point, centre, sweep, chord))
				MoveTo(p);
			penDown = down;
		}

		// CI: a circle around the pen point; the pen goes back to the centre
		private void Circle(double radius, double chord)
		{
			// The pending stroke is finished first so the circle becomes its own polyline.
			Flush();
			DPoint centre = point;
			DPoint start = Shift(centre, radius, 0);
			ArrayList ring = ArcPoints(start, centre, 360, chord);
			// ArcPoints omits the start, which closes the ring here; the pen then returns to the
			// centre.
			ring.Insert(0, start);
			Outline(ring);
			point = centre;
		}

		private void ThreePointArc(DPoint through, DPoint end, double chord)
		{
			DPoint a = point;
			// Twice the signed area term of the circumcentre formula; zero means the three points
			// are collinear, and the pen just moves to the end.
			double d = 2 * (a.X * (through.Y - end.Y) + through.X * (end.Y - a.Y) + end.X * (a.Y - through.Y));
			if (Math.Abs(d) < 1e-9)
			{
				MoveTo(end);
				return;
			}
			double aa = a.X * a.X + a.Y * a.Y, bb = through.X * through.X + through.Y * through.Y, cc = end.X * end.X + end.Y * end.Y;
			DPoint centre = new DPoint((aa * (through.Y - end.Y) + bb * (end.Y - a.Y) + cc * (a.Y - through.Y)) / d,
				(aa * (end.X - through.X) + bb * (a.X - end.X) + cc * (through.X - a.X)) / d, 0);
			double a0 = Math.Atan2(a.Y - centre.Y, a.X - centre.X);
			double a1 = Math.Atan2(through.Y - centre.Y, through.X - centre.X) - a0;
			double a2 = Math.Atan2(end.Y - centre.Y, end.X - centre.X) - a0;
			// Angles from the start are brought into 0 to 2 pi. If the through point comes before
			// the end, the sweep is counter-clockwise: through at 90 and end at 180 degrees give
			// +180; through at 270 gives 180 - 360 = -180.
			a1 = (a1 + 4 * Math.PI) % (2 * Math.PI);
			a2 = (a2 + 4 * Math.PI) % (2 * Math.PI);
			double sweep = (a1 < a2 ? a2 : a2 - 2 * Math.PI) * 180 / Math.PI;
			Arc(centre, sweep, chord, penDown);
		}

		// BZ, BR: cubic Bezier curves from the pen point
		private void Bezier(double[] p, bool rel)
		{
			// Each group of six numbers is one curve; incomplete groups are ignored. Relative
			// control points all count from the curve's start, not from each other.
			for (int i = 0; i + 5 < p.Length; i += 6)
			{
				DPoint a = point;
				DPoint b = rel ? Shift(a, p[i], p[i + 1]) : ToPlotter(p[i], p[i + 1]);
				DPoint c = rel ? Shift(a, p[i + 2], p[i + 3]) : ToPlotter(p[i + 2], p[i + 3]);
				DPoint d = rel ? Shift(a, p[i + 4], p[i + 5]) : ToPlotter(p[i + 4], p[i + 5]);
				for (int k = 1; k <= CADConst.iDefaultNumberOfSplineParts; k++)
				{
					// Standard cubic Bezier polynomial; k starts at 1 because the start point is
					// already the pen point.
					double t = (double)k / CADConst.iDefaultNumberOfSplineParts, u = 1 - t;
					MoveTo(new DPoint(u * u * u * a.X + 3 * u * u * t * b.X + 3 * u * t * t * c.X + t * t * t * d.X,
						u * u * u * a.Y + 3 * u * u * t * b.Y + 3 * u * t * t * c.Y + t * t * t * d.Y, 0));
				}
			}
		}

		// EA, ER, RA, RR, EW, WG: the outline or the fill of a closed shape; the pen stays where it is
		private void Shape(bool fill, ArrayList ring)
		{
			// A single ring is wrapped as a one-ring polygon for Fill.
			if (fill)
				Fill(new ArrayList(new object[] { ring }));
			else
				Outline(ring);
		}

		// EW, WG: a wedge around the pen point
		private void Wedge(double radius, double start, double sweep, double chord, bool fill)
		{
			DPoint centre = point;
			DPoint user = FromPlotter(centre);
			// The first arc point lies at the start angle in user units from the pen point.
			DPoint first = ToPlotter(user.X + radius * Math.Cos(start * Math.PI / 180), user.Y + radius * Math.Sin(start * Math.PI / 180));
			ArrayList ring = new ArrayList();
			ring.Add(centre);
			ring.Add(first);
			// The ring goes centre, first point, arc, centre, so a wedge is closed by both radii.
			ring.AddRange(ArcPoints(first, centre, sweep, chord));
			ring.Add(centre);
			Shape(fill, ring);
		}

		// PM0 starts a polygon at the pen point, PM1 closes a ring, PM2 ends the polygon
		private void PolygonMode(double[] p)
		{
			// PM without a number is PM0, which flushes, starts a polygon and, through the next
			// test, its first ring at the pen point.
			int mode = p.Length > 0 ? (int)p[0] : 0;
			if (mode == 0)
			{
				Flush();
				polygon = new ArrayList();
			}
			// PM1 only opens a new ring at the pen point; PM2 moves the polygon into the buffer
			// and leaves polygon mode. PM1 and PM2 outside polygon mode do nothing.
			if (polygon != null && mode < 2)
				polygon.Add(new ArrayList(new DPoint[] { point }));
			else if (polygon != null)
			{
				polygonBuffer = polygon;
				polygon = null;
			}
		}

		#endregion

		#region Entities

		private void AddEntity(CADEntity entity)
		{
			// Every entity goes on layer 0 and is loaded before it joins the entities section.
			entity.Layer = conv.LayerByName("0");
			conv.OnCreate(entity);
			try
			{
				conv.Loads(entity);
			}
			catch (Exception)
			{
				// an entity that can't be loaded stays as read (text without its font)
			}
			conv.GetSection(ConvSection.Entities).AddEntity(entity);
		}

		private Color PenColor
		{
			get { return pens[pen].Color; }
		}

		// the pen stroke drawn so far becomes entities
		private void Flush()
		{
			// A single point is not a stroke and is dropped.
			if (stroke.Count > 1)
				Outline(stroke);
			stroke.Clear();
		}

		private void Outline(ArrayList ring)
		{
			if (pen == 0)
				return;
			// Clipping can split a polyline into several parts, each added on its own.
			foreach (ArrayList part in Clip(ring))
				AddPolyline(part);
		}

		// solid lines of one pen gather in a flat polyline; line types make a polyline of their own
		private void AddPolyline(ArrayList points)
		{
			CADPolyLine poly = new CADPolyLine();
			poly.Color = PenColor;
			foreach (DPoint p in points)
			{
				CADVertex v = new CADVertex();
				v.Point = Rotated(p);
				poly.AddEntity(v);
			}
			if (lineType != null)
			{
				poly.Pen.SetLType(lineType);
				poly.GlobalWidth = (float)(pens[pen].Width * HPGLconst.HPGLSteps / 25.4);
				AddEntity(poly);
				return;
			}
			poly.Layer = conv.LayerByName("0");
			conv.Loads(poly);
			// A new flat polyline is started whenever the current one refuses this polyline; its
			// width follows the current pen.
			if (flat == null || !flat.Accepts(poly))
			{
				flat = new FlatPoly();
				AddEntity(flat);
			}
			flat.Add(poly);
			flat.Width = pens[pen].Width;
		}

		/// <summary>
		/// A fill: solid (FT1, FT2) or parallel lines (FT3, FT4 crossed) with spacing and angle
		/// </summary>
		private void Fill(ArrayList rings)
		{
			if (pen == 0)
				return;
			// FT3 draws parallel lines at the fill angle, FT4 adds a second set at 90 degrees to
			// it; other types fill solid.
			if (fillType == 3 || fillType == 4)
			{
				Hatch(rings, fillAngle);
				if (fillType == 4)
					Hatch(rings, fillAngle + 90);
				return;
			}
			CADPolyPolygon polygon = new CADPolyPolygon();
			polygon.Color = PenColor;
			foreach (ArrayList ring in rings)
				foreach (ArrayList part in Clip(ring))
				{
					ArrayList boundary = new ArrayList();
					foreach (DPoint p in part)
					{
						DPoint r = Rotated(p);
						boundary.Add(new CAD2DPoint(r.X, r.Y));
						// The polygon's box grows with every rotated boundary point.
						CADConst.ExpandDRect(ref polygon.box, r);
					}
					polygon.Boundaries.Add(boundary);
				}
			// A polygon wholly outside the window adds nothing.
			if (polygon.Boundaries.Count == 0)
				return;
			if (flatHatch == null || !flatHatch.Accepts(polygon))
			{
				flatHatch = new FlatHatch();
				AddEntity(flatHatch);
			}
			flatHatch.Add(polygon);
		}

		private void Hatch(ArrayList rings, double angle)
		{
			// FT spacing is in user units and turned into plotter units along x; without it the
			// spacing is 1% of the P1-P2 diagonal.
			double spacing = fillSpacing > 0 ? Math.Abs(Shift(new DPoint(), fillSpacing, 0).X - Shift(new DPoint(), 0, 0).X)
				: 0.01 * Math.Sqrt(CADConst.Sqr(p2.X - p1.X) + CADConst.Sqr(p2.Y - p1.Y));
			if (spacing <= 0)
				return;
			double a = angle * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a);
			double min = double.MaxValue, max = double.MinValue;
			foreach (ArrayList ring in rings)
				foreach (DPoint p in ring)
				{
					// v is the distance across the hatch direction; the lines run from half a
					// spacing above the lowest v up to the highest.
					double v = -p.X * sin + p.Y * cos;
					min = Math.Min(min, v);
					max = Math.Max(max, v);
				}
			for (double v = min + spacing / 2; v < max; v += spacing)
			{
				ArrayList cuts = new ArrayList();
				foreach (ArrayList ring in rings)
					for (int i = 0; i < ring.Count; i++)
					{
						DPoint p = (DPoint)ring[i], q = (DPoint)ring[(i + 1) % ring.Count];
						double vp = -p.X * sin + p.Y * cos, vq = -q.X * sin + q.Y * cos;
						// An edge is cut only when its ends lie on opposite sides of the line.
						// Example: square 0 to 10 at angle 0 and spacing 2 gives lines at y = 1,
						// 3, 5, 7, 9, each cut at x = 0 and x = 10.
						if ((vp <= v) == (vq <= v))
							continue;
						double t = (v - vp) / (vq - vp);
						cuts.Add((p.X + t * (q.X - p.X)) * cos + (p.Y + t * (q.Y - p.Y)) * sin);
					}
				cuts.Sort();
				// Sorted cuts pair up as entry and exit, so holes between rings stay unhatched.
				for (int i = 0; i + 1 < cuts.Count; i += 2)
				{
					double u0 = (double)cuts[i], u1 = (double)cuts[i + 1];
					Outline(new ArrayList(new DPoint[] {
						new DPoint(u0 * cos - v * sin, u0 * sin + v * cos, 0), new DPoint(u1 * cos - v * sin, u1 * sin + v * cos, 0) }));
				}
			}
		}

		/// <summary>
		/// The parts of a polyline inside the IW window (Liang-Barsky for each segment)
		/// </summary>
		private ArrayList Clip(ArrayList points)
		{
			ArrayList parts = new ArrayList();
			if (CADConst.IsBadRect(window))
			{
				parts.Add(new ArrayList(points));
				return parts;
			}
			ArrayList current = null;
			// Each segment is clipped to [t0, t1] against the four window sides; a side it runs
			// parallel to and lies outside of rejects it.
			for (int i = 0; i + 1 < points.Count; i++)
			{
				DPoint a = (DPoint)points[i], b = (DPoint)points[i + 1];
				double t0 = 0, t1 = 1, dx = b.X - a.X, dy = b.Y - a.Y;
				double[] pp = { -dx, dx, -dy, dy };
				double[] qq = { a.X - window.left, window.right - a.X, a.Y - window.bottom, window.top - a.Y };
				bool inside = true;
				for (int k = 0; k < 4 && inside; k++)
				{
					if (pp[k] == 0)
						inside = qq[k] >= 0;
					else if (pp[k] < 0)
						t0 = Math.Max(t0, qq[k] / pp[k]);
					else
						t1 = Math.Min(t1, qq[k] / pp[k]);
				}
				if (!inside || t0 > t1)
				{
					current = null;
					continue;
				}
				DPoint c = new DPoint(a.X + t0 * dx, a.Y + t0 * dy, 0), d = new DPoint(a.X + t1 * dx, a.Y + t1 * dy, 0);
				// A new part starts when the previous segment was cut off or this one enters the
				// window part way; a segment that leaves part way ends the part.
				if (current == null || t0 > 0)
				{
					current = new ArrayList();
					current.Add(c);
					parts.Add(current);
				}
				current.Add(d);
				if (t1 < 1)
					current = null;
			}
			return parts;
		}

		// LT: a pattern number and length (percent of the P1-P2 diagonal, or millimetres with mode 1)
		private void LineType(double[] p)
		{
			Flush();
			// LT with no number, 0, or a number beyond the eight patterns gives solid lines;
			// negative numbers use the same pattern as positive.
			if (p.Length == 0 || (int)p[0] == 0 || Math.Abs((int)p[0]) > patterns.Length)
			{
				lineType = null;
				return;
			}
			double diagonal = Math.Sqrt(CADConst.Sqr(p2.X - p1.X) + CADConst.Sqr(p2.Y - p1.Y));
			// The pattern length is a percentage of the P1-P2 diagonal, 4% by default, or
			// millimetres times 40 with mode 1. Example: LT 2,4 with a diagonal of 10000 gives
			// 400, so pattern {50, 50} becomes a 200 dash and a 200 gap.
			double length = p.Length > 1 ? (p.Length > 2 && p[2] == 1 ? p[1] * 40 : p[1] / 100 * diagonal) : 0.04 * diagonal;
			double[] pattern = patterns[Math.Abs((int)p[0]) - 1];
			lineType = new CADLineType();
			for (int i = 0; i < pattern.Length; i++)
				lineType.Lines.Ticks.Add((i % 2 == 0 ? 1 : -1) * pattern[i] / 100 * length);
		}

		/// <summary>
		/// LB: text up to the label terminator; CR goes back to the line start, LF a line down
		/// </summary>
		private void Label()
		{
			StringBuilder text = new StringBuilder();
			DPoint lineStart = point;
			double width = CharSize().X, height = CharSize().Y;
			double a = direction * Math.PI / 180;
			// Control chars other than CR and LF are dropped; the terminator itself ends the
			// label.
			while (pos < plotEnd && data[pos] != terminator)
			{
				char c = data[pos++];
				if (c == '\r' || c == '\n')
				{
					AddLabel(text);
					if (c == '\r')
						point = lineStart;
					else
					{
						// LF moves the line start and the pen point down by twice the character
						// height, plus the ES line spacing, perpendicular to the label direction.
						double step = 2 * height * (1 + extraLine);
						point = new DPoint(point.X + step * Math.Sin(a), point.Y - step * Math.Cos(a), 0);
						lineStart = new DPoint(lineStart.X + step * Math.Sin(a), lineStart.Y - step * Math.Cos(a), 0);
					}
				}
				else if (c >= ' ')
					text.Append(c);
			}
			if (pos < plotEnd && terminatorPrinted)
				text.Append(terminator);
			// Steps past the terminator.
			pos++;
			AddLabel(text);
		}

		// the character size in plotter units: SI in centimetres, SR in percent of P2-P1
		private DPoint CharSize()
		{
			if (relativeSize == null)
				return new DPoint(charWidth, charHeight, 0);
			// Relative sizes follow P1 and P2: with P2-P1 of 10000 by 8000 and SR 0.75,1.5 the
			// size is 75 by 120.
			return new DPoint(Math.Abs(p2.X - p1.X) * relativeSize[0] / 100, Math.Abs(p2.Y - p1.Y) * relativeSize[1] / 100, 0);
		}

		private void AddLabel(StringBuilder text)
		{
			if (text.Length == 0)
				return;
			AddText(text.ToString(), point);
			// Each char moves the pen 1.5 character widths, plus the ES extra space: four chars of
			// width 100 advance 600.
			double advance = text.Length * CharSize().X * 1.5 * (1 + extraSpace);
			double a = direction * Math.PI / 180;
			point = new DPoint(point.X + advance * Math.Cos(a), point.Y + advance * Math.Sin(a), 0);
			text.Length = 0;
		}

		private void AddText(string text, DPoint at)
		{
			CADText t = new CADText();
			t.Text = text;
			t.Point = Rotated(at);
			t.Height = CharSize().Y;
			// RO is added to the label direction so text turns with the plot.
			t.Rotation = (float)(direction + rotation);
			t.Style = conv.StyleByName(CADConst.sTextStyleStandardName);
			t.Color = PenColor;
			AddEntity(t);
		}

		#endregion

		#region PCL

		/// <summary>
		/// An escape sequence: ESC E (reset), ESC %#B (HPGL/2), ESC %#A (PCL) and the parameterized
		/// ones (ESC group parameter value command...), among them the raster graphics
		/// </summary>
		private void Escape()
		{
			if (pos >= plotEnd)
				return;
			char c = data[pos++];
			if (c == 'E')
			{
				// ESC E resets all plot state, as IN does.
				Initialize();
				return;
			}
			if (c == '%')
			{
				// ESC %#A and ESC %#B only switch language; the number and the letter are skipped
				// and parsing goes on.
				Number();
				if (pos < plotEnd)
					pos++;
				return;
			}
			if (c < '!' || c > '/' || pos >= plotEnd)
				return;
			char group = c;
			// The parameter char is lower-cased; group and parameter are shared by every command
			// of a combined sequence.
			char parameter = char.ToLower(data[pos++]);
			while (pos < plotEnd)
			{
				double? value = Number();
				if (pos >= plotEnd)
					return;
				char command = data[pos++];
				bool sign = value != null && value.Value < 0;
				PCL(group, parameter, char.ToUpper(command), sign, value == null ? 0 : (int)value.Value);
				// A lower-case command letter continues the sequence. ESC *b0m5W gives *bM with 0,
				// then *bW with 5, whose five data bytes follow.
				if (char.IsUpper(command) || !char.IsLetter(command))
					return;
			}
		}

		private void PCL(char group, char parameter, char command, bool rel, int param)
		{
			string key = "" + group + parameter + command;
			switch (key)
			{
				// The raster width is in pixels; zero or less lets EndRaster take it from the
				// longest row.
				case "*rS": rasterWidth = param; break;
				case "*rA": rows = new ArrayList(); break;
				case "*rB":
				case "*rC": EndRaster(); break;
				case "*bM": compression = param; break;
				case "*bW": RasterRow(param); break;
				case "*bY":
					// ESC *b#Y adds that many empty rows, which draw as palette index 0.
					if (rows != null)
						for (int i = 0; i < param; i++)
							rows.Add(new byte[0]);
					break;
				case "*tR": resolution = param > 0 ? param : 75; break;
				// Cursor positions come in 300-per-inch units and are scaled by HPGLSteps / 300.
				case "*pX": cursor.X = param * HPGLconst.HPGLSteps / 300.0; break;
				case "*pY": cursor.Y = param * HPGLconst.HPGLSteps / 300.0; break;
				case "*vW": ConfigureImage(param); break;
				case "*vA": palette.palEntry[255] = Color.FromArgb(Byte(param), palette.palEntry[255].G, palette.palEntry[255].B); break;
				case "*vB": palette.palEntry[255] = Color.FromArgb(palette.palEntry[255].R, Byte(param), palette.palEntry[255].B); break;
				case "*vC": palette.palEntry[255] = Color.FromArgb(palette.palEntry[255].R, palette.palEntry[255].G, Byte(param)); break;
				case "*vI":
					// Only the low eight bits of the index are used.
					palette.palEntry[param & 255] = palette.palEntry[255];
					break;
				case "*pP":
					// Zero pushes the palette entries and raster settings; any other value pops
					// the last saved ones, if any.
					if (param == 0)
					{
						SavedPal saved = new SavedPal();
						saved.Data = bmpData;
						saved.Pal = new MaxLogPalette();
						Array.Copy(palette.palEntry, saved.Pal.palEntry, 256);
						saved.Pal.PalNumEntries = palette.PalNumEntries;
						saved.previous = savedPal;
						savedPal = saved;
					}
					else if (savedPal != null)
					{
						bmpData = savedPal.Data;
						palette = savedPal.Pal;
						savedPal = (SavedPal)savedPal.previous;
					}
					break;
				case "*rU":
					// Three planes switch to three bits per pixel and a fixed eight-colour RGB
					// palette, bit 0 red, bit 1 green, bit 2 blue: index 5 is red plus blue.
					bmpData.BitsNdx = (byte)(Math.Abs(param) == 3 ? 3 : 1);
					if (Math.Abs(param) == 3)
						for (int i = 0; i < 8; i++)
							palette.palEntry[i] = Color.FromArgb((i & 1) * 255, (i >> 1 & 1) * 255, (i >> 2 & 1) * 255);
					break;
				default:
					if (command == 'W')
						pos += param;	// data of a command that is not read
					break;
			}
		}

		// ESC *v#W: colour space, encoding, bits per index and bits per primary
		private void ConfigureImage(int count)
		{
			byte[] b = new byte[6];
			// Only the first six bytes are kept; the rest of the count is consumed.
			for (int i = 0; i < count && pos < plotEnd; i++, pos++)
				if (i < 6)
					b[i] = (byte)data[pos];
			bmpData.ClrSpace = b[0];
			bmpData.Encode = b[1];
			bmpData.BitsNdx = b[2];
			bmpData.BitsRed = b[3];
			bmpData.BitsGrn = b[4];
			bmpData.BitsBlue = b[5];
			// The palette size is two to the bits per index, at most 256.
			palette.PalNumEntries = (ushort)(1 << Math.Min(8, (int)bmpData.BitsNdx));
		}

		// ESC *b#W: a row of raster data, unencoded (0), run-length (1) or TIFF PackBits (2)
		private void RasterRow(int count)
		{
			int end = Math.Min(plotEnd, pos + count);
			ArrayList row = new ArrayList();
			while (pos < end)
			{
				int b = data[pos++];
				// Run-length pairs: a count byte b and a data byte give b + 1 copies.
				if (compression == 1 && pos < end)
					for (int i = 0; i <= b; i++)
						row.Add((byte)data[pos]);
				else if (compression == 2)
				{
					// PackBits: b below 128 copies the next b + 1 bytes; above 128 repeats the
					// next byte 257 - b times (0xFE gives 3 copies); 128 is a no-op.
					if (b < 128)
						for (int i = 0; i <= b && pos < end; i++)
							row.Add((byte)data[pos++]);
					else if (b > 128)
						for (int i = 0; i <= 256 - b; i++)
							row.Add((byte)data[pos]);
					else
						continue;
				}
				else
				{
					row.Add((byte)b);
					continue;
				}
				// The repeated data byte is passed over here; literal runs and unencoded bytes
				// have already moved pos.
				if (compression != 2 || b > 128)
					pos++;
			}
			// The declared byte count is always consumed, even if decoding ended early.
			pos = end;
			if (rows == null)
				rows = new ArrayList();
			rows.Add(row.ToArray(typeof(byte)));
		}

		// the raster rows become a picture at the cursor, its top left corner there
		private void EndRaster()
		{
			if (rows == null || rows.Count == 0)
				return;
			// Pixels are read most significant bit first, bits bits per pixel: with one bit, row
			// byte 0x80 sets pixel 0 to index 1, black by default.
			int bits = Math.Max(1, (int)bmpData.BitsNdx);
			int width = rasterWidth;
			foreach (byte[] row in rows)
				if (rasterWidth <= 0)
					width = Math.Max(width, row.Length * 8 / bits);
			SGBitmap bitmap = new SGBitmap(Math.Max(1, width), rows.Count, PixelFormat.Format32bppArgb);
			for (int y = 0; y < rows.Count; y++)
			{
				byte[] row = (byte[])rows[y];
				for (int x = 0; x < width; x++)
				{
					int index = 0;
					for (int k = 0; k < bits; k++)
					{
						int bit = x * bits + k;
						if (bit / 8 < row.Length && (row[bit / 8] & (0x80 >> (bit % 8))) != 0)
							index |= 1 << (bits - 1 - k);
					}
					bitmap.SetPixel(x, y, palette.palEntry[index & 255]);
				}
			}
			// One pixel is HPGLSteps / resolution plotter units.
			double pixel = (double)HPGLconst.HPGLSteps / resolution;
			CADImageEnt image = new CADImageEnt();
			image.SetImage(bitmap.Image);
			// PCL measures from the top of the page, so the image's lower left corner is the page
			// height minus the cursor y minus the image height.
			image.Point = new DPoint(cursor.X, page.Y - cursor.Y - rows.Count * pixel, 0);
			image.Point1 = new DPoint(pixel, 0, 0);
			image.Point2 = new DPoint(0, pixel, 0);
			image.Point3 = new DPoint(width, rows.Count, 0);
			AddEntity(image);
			// The rows are dropped so the next raster starts empty.
			rows = null;
		}

		#endregion
	}
}
