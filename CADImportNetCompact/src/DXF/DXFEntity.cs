using System;
using System.Collections;
using System.Windows.Forms;
using CADImport;

namespace DXF
{
 // BASE
 /// <summary>
 /// DXF Basic DXF Entity, wich is a parent for any DXF object
 /// Users may derive your DXF objects from DXFEntity
 /// </summary>
 public class DXFEntity{    
  // fields
  internal CADEntity ent;
  /// <summary>
  /// These arrays are indexed by group code: texts by the code itself (1 to 9), floats by code
  /// minus 40 (40 to 59), and ints by code minus 60 (60 to 79).
  /// </summary>
  internal string[] texts = new string[]{"", "", "", "", "", "", "", "", "", ""};
  internal DPoint[] points = new DPoint[10];
  internal double[] floats = new double[20];
  internal int[] ints = new int[20];
  internal DPoint extrusion;
  internal double elevation;
  internal float zThick;
  internal int thickness;
  internal bool complex;

  //constructor
  public DXFEntity(){
   // Defaults hold until the file overrides them: floats[8] is group 48, the line type scale;
   // ints[2] is group 62, the color code.
   floats[8] = 1;
   extrusion.Z = 1;
   ints[2] = 256;
  }

  // new entity value
  internal void Coord(DXFReader reader){
   // Group codes 10 to 37 map to a point slot and axis: code 21 gives axis 1 (Y) of points[1], and
   // code 37 gives axis 2 (Z) of points[7].
   int axis = reader.Code / 10 - 1;
   int index = reader.Code % 10;
   points[index][axis] = reader.DoubleValue;
  }

  //current stream position is THE entity section
  private void ReadEntities(DXFReader reader){
   DXFEntity ent;
   bool endseq = false;
   do{
    if(reader.Value == "EOF") return;
    // After the previous child's ReadState, the reader stands on that child's closing code 0
    // group, so Value is the next object name.
    ent = reader.CreateEntity(reader.Value);
    if(ent == null) return;
    // An exception in one child is swallowed, so the remaining children are still read.
    try{
     ent.ReadState(reader);
     endseq = ent is DXFSeqend;
     // endseq is set before these skips, so a SEQEND still ends the loop even when it is dropped
     // here.
     if(ent.ent == null){ent = null; continue;} // ignoring invisible
     if(!this.ent.AddEntity(ent.ent)){ent = null; continue;}
     reader.conv.Loads(ent.ent);
    }catch(Exception){}
   }while(!endseq);
  }

  // read and set object properties
  private sbyte ReadProps(DXFReader reader){
   sbyte isFirst;
   while(true){
    //current position is start of the group - 0: Something else - name
    isFirst = reader.Next();
    // Negative values from Next (end of file, binary DXF) are passed up unchanged.
    if(isFirst < 0) return isFirst;
    //...|0|LINE|2|1|3|1|4|1|0|LINE|2|...
    //   ^                   ^        ^
    switch(reader.Code){
     // The code 0 group has been consumed, and Value now holds the next object's name for the
     // caller.
     case 0: return 0;
     // Group 66 is taken here and never reaches ReadProperty, so ints[6] stays 0.
     case 66: complex = reader.IntValue != 0; continue;
    }
    //...|0|LINE|2|1|3|1|4|1|0|LINE|2|...
    //    ^                  ^         ^
    ReadProperty(reader);
    //...|0|LINE|2|1|3|1|4|1|0|LINE|2|...
    //          ^                ^       ^
   }
  }

