/*
 * Turns an MText's marked-up string into positioned single-line CADText entities inside the
 * MText's block, then places and transforms that block. Loaded parses the string run by run with
 * TextParsing and carries line breaks forward with CarryString. Plain runs wider than RectWidth
 * are wrapped by DivisionString and SplitingText, and stacked runs are split into numerator and
 * denominator by MakeFraction. LevelingString then walks the block line by line, where an entity
 * whose point.X is 0 starts a line, and gives each entity its X and Y. The helpers pass data
 * through shared fields such as vText, I, X, vLen, vFirstIndex and vLastIndex, so they give
 * correct results only in the order Loaded calls them.
 */
using System;
using System.Collections;
using CADImport;

namespace CADImport
{
	/// <summary>
	/// Lays out the one CADMText passed to the constructor; Loaded fills and positions that MText's
	/// block.
	/// </summary>
	internal class MTextLoad
	{
        private string S;
        private DPoint vPt;
        private CADText vText;
        /// <summary>
        /// X is the running pen position: after each run is added it holds that run's right edge,
        /// and MakeDefaultCADText starts the next run there; at the end of Loaded it is reused for
        /// the block width.
        /// </summary>
        private float X  = 0f;
        private float Y = 0f;

        /// <summary>
        /// vIndex is the read position in S that TextParsing.Parse advances; vLength ends the parse
        /// loop.
        /// </summary>
        private int vIndex = 0;
        private int vLength = 0;
        private int vCountLevel=0;

        private ArrayList vLevelText;
        /// <summary>
        /// Width already used on the current line, compared against mText.RectWidth when wrapping;
        /// it is reset to 0 whenever a run starts a new line.
        /// </summary>
        private double vLen = 0;
        private bool vIsfmUnderline;
        /// <summary>
        /// Pending line-break state: vCarryCount is Parse's return value for the current run,
        /// vCarryY collects the vertical offset still to apply, and vCarry stays true until a run
        /// with text takes that offset.
        /// </summary>
        private bool vCarry = false;
        private double vCarryY = 0;
        private int vCarryCount = 0;
        /// <summary>
        /// Per-break offsets that PIsChangeLevel compares between consecutive runs with line
        /// breaks.
        /// </summary>
        private double vChangeLevelHeigth1 = 0;
        private double vChangeLevelHeigth2 = 0;
        private TextParse vTextParse;
        private CADConverter AConverter;

        /// <summary>
        /// Shared loop index used by Leveling, MakePosX and MakePositionByFraction, and also reused
        /// as a scratch counter inside MakeFraction.
        /// </summary>
        private int I = 0;
        /// <summary>
        /// Half-open range [vFirstIndex, vLastIndex) of block entities that form the line being
        /// levelled.
        /// </summary>
        private int vFirstIndex = 0;
        private int vLastIndex = 0;

        /// <summary>
        /// Tallest entity height on the current line; fraction numerators and upper parts count at
        /// twice their height.
        /// </summary>
        private double vMaxHeigth = 0;
        /// <summary>
        /// Y at which the next line is laid out; after each line it moves to the bottom of that
        /// line's last box.
        /// </summary>
        private double vPosY = 0;
        private bool vIsNewParagraph = true;
        private double vOffsetYSum = 0;
        private double vLineSpacing = 0;
        private double vLowHeight = 0;

        private int vPosSlash = 0;
        private int vCountSpace = 0;
        /// <summary>
        /// Denominator entity created by MakeFraction; Smoothing pads it against the numerator held
        /// in vText.
        /// </summary>
        private CADText vDenominator;
        private bool vIsFraction = false;
        private string vStrOrg;
        private string vStr;
        private CADMText mText;
        private double vMaxHeigthDiv2;
        private byte vVAlign = 0;
        private bool vMakeCorrect;

        public MTextLoad(CADMText mTextVal)
		{
            mText = mTextVal;
		}

        /// <summary>
        /// Copies style, layer, font, color, size and the text itself onto AText and marks it as
        /// MText content. The parse position is reset to None with no Y offset, so the copy is laid
        /// out as plain text. SHX fonts get the italic slant through SetupFontStyleBySHX.
        /// </summary>
        private void CopyTextOptions(CADText ATextBase, CADText AText)
        {
            AText.PaperSpace = ATextBase.PaperSpace;
            AText.SetStyle(ATextBase.style);
            AText.Layer = ATextBase.Layer;
            AText.height = ATextBase.height;
            AText.vAlign = ATextBase.vAlign;
            AText.HAlign = ATextBase.HAlign;
			AText.winFont =  ATextBase.winFont;   
			AText.Color = ATextBase.Color;   
			AText.fontName =  ATextBase.fontName;   
			AText.sHXFont =  ATextBase.sHXFont;   
			AText.isSHXBox =  ATextBase.isSHXBox;   
			AText.Text =  (string)ATextBase.Text.Clone();
			AText.insideMText =  true;
            AText.textParse = ATextBase.textParse;
            AText.textParse.offsetY = 0;
            AText.textParse.textPos = CADTextPos.None;
			AText.thickness =  ATextBase.thickness;   
			AText.obliqueAngle =  ATextBase.obliqueAngle;   
			AText.scale =  ATextBase.scale;
            if (!AText.winFont)
            {
                SetupFontStyleBySHX(AText);    
            }
        }

