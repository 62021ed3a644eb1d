namespace CADImport
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using System.Drawing;
    public class CADText : CADCustomVertex
	{
		/// <summary>
		/// The font style of the entity.
		/// Returns a combination of values from the FontStyle enumeration.
		/// </summary>
		public FontStyle TextStyle
		{
			get
			{
				FontStyle Result;
				Result = FontStyle.Regular;
				if(this.bold)
					Result |= FontStyle.Bold;
				if(this.italic)
					Result |= FontStyle.Italic;
				if(this.underline)
					Result |= FontStyle.Underline;
				return Result;
			}
			set
			{
                // Only sets flags: a value without Bold leaves an already set bold flag in place.
                if ((value & FontStyle.Bold) != 0)
					this.bold = true;
				if((value & FontStyle.Italic) != 0)
					this.italic = true;
				if((value & FontStyle.Underline) != 0)
					this.underline = true;
			}
		}
        /// <summary>
        /// The name of the font used to display the text. 
        /// This name can be the base name of a TrueType or PostScript font.
        /// </summary>
		public string FontName 
		{
			get
			{
                return this.GetFontName();
			}
		}
		/// <summary>
		/// True is the text should be drawn backwards.
		/// </summary>
		public bool Backward 
		{
			get
			{
				return this.backward;  
			}
		}
        /// <summary>
        /// Horizontal text alignment. Left if HAlign is 0.
        /// </summary>
        public byte HAlign 
		{
			get
			{
                return this.hAlign; 
			}
			set
			{
				this.hAlign = value;
			}
		}
        /// <summary>
        /// The initial height of the text.
        /// This property describes the size of the text before it is scaled or adjusted by the angle.
        /// If the TrueType version of the entity is set to TT_REFERENCED_INSERT, this property value is not used.
        /// </summary>
        public double Height 
		{
			get
			{
                return this.height; 
			}
			set
			{
				this.height = value;
			}
		}
		/// <summary>
		/// The multiline text entity that will be displayed as an individual CADText entities. If this property is null, no multiline text entity.
		/// </summary>
        public CADMText MText
        {
            get
            {
                return mText;
            }
        }
        /// <summary>
        /// Obliquing angle of the text string in degrees.
        /// </summary>
        public float ObliqueAngle
        {
            get
            {
                return this.obliqueAngle; 
            }
            set
            {
                this.SetOblique(value);
            }
        }
        /// <summary>
        /// The angle, in degrees, of the text. The default angle is 0 degrees.
        /// </summary>
        public float Rotation
		{
			get
			{
				return this.rotation;
			}
			set
			{
				this.rotation = value;
			}
		}
        /// <summary>
        /// Text width factor. If this factor is 0 or 1 text has original width.
        /// </summary>
        public float XScale 
		{
			get
			{
				return this.scale;
			}
		}
        /// <summary>
        /// Point, specifies the insertion point of the start of the text. If the horizontal alignment is left, the vertical alignment is baseline, and the rotation is zero this is left lower corner of text. 
        /// The I property of this object is zero if horizontal alignment isn't "align" or "fit".
        /// </summary>
		public DPoint StartPoint 
		{
			get
			{
				return this.startPoint;
			}
		}
		/// <summary>
		/// CADStyle, specifies the CADStyle of the text that having attributes fonts, width factor and other stuff related to text.
		/// </summary>
		public CADStyle Style 
		{
			get
			{
                return this.style;
			}
			set
			{
                this.SetStyle(value);
			}
		}
        /// <summary>
        /// The text string.    
        /// </summary>
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }
        /// <summary>
        /// If true, text should be displayed upside down.
        /// </summary>
        public bool UpsideDown
        {
            get
            {
                return this.upsideDown;
            }
        }
		/// <summary>
		/// Vertical text alignment. Baseline if Valign is 0.
		/// </summary>
		public byte VAlign 
		{
			get
			{
                return this.vAlign;
			}
			set
			{
				this.vAlign = value;
			}
		}
        /// <summary>
        /// True if we can load this text with Windows API.
        /// </summary>
        internal bool WinFont
		{
			get
			{
				return this.winFont;
			}
		}
		/// <summary>
		/// If the horizontal alignment is center, vertical alignment is middle, and the rotation is zero the point1 is exact center of text. 
		/// The I property of this object is -1 if horizontal alignment isn't "align" or "fit".
		/// </summary>
		public DPoint Point1
		{
			get
			{
				return this.point1;
			}
			set
			{
				this.point1 = value;
			}
		}
		/// <summary>
		/// Specifies the normal direction vector of the text.
		/// </summary>
		public DPoint Extrusion 
		{
			get
			{
				return this.extrusion;
			}
			set
			{
				this.extrusion = value;
			}
		}
		/// <summary>
		/// True, if the mtext object consist this text entity.
		/// </summary>
		public bool InsideMText 
		{
			get
			{
				return this.insideMText;
			}
		}
        /// <summary>
        /// The unicode text that was stored in extended data.
        /// </summary>
        public string UnicodeText 
        {
            get
            { 
                return this.unicodeText;
            }
        }
        /// <summary>
        /// True if the unicode text is stored in extended data.
        /// </summary>
        public bool IsUnicodeText 
        {
            get
            {
                return this.isUnicodeText;
            }
        }
        /// <summary>
        /// Text generation flags.
        /// Bit values:
        /// 2 = Text is backward (mirrored in X)
        /// 4 = Text is upside down (mirrored in Y) 
        /// </summary>
        internal byte Generation 
        {
            get
            {
                return this.GetGeneration();
            }

            set
            {
                this.SetGeneration(value);
            }
        }
        /// <summary>
        /// True if the text is written in compiled shapes font.
        /// </summary>
        public bool IsSHXFont 
        {
            get
            {
                return this.isSHXBox;
            }
        }
        /// <summary>
        /// The thickness is the extent of the entity in the direction of the unit
        /// normal (extrusion).
        /// </summary>
        internal override double Thickness
        {
            get
            {
                return this.thickness;
            }
        }
		/// <summary>
		/// The bounding box of the text.
		/// </summary>
		public override DRect Box
		{
			get
			{
				return this.box;  
			}
    }
    /// <summary>
    /// The text color. Default is ByLayer color.
    /// </summary>
    public override Color Color
        {
            get
        {
            return color;
            }
        set
        {
            color = value;
        }
    }
    /// <summary>
    /// Return entity name for debug purposes.
    /// </summary>
    public override string EntName
        {
            get
            {
                return base.EntName + " " + this.text;
            }
        }
        DPoint vSign = new DPoint();
        /// <summary>
        /// Constructor of CADText
        /// </summary>
        public CADText()
        {
            this.text = "";
            this.sHXFont = "";
            this.sHXText = "";
            this.sHXUnicodeText = "";
            this.unicodeText = "";
            this.insideMText = false;
            this.fontName = "Arial";
            this.color = CADConst.clByLayer;
            // 1 means original width. SetStyle inside an MText replaces it only while it is still
            // 1.
            this.scale = 1;
            // Illegal marks point1 as absent until a second alignment point is read; HasSecond
            // tests this.
            this.point1 = new DPoint(CADConst.Illegal, CADConst.Illegal, 0);
            this.extrusion = new DPoint(0.0, 0.0, 1.0);
            this.isUnicodeText = false;
            matrix = new CADMatrix();
        }

        /// <summary>
        /// Return the name of the font used to display the text.
        /// </summary>
        private string GetFontName()
        {
            // A style's primary font takes precedence over fontName.
            if (style == null)
            {
                return this.fontName;
            }
            return style.PrimaryFont;
        }
        
        /// <summary>
        ///Expand on box. Set startPoint and block box in SHX-coordinates.  This routine is used if the text is drawn using compiled shapes.
        /// </summary>
        /// <param name="AWidth">
        /// box width
        /// </param>
        /// <param name="AHeight">
        /// box height
        /// </param>
        /// <param name="AHeightMax">
        /// max height of text
        /// </param>
        private void ExpandSHX(double AWidth, double AHeight, double AHeightMax)
        {
            this.startPoint= CADConst.cnstFPointZero;			
            DPoint P;
            float  K;
            // hAlign and vAlign both 0 anchor at point; any other combination anchors at point1.
            if ((this.hAlign | this.vAlign) == 0)
            {
                P = this.point;
            }
            else
            {
                P = this.point1;
            }
            
			switch (this.hAlign)
            {
                case 1:
				case 4:
				{
					this.startPoint.X = (-AWidth * this.scale) / 2;
					break;
				}
                case 2:
                {
                    if (AWidth > 0)
                    {
                        this.startPoint.X = -AWidth * this.scale;
					}
					break;
				}
			}
            DPoint R;
            if (AWidth > 0)
            {
                if ((this.hAlign == 3) || (this.hAlign == 5))
                {
                    P = this.point;
                    R = new DPoint(this.point1.X - this.point.X, this.point1.Y - this.point.Y, this.point1.Z - this.point.Z);
                    // Scale factor for hAlign 3 and 5: the XY distance from point to point1
                    // divided by the measured width. point (0,0), point1 (6,8) and width 5 give K
                    // = 2.
                    K = (float)(Math.Sqrt(CADConst.Sqr(R.X) + CADConst.Sqr(R.Y)) / AWidth);
                    // hAlign 3 grows the height along with the width; hAlign 5 keeps the height
                    // and only stretches horizontally.
                    if (this.hAlign == 3)
                    {
                        this.height = this.height * K;
                        AHeight = AHeight * K;
                    }
                    this.scale = this.scale * K;
                    // With vAlign 0, hAlign 5 takes its rotation from the direction point to
                    // point1. A purely vertical direction gives 90 or 270, and a purely horizontal
                    // one leaves 0.
                    if ((this.hAlign == 5) && (this.vAlign == 0))
                    {
                        this.rotation = 0;
                        if ((R.X != 0) && (R.Y != 0))
                        {
                            this.rotation = (float)CADConst.Degree(Math.Atan2(R.Y, R.X));
                        }
                        else if ((R.X == 0) && (R.Y != 0))
                        {
                            this.rotation = 90 + 180 * Convert.ToInt32(Math.Sign(R.Y) == -1);
                        }
                        this.scale = K;
                    }
                    this.ApplyRotation();
                }
            }
			// Vertical offsets from the anchor: vAlign 1 moves a third of the height up, 2 half
			// the height down, 3 and 4 a full height down.
			switch(this.vAlign)
			{
				case 0:
				{
					this.startPoint.Y = 0;
					break;
				}
                case 1:
                {
                    this.startPoint.Y = AHeight / 3;
                    break;
                }
                case 2:
                {
                    this.startPoint.Y = -AHeight / 2;
                    break;
                }
                case 3:
                case 4:
                {
                    this.startPoint.Y = -AHeight;
                    break;
                }
			}
            // hAlign 4 overrides the vertical case above and centers on the full glyph height
            // rather than the nominal text height.
            if (this.hAlign == 4)
            {
                this.startPoint.Y = -AHeightMax / 2;
            }
			// Offsets are computed in text space, then rotated with the text and moved to the
			// anchor; Z comes from the anchor only.
			this.startPoint = CADConst.RotateFPoint(this.startPoint,this.rotation);
            this.startPoint = new DPoint(this.startPoint.X + P.X, this.startPoint.Y + P.Y, P.Z);
            if(CADConst.Extruded(this.extrusion))
			{
				CADConst.DoExtrusion(ref this.startPoint,this.extrusion);
			}
		}
		/// <summary>
		/// Line weight.
		/// </summary>
		public override int LWeight
		{
			get
			{
				return (int)(this.thickness * 100);
			}
			set
			{
				// Thickness is taken from the line weight only while it is still 0. A weight of 35
				// gives 0.35, and the getter returns 35 again.
				if(this.thickness == 0)
				{
					this.thickness = value / 100f;
				}
			}
		}
        /// <summary>
        /// Set the style of the text and initialize italic, underline, bold and angle parameters. If the AStyle equal null, nothing is done.
        /// </summary>
        public void SetStyle(CADStyle AStyle)
		{
			if(AStyle == null)
			{
				return;
			}
            this.SetOnlyStyle(AStyle);
            if (!this.insideMText)
            {
                // Outside an MText the style's generation flags are added to the entity's own. The
                // style can turn backward and upside-down on but never off.
                this.textGenFlags = (byte)(this.style.TextGenFlags | this.textGenFlags);
                if (!this.upsideDown)
                {
                    this.upsideDown = !((this.textGenFlags & 4) == 0);
                }
                if (!this.backward)
                {
                    this.backward = !((this.textGenFlags & 2) == 0);
                }
            }
            else
            {
                // Inside an MText the style supplies the oblique angle and width factor only where
                // the entity still has the defaults 0 and 1.
                if (this.obliqueAngle == 0)
                {
                    this.obliqueAngle = this.style.ObliqueAngle;
                }
                if (this.scale == 1)
                {
					this.scale = this.style.WidthFactor;
				}
			}
		}
		/// <summary>
        /// Set obliqueing angle properties.
		/// </summary>
		/// <param name="Value">New obliqueing angle.</param>
		public void SetOblique(float Value)
		{
           
            this.obliqueAngle = Value;
			// Angles under 10 degrees either way count as upright: 15 or -15 set italic, and 5
			// clears it.
			if(Math.Abs(Value) < 10)
			{
				this.italic = false;
			}
			else
			{
				this.italic = true;
			}
		}
        /// <summary>
        /// Invokes the procedure for the text, or for its multiline text entity if there is one.
        /// </summary>
        internal override void Invoke(CADConverter AConverter, CADEntityProc Proc)
        {
            if(!this.IsInvoke(AConverter))
            {
                return;
            }
            if (this.mText == null)
            {

                Proc.Invoke(this);
            }
            else
            {
                this.mText.Invoke(AConverter, Proc);
            }
        }
		/// <summary>
		/// Apply rotatation to the text.
		/// </summary>
		private void ApplyRotation()
		{
			// Mirroring in both X and Y equals a half turn, so such text is rotated by 180
			// degrees: 30 becomes 210 and 200 becomes 20. SHX boxes apply the mirror signs
			// themselves and are left unchanged.
			if((!this.isSHXBox) && (this.backward) && (this.upsideDown))
			{
                if (this.rotation > 180)
                {
                    this.rotation -= 180;
				}
				else
				{
                    this.rotation += 180;
				}
			}
		}
		/// <summary>
		/// Parse the text for unicode escape sequences and save the decoded string into the unicodeText field.
		/// </summary>
		private void ParseUnicode()
		{
			isUnicodeText = false;
			int i,j,k,delta,L,codeAbscent,code,loc,number;
			string Str2;
			
			// Text must not be null. unicodeText is appended to, not reset, so it holds a single
			// decoded copy only when it starts empty.
			string Str=Text;
			bool flag=false;
			while(true)
			{	
				number = Str.IndexOf("\\U+");
				j = Str.IndexOf("\\M+");
				k = Str.IndexOf("%%");
				delta = 0;
				// Picks whichever of "%%", "\U+" and "\M+" occurs first; the others are found
				// again on the next pass over the shortened string.
				if ( k > -1 && ( k < number && number > -1 || number == -1 )
					&& ( k < j && j > -1 || j == -1 ))
				{
					number = k;
				}
				else if ( !(number == -1 && j == -1) )
				{
					delta = 5;
					if ( j > -1 && ( j < number && number > -1 || number == -1 ))
					{
						number = j;
						delta = 6;
					}
				}
				// A sequence is decoded only when all its characters are present: "\U+" needs
				// number+6 inside the string, "\M+" number+7, and "%%" at least one character
				// after it. When nothing more matches, the remaining tail is appended only if
				// something was already decoded, so a string without sequences leaves unicodeText
				// untouched and isUnicodeText false.
				if (number == -1 || number >= (Str.Length - (1 + delta)))
				{
					if(number == -1  && flag == true)
					{
						unicodeText += Str;
					}
					
					break;
				}
				if( delta > 0 )
				{
					// Combines two hex pairs into one UTF-16 unit: the pair two characters before
					// the offset is the high byte, the pair at the offset the low byte. For
					// "\U+0041" (delta 5) it reads "00" at number+3 and "41" at number+5, giving
					// 0x0041, 'A'. "\M+" carries one extra character before the digits, hence
					// delta 6.
					Str2 = Convert.ToChar((CADConst.StringHexToIntDef(Str.Substring(number + delta - 2,2)) << 8 ) | CADConst.StringHexToIntDef(Str.Substring(number + delta,2))).ToString();
					codeAbscent = delta;
				}
				else
				{
					L = Str.Length - number - 2;
					if ( L < 3 )
					{
						
						Str2 = Str.Substring(number + 2,L);
					}
					else
					{
						
						Str2 = Str.Substring(number + 2,3);
					}
					
					// Keeps only the leading decimal digits after "%%". Only exactly three digits
					// give a character code, so "%%065" becomes 'A'. One or two digits become '?'
					// and are consumed, so "%%12x" becomes "?x".
					for( i = 0,L = Str2.Length; i< L; i++ )
					{
						if ( Str2[i] < 48 || Str2[i] > 57 )
						{
							Str2 = Str2.Substring(0,i);
							break;
						}
					}
					
					if(Str2.Length == 3)
					{
						code = CADConst.StrToIntDef(Str2,Convert.ToInt32('?'));
					}
					else
					{
						code = Convert.ToInt32('?');
					}						
					codeAbscent = code > 0 ? Str2.Length : 0;
					// No digits follow, as in "%%d": the two percent signs are dropped and
					// scanning resumes right after them, keeping the following text as is.
					if (codeAbscent == 0)
					{
						unicodeText += Str.Substring(0,number);
						loc = number + 2;
						Str = Str.Substring(loc,Str.Length - loc);
						flag = true;
						continue;
					}
					Str2 = Convert.ToChar(code).ToString();
				}
				unicodeText += Str.Substring(0,number) + Str2;
				// Skips the markers plus the consumed code: 7 characters for "\U+XXXX", 8 for the
				// "\M+" form, and 2 plus the digit count for "%%".
				loc = number + 2 + codeAbscent;
				Str = Str.Substring(loc,Str.Length - loc);
				flag = true;
			}

			isUnicodeText = flag;
		}
		/// <summary>
		/// Extract the contour of the text from the font(shx) that is compiled form of shapes.
		/// </summary>
		/// <param name="AStr">Text in single byte ASCII form.</param>
		/// <param name="AWStr">Text in double byte Unicode form.</param>
		/// <param name="AConverter">CADConverter</param>
		/// <param name="vList">List, where the contour is presented in the form of sublists of points.</param>
		/// <param name="vAbove">Height of lowering part relative to baseline of the text.</param>
		/// <param name="vBelow">Height of upper part relative to baseline of the text.</param>
		/// <param name="vLeft">Left point of the text.</param>
		/// <param name="vBottom">Bottom point of the text.</param>
		/// <param name="vRight">Top right point of the text.</param>
		/// <param name="vTop">Top point of the text.</param>
		private void GetSHXLines(string AStr, string AWStr, CADConverter AConverter, ArrayList vList, ref int vAbove, ref int vBelow, ref double vLeft, ref double vBottom, ref double vRight, ref double vTop)
		{
			// Overwrites the font name whenever the global default is on, so the box call that
			// follows uses the same font.
			if(SHXFont.useDefaultSHXFont)
			{
				this.sHXFont = "txt.shx";
			}
			if(this.sHXFont != "")
			{
				SHXFont.DrawSHXText(AConverter.sHXFonts, this.sHXFont,AStr,AWStr,false,this.backward,vList,ref vAbove, ref vBelow, ref vLeft, ref vBottom, ref vRight, ref vTop);
			}
			else
			{
                // An empty SHX font name falls back to lookup by style name, which needs style to
                // be set.
                SHXFont.GetSHXText(AConverter.sHXFonts, this.style.Name, AStr, AWStr, vList, ref vAbove, ref vBelow, ref vLeft, ref vBottom, ref vRight, ref vTop);
			}
		}
		/// <summary>
		/// Extract the contour of the text from the font(shx) that is compiled form of shapes.
		/// </summary>
		/// <param name="AStr">Text in single byte ASCII form.</param>
		/// <param name="AWStr">Text in double byte Unicode form.</param>
		/// <param name="AConverter">CADConverter</param>
		/// <param name="vList">List, where the contour is presented in the form of sublists of points.</param>
		/// <param name="vAbove">Height of lowering part relative to baseline of the text.</param>
		/// <param name="vBelow">Height of upper part relative to baseline of the text.</param>
		/// <param name="vWidth">Width of the text.</param>
		/// <param name="vHeight">Height of the text.</param>
		/// <param name="vLeft">Left point of the text.</param>
		/// <param name="vBottom">Bottom point of the text.</param>
		/// <param name="vRight">Top right point of the text.</param>
		/// <param name="vTop">Top point of the text.</param>
		private void GetSHXBox(string AStr,string AWStr,CADConverter AConverter,ArrayList vList,ref int vAbove,ref int vBelow,ref double vWidth,ref double vHeight,ref double vLeft,ref double vBottom,ref double vRight,ref double vTop)
		{
			if(SHXFont.useDefaultSHXFont)
			{
				this.sHXFont = "txt.shx";
			}
			if(this.sHXFont != "")
			{			
				SHXFont.DrawSHXTextBox(AConverter.sHXFonts, this.sHXFont,AStr,AWStr,false,ref vAbove,ref vBelow,ref vWidth,ref vHeight,ref vLeft,ref vBottom,ref vRight,ref vTop);
			}
			else
			{
                SHXFont.GetSHXTextBox(AConverter.sHXFonts, this.style.Name, AStr, AWStr, false, ref vAbove, ref vBelow, ref vWidth, ref vHeight, ref vLeft, ref vBottom, ref vRight, ref vTop);
			}
		}