  internal virtual void ReadProperty(DXFReader reader){
   int Code = reader.Code;
   switch(Code){
    case 1: case 2: case 3: case 4: case 5: case 6: case 7: case 8: case 9:
     texts[Code] = reader.Value;
     break;
    case 10: case 11: case 12: case 13: case 14: case 15: case 16: case 17: case 18: case 19:
    case 20: case 21: case 22: case 23: case 24: case 25: case 26: case 27: case 28: case 29:
    case 30: case 31: case 32: case 33: case 34: case 35: case 36: case 37:
     Coord(reader);
     break;
    case 40: case 41: case 42: case 43: case 44: case 45: case 46: case 47: case 48: case 49:
    case 50: case 51: case 52: case 53: case 54: case 55: case 56: case 57: case 58: case 59:
     floats[Code - 40] = reader.DoubleValue;
     break;
    case 60: case 61: case 62: case 63: case 64: case 65: case 66: case 67: case 68: case 69:
    case 70: case 71: case 72: case 73: case 74: case 75: case 76: case 77: case 78: case 79:
     ints[Code - 60] = reader.IntValue;
     break;
    //AUTOCAD extrusions
    case 38: elevation = reader.DoubleValue; break;
    case 39: zThick = reader.FloatValue; break;
    case 210: extrusion.X = reader.DoubleValue; break;
    case 220: extrusion.Y = reader.DoubleValue; break;
    case 230: extrusion.Z = reader.DoubleValue; break;
    case 370: thickness = reader.IntValue; break;
   }    
  }

  // read and set object properties reader is at "0"
  internal void ReadState(DXFReader reader){
   //current position is start of the first entity field
   //...|0|LINE|2|1|3|1|4|1|0|LINE|2|...
   //        ^
   int isNotFirst = this.ReadProps(reader);
   // On a negative result nothing is committed and no OnRead event is raised.
   if(isNotFirst < 0){
    if(isNotFirst == -2) MessageBox.Show("AUTOCAD BINARY DXF - currently unsupported file format", "CADImport .Net");
    return;
   }
   // Commit runs only after every group of this object has been read, because subclasses read
   // values from the arrays.
   this.Commit(reader);

   // generate OnRead event
   reader.DoEvent(new CADImport.EventHandler(reader.conv.OnRead));
   // end of event generation

   //recurent if subloads are complex
   if(complex) ReadEntities(reader);
  }

  internal virtual void Commit(DXFReader reader){
   if(ent == null) return;
   // Group 5 holds the handle as hexadecimal text.
   ent.Handle = CADConst.StringHexToIntDef(texts[5]);
   if(texts[8] != ""){
    ent.Layer = reader.conv.LayerByName(texts[8]);
    if(ent.Layer != null) ent.Layer.Used = true;
   }
   if(ent is CADPlotEntity) ((CADPlotEntity)ent).LineTypeScale = (float)floats[8];
   // Group 60 is zero for a visible object.
   ent.Visibility = ints[0] == 0;
   ent.Color = CADConverter.IntToColor(ints[2]);
   ent.PaperSpace = Convert.ToInt32(ints[7] != 0);
   // The CAD object can itself require children, and these are read after this object by
   // ReadState.
   complex |= ent.complex;
  }

  internal void SetLType(DXFReader reader){
   if(texts[6] == "") return;
   CADLineType lt = reader.conv.LTypeByName(texts[6]);
   ent.SetLType(lt);
  }
 }
 
 /// <summary>
 /// DXF Sequence END entity (SEQEND)
 /// </summary>
 public class DXFSeqend : DXFEntity{}

