/*
 * Holds the drawing state carried while entities are iterated: scale, transformation matrix,
 * current insert, color, angle and an extra integer. Clone makes a copy whose matrix is cloned and
 * whose other reference field is shared; CADLine uses it to save and restore the converter's
 * Params around a clipped draw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CADImport
{
    public class CADIterate : ICloneable
    {
        public float xScale;                        //scale on X                    
        public float yScale;                        //scale on Y

        public CADMatrix matrix;
        public CADInsert insert;
        
        public Color color;               //current color
        public float angle;                         //rotate angle
        public int additional;

        public CADIterate()
        {
            matrix = new CADMatrix();
        }

        public object Clone()
        {
            CADIterate result = new CADIterate();
            result.xScale= xScale;
            result.yScale= yScale;
            // The matrix is cloned so the copy can be changed, as with IdentityMat, without
            // affecting the original; insert stays the same reference.
            result.matrix= (CADMatrix) matrix.Clone();
            result.insert= insert;
            result.color= color;
            result.angle= angle;
            result.additional= additional;
            
            return result;
        }
    }
}