        /// <summary>
        /// Returns CADConst.winTextYOffsetFactor times AHeight. When mText.Align is 7 the sign
        /// flips, and the result is 0 if lineSpacing is also 2.
        /// </summary>
        private double GetLineSpacing(double AHeight)
        {
            double ATemp;
            ATemp = CADConst.winTextYOffsetFactor * AHeight;
            if (mText.Align == 7)
            {
                if (mText.lineSpacing != 2)
                {
                    ATemp = -ATemp;
                }
                else
                {
                    ATemp = 0;
                }
            }
            return ATemp;
        }

        /// <summary>
        /// Returns CADConst.winTextHeightFactor times AHeight, except when Align is 7. Then it is
        /// the negated GetLineSpacing, which works out to +winTextYOffsetFactor*AHeight, or 0 when
        /// lineSpacing is 2.
        /// </summary>
        double GetWinHeigth(double AHeight)
        {
            double ATemp;
            ATemp = CADConst.winTextHeightFactor * AHeight;
            if (mText.Align == 7)
            {
                if (mText.lineSpacing != 2)
                {
                    ATemp = - GetLineSpacing(AHeight);
                }
                else
                {
                    ATemp = 0;
                }
            }
            return ATemp;
        }

        /// <summary>
        /// Advances the caller's AIndex to the following entity and, if one exists, moves it to the
        /// start of a line by zeroing both X coordinates and reloading it.
        /// </summary>
        public void ReCalcOffset(ref int AIndex)
        {
            AIndex = AIndex + 1;
            if (AIndex < mText.block.Count)
            {
                CADText ANext = (CADText) mText.block.Entities[AIndex];
                ANext.point1.X = 0;
                ANext.point.X = 0;
                ANext.Loaded(AConverter);
            }
        }

        /// <summary>
        /// Extends vStr by the next word of vTextString from vPosSpace plus the character that ends
        /// it, saving the previous vStr in vStrCpy as a fallback to the last version that fitted.
        /// Example: "ab cd ef" with vPosSpace 3 and vStr "ab " appends 'c', 'd' and the space,
        /// giving "ab cd " with vPosSpace 6. It returns false only when vPosSpace is already past
        /// the string length, which ends SplitingText's growth loop.
        /// </summary>
        public bool AddText(string vTextString, ref string vStrCpy, ref string vStr, ref int vPosSpace)
        {
            bool Result = false;
            int vSize = 0;

            vStrCpy = vStr;
            vSize = vTextString.Length;
            while (vPosSpace < vSize && vTextString[vPosSpace] != ' ')
            {
                Result = true;
                vStr += vTextString[vPosSpace];
                vPosSpace++;
            }

            if (vPosSpace <= vSize)
            {
                Result = true;
                if (vPosSpace == vSize)
                {
                    vStr += vTextString[vPosSpace - 1];                   
                }
                else
                {
                    vStr += vTextString[vPosSpace];                    
                }
            }
            vPosSpace = vPosSpace + 1;
            return Result;
        }

        /// <summary>
        /// Cuts vTextString down to its leading spaces plus its first word and leaves vPosSpace at
        /// the cut. For "  ab cd", vStr becomes "  ab" and vPosSpace is 4; a text with no space
        /// after a word stays whole.
        /// </summary>
        private void LoadFirstWord(string vTextString, ref string vStrCpy, ref string vStr, ref int vPosSpace)
        {
            vStr = vTextString;
            vPosSpace = 0;
            bool vIsLetter = false;
            while (vPosSpace < vStr.Length)
            {
                if (vStr[vPosSpace] != ' ')
                {
                    vIsLetter = true;
                }
                else
                {
                    if (vIsLetter)
                    {
                        break; 
                    }
                }
                vPosSpace++;                    
            }
            vStr = vStr.Remove(vPosSpace, vStr.Length - vPosSpace);
        }

