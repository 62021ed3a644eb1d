/*
 * Handles multiline text on top of CADInsert. Its own block holds CADText fragments, which are
 * built by MTextLoad when Loaded runs. AdjustChildren then shifts the fragments sideways row by
 * row so each row is aligned inside rectWidth. A row begins at a fragment whose startPoint.X is
 * zero.
 */
namespace CADImport
{
    using System;

    public class CADMText : CADInsert
    {
        private byte align;
        private double height;
        internal DPoint point1;
        private float rectHeight;
        private float rectWidth;
        private CADStyle style;
        internal int lineSpacing;
        private string text;
        private float thickness;

        public byte Align
        {
            get
            {
                return this.align;
            }
            set
            {
                this.align = value;
            }
        }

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

        public float RectHeight
        {
            get
            {
                return this.rectHeight;
            }
            set
            {
                this.rectHeight = value;
            }
        }

        public float RectWidth
        {
            get
            {
                return this.rectWidth;
            }
            set
            {
                this.rectWidth = value;
            }
        }

        public CADStyle Style
        {
            get
            {
                return this.style;
            }
            set
            {
                this.style = value;
            }
        }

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

        internal override double Thickness
        {
            get
            {
                return this.thickness;
            }
            set
            {
                this.thickness = (float)value;
            }
        }

        public override string EntName
        {
            get
            {
                return (base.EntName + " " + this.text);
            }
        }

        public CADMText()
        {
            // Illegal coordinates mark point1 as not set.
            this.point1 = new DPoint(CADConst.Illegal, CADConst.Illegal, CADConst.Illegal);
            // Every instance gets its own private block to hold the text fragments.
            this.block = new CADBlock();
            this.lineSpacing = 1;
            this.style = new CADStyle();
        }

        /// <summary>
        /// Thickness doubles as line weight in hundredths. The setter writes only while thickness
        /// is zero: setting 50 stores 0.5, and the getter then returns 50.
        /// </summary>
        public override int LWeight
        {
            get
            {
                return (int)(this.thickness * 100f);
            }
            set
            {
                if (this.thickness == 0f)
                {
                    this.thickness = value / 100f;
                }
            }
        }

        /// <summary>
        /// Each call shifts the fragment at rowStart, keeping X from the previous call unless that
        /// fragment starts a new row. The first call, Row(0, 0), only computes X, and the call
        /// after the loop shifts the last fragment.
        /// </summary>
        internal void AdjustChildren()
        {
            int rowStart = 0;
            double lengthString = 0.0;
            CADText entity = new CADText();
            float x = 0f;
            int count = this.block.Count;
            for (int i = 0; i < count; i++)
            {
                entity = (CADText)this.block.entities[i];
                this.Row(rowStart, i, ref x, ref lengthString, entity);
                rowStart = i;
            }
            this.Row(this.block.entities.Count - 1, this.block.entities.Count, ref x, ref lengthString, entity);
        }

        /// <summary>
        /// Walks forward while the next fragment continues the row (startPoint.X not zero) and
        /// returns the right edge of the row's last fragment.
        /// </summary>
        private double CalculateLengthString(int AStart)
        {
            int index = AStart;
            while ((index < (this.block.Count - 1)) && (((CADText)this.block.entities[index + 1]).startPoint.X != 0.0))
            {
                index++;
            }
            return ((index >= this.block.Count) ? ((CADText)this.block.entities[AStart]).box.right : ((CADText)this.block.entities[index]).box.right);
        }

        private void Row(int AStart, int AEnd, ref float X, ref double vLengthString, CADText T)
        {
            // Aligns 1, 4 and 7 get no shift. Aligns 2, 5 and 8 get half the spare width, and
            // others get all of it. For example, with rectWidth 100 and a row ending at 60, X is
            // 20 or 40.
            if (((this.align != 1) && (this.align != 4)) && (this.align != 7))
            {
                if (((CADText)this.block.entities[AStart]).startPoint.X == 0.0)
                {
                    vLengthString = this.CalculateLengthString(AStart);
                    X = (float)(this.rectWidth - vLengthString);
                    if (((this.align == 2) || (this.align == 5)) || (this.align == 8))
                    {
                        X /= 2f;
                    }
                }
            }
            else
            {
                X = 0f;
            }
            // A row wider than the rectangle gives a negative X and is left in place.
            if (X >= 0f)
            {
                if (AStart < 0)
                {
                    AStart = 0;
                }
                for (int i = AStart; i < AEnd; i++)
                {
                    T = (CADText)this.block.entities[i];
                    T.startPoint.X += X;
                    CADConst.OffsetDRect(ref T.box, X, 0.0, 0.0);
                    if (T.IsSHXFont)
                    {
                        if (T.sHXMatrix == null)
                        {
                            T.sHXMatrix = new CADMatrix();
                            T.sHXMatrix.IdentityMat();
                        }
                        // SHX glyphs are positioned through this matrix, so its translation
                        // element is shifted too.
                        T.sHXMatrix.data[3, 0] += X;
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from MTextLoad is caught and discarded, so the entity keeps whatever state
        /// loading reached.
        /// </summary>
        public override void Loaded(CADConverter AConverter)
        {
            try
            {
                new MTextLoad(this).Loaded(AConverter);
            }
            catch (Exception)
            {
            }
        }
    }
}
