/*
 * Checks the DWG reader against the DXF reader by loading the same drawing both ways, through
 * DWG.DWGImage and through CADImage, and comparing what the two converters hold. LoadDWG reads a
 * sample stream into a DWG image. Kinds reduces a converter's entities to a count per type name,
 * so the entity lists of the two readers can be compared as sorted dictionaries. The theories
 * compare entity kinds, extents within a per-sample tolerance, layer counts, text styles, header
 * values, leader arrow sizes and paper-space viewports. The last test checks which inputs the DWG
 * reader refuses, and with which exception.
 */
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

		/// <summary>
		/// Opens the sample under dwg/ and disposes the stream as soon as LoadFromStream returns.
		/// </summary>
		internal static CADImage LoadDWG(string name)
		{
			CADImage image = new DWG.DWGImage();
			using (Stream s = File.OpenRead(Samples.Path("dwg/" + name)))
				image.LoadFromStream(s);
			return image;
		}

		/// <summary>
		/// Counts entities per type name and leaves out the kinds in dxfOnly. The SortedDictionary
		/// keeps keys ordered, so both sides enumerate their kinds in the same order when compared.
		/// </summary>
		static SortedDictionary<string, int> Kinds(CADImage image)
		{
			SortedDictionary<string, int> result = new SortedDictionary<string, int>();
			CADEntityCollection entities = image.Converter.Entities;
			for (int i = 0; i < entities.Count; i++)
			{
				// Any other class that passes the CADPolyLine test is counted under the name
				// CADPolyLine, so the two readers may build different polyline classes and still
				// match. CADLWPolyLine and CADCircle keep their own names.
				string kind = entities[i] is CADPolyLine && !(entities[i] is CADLWPolyLine) && !(entities[i] is CADCircle)
					? "CADPolyLine" : entities[i].GetType().Name;
				// Array.IndexOf gives -1 for a kind missing from dxfOnly; only those kinds are
				// counted, starting at 1 the first time a kind is seen.
				if (Array.IndexOf(dxfOnly, kind) < 0)
					result[kind] = result.ContainsKey(kind) ? result[kind] + 1 : 1;
			}
			return result;
		}

		/// <summary>
		/// Each row gives a DWG sample, the DXF it is compared with, the largest allowed difference
		/// for each extents edge, and whether kind counts must match. Several DWG versions share
		/// one DXF; the sample_ rows allow up to 8 drawing units per edge.
		/// </summary>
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

			// Kind counts are checked only when the row allows it; the R13 and R14 rows still
			// compare extents and layer counts.
			if (sameKinds)
				Assert.Equal(Kinds(dxfImage), Kinds(dwgImage));
			// Each DWG edge must lie within tolerance of the DXF edge. For example, with tolerance
			// 0.1 and a DXF left of 2.0, a DWG left of 1.95 passes and 1.85 fails.
			DRect a = dwgImage.Extents, b = dxfImage.Extents;
			Assert.InRange(a.left, b.left - tolerance, b.left + tolerance);
			Assert.InRange(a.right, b.right - tolerance, b.right + tolerance);
			Assert.InRange(a.bottom, b.bottom - tolerance, b.bottom + tolerance);
			Assert.InRange(a.top, b.top - tolerance, b.top + tolerance);
			Assert.Equal(dxfImage.LayersCount, dwgImage.LayersCount);
		}

		// text styles, header variables, leaders and the model-space views of the paper-space viewports
		[Theory]
		// an R14 leader keeps the DIMASZ of its ISO-25 style; the DXF reader gives it the header's
		[InlineData("sample_AC1014.dwg", "sample_AC1015_ascii.dxf", 2.5)]
		[InlineData("sample_AC1015.dwg", "sample_AC1015_ascii.dxf", 0.18)]
		[InlineData("sample_AC1018.dwg", "sample_AC1015_ascii.dxf", 0.18)]
		[InlineData("2000_entities-2d.dwg", "2000_entities-2d.dxf", 0)]
		public void GivesTheStylesHeaderAndViewportsOfTheDXF(string dwg, string dxf, double arrow)
		{
			// Compares styles by position, then the LScale and PointDisplayMode values, then the
			// arrow size of every DWG leader, then the model-space view of each viewport.
			CADConverter a = LoadDWG(dwg).Converter;
			CADImage dxfImage = new CADImage();
			dxfImage.LoadFromFile(Samples.Path("dxf/" + dxf));
			CADConverter b = dxfImage.Converter;

			// Samples.All picks out the entries of the given type. The lists are paired index by
			// index, so both readers must list styles in the same order.
			List<CADStyle> styles = Samples.All<CADStyle>(a.GetSection(ConvSection.Styles).Entities), expected = Samples.All<CADStyle>(b.GetSection(ConvSection.Styles).Entities);
			Assert.Equal(expected.Count, styles.Count);
			for (int i = 0; i < styles.Count; i++)
			{
				Assert.Equal(expected[i].Name, styles[i].Name, true);	// R14 keeps names in capitals
				Assert.Equal(expected[i].PrimaryFont, styles[i].PrimaryFont);
				Assert.Equal(expected[i].FontName, styles[i].FontName);
				Assert.Equal(expected[i].WidthFactor, styles[i].WidthFactor);
			}
			Assert.Equal(b.LScale, a.LScale);
			Assert.Equal(b.PointDisplayMode, a.PointDisplayMode);
			// A file with no leaders makes this loop assert nothing. That is the case the 0 row
			// relies on if its drawing has none.
			foreach (CADLeader leader in Samples.All<CADLeader>(a.Entities))
				Assert.Equal(arrow, leader.ArrowSize, 6);

			List<CADViewPort> viewports = Samples.All<CADViewPort>(a.Entities), expectedViewports = Samples.All<CADViewPort>(b.Entities);
			// Both lists are sorted by model-space height before pairing, so the readers need not
			// list viewports in the same order.
			viewports.Sort((x, y) => x.MSpaceHeight.CompareTo(y.MSpaceHeight));
			expectedViewports.Sort((x, y) => x.MSpaceHeight.CompareTo(y.MSpaceHeight));
			Assert.Equal(expectedViewports.Count, viewports.Count);
			for (int i = 0; i < viewports.Count; i++)
			{
				Assert.Equal(expectedViewports[i].MSpaceHeight, viewports[i].MSpaceHeight, 4);
				Assert.Equal(expectedViewports[i].MSpaceCenter.X, viewports[i].MSpaceCenter.X, 4);
				Assert.Equal(expectedViewports[i].MSpaceCenter.Y, viewports[i].MSpaceCenter.Y, 4);
			}
		}

		/// <summary>
		/// A 256-byte buffer whose first bytes are the version string AC1021 must be refused with
		/// NotSupportedException, and the message must name that version.
		/// </summary>
		[Fact]
		public void RefusesLaterVersionsAndOtherFiles()
		{
			CADImage image = new DWG.DWGImage();
			byte[] file = new byte[256];
			Encoding.ASCII.GetBytes("AC1021").CopyTo(file, 0);
			Exception e = Assert.Throws<NotSupportedException>(() => image.LoadFromStream(new MemoryStream(file)));
			Assert.Contains("AC1021", e.Message);
			// Text that is not a DWG at all, here the start of an ASCII DXF, must raise
			// InvalidDataException instead.
			Assert.Throws<InvalidDataException>(() => image.LoadFromStream(new MemoryStream(Encoding.ASCII.GetBytes("  0\nSECTION\n"))));
		}
	}
}