        /// <summary>
        /// Wraps the entity at AIndexSplit. It keeps as many whole words as fit in mText.RectWidth
        /// after the vLen already used, and moves the rest, without its leading spaces, into a new
        /// CADText that starts a line and is appended at the end of the block. Returns true only
        /// when such a remainder was created; texts of one character or less are left alone and
        /// return false.
        /// </summary>
        private bool SplitingText(int AIndexSplit)
        {
            bool Result = false;
            CADText AText, ATextSplit;
            int vPosSpace = 0;
            string vStr = "";
            string vStrCpy = "";
            string vTextString = "";
            bool vIsFirstWord = true;
            
            // For an entity that continues a line, its first word is a separate word only if the
            // previous entity ends in a space; otherwise it belongs to that text and is not moved
            // on its own.
            if (((CADText)mText.block.Entities[AIndexSplit]).point.X != 0)
            {
                if (AIndexSplit - 1 >= 0 && AIndexSplit - 1 < mText.block.Count)
                {
                    ATextSplit = (CADText)mText.block.Entities[AIndexSplit - 1];
                    vIsFirstWord = ATextSplit.Text[ATextSplit.Text.Length - 1] == ' ';
                }
            }
            ATextSplit = (CADText)mText.block.Entities[AIndexSplit];
            if (ATextSplit.Text.Length <= 1)
            {
                return Result;
            }
            vTextString = ATextSplit.Text;

            LoadFirstWord(vTextString, ref vStrCpy, ref vStr, ref vPosSpace);
            ATextSplit.Text = vStr;
            ATextSplit.Loaded(AConverter);
            // If even the first word does not fit after the text before it, the whole entity moves
            // to a new line and the width used restarts from 0.
            if (vIsFirstWord)
            {
                if (mText.RectWidth < vLen + (ATextSplit.Box.right - ATextSplit.Box.left))
                {
                    ATextSplit.point.X = 0;
                    ATextSplit.point1.X = 0;
                    ATextSplit.point1.Y = 0;
                    vLen = 0;
                    ATextSplit.Loaded(AConverter);
                }
                vIsFirstWord = false;
            }
 
            // Grows the text word by word while it still fits; each step reloads the entity so Box
            // reflects the new string.
            while (mText.RectWidth > vLen + (ATextSplit.Box.right - ATextSplit.Box.left))
            {
                if (!AddText(vTextString, ref vStrCpy, ref vStr, ref vPosSpace))
                {
                    break;
                }
                ATextSplit.Text = vStr;
                ATextSplit.Loaded(AConverter);
            }
            // A text ending in a space is tried with that space, and if it still fits it becomes
            // the version that is kept.
            if (vStr[vStr.Length-1] == ' ')
            {
                ATextSplit.Text = vStr;
                ATextSplit.Loaded(AConverter);
                if (mText.RectWidth > vLen + (ATextSplit.Box.right - ATextSplit.Box.left))
                {
                    vStrCpy = vStr;
                }
                    
            }
            // When no word fitted, vStrCpy is empty and the over-long text is kept anyway, so each
            // split still moves text to the next line.
            if (vStrCpy.Length == 0)
            {
                vStrCpy = vStr;
            }
            ATextSplit.Text = vStrCpy;
            ATextSplit.Loaded(AConverter);
            vPosSpace = vStrCpy.Length;
            vStr = vTextString;
            // Check spacing
            while (vPosSpace < vStr.Length && vStr[vPosSpace] == ' ')
            {
                vPosSpace++;                
                if (vStr.Length == (vPosSpace + 1))
                {
                    break;
                }                
            }
            vStr = vStr.Remove(0, vPosSpace);
            Result = vStr.Length > 0;
            if (vStr.Length > 0)
            {
                AText = new CADText();
                CopyTextOptions(ATextSplit, AText);
                AText.Text = vStr;

                AText.point.X = 0;
                AText.point1.X = 0;
                AText.point1.Y = 0;
                // The converter is taken from the MText when Loaded has not set one.
                if (AConverter == null)
                {
                    AConverter = mText.Converter;
                }
                AConverter.OnCreate(AText);   
                mText.block.AddEntity(AText);
                AText.Loaded(AConverter);
            }
            AText = null;
            ATextSplit = null;
            return Result;
        }

        /// <summary>
        /// Measures runs from the last one added to the end of the block and splits any run that
        /// pushes vLen past mText.RectWidth. A run without a space falls back to the previous run,
        /// preferring a trailing space there. The loop re-reads block.Count, so remainders appended
        /// by SplitingText are measured and split again in the same pass, and a long paragraph is
        /// broken into as many lines as it needs.
        /// </summary>
        private void DivisionString()
        {
           int I = 0;
           int AIndexSplit;
           I = mText.block.Count - 1;

            // A run that starts a line resets the width counter before it is measured.
            if (((CADText)mText.block.Entities[I]).point.X == 0)
            {
                vLen = 0;
            }

            while (I < mText.block.Count)
            {
                vLen += ((CADText)mText.block.Entities[I]).Box.right - ((CADText)mText.block.Entities[I]).Point.X;

                if (vLen > mText.RectWidth)
                {
                    int vIndex = I;
                    // The overflowing run's width is taken back out before splitting, since only
                    // the part that stays on this line should count.
                    vLen -= ((CADText)mText.block.Entities[I]).Box.right - ((CADText)mText.block.Entities[I]).Point.X;
                    AIndexSplit = ((CADText)mText.block.Entities[I]).Text.IndexOf(" ");
                    if (AIndexSplit == -1 && I > 0)
                    {
                        vIndex = I - 1;
                        AIndexSplit = ((CADText)mText.block.Entities[vIndex]).Text.IndexOf(" ");
                        int vLenStr = ((CADText)mText.block.Entities[vIndex]).Text.Length - 1;
                        if (vLenStr > 0)
                        {
                            if (((CADText)mText.block.Entities[vIndex]).Text[vLenStr] == ' ')
                            {
                                AIndexSplit = ((CADText)mText.block.Entities[vIndex]).Text.Length - 1;
                            }
                        }
                    }
                    if (AIndexSplit > -1)
                    {
                        if (AIndexSplit == ((CADText)mText.block.Entities[vIndex]).Text.Length)
                        {
                            ReCalcOffset(ref vIndex);
                            vLen = 0;
                        }
                        else
                        {
                            // With no remainder the run stays on this line and its width is
                            // counted again; otherwise the remainder begins a new line and
                            // counting restarts at 0.
                            if (!SplitingText(vIndex))
                            {
                                vLen += ((CADText)mText.block.Entities[I]).Box.right - ((CADText)mText.block.Entities[I]).Point.X;
                            }
                            else
                            {
                                vLen = 0;
                            }
                        }
                    }
                }
                I++;
            }
        }