 // BASE
 /// <summary>
 /// DXF Visible Entity can be from a Pen Table - (TABLES API call for example)
 /// </summary>
 public class DXFPenTableItem : DXFEntity{
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   ((CADPenTableItem)ent).Name = texts[2];
  }
 }
 
 // TABLES
 // TABLES.LTYPE
 /// <summary>
 /// DXF Line/Shape TYPE
 /// </summary>
 public class DXFLType : DXFPenTableItem{
  internal override void ReadProperty(DXFReader reader){
   CADLineType lt = (CADLineType)ent;
   // The base call runs first, so floats[6] and floats[9] already hold this group's value; every
   // group 49 appends one more entry, in file order.
   base.ReadProperty(reader);
   switch(reader.Code){
    case 46: lt.Lines.scale = floats[6]; break;
    case 49: lt.Lines.ticks.Add(floats[9]); break;
   }    
  }
 }

 // TABLES.LAYERS
 /// <summary>
 /// DXF Layer
 /// </summary>
 public class DXFLayer : DXFPenTableItem{
  internal override void ReadProperty(DXFReader reader){
   CADLayer l = (CADLayer)ent;
   base.ReadProperty(reader);
   switch(reader.Code){
    case 6: l.Lines = reader.conv.LinesByName(texts[6]); break;    
    case 70: l.Flags = (byte)ints[10]; break;
    case 290: l.IsPlotting = reader.IntValue != 0; break;
    case 62:
     // A negative color marks the layer as off; its pen gets the absolute value, so -7 gives color
     // 7 and the layer is hidden.
     if(reader.IntValue < 0){ // layer off
      l.Pen.Color = CADConverter.IntToColor(-reader.IntValue);
      l.visible = false;
     }else l.Color = reader.ColorValue;
     break;
   }
  }
 }

 /// <summary>
 /// DXF Block Table Record
 /// </summary>
 public class DXFBlockRecord : DXFPenTableItem{}

 // TABLES.DIMSTYLERECORD
 /// <summary>
 /// DXF Dimension Style
 /// </summary>
 public class DXFDimStyle : DXFPenTableItem{
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   CADDimensionStyle ds = (CADDimensionStyle)ent;
   ds.ArrowSize = floats[1];
   ds.ExtLineOffset = floats[2];
   ds.ExtLineExt = floats[4];
  }
  internal override void ReadProperty(DXFReader reader){
   CADDimensionStyle ds = (CADDimensionStyle)ent;
   base.ReadProperty(reader);
   switch(reader.Code){
    case 140: ds.textHeight = reader.FloatValue; break;
    case 141: ds.sizeCenterMark = reader.FloatValue; break;
    case 147: ds.TextOffset = reader.FloatValue; break;
   }
  }
 }

 // BASE
 /// <summary>
 /// DXF Drawn line entity
 /// </summary>
 public class DXFPenLine : DXFEntity{
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   this.SetLType(reader);
   CADPenLine line = (CADPenLine)ent;
   line.Point = points[0];
   line.extrusion = extrusion;
   line.ZThick = zThick;
   line.thickness = thickness / 100;
  }
 }

 /// <summary>
 /// DXF Table TABLES, BLOCKS, ENTITIES section start
	/// </summary>
 public class DXFTable : DXFEntity{

  public DXFTable(){complex = true;}

  internal static readonly string[] strNames = new string[]{"TABLES", "BLOCKS", "ENTITIES", "LTYPE", "LAYER", "STYLE", "DIMSTYLE", "BLOCK_RECORD"};
  internal static readonly ArrayList names = new ArrayList(strNames);
  internal override void Commit(DXFReader reader){
 	// Clearing group 8 stops base.Commit from resolving a layer for a table.
 	texts[8] = ""; // owner isn't layer
   base.Commit(reader);
   CADTable t = (CADTable)this.ent;
	t.Name = texts[2].ToUpper();
   // IndexOf returns -1 for a name not in the list, and that value is also cast to ConvSection.
   ConvSection cs = (ConvSection)names.IndexOf(t.Name);
   if((int)cs > (int)ConvSection.BlockRecords) return;
   reader.conv.SetSection(cs, t);
  }

  internal override void ReadProperty(DXFReader reader){
	// Only the first group 2 is kept, so later group 2 values cannot replace the table name.
	if(reader.Code == 2 && texts[2] != "") return; // bug in some AutoDesk DXF TABLES
	// 0
	//   TABLE
	//   2   tables only
	// refers tables inside the DXF
	// 0
	//   TABLE
	//   2 STYLE
	// ..
    base.ReadProperty(reader);
  }
 }

 // BASE
 /// <summary>
 /// DXF Drawn planar entity
 /// </summary>
 public class DXFVertex : DXFEntity{
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   CADVertex v = (CADVertex)ent;
   v.Point = points[0];
   v.StartWidth = (float)floats[0];
   v.EndWidth = (float)floats[1];
   v.Bulge = floats[2];
   v.Flags = (byte)ints[10];
   // Groups 71 to 74 land in ints[11] to ints[14].
   v.PolyFaceVertexIndex1 = ints[11];
   v.PolyFaceVertexIndex2 = ints[12];
   v.PolyFaceVertexIndex3 = ints[13];
   v.PolyFaceVertexIndex4 = ints[14];
  }
 }

 // ENTITIES
 /// <summary>
 /// DXF Line entity
 /// </summary>
 public class DXFLine : DXFPenLine{
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   ((CADLine)ent).Point1 = points[1];
  }
 }

 /// <summary>
 /// DXF Solid - same as Line with 4 sides
 /// </summary>
 public class DXFSolid : DXFLine{
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   ((CADSolid)this.ent).Point2 = points[2];
   ((CADSolid)this.ent).Point3 = points[3];
  }
 }

 /// <summary>
 /// DXF 3-D Face - same as Solid but could be 3-Dimensional
 /// </summary>
 public class DXFFace : DXFSolid{
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   ((CAD3dFace)this.ent).Flags = ints[10];
  }
 }

 /// <summary>
 /// Special DXF Entity, derived from DXFEntity
 /// Used internally to perform sortents for proper layout arangements
 /// </summary>
 public class DXFSortEntsTable : DXFEntity{
  /// <summary>
  /// base.Commit is never run, so no handle, layer or color is set from the arrays.
  /// </summary>
  internal override void Commit(DXFReader reader){}
  internal override void ReadProperty(DXFReader reader){
   CADSortEntsTable ent = (CADSortEntsTable)this.ent;
   switch(reader.Code){
    case 5:
     long handle = reader.LongValue;
     // A group 5 seen before any group 331 is the table's own handle; after that, group 5 values
     // are taken as the new handles that pair with the old ones.
     if(ent.HandlesOld.Count == 0) ent.Handle = handle;
     else ent.HandlesNew.Add(handle);
     break;
    case 331: ent.HandlesOld.Add(reader.LongValue); break;
    default: base.ReadProperty(reader); break;
   }
  }
 }

 // ENTITIES
 // base
 /// <summary>
 /// DXF Polyline entity
 /// </summary>
 public class DXFPolyLine : DXFEntity{
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   this.SetLType(reader);
   CADPolyLine pl = (CADPolyLine)ent;   
   pl.pen.extrusion = extrusion;
   pl.pen.ZThick = zThick;
   pl.pen.thickness = thickness / 100;
   // This must follow base.Commit, which sets LineTypeScale from group 48.
   pl.pen.lineTypeScale = pl.LineTypeScale;
   pl.startW = (float)floats[0];
   pl.endW = (float)floats[1];
   pl.GlobalWidth = (float)floats[3];
   pl.Flags = ints[10];
   // Bit 1 of group 70 marks a closed polyline.
   pl.Closed = (pl.Flags & 1) != 0;
   // A nonzero group 73 or 74 replaces group 71 or 72.
   if(ints[13] != 0) ints[11] = ints[13]; // meshm default if mesh 2004+
   if(ints[14] != 0) ints[12] = ints[14]; // meshn default if mesh 2004+
   pl.MeshM = ints[11]; // corrected
   pl.MeshN = ints[12];
  }
 }

 /// <summary>
 /// DXF Circle entity
 /// </summary>
 public class DXFCircle : DXFPolyLine{
  /// <summary>
  /// The end angle (group 51) defaults to 360, so a circle with no angles spans the full turn.
  /// </summary>
  public DXFCircle(){floats[11] = 360;}
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   ((CADCircle)ent).Point = points[0];
   ((CADCircle)ent).Radius = floats[0];
  }
 }

 /// <summary>
 /// DXF Arc entity
 ///	</summary>
 public class DXFArc : DXFCircle{
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   ((CADArc)ent).StartAngle = floats[10];
   ((CADArc)ent).EndAngle = floats[11];
  }
 }

 /// <summary>
 /// DXF Ellipse entity
 /// </summary>
 public class DXFEllipse : DXFArc{
  public DXFEllipse(){floats[2] = Math.PI * 2;}
  internal override void Commit(DXFReader reader){
   // Groups 41 and 42 are parameters in radians and are turned into degrees in the slots
   // DXFArc.Commit reads, so this must come before base.Commit.
   floats[10] = CADConst.Degree(floats[1]);
   floats[11] = CADConst.Degree(floats[2]);
   // A full ellipse, 0 to 2π, becomes 0 and 360 and is stored swapped as 360 and 0.
   if(floats[10] == 0 && (int)floats[11] == 360) CADConst.SwapDouble(ref floats[10], ref floats[11]);
   base.Commit(reader);
   CADEllipse el = (CADEllipse)this.ent;
   el.radPt = points[1]; // rad & end points in fact
   el.Ratio = floats[0];
  }
 }

 /// <summary>
 /// DXF Light Weight Polyline version 12-13 entity
 /// </summary>
 public class DXFLWPline : DXFPolyLine{
  bool newVertex;
  public void AddVertex(){
   points[0].Z = elevation;
   CADVertex v = new CADVertex();
   v.Point = points[0];
   v.StartWidth = (float)floats[0];
   v.EndWidth = (float)floats[1];
   v.Bulge = floats[2];
   ((CADPolyLine)this.ent).AddEntity(v);
   // Widths and bulge are cleared so a vertex without groups 40 to 42 gets zeros.
   floats[0] = floats[1] = floats[2] = 0d;
  }

  internal override void Commit(DXFReader reader){
   // The last vertex has no following group 10, so it is added here.
   if(newVertex) AddVertex();
   base.Commit(reader);
   // Vertices are read inline, so no child objects follow.
   this.complex = false;
  }

  internal override void ReadProperty(DXFReader reader){    
   // Each group 10 starts a new vertex; the previous one is added first, while points[0] still
   // holds its coordinates.
   if(reader.Code == 10){ // value for a new vertex
    if(newVertex) AddVertex(); // add a previous one
    newVertex = true;
   }
   base.ReadProperty(reader);
  }
 }

 /// <summary>
 /// DXF Spline entity
 /// </summary>
 public class DXFSpline : DXFPolyLine{
  bool newCtl, newFit;
  internal void AddControl(){
   // The first call only arms the flag; each later call stores the point collected before the new
   // group overwrites it.
   if(newCtl) ((CADSpline)ent).Controls.Add(points[0]);
   newCtl = true;
  }
  internal void AddFit(){
   if(newFit) ((CADSpline)ent).Fit.Add(points[1]);
   newFit = true;
  }
  internal void AddKnot(float Value){
   ((CADSpline)ent).Knots.Add(Value);
  }

  internal override void Commit(DXFReader reader){
   // The final control and fit points are flushed before base.Commit.
   if(this.newCtl) this.AddControl();
   if(this.newFit) this.AddFit();
   base.Commit(reader);
  }

  internal override void ReadProperty(DXFReader reader){
   switch(reader.Code){
    case 10: this.AddControl(); break;
    case 11: this.AddFit(); break;
    case 40: this.AddKnot(reader.FloatValue); break;
   }
   base.ReadProperty(reader); 
  }
 }

 //0:BLOCK|1:xRefPath|2:Name|3:Name|5:handle|8:layer|30:VertexIDS|70:Flags|10:Offset|20|30
 /// <summary>
 /// DXF Block entity
 /// </summary>
 public class DXFBlock : DXFEntity{
  public DXFBlock(){complex = true;}
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   CADBlock b = (CADBlock)ent;
   b.XrefPath = texts[1].Trim(); // file name
   b.Name = texts[2].Trim();
   b.Offset = points[0];
   b.Flags = (byte)ints[10];
  }
  internal override void ReadProperty(DXFReader reader){
   switch(reader.Code){
    //330 2FC [2FC:BLOCKRECORD] DWG(183,183,"") 
    case 330: ((CADBlock)ent).softPointerID = reader.Value.ToUpper(); break;
    default: base.ReadProperty(reader); break;
   }
  }
 }

 /// <summary>
 /// DXF Insert entity consists of pair of Scale, Rotation, Position and BlockName
 /// </summary>
 public class DXFInsert : DXFEntity{
  public DXFInsert(){
   // Groups 41 to 43 default to a scale of 1.
   floats[1] = floats[2] = floats[3] = 1; 
  }
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   CADInsert ins = (CADInsert)ent;
   ins.resolveConverter = reader.conv; 
   ins.Point = points[0];
   ins.Extrusion = extrusion;
   ins.Scale = new DPoint(floats[1], floats[2], floats[3]);
   ins.Angle = (float)floats[10];
   ins.Block = ins.FindBlock(reader.conv, texts[2]);
  }
 }

 // INSERT

 /// <summary>
 /// DXF Dimension entity
 /// </summary>
 public class DXFDimension : DXFInsert{
  internal override void Commit(DXFReader reader){
   // Group 54 is copied into the rotation slot (group 50) that DXFInsert.Commit reads.
   floats[10] = floats[14];
   base.Commit(reader);
   CADDimension dim = (CADDimension)this.ent;
   // The insert scale is reset to 1 after base.Commit.
   dim.Scale = new DPoint(1, 1, 1);
   dim.DefPoint = points[0];// real location
   dim.MiddlePoint = points[1];// txt pos
   dim.Point = points[2];
   dim.LinDefPoint1 = points[3];
   dim.LinDefPoint2 = points[4];
   dim.Flags = (byte)ints[10];
  }
 }

 // HEADER
 /// <summary>
 /// DXF Active VPort entity - could have multiple of this in DXF
 /// </summary>
 public class DXFVport : DXFEntity{
  public DXFVport(){
   points[6] = new DPoint(0d, 0d, 1d);
  }
  internal override void Commit(DXFReader reader){
   // Only the active viewport changes the converter, and base.Commit is never run.
   if(this.texts[2].ToUpper() != CADConst.sActiveVPort) return;
   reader.conv.VPort = points[6];
   reader.conv.Angle = (float)floats[11];
   reader.conv.CircleZoomPercent = ints[12];
  }
 }


 /// <summary>
 /// DXF Leader entity
	///	</summary>
 public class DXFLeader : DXFSpline{
  int codeValue;
  public DXFLeader(){
   // Group 71 defaults to 1, so a leader without it has an arrowhead.
   ints[11] = 1;//arrowhead
  }
  internal override void Commit(DXFReader reader){
   base.Commit(reader);
   CADLeader ld = (CADLeader)ent;
   ld.Arrowhead = ints[11] != 0;  
   ld.IsSpline = ints[12] == 1; // path type: 0: streight, 1 Spline
  }
  internal override void ReadProperty(DXFReader reader){
   CADLeader ld = (CADLeader)ent;

   switch(reader.Code){
    case 40: case 41:
     break; // scale and size of the arrowhead must be specified in 1040 group code. ignore all
    case 211: // Insert Extrusion
     ld.Insert.Angle = (float)CADConst.Degree(CADConst.SGArcCos(reader.FloatValue));
     break;

    case 1070: // param code 1040 string
     // The value of group 1070 tells which code the next 1040 group stands for; it stays in effect
     // until another 1070.
     codeValue = reader.IntValue;
     break;
    case 1040:
     switch(codeValue){
      case 40: ld.ArrowScale = Math.Abs(reader.FloatValue);  break;
      case 41: ld.ArrowSize = Math.Abs(reader.FloatValue); break;
     }
     break;
    case 1005: ld.iDPointer = reader.Value; break;

    default: base.ReadProperty(reader); break;
   }
  }
 }
}
