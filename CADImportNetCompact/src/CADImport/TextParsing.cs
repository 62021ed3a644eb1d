/*
 * Splits a formatted text string into plain text runs and applies formatting codes to one CADText.
 * Parse starts at a caller-supplied index and appends ordinary characters to the text. Backslash
 * or '|' codes change font, height, color, alignment, paragraph offsets or emit special
 * characters. Parse stops at the first boundary that starts a new run and writes the resume
 * position back through aI. ALevelText acts as a stack of indices into ABlock's entities, marking
 * which earlier text serves as the style model for following runs. '{' pushes onto it and '}' pops
 * it. Result counts line breaks taken by PEnter.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CADImport
{
    public class TextParsing
    {
        private const char cnstSlash       = '\\';
        private const char cnstVertSlash   = '|';
        private const char cnstCommaPoint  = ';';
        private const char cnstLeftBracket = '{';
        private const char cnstRigthBracket= '}';
        private const char cnstSpace       = ' ';
        private const char cnstCover       = '^';
        private const char cnstComma       = ',';
        private const char cnstPoint       = '.';
        private const float cnstHeigth     = 0.083330266F;

        /// <summary>
        /// The text entity that receives the parsed characters and formatting; it is fixed at
        /// construction and reused for every Parse call.
        /// </summary>
        private CADText textObj;
        /// <summary>
        /// Guard so that SetupLastOptions copies the model style at most once per Parse call.
        /// </summary>
        private bool vSetupLastOptinos;
        /// <summary>
        /// Ensures that at most one level entry is pushed onto ALevelText per Parse call.
        /// </summary>
        private bool vIsChangeLevel;
        private int  vIndexTextModel;
        /// <summary>
        /// Holds S.Length, the exclusive end of the string being parsed.
        /// </summary>
        private int  vLengthS;
        /// <summary>
        /// Set by PUnicode; once true, the Parse loop stops after the current character.
        /// </summary>
        private bool vDone;

        /// <summary>
        /// Field rather than local: PEnter increments it, End passes it by reference, and Parse
        /// returns it.
        /// </summary>
        private int    Result;
        /// <summary>
        /// Cursor into S shared by all helpers. Each helper leaves it on the last character it
        /// consumed, so the Parse loop's increment moves past it.
        /// </summary>
        private int    I;
        private string S;
        private CADBlock ABlock;
        private ArrayList ALevelText;

        public TextParsing(CADText AText)
        {
            textObj = AText;
        }

        /// <summary>
        /// Parses with the CADConst.N format provider and returns 0 for any text that fails to
        /// parse.
        /// </summary>
        public float StringToFloat(string AStr)
        {
            try
            {
                return Convert.ToSingle(AStr, CADConst.N);
            }
            catch { return 0;}
        }

        /// <summary>
        /// Reads the character after 'A': '1' centers, '2' aligns top, and any other character
        /// aligns bottom. For example "\A1;" centers the text.
        /// </summary>
        private void PAlign()
        {
            I++;
            if (S[I] == '1')
                textObj.vAlign = TVAlign.tvaCenter;
            else if (S[I] == '2')
                textObj.vAlign= TVAlign.tvaTop;
            else
                textObj.vAlign= TVAlign.tvaBottom;
        }

        /// <summary>
        /// Steps past the 'I' of "^I" and indents the run by six text heights: height 2.5 gives
        /// offsetX 15.
        /// </summary>
        private void PParagraph()
        {
            I++;
            textObj.textParse.offsetX = 6.0 * textObj.height;
        }

        /// <summary>
        /// Moves the run down one line (winTextHeightFactor × height) and counts it in Result,
        /// unless the code was introduced by '|' instead of a backslash.
        /// </summary>
        private void PEnter()
        {
            if (S[I - 1] != cnstVertSlash)
            {
                textObj.textParse.offsetY -= (CADConst.winTextHeightFactor * textObj.height);
                Result++;
            }
        }

        /// <summary>
        /// Reports the characters that end a code argument: backslash, ';', '{', '}' and '|'.
        /// </summary>
        private bool IsSplitter(int AIndex)
        {
            if ((S[AIndex] == cnstSlash) || (S[AIndex] == cnstCommaPoint) || (S[AIndex] == cnstLeftBracket) || (S[AIndex] == cnstRigthBracket) || (S[AIndex] == cnstVertSlash))
                return true;
            return false;
        }

        /// <summary>
        /// Collects the font name up to the next splitter, then backs up one position so the
        /// splitter is handled by the main loop. A name containing ".shx" is treated as an SHX font
        /// and any other name as a Windows font. Bold and italic are reset in both cases.
        /// </summary>
        public void PFont()
        {
            string AFont = "";
            I++;
            while ((I <= vLengthS) && !IsSplitter(I))
            {
                AFont += S[I];
                I++;
            }
            I--;
            if (AFont.IndexOf(".shx") == -1)
            {
                textObj.sHXFont = "";
                textObj.fontName = AFont;
                textObj.winFont = true;
            }
            else
            {
                textObj.sHXFont = AFont;
                textObj.fontName = AFont;
                textObj.winFont = false;
            }
            textObj.bold = false;
            textObj.italic = false;
        }

        /// <summary>
        /// Only '1' switches bold on; any other character leaves bold as it was.
        /// </summary>
        private void PFontBold()
        {
            I += 1;
            if (S[I] == '1')
                textObj.bold = true;
        }

        /// <summary>
        /// Reads the color number up to ';' or '|'. On '|' the cursor steps back so that '|' is
        /// parsed next. The color is applied only when the code was not introduced by '|'. An empty
        /// or non-numeric value makes Convert.ToInt32 throw.
        /// </summary>
        public void PFontColor()
        {
            string ATemp = "";
            bool AYes = (!(S[I - 1] == cnstVertSlash));
            I += 1;
            while (I <= vLengthS)
            {
                if (S[I] == cnstVertSlash)
                {
                    I -= 1;
                    break;
                }
                if (S[I] == cnstCommaPoint)
                    break;
                ATemp += S[I];
                I += 1;
            }
            if (AYes)
                textObj.Color = CADConverter.IntToColor(Convert.ToInt32(ATemp));
        }

        private void PFontItalic()
        {
            I += 1;
            if (S[I] == '1')
                textObj.italic = true;
            else
                textObj.italic = false;
        }

        /// <summary>
        /// Copies the text after "\S" up to ';' into Text. If ';' is found, textPos becomes
        /// Fraction, which ends the Parse loop. Otherwise the collected text is kept as the literal
        /// "\S…" characters. Either way, one level entry pointing at the next block index is pushed
        /// for this call.
        /// </summary>
        private void PFraction()
        {
            I += 1;
            textObj.Text = "";
            bool ALogic = S[I] == cnstCommaPoint;
            while ((I <= vLengthS) && !ALogic)
            {
                textObj.Text += S[I];
                I += 1;
                ALogic = S[I] == cnstCommaPoint;
            }
            if (ALogic)
                textObj.textParse.textPos = CADTextPos.Fraction;
            else
                textObj.Text = cnstSlash + "S" + textObj.Text;
            if (!vIsChangeLevel)
            {
                vIsChangeLevel = true;
                ALevelText.Add(ABlock.Count);
            }
        }

        /// <summary>
        /// Reads a number of digits, '.' and ',' after 'H'. An 'x' at the stopping character makes
        /// the value relative to the current height. For "\H2x;" with height 1.5, the new height is
        /// 3 and the delta is 1.5. Bottom-aligned text moves up by 1.5, centered text by 0.75, and
        /// top-aligned text stays put. A value of -1 keeps the height unchanged.
        /// </summary>
        private void PHeight()
        {
            string ATemp;
            bool ALogic;
            float AHeight;
            int ALenS = 0;
            I += 1;
            ALogic = false;
            while (I < vLengthS)
            {
                ALogic = ALogic | (S[I] == 'x') | (S[I] == 'X');
                if (
                  (S[I] == cnstCommaPoint) ||
                  (
                   (S[I] != '0') &&
                   (S[I] != '1') &&
                   (S[I] != '2') &&
                   (S[I] != '3') &&
                   (S[I] != '4') &&
                   (S[I] != '5') &&
                   (S[I] != '6') &&
                   (S[I] != '7') &&
                   (S[I] != '8') &&
                   (S[I] != '9') &&
                   (S[I] != cnstPoint) &&
                   (S[I] != cnstComma)
                  )
                 )
                {
                    break;
                }
                ALenS += 1;
                I += 1;
            }
            ATemp = S.Substring(I - ALenS, ALenS);
            if (ATemp == "") return;
            AHeight = Convert.ToSingle(ATemp, CADConst.N);
            if (ALogic) AHeight = (float) (AHeight * textObj.height);
            if (AHeight == -1) AHeight = (float) textObj.height;
            AHeight = (float) (AHeight - textObj.height);
            switch (textObj.vAlign)
            {
                case TVAlign.tvaBottom:
                    textObj.point.Y += AHeight;
                    break;
                case TVAlign.tvaCenter:
                    textObj.point.Y += (AHeight / 2.0F);
                    break;
            }
            textObj.height += AHeight;
            // Stepping back onto ';' lets the loop increment land on it, and the main loop ignores
            // it.
            if ((I < vLengthS) && (S[I] == cnstCommaPoint)) I -= 1;
        }

        /// <summary>
        /// Takes the height and X position from the text at the top of the level stack and moves
        /// the current run down by that height, starting a new line under the model.
        /// </summary>
        private void PLower()
        {
            if (ALevelText.Count > 0)
            {
                vIndexTextModel = (int)(ALevelText[ALevelText.Count - 1]);
                textObj.height = ((CADText)ABlock.Entities[vIndexTextModel]).height;
                textObj.point.X = ((CADText)ABlock.Entities[vIndexTextModel]).point.X;
                textObj.point.Y -= textObj.height;
            }
        }

        public void PReadForFutureVersions()
        {
            int     J;
            string ATemp;
            for (J = I + 1; J < S.Length; J++)
                if ((S[J] == cnstSlash) || (S[J] == cnstCommaPoint)) break;
            ATemp = S.Substring(I + 1, J - I - 1);
            if (ATemp.Length > 0)
            {
                StringToFloat(ATemp);
            }
            I = J;
        }

        /// <summary>
        /// Handles "\pi…;" by first skipping "pi" and gathering the arguments up to ';'. The
        /// arguments are comma-separated: the first gives paramPI, and each later one has its comma
        /// plus one letter skipped. For "1,l2,t3" that yields 1, 2 and 3 for paramPI, paramPL and
        /// paramPT, each multiplied by the same factor. Values that fail to parse become 0.
        /// </summary>
        public void PTagPI()
        {
            string ALenT= "";
            string vTmpModel= "";
            I += 2;
            while ((I < vLengthS) && (S[I] != cnstCommaPoint))
            {
                ALenT += S[I];
                I += 1;
            }
            int ALength = 0;
            vTmpModel = "";
            while ((ALength < ALenT.Length) && (ALenT[ALength] != cnstComma))
            {
                vTmpModel += ALenT[ALength];
                ALength++;
            }
            ALength += 2;
            textObj.textParse.paramPI = 0.99996316F * StringToFloat(vTmpModel);
            vTmpModel = "";
            while ((ALength < ALenT.Length) && (ALenT[ALength] != cnstComma))
            {
                vTmpModel += ALenT[ALength];
                ALength++;
            }
            ALength += 2;
            textObj.textParse.paramPL = 0.99996316F * StringToFloat(vTmpModel);
            vTmpModel = "";
            while ((ALength < ALenT.Length) && (ALenT[ALength] != cnstCommaPoint))
            {
                if (ALenT[ALength] == cnstComma) break;
                vTmpModel += ALenT[ALength];
                ALength++;
            }

            textObj.textParse.paramPT = 0.99996316F * StringToFloat(vTmpModel);
        }

        /// <summary>
        /// Skips "pt" and collects the argument up to ';'. When the argument holds a comma, only
        /// the text from that comma onward is parsed into paramPT.
        /// </summary>
        private void PTagPT()
        {
            int APos = 0;
            string ALenT = "";
            I += 2;
            while ((I <= vLengthS) && (S[I] != cnstCommaPoint))
            {
                ALenT += S[I];
                I += 1;
            }
            APos = ALenT.IndexOf(cnstComma);
            if (APos > -1) ALenT = ALenT.Remove(0, APos);
            textObj.textParse.paramPT = (0.99996316F * StringToFloat(ALenT));
        }

        /// <summary>
        /// Skips "pl", collects the argument up to ';' and parses the whole of it into paramPL.
        /// When a letter follows a comma, the part after that letter (or after three characters
        /// when "tz" is present) is parsed into paramPT.
        /// </summary>
        public void PTagPL()
        {
            int APos;
            int ACommaPos;
            string ALenT= "";
            string vTmpModel= "";
            I += 2;
            while ((I <= vLengthS) && (S[I] != cnstCommaPoint))
            {
                vTmpModel+= S[I];
                I += 1;
            }
            ACommaPos = vTmpModel.IndexOf(cnstComma);
            if (ACommaPos > -1)
            {
                if ((vTmpModel[ACommaPos + 1] < '0') || (vTmpModel[ACommaPos + 1] > '9'))
                {
                    APos = vTmpModel.IndexOf("tz");
                    if (APos == -1)
                        ALenT= vTmpModel.Substring(ACommaPos + 2, vTmpModel.Length - ACommaPos - 2);
                    else
                        ALenT= vTmpModel.Substring(ACommaPos + 3, vTmpModel.Length - ACommaPos - 3);
                }
                APos = ALenT.IndexOf(cnstComma);
                if (APos > -1)
                    ALenT = ALenT.Remove(0, APos);
                textObj.textParse.paramPT = (0.99996316F * StringToFloat(ALenT));
            }
            textObj.textParse.paramPL = (0.99996316F * StringToFloat(vTmpModel));
        }

        /// <summary>
        /// Requires five characters after 'U', such as "+0041"; Substring throws if fewer remain.
        /// The cursor ends on the last hex digit. Both branches return true, so a Unicode code
        /// always ends the current Parse call.
        /// </summary>
        private bool PUnicode()
        {
            bool Result;
            string ATemp;

            I += 1;
            ATemp = S.Substring(I, 5);
            Result = ATemp == "+2205";
            if (Result)
            {
                    // The sequence "+2205" is rendered as character code 198 of the Symbol font
                    // instead of being decoded.
                    I += 4;
                    textObj.fontName = "Symbol";
                    textObj.Text += Convert.ToChar(198);
            }
            else
            {
                I += 4;
                // Two hex pairs form the high and low bytes of the character: "+0041" gives 0x00
                // << 8 | 0x41 = 0x41. The character is added to unicodeText, the whole of which
                // becomes Text, and a new level entry is pushed.
                string AUniChar = Convert.ToChar((CADConst.StringHexToIntDef(ATemp.Substring(1, 2)) << 8) | CADConst.StringHexToIntDef(ATemp.Substring(3, 2))) + "";
                textObj.unicodeText += AUniChar;
                textObj.Text = textObj.unicodeText;
                Result = true;
                vIsChangeLevel = true;
                ALevelText.Add(ABlock.Count);
            }
            return Result;
        }

        private void PWeigth()
        {
            int     J;
            string ATemp;
            for (J = I + 1; J < S.Length; J++)
                if ((S[J] == cnstSlash) || (S[J] == cnstCommaPoint)) break;
            ATemp = S.Substring(I + 1, J - I - 1);
            if (ATemp.Length > 0)
                textObj.scale = StringToFloat(ATemp);
            I = J;
        }

        private void PMCode() { }

        /// <summary>
        /// Dispatches on the code letter after the backslash or '|'. Letters are matched without
        /// regard to case, but 'L' and 'P' also check the original case. Recognized codes return.
        /// The letters listed with break fall through to the trailing check, which emits a literal
        /// backslash.
        /// </summary>
        private void PMakeTextOption()
        {
            I += 1;
            char cnst = (S.ToUpper())[I];
            switch (cnst)
            {
                case 'A':
                    PAlign();
                    return;
                
                case 'B':
                    PFontBold();
                    return;
                
                case 'C':
                    PFontColor();
                    return;
                
                case 'F':
                    PFont();
                    return;
                
                case 'H':
                    PHeight();
                    return;
                
                case 'I':
                    PFontItalic();
                    return;
                
                case 'L':
                    // Uppercase "\L" turns underline on and lowercase "\l" turns it off.
                    if (S[I] == 'L')
                        textObj.underline = true;
                    else
                        textObj.underline = false;
                    return;
                
                case 'M':
                    PMCode();
                    return;
                
                case 'P':
                    // Uppercase "\P" is a line break. Lowercase "\p" is followed by l, i or t for
                    // paragraph tags, and any other letter skips the paragraph code up to ';' or
                    // '|'.
                    if (S[I] == 'P')
                        PEnter();
                    else if (I < vLengthS)
                        switch ((S.ToUpper())[I + 1])
                        {
                            case 'L':
                                PTagPL();
                                break;
                            case 'I':
                                PTagPI();
                                break;
                            case 'T':
                                PTagPT();
                                break;
                            default:
                                PReadParagraph();
                                break;
                        }
                    return;
                
                case 'S':
                    PFraction();
                    return;
                
                case 'T':
                    PReadForFutureVersions();
                    return;
                
                case 'U':
                    vDone = PUnicode();
                    return;
                
                case 'W':
                    PWeigth();
                    return;
                
                case '$':
                    PLower();
                    return;
                
                case 'D':
                    break;
                
                case 'E':
                    break;
                
                case 'G':
                    break;
                
                case 'J':
                    break;

                case 'K':
                    break;

                case 'N':
                    break;

                case 'Q':
                    break;

                case 'R':
                    break;

                case 'V':
                    break;

                case 'O':
                    return;
            }
            // An unhandled code that directly follows a backslash is kept as a literal backslash.
            // A doubled backslash also skips its second character.
            if (I > 1 && S[I - 1] == cnstSlash)
            {
                textObj.Text += cnstSlash;
                if (S[I] == cnstSlash) I += 1;
            }
        }

        /// <summary>
        /// Skips an unsupported paragraph code, stopping on its ';' or '|'.
        /// </summary>
        private void PReadParagraph()
        {
            while ((I <= vLengthS) && (S[I] != cnstCommaPoint) && (S[I] != cnstVertSlash))
            {
                I += 1;
            }
        }

        /// <summary>
        /// Copies style from the text whose index is at the top of ALevelText into textObj: height,
        /// width factor, layer, font, alignment, oblique angle, color and underline. An empty stack
        /// or an index at or beyond ABlock.Count leaves textObj unchanged.
        /// </summary>
        private void SetupLastOptions()
        {
            vIndexTextModel = -1;
            if (ALevelText.Count > 0)
                vIndexTextModel = (int)ALevelText[ALevelText.Count - 1];
            if ((vIndexTextModel > -1) && !vSetupLastOptinos && (vIndexTextModel < ABlock.Count))
            {
                CADText ATextModel = (CADText)ABlock.Entities[vIndexTextModel];
                textObj.height = ATextModel.height;
                textObj.scale = ATextModel.style.WidthFactor;
                textObj.Layer = ATextModel.Layer;
                textObj.winFont = ATextModel.winFont;
                textObj.sHXFont = ATextModel.sHXFont;
                textObj.height = ATextModel.height;
                textObj.vAlign = ATextModel.vAlign;
                textObj.HAlign = ATextModel.HAlign;
                textObj.obliqueAngle = ATextModel.obliqueAngle;
                textObj.HAlign = ATextModel.HAlign;
                textObj.Color = ATextModel.Color;
                textObj.fontName = ATextModel.fontName;
                vSetupLastOptinos = true;
                textObj.underline = ATextModel.underline;
            }
        }

        /// <summary>
        /// Returns true when the text at the top-of-stack index is blank from its second character
        /// on, or when that index has no entity yet. Returns false when the stack is empty. Parse
        /// uses it to reuse the stack slot of a blank run instead of pushing a new one.
        /// </summary>
        private bool IsLastOnlySpace()
        {
            int J, APos;
            string ATemp;
            bool AResult = false;
            if (ALevelText.Count > 0)
            {
                AResult = true;
                APos = (int) ALevelText[ALevelText.Count - 1];
                if (ABlock.Count < APos)
                    APos = ABlock.Count;
                ATemp = "";
                if (APos < ABlock.Count)
                    ATemp = ((CADText) ABlock.Entities[APos]).Text;
                for (J = 1; J < ATemp.Length; J++)
                {
                    if (ATemp[J] != cnstSpace)
                    {
                        AResult = false;
                        break;
                    }
                }
            }
            return AResult;
        }

        /// <summary>
        /// The caller passes the start index by reference and receives the index where this run
        /// ended, so repeated calls walk the string run by run. Each call resets the per-run flags
        /// and clears Text.
        /// </summary>
        public int Parse(string aS, ref int aI, ArrayList aLevelText, CADBlock aBlock)
        {
            S = aS;
            I = aI;
            ABlock = aBlock;
            ALevelText = aLevelText;
            vSetupLastOptinos = false;
            textObj.Text = "";
            vDone = false;
            vIsChangeLevel = false;
            vLengthS = S.Length;
            // The loop also ends once a fraction has set textPos or a Unicode code has set vDone.
            for (; I < vLengthS && (textObj.textParse.textPos == 0 && !vDone); I++)
            {
                switch (S[I])
                {
                    case cnstSlash:
                    case cnstVertSlash:
                        if (textObj.Text.Length == 0)
                        {
                            SetupLastOptions();
                            PMakeTextOption();
                        }
                        else if (I < vLengthS && S[I + 1] != cnstSlash)
                        {
                            if (!vIsChangeLevel)
                            {
                                vIsChangeLevel = true;
                                if (!IsLastOnlySpace())
                                    ALevelText.Add(ABlock.Count);
                                else
                                    ALevelText[ALevelText.Count - 1] = ABlock.Count;
                            }
                            End(ref Result);
                            
                            aS = S;
                            aI = I;
                            aBlock = ABlock;
                            aLevelText = ALevelText;
                            return Result;
                        }
                        else
                        {
                            // A doubled backslash after text becomes one literal backslash, and
                            // its second character is skipped.
                            I++;
                            textObj.Text += cnstSlash;
                        }
                        break;

                    case cnstLeftBracket:
                        // A '{' after collected text ends the run on the brace, so the next call
                        // opens the group. At the start of a run, the model style is applied and a
                        // level entry is pushed for the new group.
                        if (textObj.Text.Length > 0)
                        {
                            End(ref Result);

                            aS = S;
                            aI = I;
                            aBlock = ABlock;
                            aLevelText = ALevelText;
                            return Result;
                        }
                        else if (I > 0)
                        {
                            SetupLastOptions();
                            if (!vIsChangeLevel)
                            {
                                vIsChangeLevel = true;
                                ALevelText.Add(ABlock.Count);
                            }
                        }
                        break;

                    case cnstRigthBracket:
                        // Steps past '}' and pops the group's level entry, so following runs take
                        // their style from the enclosing group's model.
                        I++;
                        
                        if (ALevelText.Count > 0)
                            ALevelText.RemoveAt(ALevelText.Count - 1);

                        End(ref Result);

                        aS = S;
                        aI = I;
                        aBlock = ABlock;
                        aLevelText = ALevelText;
                        return Result;

                    case cnstCover:
                        if (textObj.Text.Length == 0)
                        {
                            // "^I" at the start of a run becomes a paragraph indent. After
                            // collected text, "^I" ends the run so the indent belongs to the next
                            // one. Any other '^' is kept as a literal character.
                            if ((S.ToUpper())[I + 1] == 'I')
                                PParagraph();
                            else
                                textObj.Text += S[I];
                        }
                        else
                        {
                            if (S[I + 1] == 'I')
                            {
                                End(ref Result);

                                aS = S;
                                aI = I;
                                aBlock = ABlock;
                                aLevelText = ALevelText;
                                return Result;
                            }
                            else
                                textObj.Text += S[I];
                        }
                        break;
                    
                    case cnstCommaPoint:
                        break;

                    default:
                        textObj.Text += S[I];
                        break;
                }
            }
            End(ref Result);

            aS = S;
            aI = I;
            aBlock = ABlock;
            aLevelText = ALevelText;
            return Result;
        }

        /// <summary>
        /// Applies the model style if no code has done so yet. When exactly one line break was
        /// counted, offsetY is reset to 0 and PEnter steps one line down again, so the run sits one
        /// line below the origin.
        /// </summary>
        void End(ref int Result)
        {
            if (!vSetupLastOptinos)
                SetupLastOptions();
            if (Result == 1)
            {
                textObj.textParse.offsetY = 0;
                Result = 0;
                PEnter();
            }
        }
    }
}
