using System;
using HPGL2;
using System.Windows.Forms;
using Math = System.Math;
using DWG;

namespace CADImport
    {
    #region Events
    /// <summary>
    /// The getter and setter pair work on the same ObjectsSelection.SelectionEntityMode value.
    /// </summary>
    internal delegate ObjectsSelection.SelectionEntityMode
                                    GetSelectionMatrixModeProc();
    internal delegate void
    SetSelectionMatrixModeProc(ObjectsSelection.SelectionEntityMode mode);
    // Обработчик, вызываемый при закрашивании
    public delegate void CADEntityProc(CADEntity Ent);
    // Обработчик незакрашенного Spline для закрашивания его
    internal delegate void CADSplineProc(DPoint P);
    #endregion

    #region Import/Draw
    // Состояние ImportFile
    internal enum ImportMode { View, Import };
    #endregion

    #region Types
    // Состояние Вида
    public enum CADViewDirection { Top, Bottom, Left, Right, Front, Back, SWIsometric, SEIsometric, NWIsometric, NEIsometric };
    // Используемая при прорисовке ось
    public enum Axes { X, Y, Z };
    // Тип разделов конвертируемого файла
    public enum ConvSection {
                            Tables,
                            Blocks,
                            Entities,
                            LTypes,
                            Layers,
                            Styles,
                            DimStyles,
                            BlockRecords
                            };
    // Тип используемого шрифта
    public enum SHXKinds { NormSHX, BigSHX, UnicodeSHX };
    // Структура шрифта углов
    public struct SHXVertex
        {
        /// <summary>
        /// SHXVertex is a struct, so each assignment copies all four fields; changing a copy does
        /// not change the vertex it came from.
        /// </summary>
        public double x;
        public double y;
        public double bulge;
        public bool penDown;
        };
    // Способ вывода текста
    public enum TextGeneration { Normal, Backward, UpSideDown };
    // Структура стиля текста
    public struct TextStyle
        {
        /// <summary>
        /// TextStyle is a value type: a style taken from a list and edited must be stored back, or
        /// the edit is lost.
        /// </summary>
        public string fontPath;
        public string fontName;
        public string bigFontPath;
        public string name;
        /// <summary>
        /// textGeneration and the upSideDown and backwards flags are separate fields; nothing in
        /// this struct keeps them in step.
        /// </summary>
        public TextGeneration textGeneration;
        public Double obliqueAngle;
        public Double width;
        public Boolean vertical;
        public Boolean upSideDown;
        public Boolean backwards;
        public int fontIndex;
        public int bigFontIndex;
        public Boolean fontExists;
        };

    // Состояние 3DStates
    public enum s3DStates { X, Y, Z, XY };
    // Вспомогательные типы
    internal enum CADTextPos { None, Fraction, Denominator, Word, HiWord, LowWord };

    internal struct TextParse
        {
        public double offsetX;
        public double offsetY;
        public double paramPI;
        public double paramPL;
        public double paramPT;
        public CADTextPos textPos;
        };
    // Типы штриховок
    public enum CADHatchType { None, Polyline, Circle, Ellipse, Spline, Stop };
    // Стиль штриховок
    public enum CADHatchStyle {
                          Solid,						// solid filled region 
                          PatternData,					// according to a vector pattern given by PatternData and 
                          Horizontal,					// lines horizontal
                          Vertical,						// lines vertical
                          FDiagonal,					// lines of positive slope (45 degrees) 
                          BDiagonal,					// lines of negative slope
                          Cross,						// cross-hatching where horizontal and vertical lines cross 
                          DiagCross,					// crossing lines (45 degrees) - diagonal cross-hatching
                          Normal						// parsed lines drawn as one polyline
                          };
    // ширина границы растра - в глобальных координатах или в долях экрана.
    public enum CADBorderType { Global, Ratio };
    // Режим прорисовки
    public enum CADDrawMode { Normal, Black, Gray };
    //---- Spaces -----
    // тип проекции сцены
    public enum CADSpace { S2D, S3D, Undefined };

    // стиль пера
    public enum PenStyle { Solid, Dash, Dot, DashDot, DashDotDot, Clear, InsideFrame };

    // служебные структуры и методы ------------------------
    // контроль выполнения
    internal enum ProgressStage
        {
        // вначале
        Starting,
        // в процессе
        Running,
        // окончание
        Ending
        };
    // параметры печати
    internal struct PlotSettings
        {
        public int plotPaperUnits;
        };
    // Структура линии с признаком базовой точки
    public struct LineWithBaseP
        {
        /// <summary>
        /// A struct copy holds its own P1, P2 and BP; moving one copy leaves the others where they
        /// were.
        /// </summary>
        public DPoint P1;
        public DPoint P2;
        public DPoint BP;
        }
    #endregion
    }
