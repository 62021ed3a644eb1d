using System;
using System.Collections;

namespace CADImport
	{
	/// <summary>
	/// Класс символа для шрифтов формата SHX.
	/// </summary>
	public class SHXRecord : ICloneable
		{
		/// <summary>
		/// Whole-unit offset only, unlike the double offsets in this class.
		/// </summary>
		public ushort shapeNumber;		// номер символа
		public ushort defBytes;			// размер описания структуры символа в байтах
        public string shapeName;		// имя символа ascii
		public uint bytesPos;			// позиция начала структурного описания символа относительно начала шрифта

        // такой код используется, если файл содержит одно описание формы
        // все остальные фигуры базируются на этом описании.
        // Обычно использутся для построения многострочного текста.
        // Внимание! Фигуры разделяются нулем. В конце тако цепочки может быть ноль
        public string shapeBytes;		// описание КОДА символа в кодовой таблице шрифта

		/// <summary>
		/// May be null. Clone then leaves the copy's list null rather than creating an empty one.
		/// </summary>
		public ArrayList shapePoly;		// массив полилиний, описывающих данный символ
		public ArrayList shapePolyVert; // массив вершин полилиний
		public double xoff;				// смещение пера по X
		public double yoff;				// смещение пера по Y
		public double scaleoff;			// коэффициент масштабирования символа при создании многострочного текст
    									// в многострочном тексте высота букв и межстрочное расстояние определяется этим коэффициентом
        							    // например, словарь ROMANC.SHX (word словарь) дает в этом смещении +1.5
		public double firstDown;		// смещение первой точки рисования по Y
        public double lastDown;			// смещение последней точки рисования по Y
		public double top;				// максимальная координата по Y
		public double bottom;			// минимальная координата по Y
		public int start;				// смещение рисования строки по X.
        							    // используется для того, чтобы рисование строк начиналось с координаты x=0
        							    // например, в словаре kanjitxt это значение равно -3

        /// <summary>
        /// Глубокая копия объекта
        /// </summary>
        /// <returns></returns>
        public object Clone()
            {
            // Value fields and strings are copied as they are. Strings are immutable, so sharing
            // them between the two records has no side effect.
            SHXRecord tmp = new SHXRecord();

            tmp.shapeNumber = shapeNumber;
            tmp.defBytes    = defBytes;
            tmp.shapeName   = shapeName;
            tmp.bytesPos    = bytesPos;
            tmp.shapeBytes  = shapeBytes;

            // ArrayList.Clone is shallow. The copy gets its own list, but the polyline and vertex
            // objects inside stay shared with the original, so editing an element in place changes
            // both records.
            if( shapePoly != null) 
                tmp.shapePoly = (ArrayList)this.shapePoly.Clone();
            
            if( shapePolyVert != null) 
                tmp.shapePolyVert = (ArrayList)this.shapePolyVert.Clone();

            tmp.xoff        = xoff;        // смещение пера по X
            tmp.yoff        = yoff;        // смещение пера по Y
            tmp.scaleoff    = scaleoff;    // scale offset
            tmp.firstDown   = firstDown;   // первая позиция пера по Y
            tmp.lastDown    = lastDown;    // последняя позиция пера по Y
            tmp.top         = top;         // высота прописной "A" относительно 0
            tmp.bottom      = bottom;      // спуск буки "р". В качестве базовой линии используется линия по нижнему уровню обычных букв, без хвоста
            tmp.start       = start;       // offset вправо или влево при рисовании строки. Для того, чтобы начало строки всегда начиналось с 0

            return tmp;
            }

		}
	}
