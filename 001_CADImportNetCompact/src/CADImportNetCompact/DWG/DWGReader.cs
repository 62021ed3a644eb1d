using System;
using System.Collections;
using System.IO;

namespace DWG
	{
	/// <summary>
	/// Reads a DWG file into the converter
	/// </summary>
	public class DWGReader
		{
		internal CADImport.CADConverter converter;
		internal FileStream fStream;
		internal Hashtable mapObjects = new Hashtable();
		private DWGVersion version;

		public DWGReader(CADImport.CADConverter converter)
			{
			this.converter = converter;
			}

		public CADImport.CADConverter Converter
			{
			get { return converter; }
			}

		public DWGVersion Version
			{
			get { return version; }
			}

		public void ReadFile(string path)
			{
			fStream = new FileStream(path, FileMode.Open, FileAccess.Read);
			ReadStream(fStream);
			}

		public void ReadStream(Stream stream)
			{
			throw new NotSupportedException("DWG");
			}
		}
	}
