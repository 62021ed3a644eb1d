using System;
using System.Drawing;
using System.IO;

namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// CAD object class of ImageDef entity.
	/// </summary>
	public class CADImageDef : CADEntity
	{
		internal Bitmap                 picture;
		internal string                 fileName;

        /// <summary>
        /// Processes the entity data.
        /// </summary>
        /// <param name="AConverter">The converter object argument.</param>
        /// <remarks>
        /// Sorce data to inside process the entity.
        /// </remarks>
        public override void Loaded(CADConverter AConverter)
        {
            // The definition is registered before the file lookup, so it is listed even when no
            // image file is found.
            AConverter.imageDefs.Add(this);

            // When the stored path is missing, drop every directory part up to the last backslash,
            // so "a\b\pic.bmp" becomes "pic.bmp". Then try that name as is, and then inside
            // CADImage.currentDir.
            if (!File.Exists(fileName))
            {
                int end = fileName.IndexOf("\\");
                while (end != -1)
                {
                    fileName = fileName.Remove(0, end + 1);
                    end = fileName.IndexOf("\\");
                }
                if (!File.Exists(fileName))	// beside the drawing
                    fileName = Path.Combine(CADImage.currentDir.TrimEnd('\\'), fileName);
            }
            // picture stays null when none of the candidate paths exists.
            if (File.Exists(fileName))
                picture = new Bitmap(fileName);
        }
	}
}
