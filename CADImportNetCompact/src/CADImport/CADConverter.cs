/*
 * Holds one loaded drawing as sections of tables, blocks and entities, plus a list of layouts, and
 * offers get-or-create lookups for layers, text styles and dimension styles. The constructor
 * builds empty sections and two starting layouts, then calls the overridable Initialize. Each
 * entity carries a PaperSpace index into the layouts: DoExtents unions each visible entity's box
 * into its layout's box and then drops layouts that stayed empty. SortEntities reorders the entity
 * list through the sort table's old-to-new handle pairs when a table is present, and by box depth
 * otherwise. Changing the spline or circle segment count reloads the affected entities, both
 * top-level and inside blocks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;

namespace CADImport {
	public class CADConverter {
		private EventHandler onAfterReadEvent;
		private bool allArcsAsCurves  = true;
		private float angle           = 0f;
		private int aNSI              = 0; //Win-ANSI
		private bool autoInsert       = false;
		internal CADSection blocks;
		internal CADTable   blockRecords;
		private EventHandler onBeforeReadEvent;
		private int circleZoomPercent = 0;
		internal int cPage            = 0; //code-page
		/// <summary>
		/// The value -1 means no layout has been chosen yet, and DefaultLayoutIndex picks one on
		/// its next read.
		/// </summary>
		private int defaultLayoutIndex= -1;
		internal CADTable   dimStyles;
		private DRect extents;
		internal CADSection entities;
		private ImportMode importMode = ImportMode.View;
		internal int inserts          = 0;
		private bool is3D;
		private bool hasActiveVPort   = false;
		private int paperSpace        = 0;
		internal CADTable   layers;
		internal CADLayoutCollection layouts;
		internal CADEntityCollection imageDefs;
		/// <summary>
		/// Zero stands for "not set"; the LScale getter turns it into 1.0.
		/// </summary>
		internal double lScale        = 0;  //линейный масштаб
		internal CADTable   lTypes;
		private CADSection main;
		private int numberOfPartsInSpline  = CADConst.iDefaultNumberOfSplineParts;
		private int numberOfPartsInCircle  = CADConst.iDefaultNumberOfCircleParts;
		private int oEM               = 0; //OEM-CP
		private EventHandler onCreateEvent;
		private EventHandler onInsertEvent;
		private EventHandler onReadEvent;
		private EventHandler onViewPortEvent;
		internal int pointDisplayMode;
		internal SHXFontList sHXFonts;
		private string source;
		internal CADTable   styles;
		private CADSection tables;
		internal DRect viewPortRect;
		internal bool viewPortCut;
		internal CADMatrix viewTwistMatrix;
		internal DPoint vPort;
		private CADEntityCollection xRefs = new CADEntityCollection();
		private bool isCrossoverMatrix = false;
		internal StreamReader stream;	
		/// <summary>
		/// Starts at -1, so DefaultLayoutIndex picks index 1 only after a value of 0 has been
		/// stored here.
		/// </summary>
		internal int tilemode         = -1;
		internal float arrowSize;
		internal float arrowScale     = 1;
		internal CADSortEntsTable sortEntsTable;
		internal ArrayList listOfHandle = new ArrayList();
		internal bool stopped         = false;
		internal bool isCalculatingExtents = false;
		internal int  addedDimensionsCount = 0;
		internal static int countSize;
		/// <summary>
		/// The handle range used by the sort methods; SortEntities resets both before each sort.
		/// </summary>
		private long HMin, HMax;
		private CADIterate fParams;

		#region Events

		/// <summary>
		/// Every accessor below is marked Synchronized, so adding and removing handlers lock on the
		/// converter instance and concurrent subscriptions don't overwrite each other.
		/// </summary>
		public event EventHandler AfterReadEvent {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onAfterReadEvent  = onAfterReadEvent + value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onAfterReadEvent = onAfterReadEvent - value; }
		}

		public event EventHandler BeforeReadEvent {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onBeforeReadEvent = onBeforeReadEvent + value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onBeforeReadEvent = onBeforeReadEvent - value; }
		}

		public event EventHandler OnCreateEvent {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				onCreateEvent = onCreateEvent + value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				onCreateEvent = onCreateEvent - value;
			}
		}

		public event EventHandler OnInsertEvent {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				onInsertEvent = onInsertEvent + value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				onInsertEvent = onInsertEvent - value;
			}
	    }

		internal event EventHandler OnReadEvent {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onReadEvent  = onReadEvent + value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onReadEvent = onReadEvent - value; }
		}

		public event EventHandler OnViewPortEvent {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				onViewPortEvent = onViewPortEvent + value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				onViewPortEvent = onViewPortEvent - value;
			}
		}

		#endregion

		#region Properties

		public bool AllArcsAsCurves {
			get { return allArcsAsCurves; }
			set { allArcsAsCurves = value; }
		}

		public float Angle {
			get { return angle; }
			set { angle = value; }
		}

		public bool AutoInsert {
			get { return autoInsert; }
			set { autoInsert = value; }
		}

		public CADEntityCollection Blocks {
			get { return blocks.entities; }
		}

		public int CircleZoomPercent {
			get { return circleZoomPercent;}
			set { circleZoomPercent = value; }
		}

		public int CodePage {
			get { return cPage; }
		}

		public int DefaultLayoutIndex {
			get {
				// by default we return Paper space layout if there are more than one layout and TILEMODE equal 0
				if (defaultLayoutIndex == -1) {
					if (tilemode == 0 && layouts.Count > 1) {
						defaultLayoutIndex = 1;
					} else {
						defaultLayoutIndex = 0;
					}
				}
				return defaultLayoutIndex;
			}
			// The choice is cached in the field, and assigning -1 makes the next read compute it
			// again.
			set { defaultLayoutIndex = value; }
		}

		public CADEntityCollection DimensionStyles {
			get	{ return dimStyles.entities; }
		}

		public bool IsCrossoverMatrix {
			get { return isCrossoverMatrix; }
			set { isCrossoverMatrix = value; }
		}

		public bool HasActiveVPort {
			get { return hasActiveVPort; }
			set { hasActiveVPort = value; }
		}

		internal int PaperSpace {
			get { return paperSpace; }
			set { paperSpace = value; }
		}

		public CADEntityCollection Entities {
			get { return entities.entities; }
		}

		public DRect Extents {
			get {	return extents; }
			set { extents = value; }
		}

		internal ImportMode ImportMode {
			get { return importMode; }
			set { importMode = value; }
		}

		public bool Is3D {
			get { return is3D; }
			set { is3D = value; }
		}

		/// <summary>
		/// Unlike the other collection getters, this one tolerates a missing layer table and
		/// returns null.
		/// </summary>
		public CADEntityCollection Layers {
			get	{ return layers != null ? layers.entities : null; }
		}

		public CADLayoutCollection Layouts {
			get {
				return layouts;
			}
		}

		public CADEntityCollection ImageDefs {
			get {
				return imageDefs;
			}
		}

		public int LayoutsCount {
			get { return layouts.Count; }
		}

		public double LScale {
			get {
				// Zero is treated as unset: the first read stores 1.0, so a scale explicitly set
				// to 0 comes back as 1.0.
				if (lScale == 0) lScale = 1.0;
				return lScale;
			}
			set { lScale = value; }
		}

		public CADEntityCollection LTypes {
			get { return lTypes.entities; }
		}

		public CADSection Main {
			get { return main; }
		}

		public int NumberOfPartsInSpline {
			get { return numberOfPartsInSpline; }
			set { SetNumberOfPartsInSpline(value); }
		}

		public int NumberOfPartsInCircle {
			get { return numberOfPartsInCircle; }
			set { SetNumberOfPartsInCircle(value); }
		}

		public CADIterate Params {
			get { return fParams; }
			set { fParams = value; }
		}

		public int PointDisplayMode {
			get { return pointDisplayMode; }
			set { pointDisplayMode = value; }
		}

		public string Source {
			get { return source; }
			set { source = value; }
		}

		public CADEntityCollection Styles {
			get	{ return styles.entities; }
		}

		public CADEntityCollection Tables {
			get { return tables.entities; }
		}

		public bool ViewPortCut {
			get { return viewPortCut; }
		}

		public DPoint VPort {
			get { return vPort; }
			set { vPort = value; }
		}

		public CADEntityCollection XRefs {
			get { return xRefs; }
		}

		public SHXFontList SHXFonts {
			get { return sHXFonts; }
		}
		#endregion

		#region Constructors

		public CADConverter(string FileName)
		{
			// The view direction starts as (0,0,1); DoExtents later builds the view twist matrix
			// from it and Angle.
			vPort.Z = 1;
			tables   = new CADSection();
			blocks   = new CADSection();
			entities = new CADSection();
			paperSpace = 0;
			layouts  = new CADLayoutCollection();
			imageDefs = new CADEntityCollection();
			// The two layouts numbered 0 and 1 are loaded against this converter before Initialize
			// runs, matching the index 0 and 1 slots that DefaultLayoutIndex, DoExtents and the
			// layout setters rely on.
			new CADLayout(0).Loaded(this);
			new CADLayout(1).Loaded(this);
			// Initialize is virtual and runs before the statements below, so an override still
			// sees viewPortRect, viewTwistMatrix, fParams and sHXFonts unset.
			Initialize(FileName);
			viewPortRect = CADConst.BadRect();
			viewPortCut = false;
			viewTwistMatrix = new CADMatrix();
			viewTwistMatrix.IdentityMat();
			// CADConst.N is static, so this separator applies to every user of it, not just this
			// converter.
			CADConst.N.NumberDecimalSeparator = ".";
			fParams = new CADIterate();
			if (CADConst.bSearchSHXPaths) {
				// The search path list is normalised: runs of ";;" collapse to one ';', a leading
				// ';' is dropped and a trailing one is added; for example ";a;;;b" becomes ";a;b",
				// then "a;b", then "a;b;".
				string p = "";
				p += CADConst.sSHXSearchPaths;
				int i = p.IndexOf(";;");
				while (i != -1) {
					p = p.Remove(i,1);
					i = p.IndexOf(";;");
				}
				if (p != "") {
					if (p[0] == ';') p = p.Remove(0,1);
					if (p.Length > 0 && p[p.Length-1] != ';') p+=";";
				}
				sHXFonts = new SHXFontList(p,CADConst.sDefaultSHXFont);
				isCrossoverMatrix = true;
				cPage = 0;
			}
			listOfHandle = new ArrayList();
		}

		#endregion

		internal CADBlock BlockByName(string AName) {
			return (CADBlock)Blocks[AName];
		}

		public int GetCounts(ConvSection aInd) {
			return GetSection(aInd).Count;
		}

		/// <summary>
		/// Returns null for any index not listed and for any section that hasn't been created yet
		/// (dimStyles, lTypes, layers, styles and blockRecords start unset), in which case
		/// GetCounts throws.
		/// </summary>
		public CADTable GetSection(ConvSection Index) {
			switch (Index) {
				case ConvSection.Tables:  return tables;
				case ConvSection.Blocks:  return blocks;
				case ConvSection.DimStyles: return dimStyles;
				case ConvSection.Entities: return entities;
				case ConvSection.LTypes: return lTypes;
				case ConvSection.Layers: return layers;
				case ConvSection.Styles: return styles;
				case ConvSection.BlockRecords: return blockRecords;
			}
			return null;
		}

		public void SetSection(ConvSection Index, CADGroup Value) {
			switch (Index) {
				// Because of the "as" casts, a Value of the wrong group type stores null in the
				// field.
				case ConvSection.Tables:  tables = Value as CADSection; return;
				case ConvSection.Blocks:  blocks = Value as CADSection; return;
				case ConvSection.DimStyles: dimStyles = Value as CADTable; return;
				case ConvSection.Entities: entities = Value as CADSection; return;
				case ConvSection.LTypes: lTypes = Value as CADTable; return;
				case ConvSection.Layers: layers = Value as CADTable; return;
				case ConvSection.Styles: styles = Value as CADTable; return;
				case ConvSection.BlockRecords: blockRecords = Value as CADTable; return;
			}
		}

		/// <summary>
		/// Counts of 1 or less fall back to the default. Then every spline and xref, both in the
		/// entity section and inside each block, gets Loaded again so it is rebuilt with the new
		/// count.
		/// </summary>
		private void SetNumberOfPartsInSpline(int aCount) {
			numberOfPartsInSpline = aCount;
			if (numberOfPartsInSpline <= 1)	numberOfPartsInSpline = CADConst.iDefaultNumberOfSplineParts;
			int i = GetCounts(ConvSection.Entities);
			for (int j = 0; j < i; j++)
				if (Entities[j] is CADSpline || Entities[j] is CADXRef ) Entities[j].Loaded(this);
			i = GetCounts(ConvSection.Blocks);
			for (int j = 0; j < i; j++) {
				CADBlock block = (CADBlock)Blocks[j];
				int c = block.Count;
				for (int d = 0; d < c; d++) {
					if (block.Entities[d] is CADSpline || block.Entities[d] is CADXRef ) block.Entities[d].Loaded(this);				
				}
			}
		}

		/// <summary>
		/// Same scheme as the spline setter, applied to circles and xrefs.
		/// </summary>
		private void SetNumberOfPartsInCircle(int aCount) {
			numberOfPartsInCircle = aCount;
			if (numberOfPartsInCircle <= 1)
				numberOfPartsInCircle = CADConst.iDefaultNumberOfCircleParts;
			int count = GetCounts(ConvSection.Entities);
			for (int i = 0; i < count ; ++i)
				if (Entities[i] is CADCircle || Entities[i] is CADXRef) 
					Entities[i].Loaded(this);
			count = GetCounts(ConvSection.Blocks);
			for (int i = 0; i < count; ++i) {
				CADBlock block = (CADBlock)Blocks[i];
				int blocksCount = block.Count;
				for (int j = 0; j < blocksCount; j++) {
					if (block.Entities[j] is CADCircle || block.Entities[j] is CADXRef) 
						block.Entities[j].Loaded(this);
				}
			}	
		}

		/// <summary>
		/// Each On* method raises its event only when at least one handler is attached.
		/// </summary>
		public virtual void OnInsert(Object Sender) {
			if (onInsertEvent != null) { onInsertEvent(Sender); }
		}

		public virtual void OnViewPort(Object Sender) {
			if (onViewPortEvent != null) { onViewPortEvent(Sender); }
		}

		public virtual void OnBeforeRead(Object Sender) {
			if (onBeforeReadEvent != null) { onBeforeReadEvent(Sender); }
		}

		public virtual void OnAfterRead(Object Sender) {
			if (onAfterReadEvent != null) { onAfterReadEvent(Sender); }
		}

		public virtual void OnCreate(Object Sender) {
			if (onCreateEvent != null) { onCreateEvent(Sender); }
		}

		internal virtual void OnRead(Object Sender) {
			if (onReadEvent != null) { onReadEvent(Sender); }
		}

		/// <summary>
		/// The base version only creates an empty main section and ignores FileName.
		/// </summary>
		public virtual void Initialize(string FileName) {
			main = new CADSection();
		}

		/// <summary>
		/// Lists layer names in table order, only used layers unless IncludeUnused is set; any
		/// exception is swallowed, so S may come back partly filled.
		/// </summary>
		public void GetLayerNames(ArrayList S, bool DoClear, bool IncludeUnused) {
			try {
				if (DoClear)S.Clear();
				int count = GetCounts(ConvSection.Layers);
				for ( int i = 0; i < count; ++i) {
					CADLayer layer = (CADLayer)layers.entities[i];
					if (IncludeUnused || layer.Used) S.Add(layer.Name);
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Get-or-create: creates the layer table if missing, and a name not found gets a new layer
		/// added under that name, so later lookups return the same object.
		/// </summary>
		public CADLayer LayerByName(string AName) {
			if (layers == null) layers = new CADTable();
			CADLayer layer = (CADLayer)layers.entities[AName];
			if (layer == null) {
				layer = new CADLayer();
				layer.Name = AName;
				layers.AddEntity(layer);
			}
			return layer;
		}

		public CADStyle StyleByName(string aName) {
			// An empty name maps to the standard text style.
			if (aName == "") aName = CADConst.sTextStyleStandardName;
			if (styles == null) styles = new CADTable();
			CADStyle style = (CADStyle)styles.entities[aName];
			if (style == null) {
				style = new CADStyle();
				style.Name = aName;
				styles.AddEntity(style);
			}
			return style;
		}

		/// <summary>
		/// Resets the insert, colour and scales on Params before walking the entities, and stores
		/// Params in fParams so the Params property returns the same object during the walk.
		/// </summary>
		public void Iterate(CADEntityProc Proc, CADIterate Params) {
			fParams = Params;
			Params.insert = null;
			Params.color = CADConst.clByLayer;
			Params.xScale = 0;
			Params.yScale = 0;
			entities.Iterate(this, Proc);
		}

		internal void DoEvent(EventHandler Event) {
			Event(this);
		}

		/// <summary>
		/// Negative values give clNone, 0 gives clByBlock, 7 gives clNone, other values from 1 to
		/// 255 are looked up in the colour table, and 256 or more stay clByLayer.
		/// </summary>
		public static Color IntToColor(int Value) {
			if (Value < 0) return CADConst.clNone;
			Color color = CADConst.clByLayer;
			if (Value == 0) {
				color = CADConst.clByBlock;
			} else if (Value > 0 && Value < 256) {
				if (Value != 7) {
					color = ToColor(CADConst.arrDXFtoRGBColors[Value]);
				} else {
					color = CADConst.clNone;
				}
			}
			return color;
		}

		/// <summary>
		/// The low byte becomes red, the next green and the third blue; for example 0x0A0B0C gives
		/// red 0x0C, green 0x0B, blue 0x0A.
		/// </summary>
		private static Color ToColor(long val) {
			return Color.FromArgb((byte)val, (byte)(val>>8), (byte)(val>>16));			
		}

		/// <summary>
		/// An Index above 23 wraps once by 24 (30 reads entry 6). A nonzero S raises entries below
		/// 204 by 102, and the value is then multiplied by L and divided by 5 with integer division
		/// before the byte cast.
		/// </summary>
		private static byte RGB(int Index, int S, int L) {
			byte[] v = new byte[]{0,0,0,0,0,0,0,0,0,51,102,204,255,255,255,255,255,255,255,255,255,204,102,51};
			if (Index > 23) Index = Index-24;
			int result = v[Index];
			if (S != 0 && result < 204) result = result+102;
			result = result*L;
			result = result/5;
			return (byte)result;
		}

		public void Loads(CADEntity E) {
			E.Loaded(this);
		}

		/// <summary>
		/// The handle is turned into its decimal string to use as the table key; the result is
		/// upper-cased, or "" when there is no table or no matching record.
		/// </summary>
		internal string BlockRecordNameByHandle(long AHandle) {
			if (blockRecords == null) return "";
			CADBlockRecord psr = (CADBlockRecord)blockRecords.entities[Convert.ToString(AHandle)];
			if (psr != null) return psr.Name.ToUpper();
			return "";
		}

		/// <summary>
		/// The model layout always sits at index 0, and any existing one there is replaced.
		/// </summary>
		internal void SetModelLayout(CADLayout ALayout) {
			if(layouts.Count != 0) DeleteModelLayout();
			layouts.Insert(0, ALayout);
		}

		private void DeleteModelLayout() {
			if (layouts.Count > 0) layouts.RemoveAt(0);
		}

		/// <summary>
		/// On an empty list a fresh layout 1 is put at index 0 first so that Insert at index 1 is
		/// valid; otherwise the current index 1 is removed and replaced.
		/// </summary>
		internal void SetPaperLayout(CADLayout ALayout) {
			if(layouts.Count == 0) layouts.Add(new CADLayout(1));
			else DeletePaperLayout();
			layouts.Insert(1, ALayout);
		}

		private void DeletePaperLayout() {
			if (layouts.Count > 1) layouts.RemoveAt(1);
		}

		/// <summary>
		/// True as soon as one entity lies on a layer other than "0" that is visible and frozen
		/// neither globally nor by viewport; entities with no layer or on layer "0" never make a
		/// block visible.
		/// </summary>
		private bool IsBlockVisible(CADBlock ABlock) {
			bool result = false;
			int count = ABlock.Count;
			for (int i = 0; i < count; ++i) {
				CADLayer layer = ABlock.Entities[i].Layer;
				if (layer != null && layer.Name != "0" && layer.Visible && !layer.IsFrozenByViewPort && !layer.Frozen) {
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Points always count as invisible and viewports never do. Other entities are hidden only
		/// by a layer other than "0" that is off or frozen. An insert on a layer that is off but
		/// not frozen still shows when its block holds a visible entity on some other layer.
		/// </summary>
		private bool IsInvisible(CADEntity E) {
			bool result = E is CADPoint;
			if (result || E is CADViewPort) return result;
			CADLayer layer = E.Layer;
			result = layer != null && layer.Name != "0" && (!layer.Visible || layer.Frozen);
			if (result && layer != null && !layer.Frozen && (E is CADInsert) && ((CADInsert)E).block != null) {
				result = !IsBlockVisible(((CADInsert)E).block);
			}
			return result;
		}

		/// <summary>
		/// Layout boxes are not reset here, so they widen from whatever they already hold. Entities
		/// whose PaperSpace index is past the last layout are skipped.
		/// </summary>
		public void DoExtents() {
			int cnt = layouts.Count;
			inserts = 0;
			viewTwistMatrix = CADExtrusion.GetViewTwistMatrix(vPort, angle);
			isCalculatingExtents = true;
			int count = entities.Count;
			for (int i = 0; i < count; ++i)	{
				if (!IsInvisible(Entities[i])
					&& Entities[i].PaperSpace < cnt)
					CADConst.UnionDRect(ref layouts[Entities[i].PaperSpace].box,Entities[i].Box);
			}
			// The paper layout is removed when no entity widened its box and it is still a bad
			// rectangle.
			if(layouts.Count > 1 && layouts[1] != null)
				CleaningLayouts(CADConst.IsBadRect(layouts[1].box));
			isCalculatingExtents = false;
		}

		/// <summary>
		/// Starts at index 2, so model and paper space are kept unless ADeletePSpace is set. After
		/// RemoveAt, the i-- and cnt-- pair rechecks the same index: with [M, P, A(bad), B], A is
		/// removed and B, now at index 2, is tested next.
		/// </summary>
		public void CleaningLayouts(bool ADeletePSpace) {
			for(int i = 2, cnt = layouts.Count-1; i <= cnt; ++i)
				if (CADConst.IsBadRect(layouts[i].Box)) {
					layouts.RemoveAt(i--);
					cnt--;
				}
			if (ADeletePSpace == true)
				DeletePaperLayout();
		}

		public sgLines LinesByName(string AName) {
			CADLineType lType = LTypeByName(AName);
			if (lType == null) 
				return null;
			else return lType.Lines;
		}

		/// <summary>
		/// Unlike the layer and style lookups, this one never creates anything and returns null
		/// when the table or the name is missing.
		/// </summary>
		public CADLineType LTypeByName(string AName) {
			if (lTypes == null) return null;
			return (CADLineType)lTypes.entities[AName];
		}

		/// <summary>
		/// When there is no dimension style table, a new one is created and also added to the
		/// tables section before the get-or-create lookup.
		/// </summary>
		public CADDimensionStyle DimensionStyleByName(string AName) {
			if (dimStyles == null) {
				CADTable atable = new CADTable();
				tables.entities.Add(atable);
				dimStyles = atable;
			}
			CADDimensionStyle dimensionStyle = (CADDimensionStyle)dimStyles.entities[AName];
			if (dimensionStyle == null) {
				dimensionStyle = new CADDimensionStyle();
				dimensionStyle.Name = AName;
				dimStyles.AddEntity(dimensionStyle);
			}
			return dimensionStyle;
		}

		/// <summary>
		/// OnCreate fires before the name and image are set, so handlers see a blank layout.
		/// </summary>
		public void AddLayout(Object ACADImage, string AName) {
			CADLayout layout = new CADLayout();
			OnCreate(layout);
			layout.Name = AName;
			layout.paperSpaceName = "-";
			layout.cADImage = ACADImage;
			layout.Loaded(this);
		}

		/// <summary>
		/// Builds an insert, a block and an xref that share one layer (the first layer, or layer
		/// "0"). The xref is loaded before it joins the block, the block before the insert, and
		/// only then are the block and the insert added to their sections.
		/// </summary>
		public void AddXRef(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation) {
			CADXRef xref = new CADXRef();
			xref.Converter = this;
			CADInsert insert = new CADInsert();
			if (layers != null && GetCounts(ConvSection.Layers) > 0)
				insert.Layer = (CADLayer)Layers[0];
			else
				insert.Layer = LayerByName("0");
			insert.block = new CADBlock();
			insert.block.Layer = insert.Layer;
			xref.Layer = insert.block.Layer;
			OnCreate(insert);
			OnCreate(insert.block);
			OnCreate(xref);
			xref.cADImage = ACADFile;
			xref.name = AName;
			xref.Loaded(this);			
			insert.block.Name = AName;
			insert.block.Flags = 0;
			insert.point = APos;
			insert.scale = AScale;
			insert.angle = Rotation;
			insert.block.xRef = xref;
			insert.block.AddEntity(xref);
			insert.block.Loaded(this);
			insert.Loaded(this);
			blocks.AddEntity(insert.block);
			entities.AddEntity(insert);
		}
		
		/// <summary>
		/// Same construction as AddXRef, but the insert goes into the layout's paper space block if
		/// it has one, and into the entity section tagged with the layout's PaperSpace index if
		/// not.
		/// </summary>
		public void AddXRefEx(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, 
				float Rotation, CADLayout ALayout) {
			CADXRef xref = new CADXRef();
			xref.Converter = this;
			CADInsert insert = new CADInsert();
			if (layers != null && GetCounts(ConvSection.Layers) > 0)
				insert.Layer = (CADLayer)Layers[0];
			else
				insert.Layer = LayerByName("0");
			insert.block = new CADBlock();
			insert.block.Layer = insert.Layer;
			xref.Layer = insert.block.Layer;
			OnCreate(insert);
			OnCreate(insert.block);
			OnCreate(xref);
			xref.cADImage = ACADFile;
			xref.name = AName;
			xref.Loaded(this);	
			insert.block.Name = AName;
			insert.block.Flags = 0;
			insert.point = APos;
			insert.scale = AScale;
			insert.angle = Rotation;
			insert.block.xRef = xref;
			insert.block.AddEntity(xref);
			insert.block.Loaded(this);
			insert.Loaded(this);
			blocks.AddEntity(insert.block);
			if (ALayout.PaperSpaceBlock == null) {
				insert.PaperSpace = ALayout.PaperSpace;
				entities.AddEntity(insert);
				return;
			}
			// loaded is cleared so that the following Loaded call treats the block as not yet
			// loaded; the block's box then becomes the layout's box.
			ALayout.PaperSpaceBlock.loaded = false;
			ALayout.PaperSpaceBlock.AddEntity(insert);
			ALayout.PaperSpaceBlock.Loaded(this);
			ALayout.box = ALayout.PaperSpaceBlock.Box;
		}

		/// <summary>
		/// Tallies the characters of S into the aNSI and oEM counters by their code ranges.
		/// </summary>
		internal void ScanOEM(string S) {
			int l = S.Length-1;
			for (int i = 0; i <= l; i++) {
				char c = S[i];
				if(c >= 'A' && c <= 0xDF || c >= 0xE0 && c <= 0xFF) //A..Я,а..я 
					aNSI ++;
				else if(c >= 0x80 && c <= 0xAF) //A..Я,а..я 
					oEM ++;
			}
		}

		/// <summary>
		/// Only widens HMin and HMax; each element must be a boxed long, or the unboxing cast
		/// throws.
		/// </summary>
		private void FindMinMaxHandles (ArrayList AList) {
			long AHandle;
			int count = AList.Count;
			for (int i = 0; i < count; ++i) {
				AHandle = (long) AList[i];
				if (HMin >  AHandle) HMin = AHandle;
				if (HMax <  AHandle) HMax = AHandle;
			}
		}

		/// <summary>
		/// Bucket sort by handle offset from HMin. Each old-to-new pair moves the entity at the old
		/// slot into the new slot, and an occupied new slot becomes a list. For example, with
		/// handles 10, 11 and 12 (A, B, C) and the pair 12 to 10, slot 0 becomes [A, C] and slot 2
		/// is emptied, giving the order A, C, B.
		/// </summary>
		private void SortSmallList (int HSize) {
			ArrayList Bucket  = new ArrayList();
			for (int i = 0; i < HSize; ++i) 
				Bucket.Add(null);
			ArrayList Check   = new ArrayList();
			for (int i = 0; i < HSize; ++i)
				Check.Add(null);
			ArrayList NoHandle = new ArrayList(); // handle 0 or -1: outside the buckets, kept at the end
			int count = entities.Count;
			for (int i = 0; i < count; ++i) {
				int ind = (int) (Entities[i].Handle - HMin);			
				if (ind >= 0) {
					Bucket[ind] = Entities[i];
					Check[ind]  = Entities[i];
				} else
					NoHandle.Add(Entities[i]);
			}
			// Null handlesOld entries are skipped. An entity is cleared from its old slot only
			// while that slot still holds it, either directly or as the first item of a list.
			count = sortEntsTable.handlesOld.Count;	
			for (int i = 0; i < count; ++i) {
				if (sortEntsTable.handlesOld[i] != null) {
					int iOld = (int) ((long)sortEntsTable.handlesOld[i] - HMin);
					int iNew = (int) ((long)sortEntsTable.handlesNew[i] - HMin);
					//Перестановка или дублирование
					if (Check[iNew] != Bucket[iOld]) {
						if (Check[iNew] == null) {
							Check[iNew] = Bucket[iOld];
						} else { //Дублирование
							ArrayList t;
							if (!(Check[iNew] is ArrayList)) {
								t = new ArrayList();
								t.Add(Check[iNew]);
								Check[iNew]	= t;
							}
							((ArrayList)Check[iNew]).Add(Bucket[iOld]);
						}
						if (!(Check[iOld] is ArrayList)) {
							if (Bucket[iOld] == Check[iOld])
								Check[iOld] = null;
						} else { //Перестановка
							if (Bucket[iOld] == ((ArrayList)Check[iOld])[0])
								((ArrayList)Check[iOld])[0] = null;
						}
					}
				}
			}
			// The list is rebuilt in slot order, with the items of a list kept in the order they
			// were added.
			entities.entities.Clear();
			count = Check.Count;
			for (int i = 0; i < count; ++i) {
				if (Check[i] != null) {
					if (!(Check[i] is ArrayList)) {
							Entities.Add((CADEntity)Check[i]);
					} else {
						ArrayList arr = ((ArrayList)Check[i]);
						int c = arr.Count;
						for (int j = 0; j < c; j++) {
							if (arr[j] != null) 
								Entities.Add((CADEntity)arr[j]);
						}
					}
				}
			}
			// Entities whose handle fell below HMin go last, in their original order.
			foreach (CADEntity ent in NoHandle)
				Entities.Add(ent);
		}

		/// <summary>
		/// Binary search over indexes 0 to AFEntitiesCnt inclusive of an ascending list; it returns
		/// the match's index or -1. For example, finding 9 in [3, 5, 9] with count 2 tests index 1,
		/// then index 2, and returns 2.
		/// </summary>
		private int QwickFind (int AHandle, int AFEntitiesCnt, ArrayList AHandles){
			int LeftB = 0; //small
			int RightB = AFEntitiesCnt; //big
			int ret;
			while (LeftB <= RightB) {
				int MiddleV = (RightB + LeftB) / 2;
				int val = AHandle - (int)AHandles[MiddleV];
				if (val == 0){ 
					ret = MiddleV;
					return ret; //Yes
				}else if (val < 0)
					RightB = MiddleV - 1;
				else
					LeftB = MiddleV + 1;
			}
			return -1; // No
		}

		//CompareHandleEntities  comparator
		private int CompareHandleEntities(object Ent1,object Ent2) {
			return((int)(((CADEntity)Ent1).Handle - ((CADEntity)Ent2).Handle));
		}
		/// <summary>
		/// Sorts by handle, rewrites the handle of each entity named in handlesOld to its
		/// handlesNew value, then sorts by handle again so the rewritten handles take effect.
		/// </summary>
		private void SortByQwickMetod() { //Qwick-sort
			int Cnt = Entities.Count-1;
			CADConst.SortList(Entities, new CADConst.CADListSortCompare(CompareHandleEntities), 0, Cnt);
			ArrayList arrayHandle = new ArrayList();
			arrayHandle.Capacity = Cnt+1;
			int i, j;
			for(i = 0; i <= Cnt; ++i){
				arrayHandle.Add(Entities[i].Handle);
			}
			int count = sortEntsTable.handlesOld.Count;
			for (i = 0; i < count; ++i){
				j = QwickFind(Convert.ToInt32(sortEntsTable.HandlesOld[i]), Cnt, arrayHandle);
				if (j > 0) Entities[j].Handle = Convert.ToInt32(sortEntsTable.HandlesNew[i]);
			}
			arrayHandle.Clear();
			CADConst.SortList(Entities, new CADConst.CADListSortCompare(CompareHandleEntities), 0, Cnt);
		}

		/// <summary>
		/// Handles 0 and -1 are left out of the range. A range narrower than 5,000,000 slots uses
		/// the bucket sort, and a wider one the comparison sort. Any exception during sorting is
		/// swallowed.
		/// </summary>
		public void SortEntities() {
			if (sortEntsTable != null && Entities.Count > 1) {
				HMin = Int64.MaxValue;
				HMax = 0;
				FindMinMaxHandles(sortEntsTable.handlesOld);
				FindMinMaxHandles(sortEntsTable.handlesNew);
				int i, count = Entities.Count;
				for(i = 0; i < count; ++i){
					long handle = Entities[i].Handle;
					if (handle != -1 && handle != 0) {
						if (HMin > handle) HMin = handle;
						if (HMax < handle) HMax = handle;
					}
				}
				// For example, handles from 100 to 250 give 151 bucket slots.
				long c = HMax - HMin + 1;
				try {
					if (c < 5000000)
						SortSmallList((int) c);
					else
						SortByQwickMetod();
				} catch (Exception) {
				}
			} else { //sort by Z
				SortEntitiesInZDepth();
			}
		}

		/// <summary>
		/// Each entity's mid-depth is compared with the first entity's only, and the list is sorted
		/// only when at least one of them differs.
		/// </summary>
		private void SortEntitiesInZDepth() {
			if (this.Entities.Count > 1) {
				int i, count;
				DRect box;
				double z, lastZ;
				bool noProcess;
				box = Entities[0].Box;
				lastZ = (box.z1 + box.z2) * 0.5;
				noProcess = false;
				for(count = Entities.Count, i = 0; i < count; ++i){
					box = Entities[i].Box;
					z = (box.z1 + box.z2) * 0.5;
					//If noProcess = false -- processing not need
					noProcess = noProcess || (lastZ != z);
				}
				if(noProcess){
					//sort by QWickMetode
					CADConst.SortList(Entities, new CADConst.CADListSortCompare(CompareZDepthEntities), 
						0, Entities.Count-1);
				}
			}
		}

		/// <summary>
		/// Compares z1+z2 sums instead of midpoints, with CADConst.accuracy as the tolerance on the
		/// sum; boxes spanning 0..2 and 1..1 both sum to 2 and compare equal.
		/// </summary>
		private int CompareZDepthEntities(Object Ent1, Object Ent2) {
			double val;
			int ret;
			val = ((CADEntity)Ent1).Box.z1 + ((CADEntity)Ent1).Box.z2 - (((CADEntity)Ent2).Box.z1 +
				((CADEntity)Ent2).Box.z2);
			if (val > CADConst.accuracy) {
				ret = 1;
			} else 	if (val < -CADConst.accuracy) {
				ret = -1;
			} else {
				ret = 0;
			}
			return ret;
		}
	}
}
