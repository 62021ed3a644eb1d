/*
 * Loads a DWG file or stream into the image through a DWGReader bound to the converter made by
 * CreateConverter, then computes extents. File loading sets the shared current directory, shows a
 * message box when reading throws, and closes the reader's stream afterwards.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DWG
	{
	/// <summary>
	/// Summary description for DWGImage.
	/// </summary>
	public class DWGImage : CADImport.CADImage
		{
		public DWGImage()
			{
			}

		public override void Dispose()
			{
			base.Dispose();
			}

		protected override CADImport.CADConverter CreateConverter()
			{
			return new DWGConverter("");
			}

        public override void LoadFromFile(string path)
			{
			DWGReader reader = new DWGReader(converter);
			reader.mapObjects.Clear();

			if (path != null)
				{
				// currentDir is static, so it holds the folder of the last file loaded by any
				// image.
				CADImport.CADImage.currentDir = Path.GetDirectoryName(path) + "\\";
				try
					{
					reader.ReadFile(path);
					}
				catch (Exception ex)
					{
					MessageBox.Show("¡Carga incompleta del DWG!. " + ex.Message, "¡ERROR!", MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
					}
				}

			GetExtents();

			if (reader.fStream != null)
				reader.fStream.Close();
			}

        public override void LoadFromStream(Stream str)
			{
			DWGReader reader = new DWGReader(converter);
			reader.mapObjects.Clear();
			reader.ReadStream(str);
			GetExtents();
			// For V2004 and later streams the default layout index is set to 0.
			if (reader.Version >= DWGVersion.V2004)
				reader.Converter.DefaultLayoutIndex = 0;
			}
		}
	}