        /// <summary>
        /// True when lower-casing leaves the string unchanged, so digits, spaces and punctuation
        /// count as lower case.
        /// </summary>
        bool IsLowerCaseString(string AStr)
        {
            return (AStr.ToLower() == AStr);
        }

        /// <summary>
        /// Compares this run's offset per line break with the value recorded at the previous break.
        /// The first call only records it. A later value that differs by more than 0.01 clears the
        /// record and gives the run one line spacing, plus its own height when it has upper-case
        /// letters. A matching value gives no extra offset.
        /// </summary>
        private void PIsChangeLevel()
        {
			if (vChangeLevelHeigth1 == 0)
			{
				vChangeLevelHeigth1 = vText.textParse.offsetY / vCarryCount;
				vText.textParse.offsetY = 0;
			}
			else
			{
                vChangeLevelHeigth2 = vText.textParse.offsetY / vCarryCount;
                if (Math.Abs(vChangeLevelHeigth1 - vChangeLevelHeigth2) > 0.01f)
				{
					vChangeLevelHeigth1 = 0;
                    vText.textParse.offsetY =  GetLineSpacing(vText.height);
					if (!IsLowerCaseString(vText.Text))
					{
                        vText.textParse.offsetY = vText.textParse.offsetY + vText.height;
					}
				}
				else
				{
                    vText.textParse.offsetY = 0;
				}
			}
		}

        /// <summary>
        /// Handles the line breaks Parse reported for the current run. With vCarryCount above 0 the
        /// run starts a new line, and vCarryY collects its Y offset minus one line spacing per
        /// break. While vCarry is set the run gets that collected offset and moves to X 0. Empty
        /// runs leave the carry pending, so it passes to the next run that has text.
        /// </summary>
        private void CarryString()
        {
            if (vCarryCount > 0)
            {
                vLen = 0;
                vCarry = true;

                vText.Loaded(AConverter);
                if (!vText.isSHXBox)
                {
                    if (vText.Text.Length > 0)
                    {
                        if (mText.Align == 7)
                        {
                            if (mText.lineSpacing != 2)
                            {
                                // Scales the offset down to one break fewer and adds a single line
                                // spacing. Example: offsetY 6 with 3 breaks becomes 4 plus one
                                // spacing.
                                vText.textParse.offsetY = vText.textParse.offsetY / vCarryCount * (vCarryCount - 1);
                                vText.textParse.offsetY = vText.textParse.offsetY + GetLineSpacing(vText.height);
                            }
                        }
                    }
                }
                vCarryY = vCarryY + vText.textParse.offsetY;
                vCarryY = vCarryY - vCarryCount * GetLineSpacing(vText.height);
            }

            if (vCarry)
            {
                if (vCarryCount > 0)
                {
                    PIsChangeLevel();
                }
                else
                {
                    vText.textParse.offsetY = 0;
                }
                vText.textParse.offsetY =  vText.textParse.offsetY + vCarryY;
                vText.point.X = 0;
                vText.point1.X = 0;
                if (vText.Text.Length > 0)
                {
                    vCarryY = 0;
                    vCarry = false;
                }
            }
        }

        /// <summary>
        /// Extends vLastIndex over one line starting at vFirstIndex, stopping just before the next
        /// entity whose point.X is 0, which is left for the next call. Toggling IsPosFirstPos lets
        /// the first X-0 entity open the range and the second close it. Along the way it records
        /// the largest vAlign and the tallest height in vMaxHeigth.
        /// </summary>
        private void FindIndexs()
        {
            vVAlign = 0;
            bool IsPosFirstPos = true;
            vFirstIndex = vLastIndex;
            vMaxHeigth = -1;
            vMakeCorrect = false;

            while (vLastIndex < mText.block.Count)
            {
                vText = (CADText) mText.block.Entities[vLastIndex];
                if (vVAlign < vText.vAlign)
                {
                    vVAlign = vText.vAlign;
                }
                if (vText.point.X == 0)
                {
                    IsPosFirstPos = !IsPosFirstPos;
                }
                if (IsPosFirstPos)
                {
                    return;
                }
                // Fraction numerators and upper parts reserve room for two stacked rows, so their
                // height counts double; lower parts, words and denominators do not raise the
                // maximum.
                if (vText.textParse.textPos == CADTextPos.Fraction || vText.textParse.textPos == CADTextPos.HiWord)
				{
                    if (vMaxHeigth < vText.height * 2)
					{
                        vMaxHeigth = vText.height * 2;
					}
				}
                else
				if (vText.textParse.textPos == CADTextPos.None)
				{
                    if (vMaxHeigth < vText.height)
					{
                        vMaxHeigth = vText.height;
					}
				}
                vLastIndex++;
            }
        }

