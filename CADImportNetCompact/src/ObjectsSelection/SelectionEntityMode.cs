/*
 * Three selection modes with fixed numeric values 0, 1 and 2.
 */
using System;

using Math = System.Math;

namespace ObjectsSelection
    {
    //Объекты
    public enum SelectionEntityMode
        {
        Disabled = 0,
        //Полностью
        Enabled = 1,
        //Только матрица
        MatrixOnly = 2
        };

    }
