/*
 * Finds which entity lies under a point by drawing each entity into a hidden 2048×2048 bitmap in a
 * colour whose RGB value is the entity's 1-based number in a list, then reading that pixel back. A
 * caller calls AddElement before drawing each entity with Pen and Brush on Graph. GetMatrix maps a
 * pixel back to its entity, and Clear empties the list and paints the bitmap black again.
 */
using System.Collections;
using System.Drawing;
using CADImport;

namespace ObjectsSelection
{
    /// <summary>
    /// Невидимая картинка, на которой каждый объект рисуется своим цветом:
    /// цвет точки - номер объекта в списке, 0 - пустое место
    /// </summary>
    public class SelectionMatrix
    {
        private const int size = 2048;
        private Bitmap bitmap;
        private Graphics graph;
        /// <summary>
        /// Width 5 makes thin lines cover several pixels, so a point close to a line still finds
        /// it.
        /// </summary>
        private Pen pen = new Pen(Color.Black, 5);
        private SolidBrush brush = new SolidBrush(Color.Black);
        private ArrayList elements = new ArrayList();

        public Graphics Graph
        {
            get
            {
                if (graph == null)
                {
                    // Created on first use, so GetMatrix returns null until something has asked
                    // for Graph.
                    bitmap = new Bitmap(size, size);
                    graph = Graphics.FromImage(bitmap);
                    graph.Clear(Color.Black);
                }
                return graph;
            }
        }

        public Pen Pen
        {
            get { return pen; }
        }

        public Brush Brush
        {
            get { return brush; }
        }

        /// <summary>
        /// Следующий объект рисуется цветом своего номера
        /// </summary>
        public void AddElement(CADEntity entity)
        {
            elements.Add(entity);
            // The count after adding is the colour, with alpha forced to 255. For example, the
            // third entity gets RGB 0x000003, which leaves black (0) for empty space.
            Color color = Color.FromArgb(255, Color.FromArgb(elements.Count));
            pen.Color = color;
            brush.Color = color;
        }

        public void Clear()
        {
            elements.Clear();
            if (graph != null)
                graph.Clear(Color.Black);
        }

        /// <summary>
        /// Объект, нарисованный в точке (x, y), или null
        /// </summary>
        public CADEntity GetMatrix(int x, int y)
        {
            if (bitmap == null || x < 0 || y < 0 || x >= size || y >= size)
                return null;
            // Masking off alpha gives back the number, so 3 maps to elements[2].
            int index = bitmap.GetPixel(x, y).ToArgb() & 0xFFFFFF;
            if (index == 0 || index > elements.Count)
                return null;
            return (CADEntity)elements[index - 1];
        }
    }
}
