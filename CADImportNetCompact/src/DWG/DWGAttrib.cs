using System;

namespace DWG
{
	/// <summary>
	/// 	CAD-сущность, заменяющая атрибут: 	ATTRIB
	/// </summary>
	public class DWGAttrib : DWGText
	{
		internal override void ReadEntityData(DWGReader reader)
		{
			// Text fields come first in the stream, and tag, field length and flags are read after
			// them, so this call must stay first.
			base.ReadEntityData(reader);

			((CADImport.CADAttrib) Entity).Tag = reader.ReadText(reader.Pointer);
			reader.ReadBS(reader.Pointer);		// field length = 0
			((CADImport.CADAttrib) Entity).Flags = reader.ReadRC(reader.Pointer);

			//	Default;MText "point of use value";ASCII Text (If present).
			//	2 Default;Text "Tag" of the ATTRIB entity.This value may 
			//	not contain spaces.
			//	70 Default;Attribute "flags"
			//	Value 	 Meaning
			//	0 	No flags
			//	1 	Attribute is invisible (does not appear)
			//	2 	This is a constant attribute.
			//	4 	Verification is required on input of this attribute.
			//	8 	Attribute is preset(no prompt during insertion)
			//	74 	Default;Specifies justification of the text.

		}
	}

	/// <summary>
	/// 	Атрибутивность компонент: 	 ATTDEF
	/// </summary>
	public class DWGAttdef : DWGText
	{
		internal override void ReadEntityData(DWGReader reader)
		{
			base.ReadEntityData(reader);

			((CADImport.CADAttdef) Entity).Tag = reader.ReadText(reader.Pointer);
			reader.ReadBS(reader.Pointer);		// field length = 0
			((CADImport.CADAttdef) Entity).Flags = reader.ReadRC(reader.Pointer);
			// The prompt is read only to move the pointer past it, and its value is discarded.
			reader.ReadText(reader.Pointer);	//  	Prompt
		}
	}
}
