using System;
using System.Globalization;
using System.IO;
using CADImport;

namespace DXF
{
 /// <summary>
 /// Reads an ASCII DXF stream group by group (code line, value line)
 /// and loads its sections into the converter through the DXF classes
 /// </summary>
 public class DXFReader{
  internal CADConverter conv;
  private StreamReader stream;
  private int code;
  private string value = "";
  private bool pushed;   // the current group is given once more by Next()
  private bool binary;

  public DXFReader(CADConverter AConverter, StreamReader AStream){
   conv = AConverter;
   stream = AStream;
  }

  public int Code{ get{ return code; } }
  public string Value{ get{ return value; } }

  public double DoubleValue{
   get{
    double d;
    // InvariantCulture lets "1.5" parse in any locale; text that fails to parse gives 0.
    double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
    return d;
   }
  }
  public float FloatValue{ get{ return (float)DoubleValue; } }
  public int IntValue{ get{ return (int)LongIntValue; } }
  public byte ByteValue{ get{ return (byte)IntValue; } }
  public System.Drawing.Color ColorValue{ get{ return CADConverter.IntToColor(IntValue); } }
  // handles are hexadecimal
  public long LongValue{ get{ return CADConst.StringHexToIntDef(value); } }

  private long LongIntValue{
   get{
    long l;
    if(!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
     l = (long)DoubleValue;
    return l;
   }
  }

  // reads the next group: 0 - read, -1 - end of file, -2 - binary DXF
  public sbyte Next(){
   // The group already held is given again without reading; Load uses this to pass the group 2
   // section name to the section object.
   if(pushed){ pushed = false; return 0; }
   if(binary) return -2;
   string c = stream.ReadLine();
   if(c == null) return -1;
   // Once a binary marker is seen, every later call returns -2.
   if(c.StartsWith("AutoCAD Binary DXF")){ binary = true; return -2; }
   string v = stream.ReadLine();
   if(v == null) return -1;
   c = c.Trim();
   // A code line that is not a number is treated as end of file.
   if(!int.TryParse(c, NumberStyles.Integer, CultureInfo.InvariantCulture, out code)) return -1;
   // Values of groups 1 and 3 keep their leading spaces; others are fully trimmed.
   value = (code == 1 || code == 3) ? v.TrimEnd('\r') : v.Trim();
   return 0;
  }

  internal void DoEvent(CADImport.EventHandler Event){
   Event(conv);
  }

  // creates the DXF and CAD objects for the object name at the current group;
  // objects of other names are skipped up to one it knows
  public DXFEntity CreateEntity(string name){
   while(true){
    if(name == "EOF") return null;
    // The index ties together three parallel arrays: names, DXF classes and CAD classes.
    int i = Array.IndexOf(CADConst.names, name);
    if(i >= 0){
     DXFEntity result = (DXFEntity)Activator.CreateInstance(CADConst.dxf_classes[i]);
     result.ent = (CADEntity)Activator.CreateInstance(CADConst.classes[i]);
     conv.OnCreate(result.ent);
     return result;
    }
    // An unknown name is skipped up to the next code 0 group, and that name is tried instead.
    do{
     if(Next() < 0) return null;
    }while(code != 0);
    name = value;
   }
  }

  private void ReadHeader(){
   string name = "";
   // Reading stops at the first code 0 group, which closes the header section.
   while(Next() >= 0 && code != 0){
    switch(code){
     // A group 9 name applies to the value groups that follow it.
     case 9: name = value; break;
     case 40:
      if(name == "$LTSCALE") conv.lScale = DoubleValue;
      else if(name == "$DIMASZ") conv.arrowSize = FloatValue;
      else if(name == "$DIMSCALE") conv.arrowScale = FloatValue;
      break;
     case 70:
      if(name == "$TILEMODE") conv.tilemode = IntValue;
      else if(name == "$PDMODE") conv.pointDisplayMode = IntValue;
      break;
     case 3:
      // The text after the first underscore is parsed: "ANSI_1252" gives 1252. With no underscore,
      // the whole string is used.
      if(name == "$DWGCODEPAGE") conv.cPage = CADConst.StrToIntDef(value.Substring(value.IndexOf('_') + 1), 0);
      break;
    }
   }
  }

  public void Load(){
   conv.OnBeforeRead(conv);
   sbyte state = Next();
   while(state >= 0 && !(code == 0 && value == "EOF")){
    if(code == 0 && value == "SECTION"){
     if(Next() < 0) break;
     if(code == 2 && value == "HEADER"){
      ReadHeader();
      continue;
     }
     pushed = true;
     DXFEntity section = CreateEntity("SECTION");
     section.ReadState(this);
     if(binary) break;
     continue;
    }
    state = Next();
   }
   if(state == -2 || binary){
    // the code's own check reports a binary DXF
    CreateEntity("SECTION").ReadState(this);
   }
   conv.SortEntities();
   conv.OnAfterRead(conv);
  }
 }
}
