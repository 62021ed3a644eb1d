/*
 * Geometry and container types shared by the importer: 3D and 2D points, boxes whose vertical
 * direction depends on the coordinate system, a 4x4 matrix that transforms row vectors, and typed
 * wrappers over ArrayList, NameObjectCollectionBase and CollectionBase. Equality on the value
 * types is an exact comparison of doubles.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// Точка (вектор) в трехмерном пространстве
	/// </summary>
	public struct DPoint
	{
		public double X;
		public double Y;
		public double Z;

		public DPoint(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// Координата по номеру: 0 - X, 1 - Y, 2 - Z
		/// </summary>
		public double this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return X;
					case 1: return Y;
					case 2: return Z;
				}
				throw new IndexOutOfRangeException();
			}
			set
			{
				switch (index)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					case 2: Z = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public static DPoint operator *(DPoint P, double K)
		{
			return new DPoint(P.X * K, P.Y * K, P.Z * K);
		}

		public static bool operator ==(DPoint P1, DPoint P2)
		{
			// The comparison is exact, so points that differ only by rounding error are unequal.
			return P1.X == P2.X && P1.Y == P2.Y && P1.Z == P2.Z;
		}

		public static bool operator !=(DPoint P1, DPoint P2)
		{
			return !(P1 == P2);
		}

		public override bool Equals(object obj)
		{
			return obj is DPoint && this == (DPoint)obj;
		}

		public override int GetHashCode()
		{
			// The hash is an XOR of the coordinate hashes, so points with swapped coordinates,
			// such as (1, 2, 3) and (2, 1, 3), share a hash.
			return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		}
	}

	/// <summary>
	/// Точка на плоскости
	/// </summary>
	public struct CAD2DPoint
	{
		public double X;
		public double Y;

		public CAD2DPoint(double x, double y)
		{
			X = x;
			Y = y;
		}

		public bool IsZeroPoint
		{
			get { return X == 0 && Y == 0; }
		}
	}

	/// <summary>
	/// Прямоугольник (параллелепипед): в мировой СК top больше bottom, в экранной - наоборот
	/// </summary>
	public struct DRect
	{
		public double left;
		public double top;
		public double z1;
		public double right;
		public double bottom;
		public double z2;

		public DRect(double left, double top, double right, double bottom)
		{
			this.left = left;
			this.top = top;
			this.z1 = 0;
			this.right = right;
			this.bottom = bottom;
			this.z2 = 0;
		}

		public DRect(double left, double top, double z1, double right, double bottom, double z2)
		{
			this.left = left;
			this.top = top;
			this.z1 = z1;
			this.right = right;
			this.bottom = bottom;
			this.z2 = z2;
		}

		/// <summary>
		/// Setting Width moves right, and setting Height moves bottom; left and top stay fixed.
		/// </summary>
		public double Width
		{
			get { return right - left; }
			set { right = left + value; }
		}

		public double Height
		{
			// In world coordinates top is greater than bottom, so Height is negative there: top 10
			// and bottom 2 give -8.
			get { return bottom - top; }
			set { bottom = top + value; }
		}

		public DPoint TopLeft
		{
			get { return new DPoint(left, top, z1); }
			set { left = value.X; top = value.Y; z1 = value.Z; }
		}

		public DPoint BottomRight
		{
			get { return new DPoint(right, bottom, z2); }
			set { right = value.X; bottom = value.Y; z2 = value.Z; }
		}

		/// <summary>
		/// Расширяет экранный прямоугольник до точки
		/// </summary>
		public void ExpandRect(Point P)
		{
			// Each side moves only outward, so a point already inside the rectangle leaves it
			// unchanged.
			if (left > P.X) left = P.X;
			if (top > P.Y) top = P.Y;
			if (right < P.X) right = P.X;
			if (bottom < P.Y) bottom = P.Y;
		}

		public void ExpandDRect(DPoint P)
		{
			CADConst.ExpandDRect(ref this, P);
		}

		public static bool operator ==(DRect R1, DRect R2)
		{
			return R1.left == R2.left && R1.top == R2.top && R1.z1 == R2.z1 &&
				R1.right == R2.right && R1.bottom == R2.bottom && R1.z2 == R2.z2;
		}

		public static bool operator !=(DRect R1, DRect R2)
		{
			return !(R1 == R2);
		}

		public override bool Equals(object obj)
		{
			return obj is DRect && this == (DRect)obj;
		}

		public override int GetHashCode()
		{
			// z1 and z2 are left out of the hash, so rects that differ only in z collide, which
			// still agrees with ==.
			return left.GetHashCode() ^ top.GetHashCode() ^ right.GetHashCode() ^ bottom.GetHashCode();
		}
	}

	/// <summary>
	/// Матрица 4x4 преобразования точки-строки: P' = P * M, смещение в строке 3
	/// </summary>
	public class CADMatrix : ICloneable
	{
		public double[,] data = new double[4, 4];

		public void IdentityMat()
		{
			// A new zeroed array is assigned rather than the old one being cleared, so every cell
			// off the diagonal ends up 0.
			data = new double[4, 4];
			for (int i = 0; i < 4; i++)
				data[i, i] = 1;
		}

		public DPoint PtXMat(DPoint P)
		{
			DPoint result;
			// The point is treated as the row (X, Y, Z, 1): row 3 adds the offset, and column 3 is
			// never read, so no perspective division takes place. Example: StdMat with scale (2,
			// 2, 1) and offset (5, 0, 0) maps (1, 3, 0) to (7, 6, 0).
			result.X = P.X * data[0, 0] + P.Y * data[1, 0] + P.Z * data[2, 0] + data[3, 0];
			result.Y = P.X * data[0, 1] + P.Y * data[1, 1] + P.Z * data[2, 1] + data[3, 1];
			result.Z = P.X * data[0, 2] + P.Y * data[1, 2] + P.Z * data[2, 2] + data[3, 2];
			return result;
		}

		/// <summary>
		/// Произведение A * B: сначала преобразование A, затем B
		/// </summary>
		public static CADMatrix MatXMat(CADMatrix A, CADMatrix B)
		{
			CADMatrix result = new CADMatrix();
			// Only columns 0 to 2 are computed, and column 3 becomes (0, 0, 0, 1), so both inputs
			// are treated as affine. Row 3 is A's offset passed through B's linear part, plus B's
			// offset. Example: A scales by 2 and moves by (1, 0, 0), and B moves by (0, 5, 0); the
			// product maps (1, 0, 0) to (3, 5, 0), the same as applying A and then B.
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 3; j++)
				{
					double s = 0;
					for (int k = 0; k < 3; k++)
						s += A.data[i, k] * B.data[k, j];
					if (i == 3) s += B.data[3, j];
					result.data[i, j] = s;
				}
			result.data[3, 3] = 1;
			return result;
		}

		/// <summary>
		/// Масштаб по осям и смещение
		/// </summary>
		public static CADMatrix StdMat(DPoint AScale, DPoint AOffset)
		{
			CADMatrix result = new CADMatrix();
			result.data[0, 0] = AScale.X;
			result.data[1, 1] = AScale.Y;
			result.data[2, 2] = AScale.Z;
			result.data[3, 0] = AOffset.X;
			result.data[3, 1] = AOffset.Y;
			result.data[3, 2] = AOffset.Z;
			result.data[3, 3] = 1;
			return result;
		}

		public static CADMatrix MatFromExtr(DPoint AExtrusion, double AAngle)
		{
			return CADExtrusion.MatFromExtr(AExtrusion, (float)AAngle);
		}

		public object Clone()
		{
			CADMatrix result = new CADMatrix();
			// The array itself is copied, so the clone and the original don't share cells.
			result.data = (double[,])data.Clone();
			return result;
		}
	}

	/// <summary>
	/// Список точек DPoint
	/// </summary>
	public class CADDPointCollection : ArrayList
	{
		public new DPoint this[int index]
		{
			// Unboxes the stored item; an item added through ArrayList that isn't a DPoint throws
			// InvalidCastException here.
			get { return (DPoint)base[index]; }
			set { base[index] = value; }
		}
	}

	/// <summary>
	/// Список объектов с доступом по номеру и по имени (EntName, для безымянных - Handle)
	/// </summary>
	public class CADEntityCollection : NameObjectCollectionBase
	{
		private static string KeyOf(CADEntity E)
		{
			// Block records are keyed by their Handle as text and other entities by EntName,
			// upper-cased to match the string indexer.
			string name = (E is CADBlockRecord) ? Convert.ToString(E.Handle) : E.EntName;
			return name.ToUpper();
		}

		public CADEntity this[int index]
		{
			get { return (CADEntity)BaseGet(index); }
			// BaseSet replaces the value at the index but keeps the old key, so name lookups still
			// find the entry under the previous entity's name.
			set { BaseSet(index, value); }
		}

		public CADEntity this[string name]
		{
			get { return (CADEntity)BaseGet(name.ToUpper()); }
		}

		public void Add(CADEntity E)
		{
			// NameObjectCollectionBase keeps entries with duplicate keys, and the string indexer
			// returns the first one added.
			BaseAdd(KeyOf(E), E);
		}

		public void Clear()
		{
			BaseClear();
		}
	}

	/// <summary>
	/// Список листов чертежа
	/// </summary>
	public class CADLayoutCollection : CollectionBase
	{
		public CADLayout this[int index]
		{
			get { return (CADLayout)List[index]; }
		}

		public int Add(CADLayout L)
		{
			return List.Add(L);
		}

		public void Insert(int index, CADLayout L)
		{
			List.Insert(index, L);
		}
	}

	/// <summary>
	/// Данные линии шаблона штриховки
	/// </summary>
	public class HatchPatternData
	{
		public DPoint baseP;
		public DPoint offset;
		public float lineAngle;
		public int dashNum;
		public bool isDash;
		public sgLines lines;
	}

	/// <summary>
	/// Масштаб и смещение изображения на экране
	/// </summary>
	internal class Scaling
	{
		public DPoint offset;
		public DPoint scale;
		public double DX;
		public double DY;
	}

	/// <summary>
	/// Вертикальное выравнивание текста (CADText.vAlign)
	/// </summary>
	internal class TVAlign
	{
		public const byte tvaBaseline = 0;
		public const byte tvaBottom = 1;
		public const byte tvaCenter = 2;
		public const byte tvaTop = 3;
	}
}
