/*
 * Compares two SHXRecord objects by shapeNumber alone, returning 1, 0 or -1; an argument that is
 * not an SHXRecord fails the cast.
 */
namespace CADImport
	{
    internal class CompareSHXRecord : System.Collections.IComparer
		{
		public CompareSHXRecord()
			{
			}

		public int Compare(object Item1, object Item2)
			{
			SHXRecord record1, record2;
			record1 = (SHXRecord)Item1;
			record2 = (SHXRecord)Item2;
			if (record1.shapeNumber > record2.shapeNumber)
				return 1;
			else
				if (record1.shapeNumber == record2.shapeNumber)
					return 0;
				else
					return -1;
			}
		}
	}
