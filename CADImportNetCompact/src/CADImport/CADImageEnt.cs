/*
 * Raster image entity that keeps a Bitmap together with its placement. Loaded turns the insertion
 * point and two direction vectors into three corner points. FindPicture looks up the bitmap by
 * matching imageDef against the handles of the converter's image definitions.
 */
namespace CADImport
{
	using System;
	using System.Drawing;

	public class CADImageEnt : CADSolid
	{
		internal Bitmap picture;
		internal long imageDef;
		internal double rotate;
		internal bool found;
		internal bool isMonoChrome;

		public Bitmap Picture
		{
			get
			{
				return picture;
			}
		}

		public long ImageDef
		{
			get
			{ 
				return imageDef;
			}
			set
			{
				imageDef = value;
			}
		}

		public double Rotate
		{
			get
			{
				return rotate;
			}
			set
			{
				rotate = value;
			}
		}

		public bool IsMonoChrome
		{
			get
			{
				return isMonoChrome;
			}
			set
			{
				isMonoChrome = value;
			}
		}

		public override string EntName
		{
			get
			{
				string Result = base.EntName;
				if (picture != null) 
				{
					Result = String.Format("{0} {1} x {2}", Result, picture.Width, picture.Height);
				}
				return Result;
			}
		}

		public void AddPt(DPoint Src, ref DPoint Dst)
		{
			Dst.X = Dst.X + Src.X;
			Dst.Y = Dst.Y + Src.Y;
			Dst.Z = Dst.Z + Src.Z;
		}

		/// <summary>
		/// point3.X and point3.Y scale the direction vectors point1 and point2. Afterwards point1 =
		/// point + u, point3 = point + u + v, and point2 = point + v. point3 is computed before
		/// point2 is shifted, so it receives the vector v rather than a corner.
		/// </summary>
		public override void Loaded(CADConverter AConverter)
		{
			point1.X = point1.X * point3.X;
			point1.Y = point1.Y * point3.X;
			point1.Z = point1.Z * point3.X;
			point2.X = point2.X * point3.Y;
			point2.Y = point2.Y * point3.Y;
			point2.Z = point2.Z * point3.Y;
			AddPt(point, ref point1);
			point3 = point1;
			AddPt(point2, ref point3);
			AddPt(point, ref point2);
		}

		internal void SetMonochrome()
		{
		}

		public void FindPicture(CADConverter AConverter)
		{
			int Loop;
			CADImageDef FC;
			// found makes the search run once; a failed lookup is not repeated until SetImage
			// clears the flag.
			if (found || (picture != null)) 
			{
				return;
			}
			found = true;
			for (Loop = 0; Loop < AConverter.imageDefs.Count; Loop++) 
			{
				FC = (CADImageDef)AConverter.ImageDefs[Loop];
				if (imageDef == FC.Handle) 
				{
					picture = FC.picture;
					SetMonochrome();
					return;
				}
			}
			picture = null;
		}

		public void SetImage(Bitmap Image)
		{
			picture = Image;
			found = false;
			SetMonochrome();
		}
	}
}
