using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CADImport;
using Xunit;

namespace CADImportNetCompact.Tests
{
	public class DWGLoadTests
	{
		// kinds that only the DXF reader reads
		static readonly string[] dxfOnly = { "CADImageDef", "CADImageEnt", "CADRegion", "CAD3DSolid", "CADBody", "CADSortEntsTable" };

		internal static CADImage LoadDWG(string name)
		{
			CADImage image = new DWG.DWGImage();
			using (Stream s = File.OpenRead(Samples.Path("dwg/" + name)))
				image.LoadFromStream(s);
			return image;
		}

		static SortedDictionary<string, int> Kinds(CADImage image)
		{
			SortedDictionary<string, int> result = new SortedDictionary<string, int>();
			CADEntityCollection entities = image.Converter.Entities;
			for (int i = 0; i < entities.Count; i++)
			{
				string kind = entities[i] is CADPolyLine && !(entities[i] is CADLWPolyLine) && !(entities[i] is CADCircle)
					? "CADPolyLine" : entities[i].GetType().Name;
				if (Array.IndexOf(dxfOnly, kind) < 0)
					result[kind] = result.ContainsKey(kind) ? result[kind] + 1 : 1;
			}
			return result;
		}

		[Theory]
		[InlineData("2000_entities-2d.dwg", "2000_entities-2d.dxf", 0.0001, true)]
		[InlineData("2000_example.dwg", "2000_example.dxf", 0.1, true)]
		[InlineData("sample_AC1015.dwg", "sample_AC1015_ascii.dxf", 8, true)]
		[InlineData("sample_AC1014.dwg", "sample_AC1015_ascii.dxf", 8, true)]
		[InlineData("sample_AC1018.dwg", "sample_AC1015_ascii.dxf", 8, true)]
		[InlineData("2004_example.dwg", "2000_example.dxf", 0.1, true)]
		[InlineData("r11_entities-2d.dwg", "r11_entities-2d.dxf", 0.0001, true)]
		[InlineData("r11_entities-3d.dwg", "r11_entities-3d.dxf", 0.0001, true)]
		[InlineData("r10_entities.dwg", "r10_entities.dxf", 0.0001, true)]
		// the DXF of the R13 and R14 drawings holds inserts for an ARC_DIMENSION and an ACAD_TABLE
		[InlineData("r14_example.dwg", "r14_example.dxf", 0.0001, false)]
		[InlineData("r13_example.dwg", "r14_example.dxf", 0.0001, false)]
		public void GivesTheEntitiesAndExtentsOfTheDXF(string dwg, string dxf, double tolerance, bool sameKinds)
		{
			CADImage dwgImage = LoadDWG(dwg);
			CADImage dxfImage = new CADImage();
			dxfImage.LoadFromFile(Samples.Path("dxf/" + dxf));

			if (sameKinds)
				Assert.Equal(Kinds(dxfImage), Kinds(dwgImage));
			DRect a = dwgImage.Extents, b = dxfImage.Extents;
			Assert.InRange(a.left, b.left - tolerance, b.left + tolerance);
			Assert.InRange(a.right, b.right - tolerance, b.right + tolerance);
			Assert.InRange(a.bottom, b.bottom - tolerance, b.bottom + tolerance);
			Assert.InRange(a.top, b.top - tolerance, b.top + tolerance);
			Assert.Equal(dxfImage.LayersCount, dwgImage.LayersCount);
		}

		[Fact]
		public void RefusesLaterVersionsAndOtherFiles()
		{
			CADImage image = new DWG.DWGImage();
			byte[] file = new byte[256];
			Encoding.ASCII.GetBytes("AC1021").CopyTo(file, 0);
			Exception e = Assert.Throws<NotSupportedException>(() => image.LoadFromStream(new MemoryStream(file)));
			Assert.Contains("AC1021", e.Message);
			Assert.Throws<InvalidDataException>(() => image.LoadFromStream(new MemoryStream(Encoding.ASCII.GetBytes("  0\nSECTION\n"))));
		}
	}
}