        /// <summary>
        /// Sets vText's X within the line in point1, starting from the previous entity's right edge
        /// on the same line. A non-zero offsetX replaces that position, and a positive paramPT
        /// replaces it in turn. An entity right after a Fraction reuses the fraction's X, so a
        /// denominator starts at its numerator's X. paramPL is added unless offsetX is set and
        /// paramPL is negative, which resets X to 0. paramPI is handled last, and point.X is zeroed
        /// because only point1 carries the layout.
        /// </summary>
        private void MakePosX()
        {
            if (I > vFirstIndex)
            {
                vText.point1.X = ((CADText)mText.block.Entities[I - 1]).Box.right;
            }
            
            if (vText.textParse.offsetX != 0)
            {
                vText.point1.X = vText.textParse.offsetX;
                if (vText.textParse.paramPT > 0)
                {
                   vText.point1.X = vText.textParse.paramPT;
                }
            }

            vText.point.X = 0;
            if (I > vFirstIndex)
            {
                if (((CADText)mText.block.Entities[I - 1]).textParse.textPos == CADTextPos.Fraction)
                {
                    vText.point1.X = ((CADText)mText.block.Entities[I - 1]).point1.X;
                }
            }

			if (vText.textParse.paramPT >= 0 && vText.textParse.paramPI >= 0)
			{
				if ((vText.textParse.offsetX != 0) && (vText.textParse.paramPL < 0))
				{
					vText.point1.X = 0;
				}
				else
				{                    
					vText.point1.X = vText.point1.X + vText.textParse.paramPL;
				}
			}
            if (vText.textParse.paramPI < 0)
            {
                if ((vIsNewParagraph && I != vFirstIndex)  || !vIsNewParagraph)
                {
                    if (Math.Abs(vText.textParse.paramPI) > vText.textParse.offsetX)
                    {
                        vText.point1.X = vText.point1.X + Math.Abs(vText.textParse.paramPI);
                    }
                }
            }
			else if (vIsNewParagraph)
			{
				vText.point1.X = vText.point1.X + vText.textParse.paramPI;
			}
        }

        /// <summary>
        /// Places vText on the current line. offsetY lowers entities shorter than the tallest by
        /// the difference, plus any paragraph offset in vOffsetYSum, and a line spacing is added
        /// except for SHX box text. Example: height 2.5 on a line with vMaxHeigth 5 and no
        /// paragraph offset gives offsetY -2.5.
        /// </summary>
        private void MakePosY()
        {
            vTextParse.offsetY = vText.height - vMaxHeigth + vOffsetYSum;
            vLineSpacing = GetLineSpacing(vText.height) * Convert.ToInt32(!vText.isSHXBox);
            vText.point1.Y = vPosY + vTextParse.offsetY + vLineSpacing;
            vText.point.Y = 0;        
        }

        /// <summary>
        /// Shifts parts vertically: a numerator by GetWinHeigth of its height, an upper part up and
        /// a lower part down by half of that, and a Word by one line spacing. Denominators and
        /// plain runs are not moved here, and vLowHeight stays set for Leveling's next-line
        /// position.
        /// </summary>
        private void MakeTextPos()
        {                    
            switch (vText.textParse.textPos)
            {
                case CADTextPos.Fraction:
                    vText.point1.Y = vText.point1.Y + GetWinHeigth(vText.height);
                    break;
                case CADTextPos.Word:
                   vText.point1.Y = vText.point1.Y + GetLineSpacing(vText.height);
                   break;
                case CADTextPos.HiWord:
                    vLowHeight = GetWinHeigth(vText.height) / 2;
                    vText.point1.Y = vText.point1.Y + vLowHeight;
                   break;
                case CADTextPos.LowWord:
                    vLowHeight = GetWinHeigth(vText.height) / 2;
                    vText.point1.Y = vText.point1.Y - vLowHeight;                         
                   break;
            } 
        }

        /// <summary>
        /// Chooses a Y formula from a key built as (isSHXBox &lt;&lt; 7) + (AType &lt;&lt; 1) + AK.
        /// Example: without an SHX box, AType 4 and AK 2 give 8 + 2 = 10; with one, 128 + 10 = 138.
        /// AType 4 or 5 with AK 1 or 2 gives keys 9 to 12, or 137 to 140 for SHX. Any other
        /// combination leaves point1.Y unchanged.
        /// </summary>
        private double GetPosBySmallText(int AK, byte AType)
        {
            
            double Result = 0;
            int Key = (Convert.ToByte(vText.isSHXBox) << 7) + (AType << 1) + AK;
            switch (Key)
            {
                case 9:
                    Result = vText.point1.Y + (GetLineSpacing(vMaxHeigthDiv2) - GetLineSpacing(vText.height));
                    break;
                case 10:
                    Result = vText.point1.Y + GetLineSpacing(vMaxHeigthDiv2) - AK * GetWinHeigth(vText.height) * 0.5;
                    break;

                case 11:
                case 12:
                    Result = vText.point1.Y + GetWinHeigth(vMaxHeigthDiv2) - AK * GetWinHeigth(vText.height) + GetLineSpacing(vText.height);
                    break;

                case 137:
                    Result = vText.point1.Y + (GetWinHeigth(vMaxHeigthDiv2) + vMaxHeigthDiv2) * 0.5 - vText.height * 0.5;
                    break;

                case 138:
                    Result = vText.point1.Y + vMaxHeigthDiv2 - (GetWinHeigth(vText.height) + vText.height) * 0.5;
                    break;

                case 139:
                    Result = vText.point1.Y - vText.height + GetWinHeigth(vMaxHeigthDiv2) + vMaxHeigthDiv2;
                    break;

                case 140:
                    Result = vText.point1.Y  - vText.height + vMaxHeigth - GetWinHeigth(vText.height);
                    break;

                default:
                    Result = vText.point1.Y;
                    break;
            }
            return Result;
        }

