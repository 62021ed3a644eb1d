using System;
using System.Windows.Forms;
using HPGL2;
using Math = System.Math;

namespace CADImport
    {
    #region Events

    // общий обработчик событий
    public delegate void EventHandler(object Sender);
    // обработчик точки
    public delegate void FPointProc(DPoint P);
    #endregion

    }
