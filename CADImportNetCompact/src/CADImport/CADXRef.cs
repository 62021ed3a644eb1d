/*
 * Loads an external drawing file into its own CADImage and draws that drawing's entities through
 * the host converter. AddCADImage resolves the given path against the shared static
 * CADImage.currentDir, which it may change while walking up "..\" segments, and puts it back
 * before each return. Loaded copies the first layout's box, along with the host's line scale and
 * curve subdivision settings, into the nested converter. Invoke iterates the nested converter with
 * the host's parameters, swapping in the host's viewport settings for the call and restoring both
 * sides afterwards.
 */
using System;
namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// A CAD object class of XRef entity.
	/// </summary>
	public class CADXRef : CADPlotEntity
	{
		private DRect        box;
        /// <summary>
        /// Stays null until AddCADImage finds a file with a recognised extension. While it is null,
        /// Loaded and Invoke leave the nested drawing alone.
        /// </summary>
        internal CADImage  cADImage;
        private string             path;
        internal string name;

        /// <summary>
        /// Gets layout dimensions.
        /// </summary>
        public override DRect Box
        {
            get { return box; }
        }
	

        /// <summary>
        /// Gets the full file path to file.
        /// </summary>
        public string Path
        {
            get { return path; }
        }
	
        /// <summary>
        /// Gets the short file name.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the A CADImage object of external reference.
        /// </summary>
        public object CADImage
        {
            get { return cADImage; }
        }
        
        /// <summary>
        /// Processes the entity data.
        /// </summary>
        /// <param name="AConverter">The converter object argument.</param>
        /// <remarks>
        /// Sorce data to inside process the entity.
        /// </remarks>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
            Converter = AConverter;
            // Box starts as the bad rectangle and stays that way unless the nested image has a
            // first layout.
            box        = CADConst.BadRect();
			if (cADImage != null)
            {
                if (cADImage.Layouts[0] != null)
					this.box   = cADImage.Layouts[0].Box;
                // Copies the host's line scale and its spline and circle subdivision counts, so
                // the nested drawing is generated with the same settings.
                cADImage.converter.LScale = AConverter.LScale;
                cADImage.converter.NumberOfPartsInSpline = AConverter.NumberOfPartsInSpline;
                cADImage.converter.NumberOfPartsInCircle = AConverter.NumberOfPartsInCircle;
            }
		}

        /// <summary>
        /// Loading CADImage object with external reference. 
        /// </summary>
        /// <param name="AFilePath">The file path to external file (may be uncomplited, with only name).</param>
        /// <returns>True if file was succesful loaded.</returns>
        public bool AddCADImage(string AFilePath)
        {
            // Kept so that every return path can restore the shared static directory, which the
            // ".." branch below rewrites.
            string currentDir = CADImport.CADImage.currentDir;

            int mychar;
            string BuildPath = "";

            // Handles a drive-letter path: "C:\dir\a.dxf" becomes path "\StorageCard\dir\a.dxf",
            // while BuildPath keeps the original text.
            if (AFilePath[1] == ':')
            {
                path = AFilePath;

                int end = path.IndexOf(":");
                if (end == 1)
                    path = "\\StorageCard" + path.Substring(2, path.Length - 2);
                
                if (cADImage != null)
                    cADImage = null;

                BuildPath = AFilePath;

            }
            else if (AFilePath[0] == '.' && AFilePath[1] == '.')
            {
                // Each "..\" drops three characters and moves currentDir up one level: the
                // trailing separator is removed, then the string is cut after the last backslash.
                // With currentDir "\a\b\" and "..\x.dxf", the result is "\a\x.dxf". At "\a\" the
                // backslash found at index 0 makes it re-append the separator and stop.
                while (AFilePath[0] == '.' && AFilePath[1] == '.')
                {
                    AFilePath = AFilePath.Substring(3, AFilePath.Length - 3);

                    CADImport.CADImage.currentDir = CADImport.CADImage.currentDir.Remove(CADImport.CADImage.currentDir.Length - 1, 1);

                    mychar = CADImport.CADImage.currentDir.LastIndexOf("\\");

                    if (mychar == 0)
                    {
                        CADImport.CADImage.currentDir += "\\";
                        break;
                    }
                    else
                        if (mychar != -1)
                            CADImport.CADImage.currentDir = CADImport.CADImage.currentDir.Substring(0, mychar + 1);
                }


                path = CADImport.CADImage.currentDir + AFilePath;
                BuildPath = path;
            }
            else if (AFilePath[0] == '.' && AFilePath[1] == '\\')
            {
                path = CADImport.CADImage.currentDir + AFilePath.Substring(2, AFilePath.Length-2);
                BuildPath = path;
            }
            else if (AFilePath[0] == '\\')
            {
                path = CADImport.CADImage.currentDir + AFilePath.Substring(1, AFilePath.Length - 1);
                BuildPath = path;
            }
            else
            {
                path = CADImport.CADImage.currentDir + AFilePath;
                BuildPath = path;
            }

            // Strips every directory part and leaves the bare file name; for example, "\a\x.dxf"
            // gives "x.dxf".
            mychar = BuildPath.IndexOf("\\");
            while (mychar != -1)
            {
                BuildPath = BuildPath.Remove(0, mychar + 1);
                mychar = BuildPath.IndexOf("\\");
            }

            // Tries the resolved path first, then the bare file name, then currentDir plus the
            // bare name. If none of these exists, the method returns false.
            if (!System.IO.File.Exists(path))
            {
                path = BuildPath;
                if (!System.IO.File.Exists(path))
                {
                    path = CADImport.CADImage.currentDir + path;
                    if (!System.IO.File.Exists(path))
                    {
                        CADImport.CADImage.currentDir = currentDir;
                        return false;
                    }
                }
            }

            // Chooses the image type by a case-insensitive search for the extension anywhere in
            // the name. If both extensions occur, the DWG check runs second and wins.
            if (BuildPath.ToUpper().IndexOf(".DXF") != -1)
                cADImage = new CADImage();
            if (BuildPath.ToUpper().IndexOf(".DWG") != -1)
                cADImage = new DWG.DWGImage();

            if (cADImage == null) 
            {
                CADImport.CADImage.currentDir = currentDir;
                return false;
            }
            cADImage.isWithoutMargins = true;
            // Load errors are swallowed, so the method still returns true with whatever the image
            // holds.
            try
            {
                cADImage.LoadFromFile(path);
                cADImage.CurrentLayout = cADImage.GetLayout(0);
            }
            catch
            { }

            // Removes only a lowercase ".dxf": "x.dxf" gives "x", but "X.DXF" stays as it is.
            name = BuildPath.Replace(".dxf", "");
            CADImport.CADImage.currentDir = currentDir;

            return true;
        }

        /// <summary>
        /// Entities enumeration method.
        /// </summary>
        /// <param name="AConverter">The converter object argument</param>
        /// <param name="Proc">The delegate method, which will be called for each enum entity. </param>
        internal override void Invoke(CADConverter AConverter, CADEntityProc Proc)
		{ 
            if (cADImage != null)
            {
                CADIterate tmpCADIterate;
                tmpCADIterate = (CADIterate)AConverter.Params.Clone();

                // Saves the nested converter's own paper space, viewport rectangle, cut flag and
                // auto-insert flag. For this call they are replaced with paper space 0 and the
                // host's viewport values, then restored afterwards.
                int tmpPaperSpace = cADImage.converter.PaperSpace;
                DRect tmpViewPortRect = cADImage.converter.viewPortRect;
                bool ViewPortCut = cADImage.converter.ViewPortCut;
                bool AutoInsert = cADImage.converter.AutoInsert;
                cADImage.converter.PaperSpace = 0;
                cADImage.converter.viewPortRect = AConverter.viewPortRect;
                cADImage.converter.viewPortCut = AConverter.ViewPortCut;
                cADImage.converter.AutoInsert = AConverter.AutoInsert;
                cADImage.converter.Iterate(Proc, AConverter.Params);

                // The host's parameters were passed into the nested iteration, so the copy taken
                // before it is written back into the host converter.
                CADConst.CopyConv(AConverter, tmpCADIterate);
                
                cADImage.converter.PaperSpace = tmpPaperSpace;
                cADImage.converter.viewPortRect = tmpViewPortRect;
                cADImage.converter.viewPortCut = ViewPortCut;
                cADImage.converter.AutoInsert = AutoInsert;
            }
		}
       
	}
}
