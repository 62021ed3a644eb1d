namespace CADImport
	{
    internal class CompareSHXRecord : System.Collections.IComparer
		{
		public CompareSHXRecord()
			{
			}

		public int Compare(object Item1, object Item2)
			{
			SHXRecord fbm1, fbm2;
			fbm1 = (SHXRecord)Item1;
			fbm2 = (SHXRecord)Item2;
			if (fbm1.shapeNumber > fbm2.shapeNumber)
				return 1;
			else
				if (fbm1.shapeNumber == fbm2.shapeNumber)
					return 0;
				else
					return -1;
			}
		}
	}
