/*
 * Table records for dimension styles, text styles and layers, each a named pen item.
 * CADDimensionStyle carries default sizes and can copy another style. CADStyle, when loaded,
 * corrects a near-zero width factor, registers itself with the converter's font table, and derives
 * a font name from its primary font file. CADLayer keeps visibility, plotting and line-type
 * settings and maps Frozen onto bit 0 of its flags.
 */
namespace CADImport
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class CADDimensionStyle : CADPenTableItem
    {
        internal double arrowSize;
        internal double extLineExt;
        internal double extLineOffset;
        internal double textOffset;
        internal double textHeight;
        internal double sizeCenterMark;

        /// <summary>
        /// Starts with the standard style name and fixed default sizes.
        /// </summary>
        public CADDimensionStyle()
        {
            this.name = CADConst.sTextStyleStandardName;
            this.arrowSize = 0.18;
            this.extLineOffset = 0.0625;
            this.extLineExt = 0.18;
            this.textHeight = 0.18;
            this.textOffset = 0.0625;
            this.sizeCenterMark = 0.18;
        }

        /// <summary>
        /// Copies the name and all six sizes from ADimStyle and returns true; a null argument
        /// leaves this style unchanged and returns false.
        /// </summary>
        public bool Assign(CADDimensionStyle ADimStyle)
        {
            bool flag = ADimStyle != null;
            if (flag)
            {
                this.name = ADimStyle.name;
                this.arrowSize = ADimStyle.arrowSize;
                this.extLineOffset = ADimStyle.extLineOffset;
                this.extLineExt = ADimStyle.extLineExt;
                this.textHeight = ADimStyle.textHeight;
                this.sizeCenterMark = ADimStyle.sizeCenterMark;
                this.textOffset = ADimStyle.textOffset;
            }
            return flag;
        }

        public double ArrowSize
        {
            get
            {
                return this.arrowSize;
            }
            set
            {
                this.arrowSize = value;
            }
        }

        public double ExtLineExt
        {
            get
            {
                return this.extLineExt;
            }
            set
            {
                this.extLineExt = value;
            }
        }

        public double ExtLineOffset
        {
            get
            {
                return this.extLineOffset;
            }
            set
            {
                this.extLineOffset = value;
            }
        }

        public double TextOffset
        {
            get
            {
                return this.textOffset;
            }
            set
            {
                this.textOffset = value;
            }
        }

        public double TextHeight
        {
            get
            {
                return this.textHeight;
            }
            set
            {
                this.textHeight = value;
            }
        }

        public double SizeCenterMark
        {
            get
            {
                return this.sizeCenterMark;
            }
            set
            {
                this.sizeCenterMark = value;
            }
        }
    }

    /// <summary>
    /// Text style record; flags and textGenFlags are raw bit sets read by Loaded, UpsideDown and
    /// Backward.
    /// </summary>
    public class CADStyle : CADPenTableItem
    {
        internal string bigFont;
        internal byte flags;
        internal float fixedHeight;
        internal string fontName;
        internal float lastHeightUsed;
        internal float obliqueAngle;
        internal string primaryFont;
        internal byte textGenFlags;
        internal float widthFactor;

        /// <summary>
        /// Defaults are the standard name, primary font txt.shx, width factor 1 and last height
        /// 2.5, with no big font and an empty fontName that Loaded fills in.
        /// </summary>
        public CADStyle()
        {
            this.name = CADConst.sTextStyleStandardName;
            this.bigFont = "";
            this.flags = 0;
            this.fixedHeight = 0f;
            this.fontName = "";
            this.lastHeightUsed = 2.5f;
            this.obliqueAngle = 0f;
            this.primaryFont = "txt.shx";
            this.textGenFlags = 0;
            this.widthFactor = 1f;
        }

        /// <summary>
        /// Order matters here. The width factor is corrected before the style is handed to
        /// sHXFonts, and fontName is derived afterwards, so it is not part of that registration.
        /// </summary>
        public override void Loaded(CADConverter AConverter)
        {
            base.Loaded(AConverter);
            // A width factor below CADConst.accuracy, including 0 or a negative value, becomes 1
            // before it is passed on.
            if (this.widthFactor < CADConst.accuracy)
            {
                this.widthFactor = 1f;
            }
            // The 4 bit of flags is passed as a flag of its own, alongside the upside-down and
            // backward bits of textGenFlags.
            AConverter.sHXFonts.AddStyle(this.name, this.primaryFont, this.bigFont, ((this.flags & 4) != 0), this.UpsideDown, this.Backward, this.obliqueAngle, this.widthFactor);
            // An empty fontName takes the primary font's name up to the first dot, so txt.shx
            // gives txt; a name with no dot gives Arial.
            if (this.fontName == "")
            {
                int dotIndex = this.primaryFont.IndexOf(".");
                if (dotIndex != -1)
                {
                    this.fontName = this.primaryFont.Substring(0, dotIndex);
                }
                else
                {
                    this.fontName = "Arial";
                }
            }
        }

        public string BigFont
        {
            get
            {
                return this.bigFont;
            }
            set
            {
                this.bigFont = value;
            }
        }

        public float FixedHeight
        {
            get
            {
                return this.fixedHeight;
            }
            set
            {
                this.fixedHeight = value;
            }
        }

        public byte Flags
        {
            get
            {
                return this.flags;
            }
            set
            {
                this.flags = value;
            }
        }

        public string FontName
        {
            get
            {
                return this.fontName;
            }
            set
            {
                this.fontName = value;
            }
        }

        public float LastHeightUsed
        {
            get
            {
                return this.lastHeightUsed;
            }
            set
            {
                this.lastHeightUsed = value;
            }
        }

        public float ObliqueAngle
        {
            get
            {
                return this.obliqueAngle;
            }
            set
            {
                this.obliqueAngle = value;
            }
        }

        public string PrimaryFont
        {
            get
            {
                return this.primaryFont;
            }
            set
            {
                this.primaryFont = value;
            }
        }

        public byte TextGenFlags
        {
            get
            {
                return this.textGenFlags;
            }
            set
            {
                this.textGenFlags = value;
            }
        }

        public float WidthFactor
        {
            get
            {
                return this.widthFactor;
            }
            set
            {
                this.widthFactor = value;
            }
        }

        /// <summary>
        /// The 4 bit of textGenFlags, while Backward reads the 2 bit; both are read-only views that
        /// change only through TextGenFlags.
        /// </summary>
        public bool UpsideDown
        {
            get
            {
                return ((this.textGenFlags & 4) != 0);
            }
        }

        public bool Backward
        {
            get
            {
                return ((this.textGenFlags & 2) != 0);
            }
        }
    }

    /// <summary>
    /// Layer record for visibility, plotting and a line type; Frozen lives in bit 0 of flags, apart
    /// from the visible field.
    /// </summary>
    public class CADLayer : CADPenTableItem
    {
        internal byte flags;
        internal bool used;
        internal sgLines lines;
        internal bool isFrozenByViewPort;
        internal bool isPlotting;
        internal bool visible;

        /// <summary>
        /// A new layer is visible and plotted, has no line type, and has a pen color of
        /// CADConst.clByLayer.
        /// </summary>
        public CADLayer()
        {
            this.lines = null;
            this.Pen.Color = CADConst.clByLayer;
            this.visible = true;
            this.isPlotting = true;
        }

        public override void Loaded(CADConverter AConverter)
        {
            base.Loaded(AConverter);
        }

        public byte Flags
        {
            get
            {
                return this.flags;
            }
            set
            {
                this.flags = value;
            }
        }

        public sgLines Lines
        {
            get
            {
                return this.lines;
            }
            set
            {
                this.lines = value;
            }
        }

        internal bool IsFrozenByViewPort
        {
            get
            {
                return this.isFrozenByViewPort;
            }
            set
            {
                this.isFrozenByViewPort = value;
            }
        }

        public bool IsPlotting
        {
            get
            {
                return this.isPlotting;
            }
            set
            {
                this.isPlotting = value;
            }
        }

        internal bool Used
        {
            get
            {
                return this.used;
            }
            set
            {
                this.used = value;
            }
        }

        /// <summary>
        /// Reports only the visible field; Frozen and IsFrozenByViewPort are kept apart and not
        /// combined here.
        /// </summary>
        public override bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
            }
        }

        public bool Frozen
        {
            get
            {
                return ((this.flags & 1) != 0);
            }
            set
            {
                // Clears bit 0 with the mask and ORs in 1 or 0, leaving the other bits as they
                // are: flags 5 set to false gives 4, and flags 4 set to true gives 5.
                this.flags = (byte) ((this.flags & 0xfffffffeL) | Convert.ToByte(value));
            }
        }
    }

}
