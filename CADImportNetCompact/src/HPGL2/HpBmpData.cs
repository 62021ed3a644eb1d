using System;
using Math = System.Math;

namespace HPGL2
    {
    /// <summary>
    /// All fields are internal, so they can be set only from this assembly. A default instance has
    /// every field zero.
    /// </summary>
    public struct HpBmpData
        {
        internal byte ClrSpace;
        internal byte Encode;

        internal byte BitsNdx;   //Total Index Bits
        internal byte BitsRed;
        internal byte BitsGrn;
        internal byte BitsBlue;

        internal ushort WRed;    //Width of red component source pixel in bits
        internal ushort WGrn;    //Width of green component source pixel in bits
        internal ushort WBlu;    //Width of blue component source pixel in bits

        internal ushort BRed;    //Bits assigned2d as DWORDS for RGB components
        internal ushort BGrn;
        internal ushort BBlu;
        };

    // -------------------- Procedures PCL ----------------
    // обработчик события встречи команды PCL 
    public delegate void PCLProc(char cmd, bool rel, int param);
    }
