/*
 * Reads SHX shape fonts (plain, big and unicode variants, told apart by a header string) and turns
 * text into polyline vertices with pen-up/pen-down flags and arc bulges. Load parses the header
 * and the shape index into the shapes list; a shape's definition bytes are read only when first
 * drawn, then ProcessSymb runs them through SubSymb or ExtSubSymb and caches the result and its
 * bounds on the record. The static entry points find a style or font in an SHXFontList, load it on
 * demand, and either append the drawn vertices (ProcText) or only measure the text (ProcTextBox).
 * A font must load successfully before drawing, because FindSymbol relies on the shapes list and
 * fixedTable that parsing fills.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;

namespace CADImport
{
	/// <summary>
	/// Implements AutoCAD SHX font engine.
	/// </summary>
	public class SHXFont {

		public readonly static int MAX_SHAPE_LEN = 2001;
		/// <summary>
		/// Load reads exactly this many bytes from the start of the stream and matches the
		/// signature strings against the start of them.
		/// </summary>
		public readonly static int MAX_FONTNAME_LEN = 129;

		/// <summary>
		/// Load compares these with the start of the header to set kind; head1 and head2 have the
		/// same length, so one prefix length serves both.
		/// </summary>
		public readonly static string head1 = "AutoCAD-86 shapes 1.1";
		public readonly static string head2 = "AutoCAD-86 shapes 1.0";
		public readonly static string head3 = "AutoCAD-86 bigfont 1.0";
		public readonly static string head4 = "AutoCAD-86 unifont 1.0";

		/// <summary>
		/// When the font path does not exist, Load and ReadUnicodeSHX open the embedded resource
		/// named after the assembly plus ".txt.shx" while this is true; when it is false, Load
		/// returns false instead.
		/// </summary>
		internal static bool useDefaultSHXFont = true;

		/// <summary>
		/// GetLineFeed returns this value when it is non-zero; otherwise it measures a newline
		/// glyph each time it is called.
		/// </summary>
		internal double lineFeed;

		/* Fields to implement Font Info methods */
		private int above;
		private int below;
		private string name;
		private ushort numChars;
		private SHXKinds kind;
		internal bool	loaded;
		private byte	modes;
		private byte	embtype;
		private byte	encoding;
		private ArrayList shapes;

		/// <summary>
		/// Lead-byte ranges of a big font: rows 1 to nBigFontRanges hold the start in column 1 and
		/// the end in column 2, and row 0 and column 0 are left unused. BigFontInRange and
		/// BigFontWordInRange scan these rows.
		/// </summary>
		private ushort[,] bigFontRanges = new ushort[65,3];
		private ushort nBigFontRanges;
		/// <summary>
		/// Maps a plain font's shape number to its index in shapes; PrepareShapes fills it with
		/// 255, which FindSymbol treats as not found.
		/// </summary>
		private byte[]  fixedTable = new byte[255];
		/// <summary>
		/// Set by ParseBigSHX when the font info record carries five bytes after its name. It makes
		/// ProcessSymb use ExtSubSymb, and it stops ProcText, TextToWidestring and BigFontOnly from
		/// splitting text into two-byte big-font codes.
		/// </summary>
		internal bool extndBig = false;
		/// <summary>
		/// charHeight and charWidth come from the extended big-font info record and are passed to
		/// ExtSubSymb.
		/// </summary>
		private byte    charHeight;
		private byte    charWidth;

		public double LineFeed {
			get { return GetLineFeed(); }
		}

		public int Above {
			get { return above; }
		}

		public int Below {
			get { return below; }
		}

		public bool Loaded {
			get { return loaded; }
		}

		public string Name {
			get { return name; }
		}

		public ushort NumChars {
			get { return numChars; }
		}

		/// <summary>
		/// Only records the path and resets the metrics; nothing is read from disk until Load.
		/// </summary>
		public SHXFont(string aFontPath)
		{
			name   = aFontPath;
			shapes = new ArrayList();
			above  = 0;
			below  = 0;
			numChars = 0;
			kind = SHXKinds.NormSHX;
			modes = 0;
			embtype = 0;
			encoding = 0;
			loaded = false;

			lineFeed = 0;
		}

		/// <summary>
		/// Measures the text "\n" with ProcTextBox, horizontally and with no big font, and returns
		/// the resulting height, which is the newline glyph's top minus its bottom.
		/// </summary>
		double GetLineFeed() {

			if (lineFeed != 0.0) {
				return lineFeed;
			}
			int	 Above = 0;
			int	 Below = 0;
			double Width = 0;
			double Height = 0;
			double RealLeft = 0;
			double RealBottom = 0;
			double RealRight = 0;
			double RealTop = 0;
			SHXFont.ProcTextBox(this, null, "" + '\n', "", false,
								ref Above, ref Below, ref Width, ref Height,
								ref RealLeft, ref RealBottom, ref RealRight, ref RealTop);
			return Height;
		}

		/// <summary>
		/// Measures text without keeping its vertices. Each glyph is fetched only far enough for
		/// its record to hold its advance (xoff), its ink extents (firstDown, lastDown) and its top
		/// and bottom; those numbers are then summed or combined into min/max values. Every out
		/// value starts at zero, so empty Text and empty WideText together return a zero box.
		/// </summary>
		private static void ProcTextBox(SHXFont Font, SHXFont BigFont, string Text, string WideText,
							 bool Vertical, ref int Above, ref int Below, ref double Width, ref double Height,
							 ref double RealLeft, ref double RealBottom, ref double RealRight, ref double RealTop) {
			
			int i, L, index;
			ushort c = 0;

			Above 	  = 0;
			Below 	  = 0;
			Width	  =	0;
			Height    =	0;
			RealLeft   = 0;
			RealBottom = 0;
			RealRight  = 0;
			RealTop    = 0;

			if (Text == "" && WideText == "") {
				return;
			}

			double	X, Y;
			double	x_off, y_off, s_off;
			UInt16  n;
			SHXRecord	se;
			ArrayList   poly;
			string WText;
			SHXFont F;
			bool Bigger = false;
			// The tagged string holds two chars per glyph, a '0' or '1' selecting the plain or big
			// font followed by the glyph code, so half its length is the glyph count.
			WText = TextToWidestring(Font, BigFont, Text, WideText);
			// Число символов
			L = WText.Length/2;
			X = 0;
			Y = 0;
			se = null;
			
			// Bottom and top start at opposite sentinels so that the first glyph's bounds replace
			// them through Min and Max.
			if (!Vertical) {
				RealBottom = 100000;
				RealTop = -100000;
				for (i = 0; i < L; i++) {
					c = WText[2*i+1];
					if (WText[2*i] == '0' || BigFont == null) {
						F = Font;
					} else {
						Bigger = true;
						F = BigFont;
					}
					// Plain fonts look the code up in fixedTable, while the other kinds use a
					// binary search by shape number. A miss falls back to the plain font's '?'
					// glyph, and when that is missing too the glyph is skipped.
					index = F.FindSymbol(c, (F.kind == SHXKinds.NormSHX) ? true : false);
					if (index < 0) {
						index = Font.FindSymbol('?', (Font.kind == SHXKinds.NormSHX) ? true : false);
						F = Font;
					}
					if (index < 0) {
						continue;
					}
					se = (SHXRecord)F.shapes[index];
					poly = se.shapePoly;
					// With no cached outline, the glyph is drawn into a scratch list only so that
					// ProcessSymb fills in the record's metrics and caches its outline; the
					// scratch vertices are then discarded.
					if (poly == null) {
						y_off = 0;
						s_off = 0;
						poly = new ArrayList();
						n = se.shapeNumber;
						if (!F.GetSymbol(n, y_off, s_off, Vertical, false, false, false, poly, ref y_off, ref s_off)) {
							SHXFont.SHXFreePoly(poly);
							continue;
						}
						SHXFont.SHXFreePoly(poly);
					}
					// A space at either end of the text counts its full advance and has no left
					// ink; inside the text it is treated like any other glyph.
					if (c == ' ') {
						if (i == 0 || i == L - 1) {
							x_off = se.xoff;
							Y = 0;
							X = x_off;
						} else {
							x_off = se.xoff;
							Y = se.firstDown;
							X = se.lastDown;
						}
					} else {
						x_off = se.xoff;
						Y = se.firstDown;
						X = se.lastDown;
					}
					// Height acts as a running width here: the first glyph gives its advance,
					// middle glyphs add theirs, and the last adds only its right ink edge. For
					// three glyphs with advance 10 whose last lastDown is 8, it runs 10, 20, 28,
					// so Width and RealRight both end at 28. A single glyph takes only the first
					// branch, so RealRight stays 0.
					if (i == 0) {
						RealLeft = Y;
						Width = x_off;
						Height = x_off;
					} else if (i == L-1) {
						Width += x_off;
						Height += X;
						RealRight = Height;
					} else {
						Width += x_off;
						Height += x_off;
					}
					RealBottom = Min(RealBottom, se.bottom);
					RealTop = Max(RealTop, se.top);
				}
				// The accumulated run becomes the width, and the height becomes the vertical span
				// of all the glyphs' ink.
				Width = Height;
				Height = RealTop - RealBottom;
			} else {
				// In vertical layout, the width is the widest ink span over all glyphs, while the
				// bottom accumulates each glyph's vertical advance.
				RealLeft = 100000;
				RealRight = -100000;
				for (i = 0; i < L; i++) {
					index = Font.FindSymbol(c, (Font.kind == SHXKinds.NormSHX) ? true : false);
					if (index < 0) {
						index = Font.FindSymbol('?', (Font.kind == SHXKinds.NormSHX) ? true : false);
					}

					c = WText[2*i+1];
					if (WText[2*i] == '0') {
						F = Font;
					} else {
						Bigger = true;
						F = BigFont;
					}
					index = Font.FindSymbol(c, (F.kind == SHXKinds.NormSHX) ? true : false);
					if (index < 0) {
						index = Font.FindSymbol('?', (Font.kind == SHXKinds.NormSHX) ? true : false);
						F = Font;
					}
					if (index < 0) {
						continue;
					}
					se = (SHXRecord)F.shapes[index];
					poly = se.shapePolyVert;
					if (poly == null) {
						y_off = 0;
						s_off = 0;
						poly = new ArrayList();
						n = se.shapeNumber;
						if (!F.GetSymbol(n, y_off, s_off, Vertical, false, false, false, poly, ref y_off, ref s_off)) {
							SHXFont.SHXFreePoly(poly);
							continue;
						}
						else {
							SHXFont.SHXFreePoly(poly);
						}
					}
					RealLeft  = Min(RealLeft, se.firstDown);
					RealRight = Max(RealRight, se.lastDown);
					RealTop = Max(RealTop, se.top);
					RealBottom = RealBottom + se.yoff;
				}
				Width = RealRight - RealLeft;
				Height = RealTop - RealBottom;
			}
			// The ascent and descent come from the big font only when at least one glyph was taken
			// from it.
			if (!Bigger || BigFont == null) {
				Above = Font.above;
				Below = Font.below;
			} else {
				Above = BigFont.above;
				Below = BigFont.below;
			}
		}

		/// <summary>
		/// Returns true once the header has been recognized and parsed. An unknown header, or an
		/// exception while the header is read, returns false and leaves loaded false. Each call
		/// appends to shapes, which is not reset here.
		/// </summary>
		public bool Load() {

			bool result = false;
			string s = "";
			Stream stream;

			// A missing file falls back to the embedded default font unless useDefaultSHXFont is
			// false.
			if (!File.Exists(name)) {
				if (!useDefaultSHXFont) return false;
				Assembly assem = Assembly.GetExecutingAssembly();
				stream = assem.GetManifestResourceStream(assem.GetName().Name + ".txt.shx");
			} else {
				stream = File.OpenRead(name);
			}

			BinaryReader reader = new BinaryReader(stream);

			try {
				reader.BaseStream.Position = 0;
				// Each byte becomes one char, so the signature comparisons below work on the raw
				// ASCII header.
				byte[] bs = reader.ReadBytes(MAX_FONTNAME_LEN);
				for (int i = 0; i < MAX_FONTNAME_LEN; i++) s += ((char)bs[i]);
				int k = head1.Length;
				bool res1 = s.Substring(0, k) == head1.Substring(0, k);
				bool res2 = s.Substring(0, k) == head2.Substring(0, k);
				// kind decides which parser runs here and which reader and interpreter ProcessSymb
				// uses later.
				if (res1 || res2) kind = SHXKinds.NormSHX;
				else if (s.Substring(0, head3.Length) == head3) kind = SHXKinds.BigSHX;
				else if (s.Substring(0, head4.Length) == head4) kind = SHXKinds.UnicodeSHX;
				else return result;
			} catch {
				// A stream shorter than the header length makes Substring throw, and that case
				// lands here.
				return result;
			}

			// The same reader continues into the parser, and each parser seeks to its own fixed
			// offset first.
			switch (kind) {
				case SHXKinds.NormSHX:
					ParseNormSHX(reader);
					break;
				case SHXKinds.BigSHX:
					ParseBigSHX(reader);
					break;
				case SHXKinds.UnicodeSHX:
					ParseunicodeSHX(reader);
					break;
			}

			reader.Close();
			stream.Close();

			result = true;
			// Callers such as GetSHXText test this flag to decide whether a font in the list still
			// needs loading.
			loaded = true;

			return result;
		}

		/// <summary>
		/// Reads a plain font's index of (shape number, byte count) pairs, works out where each
		/// definition starts, and reads only the font info record (shape 0) for its name, above,
		/// below and modes. The other definitions are read later by ReadNormSHX.
		/// </summary>
		private void ParseNormSHX(BinaryReader aReader) {
	
			int i, j;
			long OldPos = 0;

			aReader.BaseStream.Seek(28, SeekOrigin.Begin);
			numChars = aReader.ReadUInt16();
			PrepareShapes(shapes, true);
			// Only numbers 1 to 255 go into fixedTable; each such entry stores the shape's
			// position in the index as a byte.
			for (i = 0; i < numChars; i++) {
				((SHXRecord)shapes[i]).shapeNumber = aReader.ReadUInt16();
				((SHXRecord)shapes[i]).defBytes = aReader.ReadUInt16();
				if (((SHXRecord)shapes[i]).shapeNumber > 0 && ((SHXRecord)shapes[i]).shapeNumber < 256) { 
					fixedTable[((SHXRecord)shapes[i]).shapeNumber] = (byte)i;
				}
			}	
			// The definitions follow the index back to back in index order, so each start is a
			// running sum: if the index ends at position 100 and the first definition is 20 bytes
			// long, the records start at 100, 120 and so on.
			OldPos = aReader.BaseStream.Position;
			for (i = 0; i < numChars; i++) {
				SHXRecord Record;
				Record = (SHXRecord)shapes[i];
				Record.bytesPos = (uint)OldPos;
				// The info record is read from the reader's current position; its name runs up to
				// the first NUL, and the three bytes after that NUL are above, below and modes.
				if (Record.shapeNumber == 0) {
					byte[] bs = aReader.ReadBytes(Record.defBytes);
					for (int p=0; p < Record.defBytes; p++) Record.shapeBytes += ((char)bs[p]);
					Record.shapeName = "";
					for (j = 0; j < Record.shapeBytes.Length; j++) {
						if (Record.shapeBytes[j] == '\0') break;
						Record.shapeName += Record.shapeBytes[j];
					}
					//Move desplacements after name
					above = (byte)Record.shapeBytes[j+1];
					below = (byte)Record.shapeBytes[j+2];
					modes = (byte)Record.shapeBytes[j+3];
				}
				OldPos += Record.defBytes;
			}
		}

		/// <summary>
		/// Reads a big font: its lead-byte ranges, then index entries of (number, length, file
		/// offset) until the index runs into the data. Records are kept in index order and then
		/// sorted by shape number for FindSymbol.
		/// </summary>
		private void ParseBigSHX(BinaryReader aReader) {

			extndBig = false;
			int	 i, j;
			SHXRecord rec;
			UInt16 len, no;
			UInt32 offset, curPos;
			uint recIndex = 0;
			uint maxPos = UInt32.MaxValue;

			aReader.BaseStream.Seek(27, SeekOrigin.Begin);
			numChars = aReader.ReadUInt16();
			nBigFontRanges = aReader.ReadUInt16();
			// Rows start at 1 to match the loops in BigFontInRange and BigFontWordInRange.
			for (i = 1; i <= nBigFontRanges; i++) {
				bigFontRanges[i,1] = aReader.ReadUInt16();
				bigFontRanges[i,2] = aReader.ReadUInt16();
			}
			while (true) {
				no = aReader.ReadUInt16();
				len = aReader.ReadUInt16();
				offset = aReader.ReadUInt32();
				// The first entry's data offset marks where the index ends. The loop stops once an
				// entry it has read extends past that point, so the entry ending exactly there is
				// still kept.
				if (recIndex == 0) maxPos = offset;
				curPos = (uint)aReader.BaseStream.Position;
				if (curPos > maxPos) break;
				// Number-0 entries after the first are skipped before recIndex is incremented, so
				// they neither create a record nor count toward numChars.
				if (recIndex > 0) if (no == 0) continue;
				rec = new SHXRecord();
				rec.shapeName   = "";
				rec.shapeBytes  = null;
				rec.shapePoly   = null;
				rec.shapePolyVert = null;
				shapes.Add(rec);
				rec.defBytes    = len;
				rec.bytesPos    = offset;
				rec.shapeNumber = no;
				// For the info record the reader jumps to its data and reads the name up to the
				// NUL.
				if (no == 0) {
					aReader.BaseStream.Seek(offset, SeekOrigin.Begin);
					byte[] B = aReader.ReadBytes(rec.defBytes);
					for (int p = 0; p < rec.defBytes; p++) rec.shapeBytes += ((char)B[p]);
					rec.shapeName = "";
					// After the loop, j is the NUL's index, and len minus j minus 1 counts the
					// bytes after the name. For example, length 10 with a 4-char name gives
					// 10-4-1=5, which selects the extended layout with height, modes and width;
					// any other count is read as above, below and modes.
					for (j = 0; j < rec.shapeBytes.Length; j++) {
						if (rec.shapeBytes[j] == '\0') break;
						rec.shapeName += rec.shapeBytes[j];
					}
					//Move desplacements after name
					if (len-j-1 == 5) {
						extndBig = true;
						charHeight = (byte)rec.shapeBytes[j+1];
						modes = (byte)rec.shapeBytes[j+3];
						charWidth = (byte)rec.shapeBytes[j+4];
					} else {
						above = (byte)rec.shapeBytes[j+1];
						below = (byte)rec.shapeBytes[j+2];
						modes = (byte)rec.shapeBytes[j+3];
					}
					// The reader goes back to the index entry that follows, so the scan of the
					// index can continue.
					aReader.BaseStream.Position = curPos;
				}
				recIndex++;
			}
			numChars = (ushort)recIndex;
			// The sort puts the records in shape-number order, which the binary search in
			// FindSymbol requires.
			shapes.Sort(new CompareSHXRecord());
		}

		/// <summary>
		/// Reads a unicode font whose count includes the font info record. That record is parsed in
		/// full here, including encoding and embedding type after the name; for every later entry
		/// only its number, length and data position are stored, and its data is skipped.
		/// </summary>
		private void ParseunicodeSHX(BinaryReader aReader) {

			int			 i, j;
			SHXRecord rec;

			aReader.BaseStream.Seek(25, SeekOrigin.Begin);
			numChars = aReader.ReadUInt16();
			PrepareShapes(shapes, false);
			// PrepareShapes has already created numChars blank records, and the first of them is
			// filled from the info entry.
			rec = ((SHXRecord)shapes[0]);
			rec.shapeNumber = aReader.ReadUInt16();
			rec.defBytes = aReader.ReadUInt16();
			byte[] bs = aReader.ReadBytes(rec.defBytes);
			for (int p=0; p < rec.defBytes; p++) rec.shapeBytes += ((char)bs[p]);
			rec.shapeName = "";
			for (j = 0; j < rec.shapeBytes.Length; j++) {
				if (rec.shapeBytes[j] == '\0') break;
				rec.shapeName += rec.shapeBytes[j];
			}
			//Move desplacements after name
			above = (byte)rec.shapeBytes[j+1];
			below = (byte)rec.shapeBytes[j+2];
			modes = (byte)rec.shapeBytes[j+3];
			encoding = (byte)rec.shapeBytes[j+4];
			embtype = (byte)rec.shapeBytes[j+5];
			// The reader jumps past each definition, so the next loop pass reads the next entry
			// header.
			for (i = 1; i < numChars; i++) {
				rec = ((SHXRecord)shapes[i]);
				rec.shapeNumber = aReader.ReadUInt16();
				rec.defBytes = aReader.ReadUInt16();

				rec.bytesPos = (uint)aReader.BaseStream.Position;

				aReader.BaseStream.Position = rec.bytesPos + rec.defBytes;
			}
			shapes.Sort(new CompareSHXRecord());
		}

		/// <summary>
		/// Appends numChars blank records for the parsers to fill. For plain fonts it also marks
		/// every fixedTable slot as 255, which means absent.
		/// </summary>
		private void PrepareShapes(ArrayList aList, bool aFixedSize)	{

			int i;
			SHXRecord rec;
			if (aFixedSize) { //byte
				for (i = 0; i < 255; i++) fixedTable[i] = 255;
			}
			//Preparation for read
			for (i = 0; i < numChars; i++) {
				rec = new SHXRecord();
				rec.shapeName   = "";
				rec.shapeBytes  = null;
				rec.shapePoly   = null;
				rec.shapePolyVert = null;
				aList.Add(rec);
			}
		}

		/// <summary>
		/// Appends one glyph at (InX, InY) at unit scale and returns through OutX and OutY the pen
		/// position where the next glyph starts. Nothing is appended and false is returned when the
		/// glyph cannot be found or interpreted.
		/// </summary>
		private bool GetSymbol(ushort Symb, double InX, double InY,
								bool Vert, bool Backward, bool Underscore,
								bool Overscore, ArrayList Poly, ref double OutX, ref double OutY) {
			
			double mirrX = 0;
			double mirrY = 0;
			double mirrS = 0;

			mirrS = 1;
			mirrX = InX;
			mirrY = InY;

			SHXVertex v;

			bool result = ProcessSymb(Symb, ref mirrX, ref mirrY, ref mirrS, Vert, Backward, Poly);
			if (!result) return false;

			OutX = mirrX;
			OutY = mirrY;

			// The underscore is a pen-up vertex at the glyph's start followed by a pen-down vertex
			// at its advance, both on the baseline.
			if (Underscore) {
				v = new SHXVertex();
				v.penDown = false;
				v.x = InX;
				v.y = InY;
				v.bulge = 0;
				Poly.Add(v);
				v = new SHXVertex();
				v.penDown = true;
				v.x = OutX;
				v.y = InY;
				v.bulge = 0;
				Poly.Add(v);
			}
			
			// The overscore is the same pair of vertices raised by the font's above value.
			if (Overscore) {
				v = new SHXVertex();
				v.penDown = false;
				v.x = InX;
				v.y = InY + above;
				v.bulge = 0;
				Poly.Add(v);
				v = new SHXVertex();
				v.penDown = true;
				v.x = OutX;
				v.y = InY + above;
				v.bulge = 0;
				Poly.Add(v);
			}

			return result;
		}

		/// <summary>
		/// Appends glyph N to Poly, translated by InsX/InsY and scaled by Scale, then moves InsX,
		/// InsY and Scale to where a following glyph or subshape starts. On first use it reads and
		/// interprets the shape at the origin and caches the outline and bounds on the record
		/// (shapePoly or shapePolyVert), so later calls only copy. SubSymb calls back here for
		/// subshapes, so the nesting recurses.
		/// </summary>
		private bool ProcessSymb(ushort N, ref double InsX, ref double InsY, ref double Scale,
								  bool Vert, bool Backward, ArrayList Poly) {

			int indexSymb;
			SHXRecord R;

			indexSymb = FindSymbol(N, (kind == SHXKinds.NormSHX) ? true : false);
			// Only an index above zero counts as found, so the record at index 0 is never drawn
			// through here.
			bool result = indexSymb > 0;
			if (result) {
				R = (SHXRecord)shapes[indexSymb];
				N = (ushort)indexSymb;
				ArrayList localPoly;

				if (Vert) localPoly = R.shapePolyVert; else localPoly = R.shapePoly;

				// The interpreter is handed R.xoff, R.yoff and R.scaleoff by reference, so when it
				// finishes they hold the pen position and scale at the shape's end, which is the
				// glyph's advance.
				if (localPoly == null) {
					localPoly = new ArrayList();
					switch (kind) {
						case SHXKinds.NormSHX:
							ReadNormSHX(N);
							break;
						case SHXKinds.UnicodeSHX:
							ReadUnicodeSHX(N);
							break;
						case SHXKinds.BigSHX:
							ReadBigSHX(N);
							break;
					}
					R.xoff = 0.0;
					R.yoff = 0.0;
					R.scaleoff = 1.0;
					
					if (kind == SHXKinds.BigSHX && extndBig) {
						result = ExtSubSymb(N, ref R.xoff, ref R.yoff, ref R.scaleoff, charWidth, charHeight,
											Vert, false, localPoly);
					} else {
					result = SubSymb(N, ref R.xoff, ref R.yoff, ref R.scaleoff,
										Vert, false, localPoly);
					}
					
					// A failed interpretation is emptied and not cached, so the next call tries
					// again and the Count test below reports false.
					if (!result) SHXFont.SHXFreePoly(localPoly);
					else if (Vert) R.shapePolyVert = localPoly; else R.shapePoly = localPoly;
					// The bounds cover both ends of every drawn segment, that is every vertex
					// whose successor has the pen down; pen-up moves do not widen them.
					if (result && localPoly.Count > 0) {
						double V1, V2, V3, V4;
						V1 = -100000;
						V2 = 100000;
						V3 = -100000;
						V4 = 100000;
						SHXVertex Vert1 = ((SHXVertex)localPoly[0]);
						bool firstPolyIsEmpty = true;
						
						for (indexSymb = 1; indexSymb < localPoly.Count; indexSymb++) {
							SHXVertex Vert2 = ((SHXVertex)localPoly[indexSymb]);
							if (Vert2.penDown) {
								firstPolyIsEmpty = false;
								V3 = Max(V3, Vert1.x);
								V4 = Min(V4, Vert1.x);
								V1 = Max(V1, Vert1.y);
								V2 = Min(V2, Vert1.y);
								V3 = Max(V3, Vert2.x);
								V4 = Min(V4, Vert2.x);
								V1 = Max(V1, Vert2.y);
								V2 = Min(V2, Vert2.y);
							}
							Vert1 = Vert2;
						}

						// A glyph with no drawn segments, such as a space, gets zero bounds.
						if (firstPolyIsEmpty) {
							R.firstDown = 0;
							R.lastDown = 0;
							R.top = 0;
							R.bottom = 0;
						} else {
							R.firstDown = V4;
							R.lastDown = V3;
							R.top = V1;
							R.bottom = V2;
						}
					}


					//Free memory if need
					if (R.shapeBytes != null) R.shapeBytes = null;
				}
				
				// The interpreter always begins with a pen-up vertex at the start point, so a
				// cached successful outline is never empty.
				if (localPoly.Count > 0) {
					// A top still near the ±100000 sentinel that SubSymb seeds means no bounds
					// were recorded, and such top and bottom are reset to zero.
					bool VertHug = (Math.Abs(R.top) > 90000);
					for (indexSymb = 0; indexSymb < localPoly.Count; indexSymb++) {
						SHXVertex v2;
						v2 = new SHXVertex();
						v2.penDown = ((SHXVertex)localPoly[indexSymb]).penDown;
						v2.bulge   = ((SHXVertex)localPoly[indexSymb]).bulge;
						v2.x = InsX + ((SHXVertex)localPoly[indexSymb]).x*Scale;
						v2.y = InsY + ((SHXVertex)localPoly[indexSymb]).y*Scale;
						Poly.Add(v2);
					}
					if (VertHug && Math.Abs(R.top) > 90000) {
						R.top    = 0;
						R.bottom = 0;
					}
					// The caller's pen moves by the glyph's advance and its scale is multiplied by
					// the glyph's final scale change.
					InsX = InsX + R.xoff * R.scaleoff;
					InsY = InsY + R.yoff * R.scaleoff;
					Scale = Scale * R.scaleoff;
				}
				else { //Cant find poly
					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// Moves the pen by the offset times Scale and appends the new point with the given pen
		/// state.
		/// </summary>
		private void MoveCurpos(double XOff, double YOff, double Scale, ArrayList Poly,
								ref double CpX, ref double CpY, bool penDown) {
			
			CpX = CpX + XOff*Scale;
			CpY = CpY + YOff*Scale;
			SHXVertex v;
			v = new SHXVertex();
			v.penDown = penDown;
			v.x = CpX;
			v.y = CpY;
			v.bulge = 0;
			Poly.Add(v);
		}

		private void MoveVector(byte Code, double Scale, ArrayList Poly,
								ref double CpX, ref double CpY, bool penDown) {
			// high nibble is the vector length, low nibble its direction
			int Len = Code >> 4;
			double Half = Len / 2.0;
			double dX = 0;
			double dY = 0;
			// For example, 0x34 is length 3 in direction 4, a move of (0, 3) straight up, and 0x21
			// is length 2 in direction 1, a move of (2, 1). The odd directions use half the length
			// for their minor axis.
			switch (Code & 0x0f) {
				case 0:  dX = Len;   dY = 0;     break;
				case 1:  dX = Len;   dY = Half;  break;
				case 2:  dX = Len;   dY = Len;   break;
				case 3:  dX = Half;  dY = Len;   break;
				case 4:  dX = 0;     dY = Len;   break;
				case 5:  dX = -Half; dY = Len;   break;
				case 6:  dX = -Len;  dY = Len;   break;
				case 7:  dX = -Len;  dY = Half;  break;
				case 8:  dX = -Len;  dY = 0;     break;
				case 9:  dX = -Len;  dY = -Half; break;
				case 10: dX = -Len;  dY = -Len;  break;
				case 11: dX = -Half; dY = -Len;  break;
				case 12: dX = 0;     dY = -Len;  break;
				case 13: dX = Half;  dY = -Len;  break;
				case 14: dX = Len;   dY = -Len;  break;
				case 15: dX = Len;   dY = -Half; break;
			}
			MoveCurpos(dX, dY, Scale, Poly, ref CpX, ref CpY, penDown);
		}

		/// <summary>
		/// Returns the byte at Index and moves Index past it; shapeBytes stores one byte per char.
		/// </summary>
		private byte GetByte(ref int Index, SHXRecord buf) {
			int k = Index;
			Index++;
			return (byte)(buf.shapeBytes[k]);
		}

		/// <summary>
		/// Appends a pen-up vertex, so that the next drawn segment starts from a point restored off
		/// the stack.
		/// </summary>
		private void SetCurpos(ArrayList Poly, double CpX, double CpY) {
			SHXVertex v;
			v = new SHXVertex();
			v.penDown = false;
			v.x = CpX;
			v.y = CpY;
			v.bulge = 0;
			Poly.Add(v);
		}

		/// <summary>
		/// The bulge is attached to the vertex it ends on; a bulge of zero is a straight segment.
		/// </summary>
		private void SetBulge(double X, double Y, double B, ArrayList Poly, bool penDown) {
			SHXVertex v;
			v = new SHXVertex();
			v.penDown = penDown;
			v.x = X;
			v.y = Y;
			v.bulge = B;
			Poly.Add(v);
		}

		/// <summary>
		/// Interprets shape N's definition bytes from just after its name. Vertices go to Poly,
		/// starting at InsX/InsY; on return InsX/InsY hold the end pen position and Scale holds any
		/// scale changes. Bytes below 16 are commands, and larger bytes are packed vectors handled
		/// by MoveVector. Reaching code 0 or the end of the bytes counts as success; a failing
		/// subshape returns false at once.
		/// </summary>
		private bool SubSymb(ushort N, ref double InsX, ref double InsY, ref double Scale,
							   bool Vert, bool Backward, ArrayList Poly) {
			double CpX;
			double CpY;
			double[,] Stack = new double[4,3];
			bool Pen = false;
			SHXRecord S;
			bool Traversable = false;

			// Sentinels are seeded for the record's bounds, which ProcessSymb later replaces with
			// measured values.
			if (N >  shapes.Count-1) return Traversable;

			SHXRecord R = ((SHXRecord)shapes[N]);
			S = (SHXRecord)R.Clone();
			R.top = -100000;
			R.bottom = 100000;
			R.lastDown = 0;
			CpX = InsX;
			CpY = InsY;
			// The first vertex is a pen-up point at the start, and every later segment is drawn
			// from it.
			MoveCurpos(0, 0, Scale, Poly, ref CpX, ref CpY, Pen);
			// Move the curposx, curposy
			bool Vertic = false;
			int i;
			int StackSize = 0;
			i = S.start;
			// After the starting move the pen is down by default, so vectors draw until a code 2
			// lifts it.
			Pen = true;
			while (i < S.defBytes) {
				byte TempCount, Encode;
				Encode = GetByte(ref i, S);
				if (Encode < 16) {
					switch(Encode) {
						case 0:
							// end of shape
							Traversable = true;
							InsX = CpX;
							InsY = CpY;
							return Traversable;
						case 1:  
							// pen down
							if (!Vertic) Pen = true;
							break;
						case 2:  
							// pen up
							if (!Vertic) Pen = false;
							break;
						case 3:  
							// divide by
							Encode = GetByte(ref i, S);
							if (!Vertic) {
								if (Encode != 0) Scale=Scale/Encode;
							}
							break;
						case 4:  
							// multiply by
							Encode = GetByte(ref i, S);
							if (!Vertic) Scale=Scale*Encode;
							break;
						// Stack rows 1 to 3 hold pushed positions; push increments before it
						// stores and pop decrements after it reads.
						case 5:  
							// push
							if (!Vertic) {
								StackSize++;
								Stack[StackSize, 1] = CpX;
								Stack[StackSize, 2] = CpY;
							}
							break;
						case 6:  
							// pop
							if (!Vertic) {
								CpX = Stack[StackSize, 1];
								CpY = Stack[StackSize, 2];
								StackSize--;
							    SetCurpos(Poly, CpX, CpY);
							}
							break;
						// A plain or big font takes a one-byte shape number here, and a unicode
						// font takes two bytes, high byte first. The subshape is drawn in place at
						// the current pen and scale, and it leaves the pen at its end.
						case 7:
							// subshape
							Encode = GetByte(ref i, S);
							ushort symW;
							if (kind == SHXKinds.UnicodeSHX) {
								symW = (ushort)(256*Encode);
								Encode = GetByte(ref i, S);
								symW = (ushort)(symW + Encode);
							} else {
								symW = Encode;
							}
							if (!Vertic) {
								Traversable = ProcessSymb(symW, ref CpX, ref CpY, ref Scale,
												  Vert, Backward, Poly);
								if (!Traversable) {
									return Traversable;
								}
							}
							break;
						case 8:
							// xy displacement
							sbyte sTemp, sEncode;
							// Both displacement bytes are signed, so each axis ranges from -128 to
							// 127 units before scaling.
							sTemp = (sbyte)GetByte(ref i, S);
							Encode = GetByte(ref i, S);
							sEncode = (sbyte)Encode;
							if (!Vertic) MoveCurpos(sTemp, sEncode, Scale, Poly, ref CpX, ref CpY, Pen);
							break;
						case 9:  
							// xy displacement end if 0,0
							sTemp = (sbyte)GetByte(ref i, S);
							Encode = GetByte(ref i, S);
							sEncode = (sbyte)Encode;
							while (sTemp != 0 || sEncode != 0) {
								if (!Vertic) MoveCurpos(sTemp, sEncode, Scale, Poly, ref CpX, ref CpY, Pen);
								sTemp = (sbyte)GetByte(ref i, S);
								Encode = GetByte(ref i, S);
								sEncode = (sbyte)Encode;
							}
							break;
						// Octant arc: one radius byte, then a flag byte whose top bit means
						// clockwise, high nibble the starting octant and low nibble the number of
						// octants. For radius 3 and flag 0x12, the arc runs counterclockwise from
						// 45 degrees over two octants to 135 degrees, with bulge tan(22.5°)≈0.414.
						case 10: {
							// octant arc
							double aRadius;
							bool Clockwise;
							double tmpX, tmpY, rx;
							aRadius = GetByte(ref i, S)*Scale;
							Encode = GetByte(ref i, S);
							if (!Vertic) {
								Clockwise = Convert.ToBoolean(Encode & 0x80);
								int aInt;
								if (Clockwise) aInt = Encode - 0x80; else aInt = Encode;
								aInt = Math.Abs(aInt);
								int ix = aInt >> 4;
								int iy = aInt & 0x0f;
								if (Clockwise) TempCount = (byte)(ix - iy); 
								else  TempCount = (byte)(ix + iy);
								// The centre lies one radius back from the pen along the starting
								// octant's direction, and the end point is on the same circle at
								// the starting octant plus or minus the count.
								tmpX = CpX - aRadius*Math.Cos(ix*Math.PI/4);
								tmpY = CpY - aRadius*Math.Sin(ix*Math.PI/4);
								// The bulge is the tangent of a quarter of the swept angle: iy
								// octants span iy·π/4, and a quarter of that is iy·π/16.
								if (iy != 0) {
									if (Clockwise) rx = -Math.Tan(iy*Math.PI/16); 
									else rx = Math.Tan(iy*Math.PI/16);
								   	CpX = tmpX + aRadius*Math.Cos(TempCount*Math.PI/4);
									CpY = tmpY + aRadius*Math.Sin(TempCount*Math.PI/4);
								    SetBulge(CpX, CpY, rx, Poly, Pen);
								} else {
									// A count of zero means a full circle, drawn as two
									// half-circle vertices with a bulge of magnitude 1, first to
									// the opposite point and then back to the start.
									if (Clockwise) { rx = 1; TempCount = (byte)(ix - 4); }
									else { rx = -1; TempCount = (byte)(ix + 4); }
									double rTempX = CpX;
									double rTempY = CpY;
									CpX = tmpX + aRadius*Math.Cos(TempCount*Math.PI/4);
									CpY = tmpY + aRadius*Math.Sin(TempCount*Math.PI/4);
									SetBulge(CpX, CpY, rx, Poly, Pen);
									CpX = rTempX;
									CpY = rTempY;
									SetBulge(CpX, CpY, rx, Poly, Pen);
								}
							}
							break;   }
						// Fractional arc: a start offset byte, an end offset byte, a two-byte
						// radius (high byte first) and a flag byte laid out as in code 10. The
						// offsets are in 256ths of an octant.
						case 11: {
							byte TempCount2, TempEncode;
							bool Clockwise;
							TempCount = GetByte(ref i, S);
							TempCount2 = GetByte(ref i, S);
							TempEncode = GetByte(ref i, S);
							double firstRadius = (TempEncode*256 + GetByte(ref i, S))*Scale;
							Encode = GetByte(ref i, S);
							if (!Vertic) {
								Clockwise = Convert.ToBoolean(Encode & 0x80);
								int eInt;
								if (Clockwise) eInt = Encode - 0x80; else eInt = Encode;
								int ix = eInt >> 4;
								int iy = eInt & 0x0f;
								
								double BA = 45*ix;  // угол начальной тангенты дуги
								
								// An octant count of zero is taken as eight, a full turn, before
								// the swing angle is worked out.
								if (iy == 0) iy = 8; 
								double SwingAngle = 45*(iy - 1);    // угол раствора дуги текущей фигуры
								double Angle0 = TempCount*45.0/256;  // угол растора дуги фигуры по вложенности
								double En1Angle = Math.Ceiling(Angle0); // округленный угол раствора дуги
								double Angle1 = TempCount2*45.0/256;  // угол второго раствора дуги фигуры по вложенности
								double En2Angle = Math.Ceiling(Angle1); // округленный угол второго раствора дуги
								// "полный" угол раствора дуги
								if (En2Angle < 0.9 ) En2Angle = 45;
								double StartAngle; // стартовый угол раствора дуги
								// For example, a start offset of 128 gives 128·45/256 = 22.5
								// degrees, which rounds up to 23 and is added to the base angle,
								// or subtracted from it when clockwise.
								if (Clockwise) StartAngle = BA - En1Angle; else StartAngle = BA + En1Angle;
								StartAngle = StartAngle*Math.PI/180;
								Angle0 = SwingAngle + En2Angle;
								double EndAngle; // конечный угол раствора дуги
								if (Clockwise) EndAngle = BA - Angle0; else EndAngle = BA + Angle0;
								EndAngle = EndAngle*Math.PI/180;
								
								double rb = EndAngle - StartAngle;
								// координаты дуги - начало - центр - конец
								CpX = CpX + firstRadius*(Math.Cos(EndAngle) - Math.Cos(StartAngle));
								CpY = CpY + firstRadius*(Math.Sin(EndAngle) - Math.Sin(StartAngle));
								// The pen moves to the arc's end point on the circle, and the
								// bulge is the tangent of a quarter of the end angle minus the
								// start angle.
								double sb = 0.25*rb;
								double rx = Math.Tan(sb);
								SetBulge(CpX, CpY, rx, Poly, Pen);
							}
							break;  }
						// A single bulge segment: signed dx and dy bytes, then a signed bulge byte
						// divided by 127, so 127 gives a bulge of 1, a half circle.
						case 12:
							// bulge
							sbyte sTemp2;
							sbyte sEncode2;
							sTemp2 = (sbyte)GetByte(ref i, S);
							sEncode2 = (sbyte)GetByte(ref i, S);
							Encode = GetByte(ref i, S);
							double rp = (sbyte)Encode/127.0;
							if (!Vertic) {
								CpX = CpX + (sTemp2*Scale);
								CpY = CpY + (sEncode2*Scale);
								SetBulge(CpX, CpY, rp, Poly, Pen);
							}
							break;
						// Repeats (dx, dy, bulge) triples until a (0, 0) displacement ends the
						// list.
						case 13:
							// multiple bulges
							do {
								sTemp2 = (sbyte)GetByte(ref i, S);
								Encode = GetByte(ref i, S);
								sEncode2 = (sbyte)Encode;
								if ((sTemp2 == 0 && sEncode2 == 0)) break;
							    Encode = GetByte(ref i, S);
							    rp = (((sbyte)Encode)/127.0);
								CpX = CpX + (sTemp2*Scale);
								CpY = CpY + (sEncode2*Scale);
								if (!Vertic) SetBulge(CpX, CpY, rp, Poly, Pen);
							} while (!Traversable);
							break;
						// Code 14 makes the next command apply only to vertical text: when Vert is
						// false, Vertic becomes true and that command's bytes are consumed without
						// drawing.
						case 14:
							Vertic = !Vert;
							break;
					}
					// The skip flag lasts for exactly one command, so it is cleared after anything
					// other than the code 14 itself.
					if (Encode != 14) Vertic = false;
				} else if (Vertic) {
					Vertic = false;
				} else {
					MoveVector(Encode, Scale, Poly, ref CpX, ref CpY, Pen);
				}
			}
			//  loop until end of shape bytes
			Traversable = true;
			// Running out of bytes without a code 0 is treated as a normal end of shape.
			InsX = CpX;
			InsY = CpY;
			return Traversable;
		}

		/// <summary>
		/// Works like SubSymb, used when the big font has the extended info record. In these fonts
		/// code 7 also carries a placement and a size for the subshape.
		/// </summary>
		private bool ExtSubSymb(ushort N, ref double InsX, ref double InsY, ref double Scale, byte CharWidth, byte CharHeight,
							   bool Vert, bool Backward, ArrayList Poly) {
			double CpX;
			double CpY;
			double[,] Stack = new double[4,3];
			bool Pen = false;
			SHXRecord S;
			bool Traversable = false;

			if (N >  shapes.Count-1) return Traversable;

			SHXRecord R = ((SHXRecord)shapes[N]);
			S = (SHXRecord)R.Clone();
			R.top = -100000;
			R.bottom = 100000;
			R.lastDown = 0;
			CpX = InsX;
			CpY = InsY;
			MoveCurpos(0, 0, Scale, Poly, ref CpX, ref CpY, Pen);
			// Move the curposx, curposy
			bool Vertic = false;
			int i;
			int StackSize = 0;
			i = S.start;
			Pen = true;
			while (i < S.defBytes) {
				byte TempCount, Encode;
				Encode = GetByte(ref i, S);
				if (Encode < 16) {
					switch(Encode) {
						case 0:
							// end of shape
							Traversable = true;
							InsX = CpX;
							InsY = CpY;
							return Traversable;
						case 1:
							// pen down
							if (!Vertic) Pen = true;
							break;
						case 2:
							// pen up
							if (!Vertic) Pen = false;
							break;
						case 3:
							// divide by
							Encode = GetByte(ref i, S);
							if (!Vertic) {
								if (Encode != 0) Scale=Scale/Encode;
							}
							break;
						case 4:
							// multiply by
							Encode = GetByte(ref i, S);
							if (!Vertic) Scale=Scale*Encode;
							break;
						case 5:  
							// push
							if (!Vertic) {
								StackSize++;
								Stack[StackSize, 1] = CpX;
								Stack[StackSize, 2] = CpY;
							}
							break;
						case 6:  
							// pop
							if (!Vertic) {
								CpX = Stack[StackSize, 1];
								CpY = Stack[StackSize, 2];
								StackSize--;
							    SetCurpos(Poly, CpX, CpY);
							}
							break;
						case 7:  
							// subshape
							Encode = GetByte(ref i, S);
							ushort symW;
							// After the byte read above, which is dropped, come the subshape
							// number (two bytes, high first), its x and y origin, and its width
							// and height.
							if (kind == SHXKinds.BigSHX && extndBig) {
								Encode = GetByte(ref i, S);
								symW = (ushort)(256*Encode);
								Encode = GetByte(ref i, S);
								symW = (ushort)(symW + Encode);
								byte byte1, byte2, byte3, byte4;
								byte1 = GetByte(ref i, S);
								byte2 = GetByte(ref i, S);
								byte3 = GetByte(ref i, S);
								byte4 = GetByte(ref i, S);
								// The subshape's origin is absolute, the byte values times Scale,
								// and not an offset from the current pen.
								CpX = byte1*Scale;
								CpY = byte2*Scale;
								// The number is resolved to a record index by binary search, its
								// bytes are read, and it is interpreted recursively at that
								// origin.
								symW = (ushort)FindSymbol(symW, false);
								ReadBigSHX(symW);
								Traversable = ExtSubSymb(symW, ref CpX, ref CpY, ref Scale, byte3, byte4,
												  Vert, Backward, Poly);
								if (!Traversable) {
									return Traversable;
								}

							} else {
								// Outside the extended case, unicode and big fonts use a two-byte
								// subshape number and plain fonts use one byte, as in SubSymb.
								if (kind == SHXKinds.UnicodeSHX || kind == SHXKinds.BigSHX) {
									symW = (ushort)(256*Encode);
									Encode = GetByte(ref i, S);
									symW = (ushort)(symW + Encode);
								} else {
									symW = Encode;
								}
								if (!Vertic) {
									Traversable = ProcessSymb(symW, ref CpX, ref CpY, ref Scale,
													  Vert, Backward, Poly);
									if (!Traversable) {
										return Traversable;
									}
								}
							}
							break;
						case 8:  
							// xy displacement
							sbyte sTemp, sEncode;
							sTemp = (sbyte)GetByte(ref i, S);
							Encode = GetByte(ref i, S);
							sEncode = (sbyte)Encode;
							if (!Vertic) MoveCurpos(sTemp, sEncode, Scale, Poly, ref CpX, ref CpY, Pen);
							break;
						case 9:  
							// xy displacement end if 0,0
							sTemp = (sbyte)GetByte(ref i, S);
							Encode = GetByte(ref i, S);
							sEncode = (sbyte)Encode;
							while (sTemp != 0 || sEncode != 0) {
								if (!Vertic) MoveCurpos(sTemp, sEncode, Scale, Poly, ref CpX, ref CpY, Pen);
								sTemp = (sbyte)GetByte(ref i, S);
								Encode = GetByte(ref i, S);
								sEncode = (sbyte)Encode;
							}
							break;
						case 10: {
							// octant arc
							double aRadius;
							bool Clockwise;
							double tmpX, tmpY, rx;
							aRadius = GetByte(ref i, S)*Scale;
							Encode = GetByte(ref i, S);
							if (!Vertic) {
								Clockwise = Convert.ToBoolean(Encode & 0x80);
								int aInt;
								if (Clockwise) aInt = Encode - 0x80; else aInt = Encode;
								aInt = Math.Abs(aInt);
								int ix = aInt >> 4;
								int iy = aInt & 0x0f;
								if (Clockwise) TempCount = (byte)(ix - iy); 
								else  TempCount = (byte)(ix + iy);
								tmpX = CpX - aRadius*Math.Cos(ix*Math.PI/4);
								tmpY = CpY - aRadius*Math.Sin(ix*Math.PI/4);
								if (iy != 0) {
									if (Clockwise) rx = -Math.Tan(iy*Math.PI/16); 
									else rx = Math.Tan(iy*Math.PI/16);
									CpX = tmpX + aRadius*Math.Cos(TempCount*Math.PI/4);
									CpY = tmpY + aRadius*Math.Sin(TempCount*Math.PI/4);
									SetBulge(CpX, CpY, rx, Poly, Pen);
								} else {
									if (Clockwise) { rx = 1; TempCount = (byte)(ix - 4); }
									else { rx = -1; TempCount = (byte)(ix + 4); }
									double rTempX = CpX;
									double rTempY = CpY;
									CpX = tmpX + aRadius*Math.Cos(TempCount*Math.PI/4);
									CpY = tmpY + aRadius*Math.Sin(TempCount*Math.PI/4);
									SetBulge(CpX, CpY, rx, Poly, Pen);
									CpX = rTempX;
									CpY = rTempY;
									SetBulge(CpX, CpY, rx, Poly, Pen);
								}
							}
							break;   }
						case 11: {
							byte TempCount2, TempEncode;
							bool Clockwise;
							TempCount = GetByte(ref i, S);
							TempCount2 = GetByte(ref i, S);
							TempEncode = GetByte(ref i, S);
							double firstRadius = (TempEncode*256 + GetByte(ref i, S))*Scale;
							Encode = GetByte(ref i, S);
							if (!Vertic) {
								Clockwise = Convert.ToBoolean(Encode & 0x80);
								int eInt;
								if (Clockwise) eInt = Encode - 0x80; else eInt = Encode;
								int ix = eInt >> 4;
								int iy = eInt & 0x0f;
								//  Начальный угол дуги в градусах
								double BA = 45*ix;
								//  Растяжение дуги в градусах для текущей фигуры
								if (iy == 0) iy = 8; 
								double SwingAngle = 45*(iy - 1);
								//  Угол растяжения в градусах для исходной фигуры
								double Angle0 = TempCount*45.0/256;
								//  Округленный угол растяжения для исходной фигуры
								double En1Angle = Math.Ceiling(Angle0);
								//  Угол растяжения в градусах для исходной фигуры
								double Angle1 = TempCount2*45.0/256;
								//  Округленный угол растяжения для исходной фигуры
								double En2Angle = Math.Ceiling(Angle1);
								//      Полный угол растяжения в градусах округленно
								if (En2Angle < 0.9 ) En2Angle = 45;
								//  Округленный стартовый угол дуги в радианах
								double StartAngle;
								if (Clockwise) StartAngle = BA - En1Angle; else StartAngle = BA + En1Angle;
								StartAngle = StartAngle*Math.PI/180;
								//  Округленный конечный угол дуги в радианах
								Angle0 = SwingAngle + En2Angle;
								double EndAngle;
								if (Clockwise) EndAngle = BA - Angle0; else EndAngle = BA + Angle0;
								EndAngle = EndAngle*Math.PI/180;
								//  Угол дуги в радианах
								double rb = EndAngle - StartAngle;
								//  Координаты дуги - начало - центр - конец
								CpX = CpX + firstRadius*(Math.Cos(EndAngle) - Math.Cos(StartAngle));
								CpY = CpY + firstRadius*(Math.Sin(EndAngle) - Math.Sin(StartAngle));
								double sb = 0.25*rb;
								//  Тангенс дуги
								double rx = Math.Tan(sb);
								SetBulge(CpX, CpY, rx, Poly, Pen);
							}
							break;  }
						case 12:
							// bulge
							sbyte sTemp2;
							sbyte sEncode2;
							sTemp2 = (sbyte)GetByte(ref i, S);
							sEncode2 = (sbyte)GetByte(ref i, S);
							Encode = GetByte(ref i, S);
							double rp = (sbyte)Encode/127.0;
							if (!Vertic) {
								CpX = CpX + (sTemp2*Scale);
								CpY = CpY + (sEncode2*Scale);
								SetBulge(CpX, CpY, rp, Poly, Pen);
							}
							break;
						case 13:
							// multiple bulges
							do {
								sTemp2 = (sbyte)GetByte(ref i, S);
								Encode = GetByte(ref i, S);
								sEncode2 = (sbyte)Encode;
								if ((sTemp2 == 0 && sEncode2 == 0)) {
									break;
								}
							    Encode = GetByte(ref i, S);
							    rp = (((sbyte)Encode)/127.0);
								CpX = CpX + (sTemp2*Scale);
								CpY = CpY + (sEncode2*Scale);
								if (!Vertic) SetBulge(CpX, CpY, rp, Poly, Pen);
							} while (!Traversable);
							break;
						case 14:
							Vertic = !Vert;
							break;
					}
					if (Encode != 14) Vertic = false;
				} else if (Vertic) {
					Vertic = false;
				} else {
					MoveVector(Encode, Scale, Poly, ref CpX, ref CpY, Pen);
				}
			}
			//  loop until end of shape bytes
			Traversable = true;
			InsX = CpX;
			InsY = CpY;
			return Traversable;
		}

		/// <summary>
		/// True when the byte lies inside any lead-byte range, ends included; with no ranges it is
		/// always false.
		/// </summary>
		internal bool BigFontInRange(byte c) {
			for (int i = 1; i <= nBigFontRanges; i++) {
				if (c >= bigFontRanges[i,1] && c <= bigFontRanges[i,2]) return true;
			}
			return false;
		}

		/// <summary>
		/// Tests the high byte of a 16-bit code against the same ranges; for example, 0x8140 is
		/// tested as 0x81.
		/// </summary>
		internal bool BigFontWordInRange(UInt16 c) {
			int i;
			byte b = (byte)(c >> 8);
			for (i = 1; i <= nBigFontRanges; i++) {
				if (b >= bigFontRanges[i,1] && b <= bigFontRanges[i,2]) return true;
			}
			return false;
		}

		/// <summary>
		/// Draws the glyph at the origin into a scratch list, then scales and translates each
		/// vertex and the end position. For example, Scale 2 with In (10, 0) and an end of (6, 0)
		/// gives an out position of (22, 0).
		/// </summary>
		private bool GetScaledSymbol(ushort Symb, double InX, double InY,
								 double Scale, bool Vert, bool Backward, bool Underscore,
								 bool Overscore, ArrayList Poly, ref double OutX, ref double OutY) {
			ArrayList localPoly = new ArrayList();
			try {
				bool result = GetSymbol(Symb, 0, 0, Vert, Backward, Underscore, Overscore,
										localPoly, ref OutX, ref OutY);
				int i;
				if (localPoly.Count > 0) {
					for (i = 0; i < localPoly.Count; i++) {
						SHXVertex v = (SHXVertex)localPoly[i];
						v.x = InX + (v.x * Scale);
						v.y = InY + (v.y * Scale);
						Poly.Add(v);
					}
				}
				OutX = (InX + (OutX * Scale));
				OutY = (InY + (OutY * Scale));
				return result;
			} finally {
				// The scratch list is cleared even when GetSymbol throws.
				localPoly.Clear();
			}
		}

		/// <summary>
		/// Reads shape N's definition bytes into its record and sets start to the byte after the
		/// name's NUL, which is where SubSymb begins. A missing file or an out-of-range index
		/// leaves the record unchanged, and there is no resource fallback here.
		/// </summary>
		private void ReadNormSHX(ushort N) {

			if (!File.Exists(name)) return;
			if (N > shapes.Count-1) return;
			int i, k;
			SHXRecord R;
			FileStream fs = File.OpenRead(name);
			BinaryReader br = new BinaryReader(fs);
			R  = ((SHXRecord)shapes[N]);
			br.BaseStream.Position = R.bytesPos;
			byte[] bs = br.ReadBytes(R.defBytes);
			// The bytes are appended to shapeBytes; ProcessSymb sets it to null after each
			// interpretation, so every read begins empty.
			for (k=0; k < R.defBytes; k++) R.shapeBytes += ((char)bs[k]);
			i = 0;
			R.shapeName = "";
			while (i < R.shapeBytes.Length) {
				if (R.shapeBytes[i] == '\0') break;
				R.shapeName += R.shapeBytes[i];
				i++;
			}
			R.start = i+1;
			br.Close();
			fs.Close();
		}

		/// <summary>
		/// Same as ReadNormSHX, but falls back to the embedded default font as Load does, and opens
		/// it again for every glyph read.
		/// </summary>
		private void ReadUnicodeSHX(ushort N) {

			if (N > shapes.Count-1) return;
			int i;
			SHXRecord R;
			Stream fs;
			if (!File.Exists(name)) {
				if (!useDefaultSHXFont) return;
				Assembly assem = Assembly.GetExecutingAssembly();
				fs = assem.GetManifestResourceStream(assem.GetName().Name + ".txt.shx");
			} else {
				fs = File.OpenRead(name);
			}
			BinaryReader br = new BinaryReader(fs);
			R  = ((SHXRecord)shapes[N]);
			br.BaseStream.Position = R.bytesPos;
			byte[] bs = br.ReadBytes(R.defBytes);
			for (int p=0; p < R.defBytes; p++) R.shapeBytes += ((char)bs[p]);
			i = 0;
			R.shapeName = "";
			while (i < R.shapeBytes.Length) {
				if (R.shapeBytes[i] == '\0') break;
				R.shapeName += R.shapeBytes[i];
				i++;
			}
			R.start = i+1;
			br.Close();
			fs.Close();
		}

		/// <summary>
		/// Same as ReadNormSHX, using the data offset that ParseBigSHX took from the index entry.
		/// </summary>
		private void ReadBigSHX(ushort N) {

			if (!File.Exists(name)) return;
			if (N > shapes.Count-1) return;

			int i;

			SHXRecord R;
			FileStream fs = File.OpenRead(name);
			BinaryReader br = new BinaryReader(fs);
			R  = ((SHXRecord)shapes[N]);
			fs.Position = R.bytesPos;
			byte[] bs = br.ReadBytes(R.defBytes);
			for (int k=0; k < R.defBytes; k++) R.shapeBytes += ((char)bs[k]);
			i = 0;
			R.shapeName = "";
			while (i < R.shapeBytes.Length) {
				if (R.shapeBytes[i] == '\0') break;
				R.shapeName += R.shapeBytes[i];
				i++;
			}
			R.start = i+1;
			br.Close();
			fs.Close();
		}

		/// <summary>
		/// Empties the list so that its vertices are dropped; a null list is ignored.
		/// </summary>
		private static void SHXFreePoly(ArrayList Poly) {
			if (Poly == null) return;
			Poly.Clear();
			Poly = null;
		}

		private static double Max(double A, double B) {
			if (A > B) return A;
			return B;
		}

		// the big font's height in heights of the normal font
		private static double BigScale(SHXFont Font, SHXFont BigFont) {
			// A normal font with zero ascent gives 1; otherwise, for example, ascents of 8 and 12
			// give a factor of 1.5.
			if (Font.above == 0) return 1;
			return (double)BigFont.above / Font.above;
		}

		private static double Min(double A, double B) {
			if (A < B) return A;
			return B;
		}
		
		/// <summary>
		/// Returns the record index for shape number N, or -1. Plain fonts index fixedTable,
		/// limited to numbers 1 to 255. Other kinds do a binary search over the first numChars
		/// records, which therefore must be sorted by shapeNumber.
		/// </summary>
		private int FindSymbol(ushort N, bool FixedSize) {

			int i, L, H, T;
			int result = -1;
			if (FixedSize) {
				if (N < 1 || N > 255) return result;
				result = fixedTable[N];
				if (result == 255) result = -1;
			} else {
				L = 0;
				H = numChars - 1;
				// The upper bound moves down when the middle record is greater than or equal to N,
				// and the search stops as soon as the record equals N.
				while (L <= H) {
					i = (L + H) >> 1;
					T = ((SHXRecord)shapes[i]).shapeNumber;
					if (T < N) L = i + 1;
					else {
					   H = i - 1;
					   if (T == N) {
							result = i;
							break;
					   }
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Draws text in a font named directly, with no style or big font. An unknown name is
		/// looked up in each search path in turn, and then falls back to the default font path. A
		/// font that fails to load leaves Poly and every out value untouched.
		/// </summary>
		public static void DrawSHXText(SHXFontList ASHXStyles, string Font, string Text, string WideText,
								bool Vertical, bool Backward, ArrayList Poly, 
								ref int Above, ref int Below, ref double Left, ref double Bottom,
								ref double Right, ref double Top) {
			int FontIndex = 0;
			int m;

			string FFont;
			SHXFont LFont;
			double Width, Height;
			string SearchPathFile;
			bool ExpStyles;

			Width = 0;
			Height = 0;
			SearchPathFile = "";
			ExpStyles = false;
			Find(ASHXStyles.FontNames, Font, ref FontIndex);
			if (FontIndex < 0) {
				for (m=0; m < ASHXStyles.SearchPath.Count; m++) {
					SearchPathFile = SHXFontList.FontFile((string)ASHXStyles.SearchPath[m], Font);
					if (SearchPathFile != "") {
						break;
					}
				}
				if (SearchPathFile == "") SearchPathFile = ASHXStyles.DefaultFontPath;
				FFont = SearchPathFile;
				LFont = new SHXFont(FFont);
				if (!LFont.Load()) {
					LFont = null;
					return;
				}
				// Fonts and FontNames grow together, so an index found in FontNames is valid in
				// Fonts; the name is stored in upper case.
				ASHXStyles.Fonts.Add(LFont);
				ASHXStyles.FontNames.Add(Font.ToUpper());
			} else {
				LFont = ASHXStyles.Fonts[FontIndex] as SHXFont;
			}
			if (LFont == null) return;
		
			SHXFont.ProcText(LFont, null, Text, WideText, Vertical, Backward,
							 ref Width, ref Height, Poly, ref ExpStyles);

			Above = LFont.above;
			Below = LFont.below;
			Left = 0;
			// The box runs from 0 to the pen's final x, and from minus the descent up to the
			// ascent.
			Bottom = -Below;
			Top = Above;
			Right = Width;
		}

		/// <summary>
		/// Case-insensitive linear search; Index is -1 when nothing matches.
		/// </summary>
		private static bool Find(ArrayList AStringList, string S, ref int Index) {
			  bool Result = false;
			  Index = -1;
			  int i = 0;
			  while (i < AStringList.Count) {
					if (((string)AStringList[i]).ToUpper() == S.ToUpper()) {
						  Result = true;
						  Index  = i;
						  break;
					}
					i++;
			  }
			  return Result;
		}

		/// <summary>
		/// A style name matches when, upper-cased and with ".SHX" removed, it equals S upper-cased;
		/// for example, "romans.shx" matches "ROMANS".
		/// </summary>
		private static bool FindStyles(ArrayList AStringList, string S, ref int Index) {
			  bool Result = false;
			  Index = -1;
			  int i = 0;
			  while (i < AStringList.Count) {
					if (((TextStyle)AStringList[i]).name.ToUpper().Replace(".SHX", "") == S.ToUpper()) {
						  Result = true;
						  Index  = i;
						  break;
					}
					i++;
			  }
			  return Result;
		}

		/// <summary>
		/// Appends the vertices of Text, or of WideText when Text is empty, and leaves X/Y at the
		/// final pen position. A glyph that cannot be drawn is replaced by '?' from the plain font.
		/// Big is set when any glyph came from the big font.
		/// </summary>
		public static void ProcText(SHXFont Font, SHXFont BigFont, string Text, string WideText,
							bool Vertical, bool Backward, ref double X, ref double Y, ArrayList Poly, ref bool Big)
		{
			X = 0;

			Y = 0;

			Big = false;

			int     i, L;
			UInt16 c = 0;

			bool   AllSmall = false;

			// When any char falls in the big font's ranges, plain glyphs are scaled by BigScale so
			// their height matches the big glyphs.
			if (BigFont != null) AllSmall = BigFontOnly(Font, BigFont, Text, WideText);

			if (Text != "") {
				L = Text.Length;
				// Splitting into two-byte codes happens only with a big font that lacks the
				// extended record.
				if (BigFont != null && !BigFont.extndBig) { // RTF
					i = 0;
					while (i < L) {
						if (BigFont.BigFontInRange((byte)Text[i])) {
							if (i < L) {
								// The lead char and the next char form one code: lead 0x81 and
								// trail 0x40 give 129·256+64 = 33088 (0x8140).
								c = ((ushort)(256*Text[i]+Text[i+1]));
								i = i + 2;
								Big = true;
								if (!BigFont.GetSymbol(c, X, Y, Vertical, Backward, false,
														false, Poly, ref X, ref Y)) {
									// A missing big glyph is replaced by the plain '?', scaled to
									// the big font's height.
									Font.GetScaledSymbol('?', X, Y, BigScale(Font, BigFont),
														  Vertical, Backward, false, false, Poly,
														  ref X, ref Y);
								}
							}
						}
						else {
							if (AllSmall) {
								if (!Font.GetScaledSymbol(Text[i], X, Y,
														   BigScale(Font, BigFont),
														   Vertical, Backward, false, false, Poly,
														   ref X, ref Y)) {
									Font.GetScaledSymbol('?', X, Y,
														  BigScale(Font, BigFont), Vertical,
														  Backward, false, false, Poly, ref X, ref Y);
								}
							}
							else {
								if (!Font.GetSymbol(Text[i], X, Y, Vertical, Backward, false,
												false, Poly, ref X, ref Y))
								{
									Font.GetSymbol('?', X, Y, Vertical, Backward, false,
												false, Poly, ref X, ref Y);
								}
							}
							i++;
						}
					}
				} else {
					// Without a usable big font, every char is drawn from the plain font at unit
					// scale.
					for (i = 0; i < Text.Length; i++) {
						if (!Font.GetSymbol(Text[i], X, Y, Vertical, Backward, false,
											false, Poly, ref X, ref Y)) {
							Font.GetSymbol('?', X, Y, Vertical, Backward, false, false, Poly,
											ref X, ref Y);
						}
					}
				}
			} else {
				L = WideText.Length;
				if (BigFont != null && !BigFont.extndBig) { // RTF
					i = 0;
					while (i < L) {
						// In wide text each 16-bit char already holds a complete code, so the high
						// byte alone decides which font draws it.
						if (BigFont.BigFontWordInRange(WideText[i])) {
							c = WideText[i];
							i++;
							Big = true;
							if (!BigFont.GetSymbol(c, X, Y, Vertical, Backward, false,
												false, Poly, ref X, ref Y)) {
								Font.GetScaledSymbol('?', X, Y, BigScale(Font, BigFont),
												  Vertical, Backward, false, false, Poly,
												  ref X, ref Y);
							}
						}
						else {
							if (AllSmall) {
								if (!Font.GetScaledSymbol(WideText[i], X, Y,
													 BigScale(Font, BigFont),
													 Vertical, Backward, false, false, Poly,
													 ref X, ref Y)) {
									Font.GetScaledSymbol('?', X, Y, BigScale(Font, BigFont),
													  Vertical, Backward, false, false, Poly,
													  ref X, ref Y);
								}
							}
							else {
								if (!Font.GetSymbol(WideText[i], X, Y, Vertical, Backward,
												 false, false, Poly, ref X, ref Y)) {
									Font.GetSymbol('?', X, Y, Vertical, Backward, false,
												false, Poly, ref X, ref Y);
								}
							}
							i++;
						}
					}
				}
				else {
					for (i = 0; i < WideText.Length; i++) {
						if (!Font.GetSymbol(WideText[i], X, Y, Vertical, Backward, false,
											false, Poly, ref X, ref Y))
						{
							Font.GetSymbol('?', X, Y, Vertical, Backward, false,
											false, Poly, ref X, ref Y);
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws text using a named style's font and optional big font, loading and registering
		/// either of them on first use. A missing style or a failed load leaves Poly and the out
		/// values untouched.
		/// </summary>
		public static void GetSHXText(SHXFontList ASHXStyles, string Style, string Text, string WideText, ArrayList Poly,
							 ref int Above, ref int Below, ref double Left, ref double Bottom,
							 ref double Right, ref double Top) {

			int 	  StyleIndex;
			double Width, Height;
			SHXFont Font, BigFont;
			TextStyle ShxStyle;

			Width = 0;
			Height = 0;

			StyleIndex = -1;
			bool ExpStyles = false;

			if (!FindStyles(ASHXStyles.Styles, Style, ref StyleIndex)) {
				return;
			}

			ShxStyle = (TextStyle)ASHXStyles.Styles[StyleIndex];

			// A slot that holds no SHXFont is replaced by a new font appended to both lists. A
			// font that is present but not yet loaded takes the style's path and is loaded now.
			Font = ASHXStyles.Fonts[ShxStyle.fontIndex] as SHXFont;
			if (Font == null) {
				Font = new SHXFont(ShxStyle.fontPath);
				ASHXStyles.Fonts.Add(Font);
				ASHXStyles.FontNames.Add(ShxStyle.fontPath);
				if (!Font.Load()) return;
			} else if (!Font.loaded) {
				Font.name = ShxStyle.fontPath;
				if (!Font.Load()) return;
			}
			
			// A negative big-font index means the style has no big font.
			if (ShxStyle.bigFontIndex < 0) {
				BigFont = null;
			} else {
				BigFont = ASHXStyles.Fonts[ShxStyle.bigFontIndex] as SHXFont;
				if (BigFont == null) {
					BigFont = new SHXFont(ShxStyle.bigFontPath);
					ASHXStyles.Fonts.Add(BigFont);
					ASHXStyles.FontNames.Add(ShxStyle.bigFontPath);
					if (!BigFont.Load()) return;
				} else if (!BigFont.loaded) {
					BigFont.name = ShxStyle.bigFontPath;
					if (!BigFont.Load()) return;
				}
			}

			// Backwards and upside-down styles both pass the backward flag.
			SHXFont.ProcText(Font, BigFont, Text, WideText, ShxStyle.vertical, ShxStyle.backwards || ShxStyle.upSideDown,
							 ref Width, ref Height, Poly, ref ExpStyles);
			if (!ExpStyles || BigFont == null) {
				Above = Font.above;
				Below = Font.below;
			} else {
				Above = BigFont.above;
				Below = BigFont.below;
			}
			// The box is the same as DrawSHXText's: from 0 to the final pen x, and from minus the
			// descent up to the ascent.
			Left = 0;
			Bottom = -Below;
			Top = Above;
			Right = Width;
		}

		/// <summary>
		/// Measures text in a font named directly, resolving and loading it as DrawSHXText does,
		/// and returns the ProcTextBox extents without drawing.
		/// </summary>
		public static void DrawSHXTextBox(SHXFontList ASHXStyles, string Font, string Text, string WideText,
								bool Vertical, 
								ref int Above, ref int Below, ref double Width, ref double Height, 
								ref double RealLeft, ref double RealBottom, ref double RealRight, ref double RealTop)
 		{

			int FontIndex = 0;
			int m;
			string FFont;
			SHXFont LFont;
			string SearchPathFile;

			SearchPathFile = "";
			Find(ASHXStyles.FontNames, Font, ref FontIndex);
			if (FontIndex < 0)
			{
				for (m=0; m < ASHXStyles.SearchPath.Count; m++) {
					SearchPathFile = SHXFontList.FontFile((string)ASHXStyles.SearchPath[m], Font);
					if (SearchPathFile != "") {
						break;
					}
				}
				if (SearchPathFile == "") SearchPathFile = ASHXStyles.DefaultFontPath;
				FFont = SearchPathFile;
				LFont = new SHXFont(FFont);
				if (!LFont.Load()) {
					LFont = null;
					return;
				}
				ASHXStyles.Fonts.Add(LFont);
				ASHXStyles.FontNames.Add(Font.ToUpper());
			} else {
				LFont = ASHXStyles.Fonts[FontIndex] as SHXFont;
			}

			if (LFont == null) return;

			SHXFont.ProcTextBox(LFont, null, Text, WideText, Vertical,
								ref Above, ref Below, ref Width, ref Height,
								ref RealLeft, ref RealBottom, ref RealRight, ref RealTop);
		}

		/// <summary>
		/// Measures text using a style's fonts, which are resolved and loaded as in GetSHXText.
		/// </summary>
		public static void GetSHXTextBox(SHXFontList ASHXStyles, string Style, string Text, string WideText,
								bool Vertical, 
								ref int Above, ref int Below, ref double Width, ref double Height, 
								ref double RealLeft, ref double RealBottom, ref double RealRight, ref double RealTop)
 		{

			int StyleIndex;
			SHXFont Font, BigFont;
			TextStyle ShxStyle;

			StyleIndex = -1;

			if (!FindStyles(ASHXStyles.Styles, Style, ref StyleIndex)) {
				return;
			}

			ShxStyle = (TextStyle)ASHXStyles.Styles[StyleIndex];

			Font = ASHXStyles.Fonts[ShxStyle.fontIndex] as SHXFont;
			if (Font == null) {
				Font = new SHXFont(ShxStyle.fontPath);
				ASHXStyles.Fonts.Add(Font);
				ASHXStyles.FontNames.Add(ShxStyle.fontPath);
				if (!Font.Load()) return;
			} else if (!Font.loaded) {
				Font.name = ShxStyle.fontPath;
				if (!Font.Load()) return;
			}
			
			if (ShxStyle.bigFontIndex < 0) {
				BigFont = null;
			} else {
				BigFont = ASHXStyles.Fonts[ShxStyle.bigFontIndex] as SHXFont;
				if (BigFont == null) {
					BigFont = new SHXFont(ShxStyle.bigFontPath);
					ASHXStyles.Fonts.Add(BigFont);
					ASHXStyles.FontNames.Add(ShxStyle.bigFontPath);
					if (!BigFont.Load()) return;
				} else if (!BigFont.loaded) {
					BigFont.name = ShxStyle.bigFontPath;
					if (!BigFont.Load()) return;
				}
			}

			SHXFont.ProcTextBox(Font, BigFont, Text, WideText, ShxStyle.vertical,
								ref Above, ref Below, ref Width, ref Height,
								ref RealLeft, ref RealBottom, ref RealRight, ref RealTop);
		}

		/// <summary>
		/// Reports whether the named font is a unicode SHX font. Any exception, or a font that
		/// cannot be found, gives false.
		/// </summary>
		public static bool IsUnicodeSHX(SHXFontList ASHXStyles, string AFontName) {

			bool result = false;
			ArrayList Poly = new ArrayList();
			try {
				int Above = 0;
				int Below = 0;
				double Left = 0;
				double Bottom = 0;
				double Right = 0;
				double Top = 0;
				int	 TempIndex = -1;
				bool bFind = Find(ASHXStyles.FontNames, AFontName, ref TempIndex);
				
				// Drawing "." into a scratch list loads and registers the font as a side effect,
				// so the second lookup can find it.
				if (!bFind) {
					DrawSHXText(ASHXStyles, AFontName, ".", "", false, false, Poly,
							ref Above, ref Below, ref Left, ref Bottom, ref Right, ref Top);
					bFind = Find(ASHXStyles.FontNames, AFontName, ref TempIndex);
				}
				
				if (!bFind) return result;
				SHXFont SFont = ASHXStyles.Fonts[TempIndex] as SHXFont;
				if (SFont == null) return result;
				result = (SFont.kind == SHXKinds.UnicodeSHX);
			} catch {
				return result;
			} finally {
				Poly.Clear();
			}

			return result;
		}

		/// <summary>
		/// Builds the tagged string that ProcTextBox reads: each glyph becomes a '0' or '1' font
		/// flag followed by its code. The splitting into codes follows the same rules as ProcText.
		/// </summary>
		internal static string TextToWidestring(SHXFont Font, SHXFont BigFont, string Text, string WideText) {

			int i, L, symb;
			string SS = "";
			if (Text != "") {
				L = Text.Length;
				if (BigFont != null && !BigFont.extndBig) { // RTF
					i = 0;
					while (i < L) {
						if (BigFont.BigFontInRange((byte)Text[i])) {
							if (i < L) {
								// A big-font lead char joins the next char into one code, tagged
								// '1'.
								symb = (256*Text[i]+Text[i+1]);
								SS += "1" + ((char)symb);
								i = i + 2;
							}
						} else {
							SS += "0" + Text[i];
							i++;
						}
					}
				} else {
					// With no big font, or an extended one, every char is tagged '0' for the plain
					// font.
					i = 0;
					while (i < L) {
						SS += "0" + Text[i];
						i++;
					}
				}
			} else {
				L = WideText.Length;
				if (BigFont != null && !BigFont.extndBig) { // RTF
					i = 0;
					while (i < L) {
						if (BigFont.BigFontWordInRange(WideText[i])) {
							SS += "1" + WideText[i];
							i++;
						} else {
							SS += "0" + WideText[i];
							i++;
						}
					}
				} else {
					i = 0;
					while (i < L) {
						SS += "0" + WideText[i];
						i++;
					}
				}
			}
			return SS;
		}

		/// <summary>
		/// True only when a big font without the extended record is given and at least one char of
		/// Text (or WideText when Text is empty) falls in its ranges.
		/// </summary>
		internal static bool BigFontOnly(SHXFont Font, SHXFont BigFont, string Text, string WideText) {

			if (BigFont == null) return false;
			int i, L;
			if (Text != "") {
				L = Text.Length;
				if (!BigFont.extndBig) {
					for (i = 0; i < L; i++) {
						if (BigFont.BigFontInRange((byte)Text[i])) return true;
					}
				}
			} else {
				L = WideText.Length;
				if (!BigFont.extndBig) {
					for (i = 0; i < L; i++) {
						if (BigFont.BigFontWordInRange(WideText[i])) return true;
					}
				}
			}
			return false;
		}
	}
}
