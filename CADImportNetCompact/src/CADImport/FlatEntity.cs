/*
 * Batches flattened 2D geometry. FlatEntity keeps X,Y pairs in one list of doubles, group sizes in
 * Counts, and a running bounding box. FlatPoly merges polylines of equal color and width, and
 * FlatHatch merges polypolygons of equal color. Callers check Accepts before Add so each batch
 * stays uniform and within its size limit.
 */
using System;
using System.Collections;
using System.Drawing;

namespace CADImport
{

    public class FlatEntity : CADPlotEntity {
        
        /// <summary>
        /// Union of the boxes of everything added, starting from CADConst.BadRect.
        /// </summary>
        internal DRect box;
        
        /// <summary>
        /// Flat list of doubles, X then Y for each point; Counts records how they group.
        /// </summary>
        private ArrayList points;
        private ArrayList counts;
        private Color color;

        
        public FlatEntity()
        {
            box = CADConst.BadRect();
            points = new ArrayList();
            counts = new ArrayList();
        }

        /// <summary>
        /// Doubles index because each point takes two slots, so point 3 reads slots 6 and 7. Z is
        /// always 0.
        /// </summary>
        public DPoint GetXY(int index)
        {

            DPoint res;
            index += index;
            res.X = (double)points[index];
            res.Y = (double)points[index + 1];
            res.Z = 0;
            return res;
        }
        
        public void SetXY(int index, DPoint val)
        {
            index += index;
            double tmp = val.X;
            points[index] = tmp;
            tmp = val.Y;
            points[index + 1] = tmp;
        }

        public override DRect Box
        {
            get
            {
                return box;
            }
        }

        public override Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }
        
        /// <summary>
        /// Number of points, half the slot count.
        /// </summary>
        public int PCount()
        {
            return (points.Count >> 1);
        }
        
        
        public ArrayList Points
        {
            get { return points; }
        }

        public ArrayList Counts
        {
            get { return counts; }
        }


    };
    
     public class FlatPoly : FlatEntity {

         private double width;

         public double Width
         {
             set { width = value; }
             get { return width; }
         }

        /// <summary>
        /// Reports the batch width as thickness; assignments are ignored.
        /// </summary>
        internal override double Thickness
		{
			get { return width;}
			set{}
		}

		

		/// <summary>
		/// Keeps the batch below 16384 points. Once it has points, the polyline must also match its
		/// color and have width equal to p.Thickness.
		/// </summary>
		public bool Accepts(CADPolyLine p) {
			 bool res = (PCount() + p.DottedSingPts.Count < 16384);
			if ((res) && (Points.Count>0)) {
				res = (Color == p.Color) && (width == p.Thickness);
			}
			return  res;
		}
		
		/// <summary>
		/// The first polyline sets color, width (from GlobalWidth) and layer. Closed polylines
		/// repeat their first point, so a closed triangle adds four points and Counts gets 4.
		/// </summary>
		public void Add(CADPolyLine p) {
			double tmpVal;
			if (Points.Count==0) {
				Color = p.Color;
				width = p.GlobalWidth;
				Layer = p.Layer;
			}
			CADConst.UnionDRect(ref box, p.box);
			
			for (int i = 0; i < p.DottedSingPts.Count; i++) {
				tmpVal = p.DottedSingPts[i].X;
				Points.Add(tmpVal);
				tmpVal =p.DottedSingPts[i].Y;
				Points.Add(tmpVal);
			}
			if (p.Closed) {
 
				tmpVal=p.DottedSingPts[0].X;
				Points.Add(tmpVal);
				tmpVal=p.DottedSingPts[0].Y;
				Points.Add(tmpVal);
			}
			Counts.Add(p.DottedSingPts.Count + (p.Closed ? 1 : 0));
		}

    }
     
    public class FlatHatch : FlatEntity
    {
		/// <summary>
		/// Requires matching color and keeps Counts within 4096 entries after adding this
		/// polypolygon's boundaries.
		/// </summary>
		public bool Accepts(CADPolyPolygon p) {
			return (Color == p.Color) && !(Counts.Count + p.boundaryPolylines.Count > 4096);
		}

		/// <summary>
		/// Appends to Counts the number of non-empty boundaries, each such boundary's vertex count,
		/// then their total: boundaries of 4, 0 and 3 vertices add 2, 4, 3, 7.
		/// </summary>
		public void Add(CADPolyPolygon p) {
			double tmpVal;
			int c=0;
			CAD2DPoint vertex;
			if (Counts.Count==0) {
				Color = p.Color;
			}
			
			ArrayList aPolyline1;
			for (int i = 0; i < p.boundaryPolylines.Count; i++) {

				aPolyline1= (ArrayList)p.boundaryPolylines[i];
				if (aPolyline1.Count > 0) {
					c++;
				}
			}
			Counts.Add(c);
			c = 0;
			CADConst.UnionDRect(ref box, p.box);
			for (int i = 0; i < p.boundaryPolylines.Count; i++) {
				aPolyline1= (ArrayList)p.boundaryPolylines[i];
				if (aPolyline1.Count != 0) {
					Counts.Add(aPolyline1.Count);
					for (int j = 0; j < aPolyline1.Count; j++) {
						vertex = (CAD2DPoint)aPolyline1[j];
						tmpVal = vertex.X;
						Points.Add(tmpVal);
						tmpVal = vertex.Y;
                        Points.Add(tmpVal);
						c++;
					}
				}
			}
			Counts.Add(c);
		}
    }
     
}
