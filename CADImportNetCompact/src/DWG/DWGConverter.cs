/*
 * Sets up a converter for DWG input. It creates four table groups under the Tables section,
 * attaches Tables, Blocks and Entities to the main entity, and names sections from a fixed list.
 * NewEntity creates an entity of a given type through reflection and adds it to an owner.
 */
using System;

namespace DWG
	{
	/// <summary>
	/// DWG converter
	/// </summary>
	public class DWGConverter : CADImport.CADConverter
		{
        public DWGConverter(String FileName)
            : base(FileName)
        { }

		public override void Initialize(string FileName)
			{
            // Names are looked up by the ConvSection value cast to int, so this order must match
            // the enum order.
            string[] sections = { "TABLES", "BLOCKS", "ENTITIES",
                                    "LTYPE", "LAYERS", "STYLE", "DIMSTYLE", "BLOCK_RECORD"};

			base.Initialize(FileName);
			SetSection(CADImport.ConvSection.LTypes, (CADImport.CADGroup)NewEntity(GetSection(CADImport.ConvSection.Tables), typeof(CADImport.CADTable)));
			SetSection(CADImport.ConvSection.Layers, (CADImport.CADGroup)NewEntity(GetSection(CADImport.ConvSection.Tables), typeof(CADImport.CADTable)));
			SetSection(CADImport.ConvSection.Styles, (CADImport.CADGroup)NewEntity(GetSection(CADImport.ConvSection.Tables), typeof(CADImport.CADTable)));
			SetSection(CADImport.ConvSection.DimStyles, (CADImport.CADGroup)NewEntity(GetSection(CADImport.ConvSection.Tables), typeof(CADImport.CADTable)));
			Main.AddEntity(GetSection(CADImport.ConvSection.Tables));
			Main.AddEntity(GetSection(CADImport.ConvSection.Blocks));
			Main.AddEntity(GetSection(CADImport.ConvSection.Entities));
			// Each section from Tables up to, but not including, BlockRecords gets its name here.
			for (CADImport.ConvSection sc = CADImport.ConvSection.Tables; sc != CADImport.ConvSection.BlockRecords; sc++)
				GetSection(sc).name = sections[(int)sc];
			}

		/// <summary>
		/// Returns null when the type is not a CADEntity or when the owner's AddEntity returns
		/// false; callers cast the result straight to CADGroup and pass it to SetSection.
		/// </summary>
		private CADImport.CADEntity NewEntity(CADImport.CADEntity aOwner, Type cadEntityClass)
			{
			object tmp = Activator.CreateInstance(cadEntityClass);
			if (tmp is CADImport.CADEntity)
				{
				if (!aOwner.AddEntity((CADImport.CADEntity)tmp))
					return null;
				else
					return (CADImport.CADEntity)tmp;
				}
			else
				return null;
			}

		public void StopLoading()
			{
			}
		}
	}