        /// <summary>
        /// Re-centres a line that mixes stacked and plain text. Each stacked or plain entity gets
        /// vAlign 3. Smaller ones are placed through GetPosBySmallText, with AK 2 for stacked parts
        /// and 1 for plain text, and full-height ones are lowered by half the line height unless
        /// they are SHX box text. Entities of other kinds are only reloaded.
        /// </summary>
        private void MakePositionByFraction(byte AType)
        {
            vMaxHeigthDiv2 = vMaxHeigth * 0.5;
            I = vFirstIndex;
            
            while (I < vLastIndex)
            {
                vText = (CADText) mText.block.Entities[I];
                switch (vText.textParse.textPos)
                {
                    case CADTextPos.Fraction:
                    case CADTextPos.Denominator:
                        vText.vAlign = 3;
                        if (vText.height * 2 < vMaxHeigth)
                        {
                            vText.point1.Y = GetPosBySmallText(2, AType);
                        }
                        else
                        {
                            vText.point1.Y = vText.point1.Y - (vMaxHeigthDiv2 * Convert.ToInt32(!vText.isSHXBox));
                        }
                        break;
                    case CADTextPos.None:
                        vText.vAlign = 3;
                        if (vText.height < vMaxHeigth)
                        {
                            vText.point1.Y = GetPosBySmallText(1, AType);                            
                        }
                        else
                        {
                            vText.point1.Y = vText.point1.Y - (vMaxHeigthDiv2 * Convert.ToInt32(!vText.isSHXBox));
                        }
                        break;
                }
                vText.Loaded(AConverter);
                I++;
            }
        }

        /// <summary>
        /// Lays out one line [vFirstIndex, vLastIndex). Each entity gets X, Y and its part shift,
        /// then is reloaded so its Box is current, since MakePosX reads the previous entity's
        /// Box.right. A first entity with a non-zero offsetY starts a new paragraph, and its offset
        /// plus GetWinHeigth of its height applies to the whole line.
        /// </summary>
        private void Leveling()
        {
            vLowHeight = 0;
            vOffsetYSum = 0;
            if (((CADText)mText.block.Entities[vFirstIndex]).textParse.offsetY != 0)
            {
                vText = (CADText)mText.block.Entities[vFirstIndex];
                vOffsetYSum = vText.textParse.offsetY + GetWinHeigth(vText.height);
                vIsNewParagraph = true;
            }
            I = vFirstIndex;
            while (I < vLastIndex)
            {
                vText = (CADText)mText.block.Entities[I];
                MakePosX();
                MakePosY();
                MakeTextPos();
                vText.Loaded(AConverter);
                I++;
            }
            if ((vVAlign > 3) && vMakeCorrect)
            {
                MakePositionByFraction(vVAlign);
            }
            // vText is the line's last entity here; for SHX box text one line spacing is
            // subtracted, since MakePosY did not add it for those.
            vPosY = vText.Box.bottom + vLowHeight;            
            vPosY = vPosY - GetLineSpacing(vText.height) * Convert.ToInt32(vText.isSHXBox);
            vIsNewParagraph = false;
        }

        /// <summary>
        /// Resets the layout cursor and levels the block line by line until every entity has been
        /// placed.
        /// </summary>
        private void LevelingString()
        {
            vFirstIndex = 0;
            vLastIndex = 0;
            vPosY = 0;
            vIsNewParagraph = true;
            while (vLastIndex < (mText.block.Count) && (vLastIndex != -1))
            {
                FindIndexs();
                Leveling();
            }
        }

        /// <summary>
        /// Resets vText to the MText's defaults: style, width factor, layer, height, color,
        /// thickness, an SHX font, vAlign 3 and a position at the current pen X. The vTextParse
        /// field is reattached with zero offsets so Parse starts clean, and underline follows
        /// vIsfmUnderline.
        /// </summary>
        private void MakeDefaultCADText()
        {
            vText.SetStyle(mText.Style);
            vText.scale = mText.Style.WidthFactor;
            vText.Layer = mText.Layer;

            vText.winFont = false;
            vText.sHXFont = "";
            vText.height = mText.Height;
            vText.vAlign = 3;
            vText.HAlign= 0;
            vText.point = new DPoint(X, 0, 0);
            vText.point1 = vText.point;
            vText.Color = mText.Color;
            vText.Text = "";
            vText.textParse = vTextParse;
            vText.textParse.offsetX = 0;
            vText.textParse.offsetY = 0;
            vText.textParse.textPos = CADTextPos.None;
            vText.thickness = (float) mText.Thickness;
            if (vIsfmUnderline)
            {
                vText.underline = true;
            }
        }

        /// <summary>
        /// Centres the shorter fraction part by padding it with spaces. The count uses integer
        /// division before rounding. Example: numerator length 1 and denominator length 5 give 4/2
        /// - 0.5 = 1.5, which Math.Round takes to 2. The loop then runs from 0 to 2, so the
        /// numerator gets three spaces on each side.
        /// </summary>
        private void Smoothing()
        {
			vCountSpace = (int) Math.Round((vDenominator.Text.Length - vText.Text.Length) / 2 - 0.5);			
            vStr = "";
            for (int m = 0; m <= vCountSpace; m++)
            {
                vStr += " ";
            }
            if (vCountSpace < 0)
            {
                vDenominator.Text = vDenominator.Text + vStr;
            }
            else
            if (vCountSpace > 0)
            {
                vText.Text = vStr + vText.Text + vStr;
            }

        }