/// <summary>
/// Visibility of the entity; it is also applied to the multiline text entity, if there is one.
/// </summary>
		public override bool Visibility 
		{
			get
			{
				return base.Visibility;
			}
			set
			{
				base.Visibility = value;
				// The MText copy follows the visibility of this entity.
				if(this.MText != null)
				{
					this.MText.Visibility = value;
				}
			}
		}
		public override void Loaded(CADConverter AConverter)
        {
            this.text = CADConst.SetTextStr(this.text);
           
            if (this.style == null)
            {
                // A text without a style gets the standard text style, so later steps that read
                // style have one whenever the converter provides it.
                SetStyle(AConverter.StyleByName(CADConst.sTextStyleStandardName));
                
            }
            string AConvertText;
            AConverter.ScanOEM(this.text);
            // Text containing "\U+2205", "\L" or "\O" is delegated to a CADMText built from this
            // entity's properties. The rest of Loaded is skipped and the box is taken from the
            // MText; Invoke then passes the MText to the procedure instead of this text.
            if ((this.text.IndexOf("\\U+2205") != -1) || (this.text.IndexOf("\\L") != -1) || (this.text.IndexOf("\\O") != -1))
            {
                this.ApplyRotation();
                this.mText = new CADMText();
                AConverter.OnCreate(this.mText);
                this.mText.Style = this.style;
                this.mText.scale = new DPoint(this.scale,1,1);
                // Extrudes this entity's own point in place before copying it, so after this
                // branch point holds the extruded position.
                CADExtrusion.DoExtrusion(ref this.point, this.extrusion);
                this.mText.point = this.point;
                this.mText.extrusion = this.extrusion;
                this.mText.SetAngle(this.rotation);
                this.mText.Color = color;
                this.mText.Height = this.height;
                this.mText.Align = 10;
                this.mText.Text = this.text;
                this.mText.Layer = this.Layer;
                this.mText.PaperSpace = this.PaperSpace;
                this.mText.Thickness = this.thickness;
                // Must run after every property above is copied, since the MText computes its box
                // from them.
                this.mText.Loaded(AConverter);
                this.box = this.mText.box;
                return;
            }
            ParseUnicode();
            // In import mode the decoded string replaces text and unicodeText is emptied, so later
            // steps see no separate Unicode copy.
            if ((AConverter.ImportMode == ImportMode.Import) && (unicodeText != ""))
            {
                this.text = this.unicodeText;
                this.unicodeText = "";
            }
            // point1 still holds the Illegal values set by the constructor, so there is no second
            // alignment point. Alignment falls back to 0/0, which anchors at point directly.
            if (!this.HasSecond())
            {
                this.hAlign = 0;
                this.vAlign = 0;
            }
            this.Converter = AConverter;
            if(this.Layer == null)
            {
                this.Layer = AConverter.LayerByName("0");
            }

			this.box = CADConst.BadRect();
			// The box is set to BadRect before this return. Empty text yields no glyphs and an
			// invalid box, and so does whitespace-only text outside an MText.
			if(((this.text == "") && (this.unicodeText == "")) || ((!this.insideMText) && (this.text.Trim() == "") && (this.unicodeText.Trim() == "")))             
                return;

            AConvertText = "";
			string Str="";
            string UnicodeStr = "";
			double vLeft=0, vBottom=0, vRight=0, vTop=0;
            int vAbove = 0, vBelow = 0;
            ArrayList vList;

			Str = this.Text;
            UnicodeStr = this.sHXFont;
            vRight = 0;
			vLeft = 0;
			vTop = 0;
			vBottom = 0;

            if(UnicodeStr == "")
            {
                UnicodeStr = this.style.PrimaryFont;
            }
            this.sHXText = Str;
            if(SHXFont.IsUnicodeSHX(AConverter.sHXFonts,UnicodeStr))
            {
                AConvertText = "";
                if ((Str == Convert.ToChar(198).ToString()) && (this.fontName == "Symbol"))
                {
                    AConvertText = Convert.ToChar(0x2205).ToString();
                }
                else
                {
                    AConvertText = this.unicodeText;
                }
                if (AConvertText == "")
                {
                    if (AConverter.CodePage != 0)
                    {
                        if (AConvertText == "")
                            AConvertText = Str;
                    }
                    else
                    {
                        AConvertText = Str;
                    }
                }
            }

            // A single character 198 in the Symbol font is replaced by U+2205.
            if ((Str == Convert.ToChar(198).ToString()) && (this.fontName == "Symbol"))
            {
                this.text = Convert.ToChar(0x2205).ToString();
            }
            else
            {
                AConvertText = this.unicodeText;
            }
            // A non-empty Unicode string makes the SHX routines draw from sHXUnicodeText and
            // clears the single-byte text.
            if (AConvertText != "")
            {
                this.sHXText = "";
                this.sHXUnicodeText = AConvertText;
            }

            vList = new ArrayList();
			try
			{
			GetSHXLines(this.sHXText,this.sHXUnicodeText,AConverter,vList, ref vAbove, ref vBelow, ref vLeft, ref vBottom, ref vRight, ref vTop);
			if(vList.Count != 0)
			{
				double vWidth=0, vHeight=0;
				this.GetSHXBox(this.sHXText,this.sHXUnicodeText,AConverter,vList, ref vAbove, ref vBelow, ref vWidth, ref vHeight, ref vLeft, ref vBottom, ref vRight, ref vTop);
				
				double Delta, tY;
				{
					this.isSHXBox = true;
					int vSignX,vSignY;
					vSignX = 1;
					vSignY = 1;
					if(this.backward)
					{
						vSignX = -1;
					}
					
					if(this.upsideDown)
					{
						vSignY = -1;
					}
					// Converts font units to drawing units: height 2.5 with vAbove 10 gives 0.25
					// per unit. vAbove 0 gives an infinite or NaN factor, since double division
					// does not throw.
					Delta = this.height / vAbove;
					this.sHXMatrix = new CADMatrix();
					this.sHXMatrix.IdentityMat();
					if(this.obliqueAngle != 0)
					{
						try
						{
							// Shear term for the oblique angle. Mirroring in X or Y flips its
							// sign, and it is divided by scale because the width scale is
							// multiplied in after it. 15 degrees with scale 1 gives about 0.268.
							this.sHXMatrix.data[1,0] = Math.Tan(CADConst.Radian(this.obliqueAngle) * vSignX * vSignY) / this.scale;
						}
						catch(Exception)
						{
							this.sHXMatrix.IdentityMat();
						}
					}
					
					this.box = new DRect();
					box.left = vLeft * Delta * vSignX;
					box.right = box.left + vWidth * Delta * vSignX;
					box.bottom = vBottom * Delta;
					// A negative width from mirrored text would leave left greater than right;
					// swapping keeps the box ordered.
					if(vWidth < 0)
					{
						CADConst.SwapDouble(ref this.box.left,ref this.box.right);
					}
					
					// Upside-down text extends below the base, so top lies below bottom. tY is the
					// overall glyph height passed on for hAlign 4.
					if(this.upsideDown)
					{
						this.box.top = (vBottom - vHeight) * Delta;
						tY = (2 * vBottom - vHeight) * Delta;
					}
					else
					{
						this.box.top = vHeight * Delta;
						tY = (vHeight + vBottom) * Delta;
					}
					
					
					// Must run before the matrix products below, because it fixes startPoint and
					// may change scale, height and rotation for hAlign 3 and 5.
					this.ExpandSHX(vWidth * Delta * vSignX, vSignY * this.height, tY);

					// Order matters: shear, then width scale, then rotation with extrusion, then
					// translation to startPoint. The box is then carried through the whole chain.
					this.sHXMatrix = CADMatrix.MatXMat(this.sHXMatrix, CADMatrix.StdMat(new DPoint(this.scale, 1, 1), new DPoint(0, 0, 0)));
					this.sHXMatrix = CADMatrix.MatXMat(this.sHXMatrix,CADMatrix.MatFromExtr(this.extrusion,this.rotation));
                    this.sHXMatrix = CADMatrix.MatXMat(this.sHXMatrix, CADMatrix.StdMat(new DPoint(1,1,1), new DPoint(this.startPoint.X, this.startPoint.Y, this.startPoint.Z)));
                    CADConst.TransRectCorners(ref this.box, this.sHXMatrix);
				}
			}
			}
			catch(Exception)
			{
				// Any failure while building SHX geometry switches the global font settings to
				// TrueType for every later text, not just this one.
				CADConst.UseSHXFonts = false;
				CADConst.UseTTFFonts = true;
				CADConst.UseMultyTTFFonts = true;
			}	
			finally
			{
				// Runs on success and on failure; vList is only used to learn whether the font
				// produced any glyph contours.
				vList.Clear();
        }
        }

        public void ExpR(double X, double Y, CADMatrix AMatrix, ref DRect R)
        {
            DPoint P = new DPoint(X, Y, 0);
            P = AMatrix.PtXMat(P);
            CADConst.ExpandDRect(ref R, P);
        }

        /// <summary>
        /// Builds the axis-aligned bound of the transformed corners, starting from BadRect.
        /// </summary>
        private void TransRectCorners2D(ref DRect ARect, CADMatrix AMatrix)
        {
            DRect R;
            R = CADConst.BadRect();
            ExpR(ARect.left, ARect.top, AMatrix, ref R);
            ExpR(ARect.left, ARect.top, AMatrix, ref R);
            ExpR(ARect.left, ARect.bottom, AMatrix, ref R);
            ExpR(ARect.left, ARect.bottom, AMatrix, ref R);
            ExpR(ARect.right, ARect.top, AMatrix, ref R);
            ExpR(ARect.right, ARect.top, AMatrix, ref R);
            ExpR(ARect.right, ARect.bottom, AMatrix, ref R);
            ExpR(ARect.right, ARect.bottom, AMatrix, ref R);
            ARect = R;
        }

        private void ExpandTTF(double AWidth, double AHeight, double AHeightMax, DPoint ASign)
        {
            this.startPoint = CADConst.cnstFPointZero;          
            DPoint P;
            double K;
            if ((this.hAlign | this.vAlign) == 0)
            {
                P = this.point;
            }
            else
            {
                P = this.point1;
            }
            switch (this.hAlign)
            {
                case 1:
				case 4:
				{
					this.startPoint.X = ASign.Z * (AWidth * this.scale) / 2;
					break;
				}
                case 2:
                {
				    // Right alignment skips the offset only for a negative width combined with a
				    // positive X sign.
				    if (!((AWidth < 0) && (ASign.X > 0)))
                    {
                        this.startPoint.X = ASign.Z * AWidth * this.scale;
					}
					break;
				}
			}
            DPoint R;
            if (AWidth > 0)
            {
                if ((this.hAlign == 3) || (this.hAlign == 5))
                {
                    P = this.Point;
                    R = new DPoint(this.point1.X - this.point.X, this.point1.Y - this.point.Y, this.point1.Z - this.point.Z);
                    // Same hAlign 3 and 5 scaling as in ExpandSHX; point (0,0), point1 (6,8) and
                    // width 5 give K = 2.
                    K = (Math.Sqrt(CADConst.Sqr(R.X) + CADConst.Sqr(R.Y)) / AWidth);
                    if (this.hAlign == 3)
                    {
                        this.height = this.height * K;
                        AHeight = AHeight * K;
                    }
                    this.scale = (float)(this.scale * K);
                    if ((this.hAlign == 5) &&(this.vAlign == 0))
                    {
                        this.rotation = 0;
                        if ((R.X != 0) && (R.Y != 0))
                        {
                            this.rotation = (float)CADConst.Degree(Math.Atan2(R.Y, R.X));
                        }
                        else if ((R.X == 0) && (R.Y != 0))
                        {
                            this.rotation = 90f + 180f * Convert.ToSingle(this.Sign(R.Y) == -1);
                        }
                        this.scale = (float) K;
                    }
                    this.ApplyRotation();
                }
            }
			switch(this.vAlign)
			{
				case 0:
				{
					this.startPoint.Y = 0;
					break;
				}
                case 1:
                {
                    this.startPoint.Y = AHeight / 3;
                    break;
                }
                case 2:
                {
                    this.startPoint.Y = -AHeight / 2;
				    break;
				}
				case 3 :
				case 4 :
				{
					this.startPoint.Y = -AHeight;
					break;
				}
			}
			if (this.hAlign == 4)
			{
				// hAlign 4 centers vertically on half of tthHeight.
				this.startPoint.Y = -this.tthHeight / 2;
			}
			this.startPoint = CADConst.RotateFPoint(this.startPoint, this.rotation);
            this.startPoint = new DPoint(this.startPoint.X + P.X, this.startPoint.Y + P.Y, P.Z);
            if(CADConst.Extruded(this.extrusion))
			{
				CADConst.DoExtrusion(ref this.startPoint,this.extrusion);
			}
		}
		/// <summary>
		/// Returns the sign of the value.
		/// </summary>
		/// <param name="AValue">value to be checked</param>
		/// <returns>sign</returns>
        private int Sign(double AValue)
        {
            if (AValue < 0)
            {
                return -1;
            }
            if (AValue > 0)
            {
                return 1;
            }
            return 0;
        }

        private void InitializeParams()
        {
            if (this.upsideDown)
            {
                this.vSign.Y = -1;
            }
            else
            {
                this.vSign.Y = 1;
            }
            if (this.backward)
            {
                this.vSign.X = -1;
                // Z always holds the opposite sign of X. ExpandTTF multiplies horizontal offsets
                // by it, so centered and right-aligned text shifts left of the anchor unless it is
                // drawn backward.
                this.vSign.Z = 1;
            }
            else
            {
                this.vSign.X = 1;
                this.vSign.Z = -1;
            }
            if (this.upsideDown)
            {
				// Same overall height as tY in Loaded, taken here from the box.
				this.vMaxHeight = 2 * this.box.bottom - this.box.top;
			}
			else
			{
				this.vMaxHeight = this.box.bottom + this.box.top;
            }
			this.isSHXBox = true;
            this.matrix = new CADMatrix();
            this.matrix.IdentityMat();
            // Without a crossover matrix Y is flipped. Converter must already be assigned, as
            // Loaded does.
            if (!this.Converter.IsCrossoverMatrix)
            {
                this.matrix = CADMatrix.StdMat(new DPoint(1, -1, 1), CADConst.cnstFPointZero);
            }
            if (this.obliqueAngle != 0)
            {
                try
                {
                    // Unlike the SHX matrix, this shear does not include the mirroring signs.
                    this.matrix.data[1, 0] = Math.Tan(CADConst.Radian(this.obliqueAngle)) / this.scale;
                }
                catch
                {
                    this.matrix.IdentityMat();
                }
            }
        }

        private void Expand(float W, float H)
        {
            DPoint Base;

            Base = new DPoint();
            DPoint S = this.box.TopLeft;
            this.GetBase(ref W, ref H, ref Base, ref S);
            this.box.TopLeft = S;
            this.box.right = this.box.left + W;
            // Y grows upward, so bottom lies one height below the top-left corner.
            this.box.bottom = this.box.top - H;
            this.startPoint = CADConst.RotateFPoint(this.box.TopLeft, this.rotation);
            CADConst.RotateDRect(ref this.box, this.rotation);
            CADConst.OffsetDRect( ref this.box, Base.X, Base.Y, 0);
            this.startPoint.X = this.startPoint.X + Base.X;
            this.startPoint.Y = this.startPoint.Y + Base.Y;
            this.startPoint.Z = this.startPoint.Z + Base.Z;
            if (CADConst.Extruded(this.extrusion))
            {
                // Only the top-left corner and startPoint are extruded; the other box edges stay
                // in the text plane.
                DPoint E = this.box.TopLeft;
                CADExtrusion.DoExtrusion(ref E, this.extrusion);
                this.box.TopLeft = E;
                CADExtrusion.DoExtrusion(ref this.startPoint, this.extrusion);
            }
        }

        internal void GetBase(ref float AWidth, ref float AHeight, ref DPoint Base, ref DPoint Start)
        {
            double K = 0;
            if ((this.hAlign | this.vAlign) == 0)
            {
                Base = this.point;
            }
            else
            {
                Base = this.point1;
            }
            switch (this.hAlign)
            {
                case 1:
                case 4:
                {
                    Start.X = -AWidth / 2;
                    break;
                }
                case 2:
                {
                    Start.X = -AWidth;
                    break;
                }
            }
            DPoint R;
            if (AWidth > 0)
            {
                if ((this.hAlign == 3) || (this.hAlign == 5))
                {
                    Base = this.point;
                    R = new DPoint(this.point1.X - this.point.X, this.point1.Y - this.point.Y, this.point1.Z - this.point.Z);
                    K = Math.Sqrt(CADConst.Sqr(R.X) + CADConst.Sqr(R.Y)) / AWidth;
                    this.scale = (float)(this.scale * K);
                    if (this.hAlign == 3)
                    {
                        this.height = this.height * K;
                        AHeight = (float)(AHeight * K);
                    }
                    if ((this.hAlign == 5) && (this.vAlign == 0))
                    {
                        this.rotation = 0;
                        if ((R.X != 0) && (R.Y != 0))
                        {
                            this.rotation = (float)CADConst.Degree(Math.Atan2(R.Y, R.X));
                        }
                        this.scale = (float)K;
                    }
                    this.ApplyRotation();
                }
            }
            switch (this.vAlign)
            {
                case 0:
                {
                    // Start is the top-left corner relative to the anchor. For vAlign 0 the top
                    // sits 0.8 of the height above it, leaving 0.2 below, so H 10 gives top 8 and
                    // bottom -2. vAlign 3 leaves Start.Y unchanged.
                    Start.Y = AHeight * 0.8f;
                    break;
                }
                case 1:
                {
                    Start.Y = AHeight;
                    break;
                }
                case 2:
                {
                    Start.Y = AHeight / 2;
                    break;
                }
            }
            if (this.hAlign == 4)
            {
                Start.Y = AHeight / 2;
            }
        }

        private bool HasSecond()
        {
            // Illegal in X or Y, as set by the constructor, means no second point.
            return !((this.point1.X == CADConst.Illegal) || (this.point1.Y == CADConst.Illegal));
        }
        

		private void SetOnlyStyle(CADStyle AStyle)
		{
            this.style = AStyle;
            this.fontName = this.style.FontName;
            // Drops everything from the first dot, so "romans.shx" gives "romans".
            int Point = this.style.FontName.IndexOf(".");
            if (Point!=-1)
			{
                this.fontName = this.style.FontName.Substring(0, Point);
			}

		}

        private void SetGeneration(byte Value)
        {
            this.backward = (Value & 2) > 0;
            this.upsideDown = (Value & 4) > 0;
        }

        private byte GetGeneration()
        {
            // backward and upside down together give 6. SetGeneration ignores all other bits.
            return (byte)(2 * Convert.ToByte(this.backward) + 4 * Convert.ToByte(this.upsideDown));
        }

		internal string fontName;
		internal bool backward;
		internal DRect box;
		private byte hAlign;
		internal double height;
        private CADMText mText = null;
        internal float obliqueAngle;
		internal float rotation;
		internal float scale;
		internal DPoint startPoint;
        internal CADStyle style;
		private string text;
		internal bool upsideDown;
		internal byte vAlign;
        internal bool winFont;
		internal bool italic;
		internal bool bold;
		internal bool underline;
		internal bool overline;
		internal DPoint point1;
        private DPoint extrusion;
		internal bool insideMText;
		private byte textGenFlags;
		internal float thickness;
        internal TextParse textParse;
        private Color color;
		internal string unicodeText;
		internal bool isUnicodeText;
		internal bool isSHXBox;
		internal string sHXFont;
		internal string sHXText;
        internal string sHXUnicodeText;
        internal CADMatrix sHXMatrix;
        internal CADMatrix matrix;
        internal float tthHeight;
        private double vMaxHeight;
    }
}