        /// <summary>
        /// Splits a stacked run at its first '/', which also underlines the numerator, or else at
        /// its first '^'. Text before the separator becomes an upper part, and the text after it,
        /// from its first non-space, becomes a new denominator entity appended right after; the
        /// upper part then becomes a Fraction numerator. With the separator first, the run becomes
        /// a lower part, and a run with neither separator becomes a Word. X ends at the right edge
        /// of the widest part.
        /// </summary>
        private void MakeFraction()
        {
            vIsFraction = true;
            vPosSlash = vText.Text.IndexOf('/');
            if (vPosSlash == -1)
            {
                vIsFraction = false;
                vPosSlash = vText.Text.IndexOf('^');
            }
            if (vPosSlash != -1)
            {
                vStrOrg = vText.Text;
                if (vPosSlash > 0)
                {
                    vText.Text = vStrOrg.Substring(0, vPosSlash);
                    vText.textParse.textPos = CADTextPos.HiWord;
                    vText.Loaded(AConverter);
                    X = (float)vText.Box.right;
                    vStrOrg = vStrOrg.Remove(0, vPosSlash + 1);
                    vPosSlash = -1;
                    for (I = 0; I < vStrOrg.Length; I++)
                    {
                        if (vStrOrg[I] != ' ')
                        {
                            vPosSlash = I;
                            break;
                        }
                    }
                }
                else
                {
                    vPosSlash = -1;
                    vText.textParse.textPos = CADTextPos.LowWord;
                    I = 0;
                    // Only index 0 is tested and removed, so this strips the leading run of
                    // spaces, '^' and '/' characters.
                    while ((I < vText.Text.Length) && ((vText.Text[I] == ' ') || (vText.Text[I] == '^') || (vText.Text[I] == '/')))
                    {
                        vText.Text = vText.Text.Remove(0, 1);
                    }
                    vText.Loaded(AConverter);
                    X = (float)vText.Box.right;
                }
                if (vPosSlash > -1)
                {
                    vText.textParse.textPos = CADTextPos.Fraction;
                    vDenominator = new CADText();
                    vDenominator.textParse = new TextParse();
                    CopyTextOptions(vText, vDenominator);
                    vDenominator.point = vText.point;
                    vDenominator.point1 = vText.point1;
                    // The denominator takes the numerator's start point; MakePosX later gives it
                    // the numerator's X.
                    vDenominator.Text = vStrOrg.Substring(vPosSlash, vStrOrg.Length - vPosSlash);
                    AConverter.OnCreate(vDenominator);
                    mText.block.AddEntity(vDenominator);
                }
                if (vIsFraction)
                {
                    vText.underline = true;
                }
                if (vText.textParse.textPos == CADTextPos.Fraction)
                {
                    Smoothing();
                    vDenominator.Loaded(AConverter);
                    vText.Loaded(AConverter);
                    if (vText.Box.right > vDenominator.Box.right)
                    {
                        X = (float) vText.Box.right;
                    }
                    else
                    {
                        X = (float)vDenominator.Box.right;
                    }
                }
            }
            else
            {
                vText.textParse.textPos = CADTextPos.Word;
                X = (float)vText.Box.right;
            }
        }

        /// <summary>
        /// Returns the cross product A × B.
        /// </summary>
        private DPoint CProduct(DPoint A,DPoint B)
        {
			DPoint RESULT = new DPoint();
			RESULT.X = A.Y * B.Z - (A.Z * B.Y);
			RESULT.Y = A.Z * B.X - (A.X * B.Z);
			RESULT.Z = A.X * B.Y - (A.Y * B.X);
			return RESULT;
        }

        /// <summary>
        /// SHX fonts have no italic face, so italic is drawn as a 15 degree oblique angle.
        /// </summary>
        private void SetupFontStyleBySHX(CADText AText)
        {
            if (AText.italic)
            {
                AText.obliqueAngle = 15f;
            }
        }	
		/// <summary>
		/// Rebuilds mText.block from mText.Text, then sets the MText's box and matrix; the block is
		/// cleared first, so calling it again replaces earlier results.
		/// </summary>
		public void Loaded(CADConverter AConverter)
		{

            // Bold and italic carry over from one run to the next because Parse may switch them
            // partway through the string.
            bool vB = false;
            bool vI = false;
            this.AConverter = AConverter;
            
            S = CADConst.SetTextStr(mText.Text);
            vLevelText = new ArrayList();

            
            // A missing style falls back to the standard text style looked up by name.
            if (mText.Style == null)
            {
                mText.Style = AConverter.StyleByName(CADConst.sTextStyleStandardName);
            }
	  
            vLength = S.Length;
            vIndex = 0;
            vLevelText.Clear();
            vIsfmUnderline = false;
            vCarry = false;
            vCarryY = 0;
            vChangeLevelHeigth1 = 0;
            vChangeLevelHeigth2 = 0;
            X = 0;
            Y = 0;
            vLen = 0;
            vTextParse = new TextParse();
            mText.block.Entities.Clear();
            mText.block.loaded = false;
            while (vIndex < vLength)
            {
                vText = new CADText();
                vText.bold = vB;
                vText.italic = vI;
                vText.insideMText = true;
                MakeDefaultCADText();
                vCountLevel = vLevelText.Count;
                TextParsing tp = new TextParsing(vText);
                // Parse fills vText from S at vIndex, advances vIndex and receives the block; its
                // return value drives CarryString.
                vCarryCount = tp.Parse(S, ref vIndex, vLevelText, mText.block);
                vB = vText.bold;
                vI = vText.italic;
                if (!vText.winFont)
                {
                    SetupFontStyleBySHX(vText);                    
                }
                CarryString();
                // This run's parse state becomes the template for the next run in
                // MakeDefaultCADText.
                vTextParse = vText.textParse;
                // Runs with neither plain nor Unicode text are dropped, but their line breaks have
                // already gone into the carry.
                if ((vText.Text.Length > 0)	|| (vText.unicodeText.Length > 0))
                {
                    vText.PaperSpace = mText.PaperSpace;
                    AConverter.OnCreate(vText);
                    mText.block.AddEntity(vText);
                    vText.Loaded(AConverter);
                    // Only plain runs are wrapped to RectWidth; the pen then moves to the right
                    // edge of the block's last entity, which is a wrap remainder when the run was
                    // split.
                    if (vText.textParse.textPos == CADTextPos.None)
                    {
                        if (mText.RectWidth > 0)
                        {
                            DivisionString();
                        }
                        ((CADText)mText.block.Entities[mText.block.Count - 1]).Loaded(AConverter);
                        X = (float)((CADText)mText.block.Entities[mText.block.Count - 1]).Box.right;
                    }
                    else
                    {
                        MakeFraction();
                    }
                }
                else
                {
                    vText = null;
                }
            }

            // Positions are assigned only after all runs exist, since wrapping and fractions add
            // entities to the block.
            LevelingString();


            vLevelText.Clear();
            vLevelText = null;
            


            // AdjustChildren runs only for a non-empty block with a wrapping width and an Align
            // other than 0, 1, 4 or 7.
            if (mText.block.Count > 0 && mText.RectWidth > 0)
			{
                if (mText.Align != 0 && mText.Align != 1 && mText.Align != 4 && mText.Align != 7)
                {
                    mText.AdjustChildren();
				}
			}


            mText.block.loaded = false;
            mText.block.Loaded(AConverter);
            mText.block.inserts = 0;

            // The width is at least RectWidth, so a fixed-width MText is offset by its full box
            // even when its text is narrower. Example: text 40 wide in a box 50 wide with Align 5
            // gives offset.X 25 and offset.Y -Y/2.
            X = (float)(mText.block.Box.right - mText.block.Box.left);
            Y = (float)(mText.block.Box.top - mText.block.Box.bottom);
            if (X < mText.RectWidth) X = mText.RectWidth;
            byte VAlign = mText.Align;
            switch (VAlign)
            {
                case 2 : 
                case 5 : 
                case 8 : 
                    mText.block.offset.X = X / 2; break;
                case 3 : 
                case 6 : 
                case 9 : 
                    mText.block.offset.X = X; break;
                case 10 : 
                    mText.block.offset.X = 0; break;
            }
            switch (mText.Align)
            {
                case 4: 
                case 5: 
                case 6: 
                    mText.block.offset.Y = -Y / 2; break;
                case 7 : 
                case 8 : 
                case 9 : 
                    mText.block.offset.Y = -Y; break;
                // Align 10 shifts down by half the block height plus half the MText height.
                case 10 : 
                    mText.block.offset.Y = - Y / 2 - mText.Height / 2; break;
            }



            mText.resolveConverter = null;
            // A missing layer defaults to layer "0".
            if (mText.Layer == null)
            {
                mText.Layer = AConverter.LayerByName("0");
            }
	  
            // point1 is used as a direction vector here. The two cross products rebuild the
            // extrusion so it is perpendicular to point1, and after the pre-extrusion step the
            // rotation angle comes from that direction's X and Y. This is skipped when point1 is
            // illegal or equals the extrusion.
            if(mText.point1.X != CADConst.Illegal && mText.point1.Y != CADConst.Illegal && mText.point1 !=  mText.extrusion)
            {
                vPt = CProduct(mText.extrusion, mText.point1);
                mText.extrusion = CProduct(mText.point1, vPt);
                CADExtrusion.DoPreExtrusion(ref mText.point1, mText.extrusion);
                mText.SetAngle(CADConst.Degree((float) Math.Atan2(mText.point1.Y, mText.point1.X)));
            }
	  

            mText.box = mText.block.box;
            // The matrix first shifts by the reversed block offset, then scales, then rotates by
            // extrusion and angle, then moves to mText.point. The block's box is mapped through it
            // unless the box is invalid.
            mText.matrix = CADMatrix.MatXMat(CADMatrix.StdMat(new DPoint(1,1,1), CADExtrusion.Reverse(mText.block.Offset)), CADMatrix.StdMat(mText.scale, new DPoint(0,0,0)));
            mText.matrix = CADMatrix.MatXMat(mText.matrix, CADMatrix.MatFromExtr(mText.extrusion, mText.angle));
            mText.matrix = CADMatrix.MatXMat(mText.matrix, CADMatrix.StdMat(new DPoint(1,1,1), mText.point));
            if (!CADConst.IsBadRect(mText.box))
            {
                CADConst.TransRectCorners(ref mText.box, mText.matrix);
            }
		}
	}
}
