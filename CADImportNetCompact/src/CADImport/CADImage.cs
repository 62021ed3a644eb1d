using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Diagnostics;
using DXF;

namespace CADImport
{
	/// <summary>
	/// CAD image main object
	/// </summary>
	public class CADImage
	{
		/// <summary>
		/// Must equal arrType.Length, 29 entries. SetDraw scans only this many.
		/// </summary>
		private const byte limit = 29;
		/// <summary>
		/// gr, pen and draw are static and shared by every CADImage. The constructor replaces pen
		/// and draw, and Draw replaces gr, so another image changes them for all instances.
		/// </summary>
		private static Graphics gr;
		internal static Pen pen;
		private Brush brush;
		private System.Drawing.Color backgroundColor;
		private byte charset;
		private bool isDraw3DAxes;
		private bool isProcessMessages;
		private bool isShowBackground;
		private bool isShowLineWeight;
		internal bool isWithoutMargins;
		private bool lineScaled;
		private float nullWidth;
		private bool stretch;

		private double lineWeightScale;
		private bool textVisible;
		private CADBorderType borderType;
		private double borderSize;
		private float angleDefault;
		private DPoint vPortDefault;
		private DPoint center;
		private ArrayList colorToLineWeight;
		internal CADConverter converter;
		private CADLayout currentLayout;
		private System.Drawing.Color defaultColor;
		internal static CADIterate draw;
		private CADDrawMode drawMode;
		private double dX;
		private double dY;
		private DRect extents;
		private ArrayList intPoints;
		private ArrayList poly;
		private bool isPolyPolyLine;
		private DRect pureExtents;
		private CADMatrix rots;
		private bool useWinEllipse;
		private double xMax;
		private double xMin;
		private double yMax;
		private double yMin;
		private double zMax;
		private double zMin;
		internal double zoom;
		private int minCADSize;
		private bool isCrossoverMatrix;
		private double rotate;
		private DRect iRect;
		private int index;
		private EventHandler onProgressEvent;
		internal DRect clientRect;
		private Region viewPortRegion;
		private Region viewPortSave;
		private bool dimensionsVisible;
		private Point[] pointFpoly;
		private bool ready;
		private double mmToPixelX;
		internal bool isPlotting;
		internal static bool isImageDraw;
		private GetSelectionMatrixModeProc getSelectionMatrixModeProc;
		private SetSelectionMatrixModeProc setSelectionMatrixModeProc;
		internal static CADEntity selEntity;
		internal static CADEntity prevSelEntity;
		private ArrayList hatchCounts;
		internal int cBFormat;
		private CADMatrix vMatrix;
		private double vSy;
		private int SignX;
		private int SignY;
		private Rectangle curDrawRect;

		private static readonly SolidBrush WhiteBrush = new SolidBrush(System.Drawing.Color.White);
		/// <summary>
		/// Holds the first eight projected box points of the entity being drawn. index counts all
		/// of them, so it can exceed 8.
		/// </summary>
		private Point[] iPoints = new Point[8];
		private Scaling scaling = new Scaling();
		/// <summary>
		/// Position matters: SetDraw's switch maps each index to a draw handler, so inserting a
		/// type shifts every later case. Only the first matching position is used for a type.
		/// </summary>
		private System.Type[] arrType = new System.Type[]
			{

			typeof(CADLine),
			typeof(CADSolid),
			typeof(CADCircle),
			typeof(CADArc),
			typeof(CADEllipse),
			typeof(CADPolyLine),
			typeof(CADLWPolyLine),
			typeof(CADSpline),
			typeof(CADInsert),
			typeof(CADDimension),
			typeof(CADMText),
			typeof(CADText),
			typeof(CADAttdef),
			typeof(CADAttrib),
			typeof(CAD3dFace),
			typeof(CADPoint),
			typeof(CADHatch),
			typeof(CADViewPort),
			typeof(CADLeader),
			typeof(CADPolyPolygon),
			typeof(CADCurvePolygon),
			typeof(CADImageEnt),
			typeof(CADPolyPolygon),
			typeof(CADCurvePolygon),
			typeof(CADRegion),
			typeof(CAD3DSolid),
			typeof(CADBody),
			typeof(FlatPoly),
			typeof(FlatHatch)
			};

		private event EventHandler ProgressEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onProgressEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onProgressEvent -= value; }
		}

		//-------------------------------------------------------------------------------------
		public CADImage()
		{
			isPlotting = false;
			minCADSize = 0;
			lineWeightScale = 1.0;
			nullWidth = 1f;
			isPolyPolyLine = false;
			converter = CreateConverter();
			poly = new ArrayList();
			pen = new Pen(Color.Black);
			brush = new SolidBrush(System.Drawing.Color.White);
			charset = CADConst.DEFAULT_CHARSET;
			// The converter must exist before these handlers attach. EntityCreated gives each
			// entity it creates a draw handler.
			converter.OnCreateEvent += new EventHandler(EntityCreated);
			converter.BeforeReadEvent += new EventHandler(BeginRead);
			converter.AfterReadEvent += new EventHandler(EndRead);
			converter.OnReadEvent += new EventHandler(DoRead);
			lineScaled = true;
			useWinEllipse = false;
			stretch = true;
			isShowBackground = true;
			isShowLineWeight = true;
			drawMode = CADDrawMode.Normal;
			backgroundColor = Color.White;
			defaultColor = Color.Black;
			rots = new CADMatrix();
			rots.IdentityMat();
			intPoints = new ArrayList();
			colorToLineWeight = new ArrayList();
			isDraw3DAxes = false;
			isProcessMessages = true;
			isWithoutMargins = false;
			extents = new DRect(0.0, 0.0, 0.0, 0.0);
			pureExtents = new DRect(0.0, 0.0, 0.0, 0.0);
			currentLayout = null;
			isCrossoverMatrix = true;
			draw = new CADIterate();
			textVisible = true;
			borderSize = 0.125;
			borderType = CADBorderType.Ratio;
			dimensionsVisible = true;
			hatchCounts = new ArrayList();
			selectionMatrixMode = ObjectsSelection.SelectionEntityMode.Disabled;
			getSelectionMatrixModeProc = new GetSelectionMatrixModeProc(GetSelectionMatrixProc);
			setSelectionMatrixModeProc = new SetSelectionMatrixModeProc(SetSelectionMatrixProc);
		}

		/// <summary>
		/// Drops the converter's collections and then the converter. Members that read converter
		/// cannot be used after this.
		/// </summary>
		public virtual void Dispose()
		{
			if (this.Converter == null)
				return;
			if (converter.entities.entities != null)
			{
				converter.entities.entities.Clear();
				converter.entities.entities = null;
			}
			if (converter.blocks != null && converter.blocks.entities != null)
				converter.blocks.entities.Clear();
			converter.blocks = null;
			if (converter.imageDefs != null)
			{
				converter.imageDefs.Clear();
				converter.imageDefs = null;
			}
			if (converter.layers != null && converter.layers.entities != null)
			{
				converter.layers.entities.Clear();
				converter.layers.entities = null;
			}
			if (converter.layouts != null)
			{
				converter.layouts.Clear();
				converter.layouts = null;
			}
			converter = null;
			GC.Collect();
		}

		static private ObjectsSelection.SelectionEntityMode selectionMatrixMode;
		public static ObjectsSelection.SelectionEntityMode SelectionMode
		{
			get { return selectionMatrixMode; }
			// Changing the mode deselects the current entity.
			set
			{
				if (selEntity != null)
					selEntity.selected = false;
				selEntity = null;
				selectionMatrixMode = value;
			}
		}
		private ObjectsSelection.SelectionEntityMode GetSelectionMatrixProc()
		{
			return selectionMatrixMode;
		}
		private void SetSelectionMatrixProc(ObjectsSelection.SelectionEntityMode mode)
		{
			selectionMatrixMode = mode;
		}
		private ObjectsSelection.SelectionEntityMode GetMatrixMode
		{
			get { return getSelectionMatrixModeProc(); }
		}
		private bool IsDrawOnBitMap
		{
			// True when selection is enabled, except while the converter has viewPortCut set. Then
			// every draw also paints the selection bitmap.
			get
			{
				if (converter != null)
					return (!converter.viewPortCut && GetMatrixMode != ObjectsSelection.SelectionEntityMode.Disabled);
				else
					return (GetMatrixMode != ObjectsSelection.SelectionEntityMode.Disabled);
			}
		}
		internal bool IsPlotting
		{
			get { return this.isPlotting; }
			set { this.isPlotting = value; }
		}
		/// <summary>
		/// Image background color, default is Color.White
		/// </summary>
		public System.Drawing.Color BackgroundColor
		{
			get
			{
				return backgroundColor;
			}
			set
			{
				backgroundColor = value;
			}
		}
		/// <summary>
		/// DXF File charset, default is ANSI_1251
		/// </summary>
		public byte Charset
		{
			get
			{
				return charset;
			}
			set
			{
				charset = value;
			}
		}
		/// <summary>
		/// Whether draw 3D axes during draw operations, default is false
		/// </summary>
		public bool IsDraw3DAxes
		{
			get
			{
				return isDraw3DAxes;
			}
			set
			{
				isDraw3DAxes = value;
			}
		}
		/// <summary>
		/// Whether process redraw messages during file load. Default is true
		/// </summary>
		internal bool IsProcessMessages
		{
			get
			{
				return this.isProcessMessages;
			}
			set
			{
				this.isProcessMessages = value;
			}
		}
		/// <summary>
		/// Determines whether background color is visible when images rendering
		/// </summary>
		public bool IsShowBackground
		{
			get
			{
				return this.isShowBackground;
			}
			set
			{
				this.isShowBackground = value;
			}
		}
		/// <summary>
		/// Determines whether line weights are visible when images rendering
		/// </summary>
		public bool IsShowLineWeight
		{
			get
			{
				return this.isShowLineWeight;
			}
			set
			{
				this.isShowLineWeight = value;
			}
		}
		/// <summary>
		/// Determines whether margins around an image are rendered
		/// </summary>
		public bool IsWithoutMargins
		{
			get
			{
				return isWithoutMargins;
			}
			set
			{
				this.SetIsWithoutMargins(value);
			}
		}
		/// <summary>
		/// Determines whether zoom factor is applyed to Line Widths
		/// </summary>
		public bool LineScaled
		{
			get
			{
				return this.lineScaled;
			}
			set
			{
				this.lineScaled = value;
			}
		}
		/// <summary>
		/// Determines line width if line weight is null in DXF but line weights are applyed
		/// </summary>
		public float NullWidth
		{
			get { return nullWidth; }
			set { nullWidth = value; }
		}
		/// <summary>
		/// Determines whether image is stretched when shrink
		/// </summary>
		public bool Stretch
		{
			get
			{
				return this.stretch;
			}
			set
			{
				this.stretch = value;
			}
		}
		/// <summary>
		/// Additional scale coefficient for line weights. Usually it is 1.0
		/// </summary>
		public double LineWeightScale
		{
			get { return this.lineWeightScale; }
			set { this.lineWeightScale = value; }
		}
		/// <summary>
		/// Determines whether text is visible
		/// </summary>
		public bool TextVisible
		{
			get { return textVisible; }
			// The value is also written to every XRef image of the converter.
			set
			{
				if (textVisible != value)
					textVisible = value;
				if (converter != null)
					for (int i = 0; i < converter.XRefs.Count; i++)
						((CADXRef)converter.XRefs[i]).cADImage.textVisible = value;
			}
		}
		public virtual int LayersCount
		{
			get { return this.converter.Layers.Count; }
		}
		public int LayoutsCount
		{
			get { return this.converter.Layouts.Count; }
		}
		public CADBorderType BorderType
		{
			get { return borderType; }
			set { borderType = value; }
		}
		public double BorderSize
		{
			get { return borderSize; }
			set { borderSize = value; }
		}
        internal ArrayList ColorToLineWeight
		{
			get { return (colorToLineWeight); }
			// don't set, only manipulate
		}

		public CADConverter Converter
		{
			get { return this.converter; }
		}
		/// <summary>
		/// MDI expert only. Get the current image layout(Space or PaperSpace) 
		/// </summary>
		public CADLayout CurrentLayout
		{
			get { return this.currentLayout; }
			// Must not be null. The setter also switches the converter to the layout's paper space
			// and recomputes the extents. The extents are 3D only when the layout's space is
			// defined.
			set
			{
				this.currentLayout = value;
				this.converter.PaperSpace = this.currentLayout.PaperSpace;
				this.SetExtentsParameters(this.currentLayout.Box, this.currentLayout.Space != CADSpace.Undefined);
			}
		}
		/// <summary>
		/// Default color when RGB color is Black
		/// </summary>
		public System.Drawing.Color DefaultColor
		{
			get { return this.defaultColor; }
			set { this.defaultColor = value; }
		}
		/// <summary>
		/// Draw mode, default is Normal
		/// </summary>
		public CADDrawMode DrawMode
		{
			get { return drawMode; }
			set
			{
				if (drawMode != value)
				{
					drawMode = value;
				}
			}
		}
		/// <summary>
		/// Image Extends.
		/// </summary>
		public DRect Extents
		{
			get { return extents; }
			set { extents = value; }
		}
		/// <summary>
		/// Maximum and minimum values by X,Y and Z axes
		/// </summary>
		public DRect PureExtents
		{
			get { return pureExtents; }
		}
		/// <summary>
		/// Determines if win32 ellipse is used during drawing. If this property is set to True circles are drawed by Ellipse behavior
		/// </summary>
		public bool UseWinEllipse
		{
			get { return useWinEllipse; }
			set { useWinEllipse = value; }
		}
		//-------------------------------------------------------------------------------
		internal CADLayout GetLayout(int Index)
		{
			return converter.Layouts[Index];
		}
		internal float HCoef
		{
			get { return draw.yScale; }
			set { draw.yScale = value; }
		}
		internal float Angle
		{
			get { return draw.angle; }
			set { draw.angle = value; }
		}
		//------------------------------------------------------------------------------------
		internal virtual void OnProgress(object Sender)
		{
			if (onProgressEvent != null)
				onProgressEvent(Sender);
		}
		/// <summary>
		/// Determines if matrix transform consists of non-zero rotations
		/// </summary>
		public bool IsDrawingRotated
		{
			get
			{
				return this.GetIsDrawingRotated();
			}
		}
		/// <summary>
		/// Determines whether dimensions are visible.
		/// </summary>
		public bool DimensionsVisible
		{
			get { return this.dimensionsVisible; }
			set
			{
				if (this.dimensionsVisible != value)
					this.dimensionsVisible = value;
				if (converter != null)
					for (int i = 0; i < converter.XRefs.Count; i++)
						((CADXRef)converter.XRefs[i]).cADImage.dimensionsVisible = value;
			}
		}
		/// <summary>
		/// Determines whether the image is 3D.
		/// </summary>
		public bool Is3D
		{
			get { return converter.Is3D; }
			set
			{
				if (value != converter.Is3D)
					converter.Is3D = value;
			}
		}
		internal DRect PictureRect { get { return clientRect; } }
		public CADLayoutCollection Layouts { get { return this.converter.Layouts; } }
		/// <summary>
		/// Layout index with Paperspace=1
		/// </summary>
        public int DefaultLayoutIndex
        {
            get { return this.converter.DefaultLayoutIndex; }
            set { this.converter.DefaultLayoutIndex = value; }
        }

        /// <summary>
        /// Returns the layout name by its index.
        /// </summary>
        /// <param name="ind"></param>
        /// <returns></returns>
        public string GetLayoutName(int ind)
        {
            return this.converter.Layouts[ind].Name;
        }

        /// <summary>
        /// Sets the current layout.
        /// </summary>
        /// <param name="ind"></param>
        public void SetCurrentLayout(int ind)
        {
            if (this.converter.Layouts[ind] != null)
                this.CurrentLayout = this.converter.Layouts[ind];
        }

		/// <summary>
        /// Returns the name of a certain layer.
        /// </summary>
        /// <param name="ind"></param>
        /// <returns></returns>        
		public string GetLayerName(int ind)
        {
            return ((CADLayer)this.converter.Layers[ind]).Name;
        }

		/// <summary>
        /// Returns whether a layer is Visible or not.
        /// </summary>
        /// <param name="ind"></param>
        /// <returns></returns>
		public bool GetLayerVisible(int ind)
        {
            return ((CADLayer)this.converter.Layers[ind]).Visible;
        }

		/// <summary>
        /// Sets the visibility of a certain layer.
        /// </summary>
        /// <param name="ind"></param>
        /// <param name="val"></param>
		public void SetLayerVisible(int ind, bool val)
        {
            ((CADLayer)this.converter.Layers[ind]).Visible = val;
        }

		private void BeginRead(object Sender)
		{
			this.DoProgress(ProgressStage.Starting);
		}
		private void EndRead(object Sender)
		{
			if (onProgressEvent == null)
				return;
			DoProgress(ProgressStage.Ending);
		}
		internal void DoRead(object Sender)
		{
			DoProgress(ProgressStage.Running);
		}
		private void DoProgress(ProgressStage Stage)
		{
			if (onProgressEvent == null)
			{
			}
		}
		private void Progress(object Sender, ProgressStage Stage, byte PercentDone, bool RedrawNow, DRect R, string Msg)
		{

		}
		private void EntityCreated(object Sender) //OnCreate
		{
			this.SetDraw((CADEntity)Sender);
		}
		//-----------------------------------------------------------------
		protected void SetDraw(CADEntity Entity)
		{
			Type tp = Entity.GetType();
			while (tp != typeof(object))
			{
				for (int i = 0; i < CADImage.limit; i++)
					if (tp == this.arrType[i])
					{
						switch (i)
						{
							case 0:
								Entity.DrawEvent += new EventHandler(DrawLine);
								break;
							case 1:
								Entity.DrawEvent += new EventHandler(DrawSolid);
								break;
							case 2:
								Entity.DrawEvent += new EventHandler(DrawCircle);
								break;
							case 3:
								Entity.DrawEvent += new EventHandler(DrawArc);
								break;
							case 4:
								Entity.DrawEvent += new EventHandler(DrawEllipse);
								break;
							case 5:
							case 6:
								Entity.DrawEvent += new EventHandler(DrawPolyLine);
								break;
							case 7:
								Entity.DrawEvent += new EventHandler(DrawSpline);
								break;
							case 8:
							case 9:
							case 10:
								Entity.DrawEvent += new EventHandler(DrawInsert);
								break;
							case 11:
							case 12:
							case 13:
								Entity.DrawEvent += new EventHandler(DrawText);
								break;
							case 14:
								Entity.DrawEvent += new EventHandler(Draw3dFace);
								break;
							case 15:
								Entity.DrawEvent += new EventHandler(DrawPoint);
								break;
							case 16:
							case 19:
							case 20:
							case 22:
							case 23:
								Entity.DrawEvent += new EventHandler(DrawHatch);
								break;
							case 17:
								Entity.DrawEvent += new EventHandler(DrawViewPort);
								break;
							case 18:
								Entity.DrawEvent += new EventHandler(DrawLeader);
								break;
							case 21:
								Entity.DrawEvent += new EventHandler(DrawImage);
								break;
							case 24:
							case 25:
							case 26:
								Entity.DrawEvent += new EventHandler(DrawACISEntity);
								break;
							case 27:
								Entity.DrawEvent += new EventHandler(DrawFlatPoly);
								break;
							case 28:
								Entity.DrawEvent += new EventHandler(DrawFlatHatch);
								break;
						}
						return;
					}
				tp = tp.BaseType;
			}
		}
		//this is important procedure to handle viewport.  Viewport must be CADPolyLine or CADPolygon (for AutoCAD 2004)
		//or simple rectangle
		/// <summary>
		/// Points that will be drawed for a polyline
		/// </summary>
		private void AddPolyPoint(Point APoint)
		{
			poly.Add(APoint.X);
			poly.Add(APoint.Y);
		}
		private void DrawViewPort(object Sender)
		{
			// The clip is saved here; EnterViewport puts it back.
			viewPortSave = gr.Clip;
			int i;
			CADViewPort ent = (CADViewPort)Sender;
			DRect R = ent.Rect;
			Point pt1 = GetPoint(R.TopLeft);
			Point pt2 = GetPoint(R.BottomRight);
			Point pt3 = GetPoint(new DPoint(R.right, R.top, 0));
			Point pt4 = GetPoint(new DPoint(R.left, R.bottom, 0));
			CADEntity entBoundary = ent.GetBoundary(converter);
			poly.Clear();
			if (IsDrawOnBitMap)
				AddSelectionMatrix(Sender);
			// A missing boundary, a non-polyline one, or one with two points or fewer falls back
			// to the viewport's rectangle. The outline is drawn only when VisibleBoundary is set.
			if (entBoundary == null || !(entBoundary is CADPolyLine) || ((CADPolyLine)entBoundary).PolyPoints.Count <= 2)
			{
				AddPolyPoint(pt1);
				AddPolyPoint(pt3);
				AddPolyPoint(pt2);
				AddPolyPoint(pt4);
				AddPolyPoint(pt1);
				if (ent.VisibleBoundary)
				{
					pen.Color = CADConst.EntColor(ent, null);
					if (pen.Color == CADConst.clNone)
						pen.Color = defaultColor;
					SetSelectedStyle(Sender);
					DrawPolyLines(poly);
				}
			}
			else
				for (i = 0; i < ((CADPolyLine)entBoundary).PolyPoints.Count; i++)
					AddPolyPoint(GetPoint(((CADPolyLine)entBoundary).PolyPoints[i]));
			Point[] pp = new Point[poly.Count / 2];
			int jj = 0;
			for (int j = 0; j < poly.Count; j += 2)
				pp[jj++] = new Point(Convert.ToInt32(poly[j]), Convert.ToInt32(poly[j + 1]));
			if (viewPortRegion != null)
				viewPortRegion.Dispose();
		}
		private void DrawPolyLines(ArrayList coords)
		{
			// coords holds X,Y pairs. An odd count makes the method return before drawing.
			Point[] pt = new Point[coords.Count / 2];
			for (int k = 0, i = 0; k < coords.Count; k += 2)
			{
				if (k + 1 >= coords.Count)
					return;
				pt[i] = new Point(Convert.ToInt32(coords[k]), Convert.ToInt32(coords[k + 1]));
				i++;
			}
			if (IsDrawOnBitMap)
				ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLines(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, pt);
			gr.DrawLines(pen, pt);
		}
		protected virtual CADConverter CreateConverter()
		{
			return (new CADConverter(""));
		}
		private void ApplyBrush()
		{
			if (brush == WhiteBrush)
			{
				switch (drawMode)
				{
					case CADDrawMode.Black:
						brush = new SolidBrush(defaultColor);
						break;
					case CADDrawMode.Gray:
						brush = new SolidBrush(System.Drawing.Color.Gray);
						break;
					default: break;
				}
			}
		}
		//----------------------------------------------------------------
		private void ApplyScale(double AWidth, double AHeight)
		{
			// The extents are shifted to the origin and scaled per axis to fit the target. Zero
			// sizes become the target size so no division is by zero. Without stretch both axes
			// take the smaller ratio, keeping the shape. Example: extents 200x100 into 400x400
			// give 2 and 4, and without stretch both are 2.
			Point pt;
			double left = extents.left;
			double right, top, bottom;
			bottom = extents.bottom;
			top = extents.top;
			scaling.offset.X = -left;
			scaling.offset.Y = -bottom;
			right = extents.right - left;
			top -= bottom;
			if (AWidth == 0) AWidth = 1.0;
			if (AHeight == 0) AHeight = 1.0;
			if (right == 0) right = AWidth;
			if (top == 0) top = AHeight;
			left = AWidth / right;
			bottom = AHeight / top;
			if (!stretch)
			{
				if (Math.Abs(left) > Math.Abs(bottom)) left = bottom;
				if (Math.Abs(bottom) > Math.Abs(left)) bottom = left;
			}
			scaling.scale.X = left; scaling.scale.Y = bottom; scaling.scale.Z = left;
			if (Math.Abs(left) > Math.Abs(bottom)) scaling.scale.Z = bottom;
			scaling.DX = 0.0;
			scaling.DY = AHeight;
			dX = scaling.DX + scaling.offset.X * scaling.scale.X;
			dY = scaling.DY - scaling.offset.Y * scaling.scale.Y;
			
			// Model space without a paper-space block also applies the view twist, the same rule
			// as GetRealImageMatrix.
			if (converter.PaperSpace == 0 && currentLayout.PaperSpaceBlock == null)
				draw.matrix = CADMatrix.MatXMat(converter.viewTwistMatrix, currentLayout.rotMatrix);
			else
				draw.matrix = currentLayout.rotMatrix;
			SetMatrix();
			pt = GetPoint(center);
			// dX and dY move the projected centre to the middle of the target. DrawEnt adds them
			// to the matrix later.
			dX = AWidth / 2.0 - pt.X;
			dY = AHeight / 2.0 - pt.Y;
		}
		//------------------------------------------------------------------
		public Point GetPoint(DPoint P)
		{
			Point pt = new Point();
			pt.X = (int)(P.X * draw.matrix.data[0, 0] + P.Y * draw.matrix.data[1, 0] + P.Z * draw.matrix.data[2, 0] + draw.matrix.data[3, 0]);
			pt.Y = (int)(P.X * draw.matrix.data[0, 1] + P.Y * draw.matrix.data[1, 1] + P.Z * draw.matrix.data[2, 1] + draw.matrix.data[3, 1]);
			return pt;
		}
		//------------------------------------------------------------------
		private void DrawLine(object sender)
		{
			ApplyPen(sender);
			if (IsDrawOnBitMap)
				AddSelectionMatrix(sender);
			// ready means DrawEntity's BoxPoint pass filled iPoints for this entity, so a solid
			// line uses its two projected ends directly.
			if (ready && ((CADLine)sender).Lines.IsSolid())
			{
				// A line that projects to one pixel is drawn one pixel long so it stays visible.
				if (iPoints[0].X == iPoints[1].X && iPoints[0].Y == iPoints[1].Y)
				{
					if (IsDrawOnBitMap)
						ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLine(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, iPoints[0].X, iPoints[0].Y, iPoints[0].X + 1, iPoints[0].Y);
					gr.DrawLine(pen, iPoints[0].X, iPoints[0].Y, iPoints[0].X + 1, iPoints[0].Y);
					return;
				}
				DrawPoly(iPoints, 2);
				return;
			}
			// Pair mode keeps every point, so dash ends stay paired.
			isPolyPolyLine = true;
			CreateIntList(((CADLine)sender).DottedSingPts, false);
			isPolyPolyLine = false;
			if (((CADLine)sender).Lines.IsSolid())
				DrawPoly(intPoints);
			else
				DrawPolyPolyLine(intPoints);
		}
		private void DrawCircle(object sender)
		{
			// GDI ellipse only for a solid 2D circle seen straight down the Z axis with no
			// rotation. Otherwise it is drawn as a polyline. scale is pixels per drawing unit
			// across the width.
			if (useWinEllipse && !converter.Is3D && ((CADCircle)sender).Lines.IsSolid() && converter.vPort.X == 0 && converter.vPort.Y == 0 && converter.vPort.Z == 1 && !IsDrawingRotated)
			{
				CADCircle circle = (CADCircle)sender;
				ApplyPen(circle.Pen);
				double radius = circle.Radius;
				Point pt = GetPoint(circle.Point);
				double scale = (clientRect.right - clientRect.left) / AbsWidth;
				radius *= scale;
				pt.X = (int)(pt.X - radius);
				pt.Y = (int)(pt.Y - radius);
				if (IsDrawOnBitMap)
				{
					AddSelectionMatrix(sender);
					ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawEllipse(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, pt.X, pt.Y, (int)(radius * 2), (int)(radius * 2));
				}
				gr.DrawEllipse(pen, pt.X, pt.Y, (int)radius * 2, (int)radius * 2);
				return;
			}
			DrawPolyLine(sender);
		}
		private void DrawEllipse(object sender)
		{
			if (useWinEllipse && ((CADCircle)sender).Lines.IsSolid() && converter.vPort.X == 0 && converter.vPort.Y == 0 && converter.vPort.Z == 1 && !IsDrawingRotated)
			{
				CADEllipse ellipse = (CADEllipse)sender;
				ApplyPen(ellipse.Pen);
				double radiusX, radiusY;
				if (ellipse.radPt.X == 0)
				{
					radiusX = Math.Abs(ellipse.Radius * ellipse.Ratio);
					radiusY = ellipse.Radius;
				}
				else
				{
					radiusX = ellipse.Radius;
					radiusY = Math.Abs(ellipse.Radius * ellipse.Ratio);
				}
				Point pt = GetPoint(ellipse.Point);
				double scale = (clientRect.right - clientRect.left) / AbsWidth;
				radiusX *= scale;
				radiusY *= scale;
				pt.X = (int)(pt.X - radiusX);
				pt.Y = (int)(pt.Y - radiusY);
				// Only a full ellipse, end angle 0 or 360, takes the GDI path; others fall through
				// to the polyline.
				if (ellipse.EndAngle == 0 || ellipse.EndAngle == 360)
				{
					gr.DrawEllipse(pen, pt.X, pt.Y, (int)radiusX * 2, (int)radiusY * 2);
					return;
				}
			}
			DrawPolyLine(sender);
		}
		private void DrawArc(object sender)
		{
			if (useWinEllipse && ((CADCircle)sender).Lines.IsSolid() && converter.vPort.X == 0 && converter.vPort.Y == 0 && converter.vPort.Z == 1 && !IsDrawingRotated)
			{
				CADArc arc = (CADArc)sender;
				ApplyPen(arc.Pen);
				double radius = arc.Radius * (clientRect.right - clientRect.left) / AbsWidth;
				Point pt = GetPoint(arc.Point);
				Rectangle rect = new Rectangle((int)(pt.X - radius), (int)(pt.Y - radius), (int)(radius * 2), (int)(radius * 2));
				// GDI angles run clockwise with Y down, so the counterclockwise CAD arc starts at
				// -EndAngle. Example: start 0, end 90 draws from -90 sweeping 90. Start 300, end
				// 30 gives -270, and adding 360 makes it 90.
				float sweep = (float)(arc.EndAngle - arc.StartAngle);
				if (sweep <= 0)
					sweep += 360;
				if (IsDrawOnBitMap)
				{
					AddSelectionMatrix(sender);
					ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawArc(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, rect, -(float)arc.EndAngle, sweep);
				}
				gr.DrawArc(pen, rect, -(float)arc.EndAngle, sweep);
				return;
			}
			DrawPolyLine(sender);
		}
		private void DrawACISEntity(object sender)
		{
		}
		private float Conversion_Angle(float Val)
		{
			// Only raises the angle; there is no upper bound. Example: -450 gives 270.
			while (Val < 0)
				Val += 360;
			return Val;
		}
		private void GetSHXLines(string AStr, string AWStr, CADText vSender, ArrayList vList, ref int vAbove, ref int vBelow, ref double vLeft, ref double vBottom, ref double vRight, ref double vTop)
		{
			string prefix = "";
			string widePrefix = "";
			// Underline and overline go in as leading control characters on the narrow string when
			// it is not empty, otherwise on the wide one. An explicit SHX font name wins over the
			// style name.
			if (AStr != "")
			{
				if (vSender.underline)
					prefix = "" + '\u0001';
				if (vSender.overline)
					prefix = prefix + '\u0003';
			}
			else if (AWStr != "")
			{
				if (vSender.underline)
					widePrefix = "" + '\u0001';
				if (vSender.overline)
					widePrefix = widePrefix + '\u0003';
			}
			if (vSender.sHXFont != "")
			{
				SHXFont.DrawSHXText(converter.sHXFonts, vSender.sHXFont, prefix + AStr, widePrefix + AWStr, false, vSender.backward, vList, ref vAbove, ref vBelow, ref vLeft, ref vBottom, ref vRight, ref vTop);
				return;
			}
			SHXFont.GetSHXText(converter.SHXFonts, vSender.style.Name, prefix + AStr, widePrefix + AWStr, vList, ref vAbove, ref vBelow, ref vLeft, ref vBottom, ref vRight, ref vTop);
		}
		private Point GetSHXPoint(DPoint P)
		{
			Point pt = new Point();
			pt.X = (int)Math.Round(P.X * vMatrix.data[0, 0] + P.Y * vMatrix.data[1, 0] + P.Z * vMatrix.data[2, 0] + vMatrix.data[3, 0]);
			pt.Y = (int)Math.Round(P.X * vMatrix.data[0, 1] + P.Y * vMatrix.data[1, 1] + P.Z * vMatrix.data[2, 1] + vMatrix.data[3, 1]);
			return pt;
		}
		private void DrawBulge(SHXVertex PV1, SHXVertex PV2, ref Point pt1)
		{
			double centerX, centerY, curX, curY, nextX, nextY;
			// Included angle is 4*atan(bulge), split into iDefaultNumberOfCircleParts steps.
			// Example: bulge 1 gives a semicircle, and offset 0 puts the centre at the chord
			// midpoint.
			double arcAngle = Math.Atan(PV1.bulge) * 2;
			double step = arcAngle / CADConst.iDefaultNumberOfCircleParts * 2;
			double sinStep = Math.Sin(step);
			double cosStep = Math.Cos(step);
			double offset = (1 / PV1.bulge - PV1.bulge) / 2;
			centerX = (PV1.x + PV2.x - offset * (PV1.y - PV2.y)) / 2;
			centerY = (PV1.y + PV2.y + offset * (PV1.x - PV2.x)) / 2;
			curX = PV2.x;
			curY = PV2.y;
			for (int i = 0; i < CADConst.iDefaultNumberOfCircleParts; i++)
			{
				nextX = centerX + (curX - centerX) * cosStep - (curY - centerY) * sinStep;
				nextY = centerY + (curX - centerX) * sinStep + (curY - centerY) * cosStep;
				Point pt2 = GetSHXPoint(new DPoint(nextX * vSy * SignX, nextY * vSy * SignY, 0));
				curX = nextX;
				curY = nextY;
				if (IsDrawOnBitMap)
					ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLine(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, pt1.X, pt1.Y, pt2.X, pt2.Y);
				gr.DrawLine(pen, pt1.X, pt1.Y, pt2.X, pt2.Y);
				// pt1 returns at the arc end, so the next stroke continues from there.
				pt1 = pt2;
			}
		}
		private void DrawText(object sender)
		{
			if (!textVisible)
				return;
			CADText vText = (CADText)sender;
			if (IsDrawOnBitMap)
				AddSelectionMatrix(sender);
			try
			{
				ArrayList vLines;
				int vAbove = 0;
				int vBelow = 0;
				double vLeft = 0, vBottom = 0, vRight = 0, vTop = 0;
				SHXVertex vCurr;
				SHXVertex vPrevRaw = default(SHXVertex);
				string vStr = vText.Text;
				float vScale = vText.scale;
				// Nothing is drawn for zero scale or when both strings are blank. Any exception
				// below ends this text only.
				if (vScale == 0 || vStr.Trim() == "" && vText.unicodeText.Trim() == "")
					return;
				CADConst.TextParms(ref draw);
				if (draw.xScale == 0)
					return;
				vLines = new ArrayList();
				GetSHXLines(vText.sHXText, vText.sHXUnicodeText, vText, vLines, ref vAbove, ref vBelow, ref vLeft, ref vBottom, ref vRight, ref vTop);
				if (vLines.Count > 0)
				{
					SignX = 1;
					SignY = 1;
					if (vText.backward)
						SignX = -1;
					if (vText.upsideDown)
						SignY = -1;
					// Glyph units to drawing units. Example: height 2.5 and vAbove 10 give 0.25.
					vSy = vText.height / vAbove;
					vMatrix = CADMatrix.MatXMat(vText.sHXMatrix, draw.matrix);
					vCurr = CADConst.GetVertex(vLines, 0, SignX, SignY, vSy);
					Point vPt = GetSHXPoint(new DPoint(vCurr.x, vCurr.y, 0));
					ApplyPen(sender);
					for (int i = 1; i < vLines.Count; i++)
					{
						SHXVertex vRaw = (SHXVertex)vLines[i];
						vCurr = CADConst.GetVertex(vLines, i, SignX, SignY, vSy);
						Point vNext = GetSHXPoint(new DPoint(vCurr.x, vCurr.y, 0));
						// A pen-up vertex only moves the current point.
						if (!vCurr.penDown)
							vPt = vNext;
						else if (vCurr.bulge == 0)
						{
							if (IsDrawOnBitMap)
								ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLine(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, vPt.X, vPt.Y, vNext.X, vNext.Y);
							gr.DrawLine(pen, vPt.X, vPt.Y, vNext.X, vNext.Y);
							vPt = vNext;
						}
						else
							DrawBulge(vRaw, vPrevRaw, ref vPt);
						// The previous raw vertex is where a following bulge starts.
						vPrevRaw = vRaw;
					}
				}
			}
			catch (Exception)
			{
			}
		}
		private void DrawString(string val, string fontName, FontStyle fontStyle, bool overline, float size, float scY)
		{
		}
		private Color ApplyText()
		{
			switch (drawMode)
			{
				case CADDrawMode.Black:
					return defaultColor;
				case CADDrawMode.Gray:
					return Color.Gray;
				default:
					return defaultColor;
			}
		}
		private void DrawSolid(object sender)
		{
			ApplyPen(sender);
			if (IsDrawOnBitMap)
				AddSelectionMatrix(sender);
			Point p0 = GetPoint(((CADSolid)sender).Point);
			Point p1 = GetPoint(((CADSolid)sender).Point1);
			Point p3 = GetPoint(((CADSolid)sender).Point3);
			Point p2 = GetPoint(((CADSolid)sender).Point2);
			// When all four corners fall on one pixel row, two are pushed down a pixel so the
			// shape has area.
			if (p0.Y == p1.Y && p0.Y == p3.Y && p0.Y == p2.Y)
			{
				p3.Y += 1;
				p2.Y += 1;
			}
			Point[] pts = new Point[] { p0, p1, p2, p3 };
			// A 3D face is an outline in corner order; a solid is filled.
			if (sender is CAD3dFace)
			{
				if (IsDrawOnBitMap)
					ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawPolygon(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, pts);
				gr.DrawPolygon(pen, pts);
				return;
			}
			pts = new Point[] { p0, p1, p3, p2 };	// SOLID: the fourth corner comes before the third
			if (IsDrawOnBitMap)
				ObjectsSelection.CurrentSelection.selectionMatrix.Graph.FillPolygon(ObjectsSelection.CurrentSelection.selectionMatrix.Brush, pts);
			gr.FillPolygon(new SolidBrush(pen.Color), pts);
		}
		private void CreateIntList(CADDPointCollection DottedSingPts, bool Closed)
		{
			intPoints.Clear();
			Point pt = new Point();
			for (int i = 0; i < DottedSingPts.Count; i++)
			{
				Point prev = pt;
				pt = GetPoint(DottedSingPts[i]);
				// At odd indices, the end of each pair, a point equal to its start is moved one
				// pixel so zero-length dashes show.
				if ((i & 1) != 0 && pt.X == prev.X && pt.Y == prev.Y)
					pt.Y += 1;
				// Pruning of points within a pixel of the last two kept points applies only to
				// connected lines. In pair mode it would break the pairs.
				if (!isPolyPolyLine && intPoints.Count > 1)
				{
					Point last = (Point)intPoints[intPoints.Count - 1];
					Point beforeLast = (Point)intPoints[intPoints.Count - 2];
					if (Math.Abs(last.X - pt.X) < 2 && Math.Abs(last.Y - pt.Y) < 2
						&& Math.Abs(beforeLast.X - pt.X) <= 1 && Math.Abs(beforeLast.Y - pt.Y) <= 1)
						continue;
				}
				intPoints.Add(pt);
			}
			// Closed lists get their first two points appended again.
			if (Closed)
			{
				if (intPoints.Count > 0)
					intPoints.Add(intPoints[0]);
				if (intPoints.Count > 1)
					intPoints.Add(intPoints[1]);
			}
		}
		private void DrawCurrentSpline(CADSpline vSpline)
		{
			CADDPointCollection pts = vSpline.DottedSingPts;
			SetSelectedStyle(vSpline);
			if (vSpline.Lines.IsSolid())
			{
				CreateIntList(pts, false);
				DrawPoly(intPoints);
				return;
			}
			isPolyPolyLine = true;
			try
			{
				CreateIntList(pts, false);
			}
			finally
			{
				isPolyPolyLine = false;
			}
			DrawPolyPolyLine(intPoints);
		}
		private void DrawPolyPolyLine(ArrayList IntPoints)
		{
			int count = IntPoints.Count;
			if (count == 0)
				return;
			Point p1, p2;
			// Points are taken as separate segments, two at a time; an odd last point is ignored.
			for (int i = 0; i < count - 1; i += 2)
			{
				p1 = (Point)IntPoints[i];
				p2 = (Point)IntPoints[i + 1];
				if (IsDrawOnBitMap)
					ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLine(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, p1.X, p1.Y, p2.X, p2.Y);
				gr.DrawLine(pen, p1.X, p1.Y, p2.X, p2.Y);
			}
		}
		private void DrawPoly(ArrayList points)
		{
			Point[] pts = (Point[])points.ToArray(typeof(Point));
			if (IsDrawOnBitMap)
				ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLines(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, pts);
			gr.DrawLines(pen, pts);
		}
		private void DrawPoly(Point[] points, int count)
		{
			Point[] pts = new Point[count];
			for (int i = 0; i < count; i++)
				pts[i] = points[i];
			if (IsDrawOnBitMap)
				ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLines(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, pts);
			gr.DrawLines(pen, pts);
		}
		private void DrawPoly(ArrayList points, int count)
		{
			Point[] pts = new Point[count];
			for (int i = 0; i < count; i++)
				pts[i] = (Point)points[i];
			if (IsDrawOnBitMap)
				ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLines(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, pts);
			gr.DrawLines(pen, pts);
		}
		private void DrawSpline(object sender)
		{
			poly.Clear();
			CADSpline spline = (CADSpline)sender;
			ApplyPen(spline.Pen);
			if (IsDrawOnBitMap)
				AddSelectionMatrix(sender);
			// With more fit points than control points, the spline goes through DrawPolyLine.
			if (spline.FitCount > spline.ControlCount)
			{
				DrawPolyLine(spline);
				return;
			}
			DrawCurrentSpline(spline);
		}
		private void DrawLeader(object sender)
		{
			if (!((CADLeader)sender).IsSpline)
				DrawPolyLine(sender);
			else
				DrawSpline(sender);
			DrawInsert(((CADLeader)sender).Insert);
		}
		private void DrawPolyLine(object sender)
		{
			CADPolyLine polyLine = (CADPolyLine)sender;
			poly.Clear();
			ApplyPen(polyLine.pen);
			SetSelectedStyle(sender);
			if (IsDrawOnBitMap)
				AddSelectionMatrix(sender);
			if (polyLine.IsPolygonMesh || polyLine.IsPolyZThickness)
			{
				DrawPolygonMesh(sender);
				return;
			}
			if (polyLine.IsPolyFaceMesh)
			{
				DrawPolyFaceMesh(sender);
				return;
			}
			// Pen width is the absolute global width times xScale; 0 becomes nullWidth. Pens wider
			// than one pixel are forced solid.
			if (polyLine.GlobalWidth != 0)
			{
				CADConst.DoScale2D(ref draw);
				pen.Width = (float)Math.Abs(polyLine.GlobalWidth * draw.xScale);
				if (pen.Width == 0)
					pen.Width = nullWidth;
				if (pen.Width > 1)
					pen.DashStyle = DashStyle.Solid;
			}
			// The ready path draws the box points from BoxPoint. A closed line adds the edge from
			// the last one back to the first.
			if (ready && polyLine.Lines.IsSolid())
			{
				DrawPoly(iPoints, index);
				if (polyLine.Closed)
				{
					if (IsDrawOnBitMap)
						ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLine(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, iPoints[0].X, iPoints[0].Y, iPoints[index - 1].X, iPoints[index - 1].Y);
					gr.DrawLine(pen, iPoints[0].X, iPoints[0].Y, iPoints[index - 1].X, iPoints[index - 1].Y);
				}
			}
			else if (polyLine.Lines.IsSolid())
			{
				CreateIntList(polyLine.DottedSingPts, polyLine.Closed);
				DrawPoly(intPoints);
			}
			else
			{
				isPolyPolyLine = true;
				try
				{
					CreateIntList(polyLine.DottedSingPts, polyLine.Closed);
				}
				catch (Exception)
				{
					// If point projection fails, the line and its arrows are skipped.
					return;
				}
				finally
				{
					isPolyPolyLine = false;
				}
				DrawPolyPolyLine(intPoints);
			}
			if (polyLine.Arrows != null)
				DrawArrows(polyLine.Arrows);
		}
		private void DrawArrows(CADDPointCollection arrows)
		{
			if (arrows.Count == 0)
				return;
			int i, quads;
			Point pt;
			ArrayList counts = new ArrayList();
			poly.Clear();
			for (i = 0; i < arrows.Count; i++)
			{
				pt = GetPoint(arrows[i]);
				poly.Add(pt.X);
				poly.Add(pt.Y);
			}
			// Eight coordinates per quad, one filled four-point arrow each. Example: 12 points
			// give 24 coordinates and 3 quads.
			quads = poly.Count >> 3;
			if (poly.Capacity < poly.Count + quads)
				poly.Capacity = poly.Count + quads;
			for (i = 0; i < quads; i++)
				counts.Add(4);
			FillPolyPolyline(poly, counts, counts.Count);
		}
		private void FillPolyPolyline(ArrayList coords, ArrayList pointCounts, int polyCount)
		{
			Point[] pts;
			int k;
			int pos = 0;
			for (int i = 0; i < polyCount; i++)
			{
				if (pos >= coords.Count)
					return;
				pts = new Point[(int)pointCounts[i]];
				k = 0;
				for (int j = 0; j < (int)pointCounts[i] * 2; j += 2)
				{
					pts[k].X = Convert.ToInt32(coords[pos]);
					pts[k].Y = Convert.ToInt32(coords[pos + 1]);
					k++;
					pos += 2;
				}
				if (IsDrawOnBitMap)
					ObjectsSelection.CurrentSelection.selectionMatrix.Graph.FillPolygon(ObjectsSelection.CurrentSelection.selectionMatrix.Brush, pts);
				gr.FillPolygon(new SolidBrush(pen.Color), pts);
			}
		}
		private void DrawPolygonMesh(object sender)
		{
			// Vertices come row by row, meshM rows of meshN. A thickness polyline is taken as two
			// rows holding half the points each.
			CADPolyLine polyLine = (CADPolyLine)sender;
			int i, j, meshM, meshN, count, columns;
			ArrayList counts = new ArrayList();
			Point pt;
			CADDPointCollection pts = polyLine.DottedSingPts;
			if (polyLine.IsPolygonMesh)
			{
				meshM = polyLine.MeshM;
				meshN = polyLine.MeshN;
			}
			else
			{
				meshM = 2;
				meshN = pts.Count >> 1;
			}
			for (i = 0; i < pts.Count; i++)
			{
				pt = GetPoint(pts[i]);
				poly.Add(pt.X);
				poly.Add(pt.Y);
				if (polyLine.Lines.IsSolid() && (i + 1) % meshN == 0 && polyLine.IsMeshNClosed)
				{
					// After the first Add, Count has grown by one, so the second Add copies the
					// row's first Y.
					poly.Add(poly[poly.Count - (meshN << 1)]);
					poly.Add(poly[poly.Count - (meshN << 1)]);
				}
			}
			if (polyLine.Lines.IsSolid() || polyLine.IsPolygonMesh && !polyLine.IsPolyZThickness)
			{
				count = poly.Count;
				for (i = 0; i < meshN; i++)
				{
					j = i << 1;
					while (j < count)
					{
						poly.Add(poly[j]);
						poly.Add(poly[j + 1]);
						// Column walk: one row further each time. Add 2 when rows carry the
						// closing duplicate, so it is stepped over.
						j += (meshN << 1) + 2 * Convert.ToByte(polyLine.IsMeshNClosed);
					}
					if (polyLine.IsMeshMClosed)
					{
						j = i << 1;
						poly.Add(poly[j]);
						poly.Add(poly[j + 1]);
					}
				}
				for (i = 0; i < meshM; i++)
					counts.Add(meshN + Convert.ToByte(polyLine.IsMeshNClosed));
				for (i = 0; i < meshN; i++)
					counts.Add(meshM + Convert.ToByte(polyLine.IsMeshMClosed));
				// meshM row polylines, then meshN column polylines. Example: a 2x3 open mesh gives
				// 2 of 3 points and 3 of 2.
				count = meshM + meshN;
			}
			else
			{
				if (polyLine.IsMeshNClosed || polyLine.IsPolyZThickness)
				{
					columns = pts.Count / meshM;
					for (j = 1; j < meshM; j++)
						for (i = 0; i < columns - 1; i++)
						{
							count = columns * j + i;
							pt = GetPoint(pts[count]);
							poly.Add(pt.X);
							poly.Add(pt.Y);
							count -= columns;
							pt = GetPoint(pts[count]);
							poly.Add(pt.X);
							poly.Add(pt.Y);
						}
				}
				// Each two-point segment takes four entries.
				count = poly.Count / 4;
				for (i = 1; i <= count; i++)
					counts.Add(2);
			}
			PolyPolyline(poly, counts, count);
		}
		private int GetVertexIndex(int AItemIndex, object e)
		{
			return (int)((CADPolyLine)e).PolyFaceVertexIndexes[AItemIndex];
		}
		private void DoFaceByVertex(int AVertexIndex, object e, int prevCount)
		{
			Point pt;
			int vertexIndex = GetVertexIndex(AVertexIndex, e);
			// The point is added only for negative indices, used 1-based by absolute value. An
			// index of 0, or one beyond the vertex count, closes back to the face's first point.
			if (vertexIndex < 0 && Math.Abs(vertexIndex) <= ((CADPolyLine)e).PolyPoints.Count)
			{
				pt = GetPoint(((CADPolyLine)e).PolyPoints[Math.Abs(vertexIndex) - 1]);
				poly.Add(pt.X);
				poly.Add(pt.Y);
			}
			SetClosed(vertexIndex == 0 || vertexIndex > ((CADPolyLine)e).PolyPoints.Count, prevCount);
		}
		private void DoFace(int ASubIndex, int I, object e, int prevCount)
		{
			DoFaceByVertex(I + ASubIndex, e, prevCount);
			DoFaceByVertex(I, e, prevCount);
		}
		private void SetClosed(bool AFlag, int prevCount)
		{
			if (AFlag)
			{
				poly.Add(poly[prevCount]);
				poly.Add(poly[prevCount + 1]);
			}
		}
		private void DrawPolyFaceMesh(object sender)
		{
			CADPolyLine polyLine = (CADPolyLine)sender;
			ArrayList counts = new ArrayList();
			try
			{
				int start, vertexIndex;
				Point pt;
				// Faces are four indices each, and only valid 1-based indices add points. Faces
				// left with two or three points get extra points from DoFace, and four close on
				// their first. A face with one point is removed. Any exception drops the whole
				// mesh.
				for (int i = 0; i < polyLine.PolyFaceVertexIndexes.Count; i += 4)
				{
					start = poly.Count;
					for (int k = 0; k < 4; k++)
					{
						vertexIndex = GetVertexIndex(i + k, sender);
						if (vertexIndex >= 1 && vertexIndex <= polyLine.PolyPoints.Count)
						{
							pt = GetPoint(polyLine.PolyPoints[vertexIndex - 1]);
							poly.Add(pt.X);
							poly.Add(pt.Y);
						}
					}
					if (poly.Count > start)
					{
						int added = (poly.Count - start) >> 1;
						if (added == 2 || added == 3)
							DoFace(added, i, sender, start);
						SetClosed(added == 4, start);
						if (poly.Count - start > 2)
							counts.Add((poly.Count - start) >> 1);
						else
						{
							poly.RemoveAt(start);
							poly.RemoveAt(start);
						}
					}
				}
				PolyPolyline(poly, counts, counts.Count);
				poly.Clear();
			}
			catch (Exception)
			{
			}
		}
		private void PolyPolyline(ArrayList a1, ArrayList a2, int cn)
		{
			Point[] pts;
			int k;
			int pos = 0;
			for (int i = 0; i < cn; i++)
			{
				if (pos >= a1.Count)
					return;
				pts = new Point[(int)a2[i]];
				k = 0;
				for (int j = 0; j < (int)a2[i] * 2; j += 2)
				{
					pts[k].X = Convert.ToInt32(a1[pos]);
					pts[k].Y = Convert.ToInt32(a1[pos + 1]);
					k++;
					pos += 2;
				}
				if (IsDrawOnBitMap)
					ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLines(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, pts);
				gr.DrawLines(pen, pts);
			}
		}
		private void PolyPolyline2(ArrayList a1, ArrayList a2, int cn)
		{
			Point[] pts;
			int k;
			int pos = 0;
			for (int i = 0; i < cn; i++)
			{
				if (pos >= a1.Count)
					return;
				pts = new Point[(int)a2[i]];
				k = 0;
				for (int j = 0; j < (int)a2[i] * 2; j += 2)
				{
					// a1 holds Point objects here, not coordinates. j steps by 2 up to count*2, so
					// count points are read.
					pts[k] = (Point)a1[pos];
					k++;
					pos++;
				}
				gr.DrawLines(pen, pts);
			}
		}
		private void Edge(DPoint F1, DPoint F2, Graphics G)
		{
			Point p1 = GetPoint(F1);
			Point p2 = GetPoint(F2);
			if (IsDrawOnBitMap)
				ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLine(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, p1.X, p1.Y, p2.X, p2.Y);
			G.DrawLine(pen, p1.X, p1.Y, p2.X, p2.Y);
		}
		private void Draw3dFace(object sender)
		{
			CAD3dFace face = (CAD3dFace)sender;
			ApplyPen(sender);
			if (IsDrawOnBitMap)
				AddSelectionMatrix(sender);
			// A set bit hides that edge; edge n runs from corner n to the next corner.
			if ((face.Flags & 1) == 0)
				Edge(face.Point, face.Point1, gr);
			if ((face.Flags & 2) == 0)
				Edge(face.Point1, face.Point2, gr);
			if ((face.Flags & 4) == 0)
				Edge(face.Point2, face.Point3, gr);
			if ((face.Flags & 8) == 0)
				Edge(face.Point3, face.Point, gr);
		}
		//------------------------------------------------------------------
		/// <summary>
		/// Render the image
		/// </summary>
		/// <param name="e">Graphics object</param>
		/// <param name="Rect">Client Rect</param>
		/// <param name="visRect">Visible Rect</param>
		public virtual void Draw(Graphics e, Rectangle Rect, Rectangle visRect)
		{
			this.curDrawRect = visRect;
			gr = e;
			// When drawing into a bitmap, CreateImage has already filled the background.
			if (isShowBackground && !isImageDraw)
				gr.FillRectangle(new SolidBrush(backgroundColor), visRect);
			if (GetMatrixMode != ObjectsSelection.SelectionEntityMode.Disabled) ;
			ObjectsSelection.CurrentSelection.selectionMatrix.Clear();
			DRect r = new DRect(Rect.X, Rect.Y, Rect.Right, Rect.Bottom);
			if (clientRect != r)
			{
				clientRect = r;
			}
			try
			{
				this.ApplyScale(r.right - r.left, r.bottom - r.top);
			}
			catch (Exception ex)
			{
				// A scaling failure is only shown, and drawing continues with the previous matrix.
				MessageBox.Show("Message [" + ex.Message + "]" + '\r' + ex.StackTrace, "CADImport Net debug");
			}
			// Offsets for the target rectangle's origin.
			dX = dX + r.left;
			dY = dY + r.top;
			mmToPixelX = gr.DpiX * 0.0032f;//it's equivalent 96dpi / 25.4
			scaling.DX = scaling.DX + Rect.Left;
			scaling.DY = scaling.DY + Rect.Top;
			DrawEnt("Pocket PC CAD Viewer - evaluation only");
			if (this.isDraw3DAxes)
				this.Draw3DAxes();
		}
		private void DrawEnt(string aVal)
		{
            aVal = "";
			// 1 when the matrix rotates. It is passed to GetBoxPoints in DrawEntity.
			draw.additional = Convert.ToByte(CADConst.IsRotated(draw.matrix));
			// The translation goes straight into draw.matrix. This must follow ApplyScale, which
			// rebuilds the matrix; a second call without it would add dX and dY again.
			draw.matrix.data[3, 0] = draw.matrix.data[3, 0] + dX;
			draw.matrix.data[3, 1] = draw.matrix.data[3, 1] + dY;
			converter.AutoInsert = false;
			EventHandler insertHandler = new EventHandler(EnterInsert);
			EventHandler viewportHandler = new EventHandler(EnterViewport);
			// These handlers live for this pass only and are removed after iteration.
			converter.OnInsertEvent += insertHandler;
			converter.OnViewPortEvent += viewportHandler;
			converter.Params = draw;
			currentLayout.Iterate(converter, new CADEntityProc(DrawEntity));
			converter.OnInsertEvent -= insertHandler;
			converter.OnViewPortEvent -= viewportHandler;
			Point pt = GetPoint(center);
			if (aVal != "")
			{
				float SizeX = (float)(clientRect.right - clientRect.left) / 25;
				float SizeY = (float)(clientRect.bottom - clientRect.top) / 25;
				float Size;
				if (SizeX > SizeY) Size = SizeX;
				else Size = SizeY;
				if (Size < 1) Size = 1;
                Font fnt = new Font("Arial", Size, FontStyle.Regular);
				gr.DrawString(aVal, fnt, new SolidBrush(Color.Red), pt.X - gr.MeasureString(aVal, fnt).Width / 2, pt.Y);
			}
		}
		private void EnterViewport(object Sender)
		{
			gr.Clip = viewPortSave;
		}
		private void EnterInsert(object Sender)
		{
			// Inserts that enter recompute the rotation flag from the matrix then in effect.
			if (((CADInsert)Sender).Enters)
				draw.additional = Convert.ToByte(CADConst.IsRotated(draw.matrix));
		}
		//-------------------------------------------------------
		private void DrawInsert(object sender)
		{
			SetSelectedStyle(sender);
			if (IsDrawOnBitMap)
				AddSelectionMatrix(sender);
			if (sender is CADDimension)
			{
				// Enters is true only for inserts with a block. Dimensions also need
				// dimensionsVisible.
				if (dimensionsVisible)
					((CADInsert)sender).Enters = (((CADInsert)sender).Block != null);
				else
					((CADInsert)sender).Enters = false;
			}
			else
				((CADInsert)sender).Enters = (((CADInsert)sender).Block != null);
		}
		//------------------------------------------------------
		private bool IsVisible(CADEntity Entity)
		{
			// The layer is resolved through the enclosing insert. A hidden layer hides everything
			// except inserts. While plotting the layer must be plottable, and frozen layers always
			// hide.
			CADLayer vLayer = CADConst.EntLayer(Entity, draw.insert);
			bool vVisible = Entity.Visibility && (vLayer == null || vLayer.Visible || Entity is CADInsert) &&
				(!this.IsPlotting || (vLayer != null ? vLayer.IsPlotting : true));
			if (vLayer != null)
				if (vLayer.Frozen || vLayer.IsFrozenByViewPort) vVisible = false;
			return vVisible;
		}
		/// <summary>
		/// ENTITY RENDERING POINT
		/// </summary>
		/// <param name="Ent"></param>
		protected void DrawEntity(CADEntity Ent)
		{
			bool vIsVisible;
			vIsVisible = this.IsVisible(Ent);
			// Viewports always reach OnDraw so their clip is set. Visibility only decides whether
			// the frame is drawn.
			if ((Ent is CADViewPort))
			{
				((CADViewPort)Ent).VisibleBoundary = vIsVisible;
				Ent.OnDraw(Ent);
				return;
			}
			if (!vIsVisible)
				return;
			bool vIsAttdef = Ent is CADAttdef;
			// Reset for each entity so iPoints from an earlier entity is never used.
			ready = false;
			Rectangle entRect = Rectangle.Empty;
			if (!vIsAttdef)
			{
				// The box starts inverted so the first point sets every edge. The +1 gives a
				// one-pixel entity a width of 1.
				this.iRect = new DRect(32767.0, 32767.0, -32767.0, -32767.0);
				this.index = 0;
				this.ready = Ent.GetBoxPoints(new FPointProc(this.BoxPoint), !(draw.additional == 0));
				iRect.right++; iRect.bottom++;
				entRect = new Rectangle((int)iRect.left, (int)iRect.top, (int)iRect.Width, (int)iRect.Height);
			}
			bool vIsVisibleEntity = this.IsVisibleEntity(entRect);
			// Attribute definitions skip the on-screen test.
			if (vIsAttdef || vIsVisibleEntity)
			{
				pen.Color = CADConst.EntColor(Ent, draw.insert);
				// No color, or Black mode, gives the default color.
				if (pen.Color == CADConst.clNone || this.drawMode == CADDrawMode.Black)
					pen.Color = defaultColor;
				Ent.OnDraw(Ent);
			}
		}

		private bool IsVisibleEntity(Rectangle entRect)
		{
			Point TL = new Point(entRect.Left, entRect.Top);
			Point TR = new Point(entRect.Right, entRect.Top);
			Point BL = new Point(entRect.Left, entRect.Bottom);
			Point BR = new Point(entRect.Right, entRect.Bottom);
			int vRight = curDrawRect.Right;
			int vBottom = curDrawRect.Bottom;
			int vLeft = curDrawRect.Left;
			int vTop = curDrawRect.Top;
			// Edges are inclusive. Any corner inside counts, as does a box spanning the whole
			// width or the whole height with its far edge past the near edge.
			if (TL.X <= vRight && TL.Y <= vBottom && TL.X >= vLeft && TL.Y >= vTop)
				return true;
			if (TR.X <= vRight && TR.Y <= vBottom && TR.X >= vLeft && TR.Y >= vTop)
				return true;
			if (BL.X <= vRight && BL.Y <= vBottom && BL.X >= vLeft && BL.Y >= vTop)
				return true;
			if (BR.X <= vRight && BR.Y <= vBottom && BR.X >= vLeft && BR.Y >= vTop)
				return true;
			if (TL.X < vLeft && TR.X > vRight && BL.Y >= vTop)
				return true;
			if (TL.Y < vTop && BL.Y > vBottom && TR.X >= vLeft)
				return true;
			return false;
		}


		public virtual void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect)
		{
			Bitmap bm = CreateImage(curRect);
			try
			{
				bm.Save(FileName, ImgFormat);
			}
			finally
			{
				// The bitmap is released even when saving fails.
				bm.Dispose();
			}
			return;
		}

		//-------------------------------------------------------
		private void DrawAxis(string AName, DPoint AAxis, System.Drawing.Color AColor, Point PtCntr)
		{
			DPoint Pnt = new DPoint(center.X + AAxis.X, center.Y + AAxis.Y, center.Z + AAxis.Z);
			Point Pt = GetPoint(Pnt);
			pen.Color = AColor;
			gr.DrawLine(pen, PtCntr.X, PtCntr.Y, Pt.X, Pt.Y);
			gr.DrawString(AName, new Font("Arial", 6, FontStyle.Regular), new SolidBrush(AColor), Pt.X, Pt.Y);
		}
		private void Draw3DAxes()
		{
			Point PtCntr;
			double vSize;
			vSize = this.AbsWidth;
			if (vSize > this.AbsHeight)
				vSize = this.AbsHeight;
			// Axis length is a quarter of the smaller extent, at least 1. The pen keeps width 2
			// afterwards.
			vSize /= 4;
			if (vSize <= 0)
				vSize = 1;
			PtCntr = GetPoint(center);
			pen.Width = 2;
			DrawAxis("X", new DPoint(vSize, 0, 0), Color.Red, PtCntr);
			DrawAxis("Y", new DPoint(0, vSize, 0), Color.FromArgb(68, 235, 140), PtCntr);
			DrawAxis("Z", new DPoint(0, 0, vSize), Color.Blue, PtCntr);
			pen.Color = Color.Aqua;
		}
		//------------------------------------------------------------------
		public virtual double AbsHeight
		{
			get
			{
				double result = yMax - yMin;
				return result;
			}
		}

		public virtual double AbsWidth
		{
			get
			{
				double result = xMax - xMin;
				return result;
			}
		}

		private void DoMat(int A, int B, Axes Axis, float Angle)
		{
			CADMatrix rot = new CADMatrix();
			rot.IdentityMat();
			double s = Math.Sin(CADConst.Radian(Angle));
			double c = Math.Cos(CADConst.Radian(Angle));
			// Y uses the pair (0,2) rather than (2,0), so s is negated to keep the same rotation
			// sense as X and Z.
			if (Axis == Axes.Y) s = -s;
			rot.data[A, A] = c; rot.data[B, B] = c;
			rot.data[A, B] = s; rot.data[B, A] = -s;
			// The new rotation is applied after the existing one.
			this.currentLayout.SetRotMatrix(CADMatrix.MatXMat(this.currentLayout.rotMatrix, rot));
		}
		public virtual void Rotate(Axes Axis, float Angle)
		{
			switch (Axis)
			{
				case Axes.X:
					DoMat(1, 2, Axis, Angle);
					break;
				case Axes.Y:
					DoMat(0, 2, Axis, Angle);
					break;
				case Axes.Z:
					// Only Z turns are summed into rotate.
					this.rotate += Angle;
					DoMat(0, 1, Axis, Angle);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Returns point coords in real rotated space
		/// </summary>
		/// <param name="P"></param>
		/// <returns></returns>
		public virtual DPoint GetRealImagePoint(DPoint P)
		{
			return currentLayout.rotMatrix.PtXMat(converter.viewTwistMatrix.PtXMat(P));
		}
		private void ExpR(ref DRect R, double X, double Y, double Z, CADMatrix AMatrix)
		{
			CADConst.ExpandDRect(ref R, AMatrix.PtXMat(new DPoint(X, Y, Z)));
		}
		internal void TransRectCorners(ref DRect ARect, CADMatrix AMatrix)
		{
			// All eight corners are transformed and their bounds taken, so a rotated box stays
			// enclosed.
			DRect vRect = CADConst.BadRect();
			this.ExpR(ref vRect, ARect.left, ARect.top, ARect.z1, AMatrix);
			this.ExpR(ref vRect, ARect.left, ARect.top, ARect.z2, AMatrix);
			this.ExpR(ref vRect, ARect.left, ARect.bottom, ARect.z1, AMatrix);
			this.ExpR(ref vRect, ARect.left, ARect.bottom, ARect.z2, AMatrix);
			this.ExpR(ref vRect, ARect.right, ARect.top, ARect.z1, AMatrix);
			this.ExpR(ref vRect, ARect.right, ARect.top, ARect.z2, AMatrix);
			this.ExpR(ref vRect, ARect.right, ARect.bottom, ARect.z1, AMatrix);
			this.ExpR(ref vRect, ARect.right, ARect.bottom, ARect.z2, AMatrix);
			ARect = vRect;
		}
		internal void SetExtentsParameters(DRect ARect, bool AIs3DExtents) //calculating defaults for displaying
		{
			if (CADConst.IsBadRect(ARect))
			{
				this.pureExtents = CADConst.UnitRect();
				this.xMax = pureExtents.right; this.yMax = pureExtents.top; this.zMax = pureExtents.z2;
				this.xMin = pureExtents.left; this.yMin = pureExtents.bottom; this.zMin = pureExtents.z1;
				ResetExtents();
				return;
			}
			DRect R = ARect;
			// The centre comes from the rectangle before any transform.
			this.center.X = (R.right + R.left) * 0.5;
			this.center.Y = (R.top + R.bottom) * 0.5;
			this.center.Z = (R.z1 + R.z2) * 0.5;
			if (AIs3DExtents)
				this.TransRectCorners(ref R, this.GetRealImageMatrix());
			// xMin and yMin hold the margins until they become the bounds below. With
			// isWithoutMargins the margins stay 0.
			this.xMin = 0; this.yMin = 0;
			this.pureExtents = R;
			if (!isWithoutMargins)
			{
				switch (borderType)
				{
					case CADBorderType.Ratio:
						// Example: width 200 with borderSize 0.125 gives 25 on each side.
						this.xMin = (R.right - R.left) * this.borderSize;
						this.yMin = (R.top - R.bottom) * this.borderSize;
						break;
					case CADBorderType.Global:
						this.xMin = Math.Abs(this.borderSize);
						this.yMin = Math.Abs(this.borderSize);
						break;
				}
				// A margin at or below 1e-7 becomes 1.0.
				if (this.xMin <= .0000001f) this.xMin = 1.0;
				if (this.yMin <= .0000001f) this.yMin = 1.0;
			}
			if (CADConst.IsBadRect(R))
			{
				this.pureExtents = CADConst.UnitRect();
				this.xMax = pureExtents.right; this.yMax = pureExtents.top; this.zMax = pureExtents.z2;
				this.xMin = pureExtents.left; this.yMin = pureExtents.bottom; this.zMin = pureExtents.z1;
			}
			else
			{
				this.xMax = R.right + this.xMin;
				this.yMax = R.top + this.yMin;
				this.zMax = R.z2;
				this.xMin = R.left - this.xMin;
				this.yMin = R.bottom - this.yMin;
				this.zMin = R.z1;
			}
			ResetExtents();
		}

		internal CADMatrix GetRealImageMatrix()
		{
			CADMatrix result;
			if (converter.PaperSpace == 0 && this.currentLayout.PaperSpaceBlock == null)
				result = CADMatrix.MatXMat(converter.viewTwistMatrix, currentLayout.rotMatrix);
			else
				result = currentLayout.rotMatrix;
			return result;
		}
		//c calculating default zoom to space
		private void ResetExtents()
		{
			extents = new DRect(xMin, yMax, zMin, xMax, yMin, zMax);
			double s1 = AbsWidth;
			double s2 = AbsHeight;
			if (s1 < s2)
			{
				double p = s1; s1 = s2; s2 = p;
			}
			// s1 is the longer side and s2 the shorter; zeros become 1e-20 so the divisions hold.
			if (s2 == 0) s2 = (double)1E-20;
			if (s1 == 0) s1 = (double)1E-20;
			// If the longer side is under 10 units the zoom is fixed at 10.
			if (s1 < 10) { zoom = 10; return; }
			s1 = 32767.0 / s1;
			// Otherwise zoom is minCADSize over the shorter side, clamped to 1..32767/longer side.
			// Example: 500 over sides 1000 and 200 gives 2.5, within the cap of 32.767.
			zoom = minCADSize / s2;
			if (zoom < 1) zoom = 1;
			if (zoom > s1) zoom = s1;
		}
		public static string currentDir = "";
		public virtual void LoadFromFile(string path)
		{
			FileInfo tmp = null;
			// Selection is cleared before a new drawing replaces the entities.
			selEntity = null;
			prevSelEntity = null;
			converter.Source = path;
			currentDir = Path.GetDirectoryName(path) + "\\";
			try
			{
				converter.stream = new StreamReader(path, Encoding.Default);
			}
			catch (Exception e)
			{
				// When the file cannot be opened, a "~~.dxf" copy is read instead and deleted
				// after loading. Any other error returns without loading.
				if (e is System.IO.IOException)
				{
					try
					{
						FileInfo f = new FileInfo(path);
						tmp = f.CopyTo(path.Replace(".dxf", "~~.dxf"), true);
					}
					catch (Exception ee)
					{
						MessageBox.Show(ee.Message, "CADImport Net debug");
						return;
					}
					converter.stream = tmp.OpenText();

				}
				else
				{
					return;
				}
			}
			CADConverter.countSize = 0;
			Application.DoEvents();
			DXFReader loader = new DXFReader(converter, converter.stream);
			loader.Load();
			// The view direction and angle read from the file are kept for RotDefault.
			SetDefaultViewPort(converter);
			GetExtents();
			if (tmp != null)
				tmp.Delete();
		}
		public virtual void LoadFromStream(Stream str)
		{
			try
			{
				converter.stream =new StreamReader(str);
			}
			catch (Exception e)
			{
				MessageBox.Show("Message [" + e.Message + "]" + '\r' + e.StackTrace, "Cargando CAD...");
				return;
			}
			
			DXFReader loader = new DXFReader(converter, converter.stream);
			loader.Load();
			SetDefaultViewPort(converter);
			GetExtents();
		}
        //------------------------------------------------------------------------
        public void GetExtents()
        {
            converter.DoExtents();
            // The first call picks layout 0. Later calls reassign the current layout so its setter
            // recomputes the extents.
            if (currentLayout == null)
                CurrentLayout = converter.Layouts[0];
            else
                CurrentLayout = currentLayout;
        }
		private RectangleF CBounds(CADEntity Sender)
		{
			Point pt = GetPoint(((CADCircle)Sender).Point);
			RectangleF rect = new Rectangle(pt.X, pt.Y, pt.X, pt.Y);
			return rect;
		}
		internal virtual void SetMatrix()
		{
			DPoint vCentr;
			vCentr = draw.matrix.PtXMat(center);
			draw.matrix.data[3, 0] = -vCentr.X;
			draw.matrix.data[3, 1] = -vCentr.Y;
			draw.matrix.data[3, 2] = -vCentr.Z;
			draw.matrix = CADMatrix.MatXMat(draw.matrix, CADMatrix.StdMat(new DPoint(1, 1, 1), vCentr));
			draw.matrix = CADMatrix.MatXMat(draw.matrix, CADMatrix.StdMat(scaling.scale, new DPoint(0, 0, 0)));
			// Mirrors Y, because screen Y grows downward.
			if (isCrossoverMatrix)
				draw.matrix = CADMatrix.MatXMat(draw.matrix, CADMatrix.StdMat(new DPoint(1, -1, 1), new DPoint(0, 0, 0)));
			else
				draw.matrix = CADMatrix.MatXMat(draw.matrix, CADMatrix.StdMat(new DPoint(1, 1, 1), new DPoint(0, 0, 0)));
		}
		/// <summary>
		/// used for checking rotation
		/// </summary>
		/// <returns></returns>
		private bool GetIsDrawingRotated()
		{
			if (CADConst.IsRotated(this.currentLayout.rotMatrix) || 
				CADConst.IsRotated(this.converter.viewTwistMatrix ))
				return true;
			return false;
		}
		private void SetDefaultViewPort(CADConverter AConverter)
		{
			vPortDefault = AConverter.vPort;
			angleDefault = AConverter.Angle;
		}
		public virtual void RotDefault()
		{
			CADMatrix id = new CADMatrix();
			id.IdentityMat();
			currentLayout.SetRotMatrix(id);
			// A zero view direction becomes (0,0,1).
			if (vPortDefault.X == 0 && vPortDefault.Y == 0 && vPortDefault.Z == 0)
				vPortDefault.Z = 1.0;
			converter.vPort = vPortDefault;
			converter.Angle = angleDefault;
			converter.DoExtents();
		}
		public virtual void RotToView(CADViewDirection A3DView)
		{
			// The view is reset to plan first so the preset turns apply from a known state.
			converter.vPort = new DPoint(0, 0, 1);
			converter.Angle = 0;
			converter.DoExtents();
			CADMatrix id = new CADMatrix();
			id.IdentityMat();
			currentLayout.SetRotMatrix(id);
			switch (A3DView)
			{
				case CADViewDirection.Front:
					//front
					this.Rotate(Axes.X, -90);
					break;
				case CADViewDirection.Bottom:
					//bottom
					this.Rotate(Axes.Y, 180);
					break;
				case CADViewDirection.Left:
					//left
					this.Rotate(Axes.Y, 90); this.Rotate(Axes.Z, 90);
					break;
				case CADViewDirection.Right:
					//right
					this.Rotate(Axes.Y, -90); this.Rotate(Axes.Z, -90);
					break;
				case CADViewDirection.Back:
					//back
					this.Rotate(Axes.X, 90); this.Rotate(Axes.Z, 180);
					break;
				case CADViewDirection.SWIsometric:
					//sw_izo
					this.Rotate(Axes.Z, 45); this.Rotate(Axes.X, -54.73561F);
					break;
				case CADViewDirection.SEIsometric:
					//se_izo
					this.Rotate(Axes.Z, -45); this.Rotate(Axes.X, -54.73561F);
					break;
				case CADViewDirection.NWIsometric:
					//nw_izo
					this.Rotate(Axes.Z, 135); this.Rotate(Axes.X, -54.73561F);
					break;
				case CADViewDirection.NEIsometric:
					//ne_izo
					this.Rotate(Axes.Z, -135); this.Rotate(Axes.X, -54.73561F);
					break;
				default: break;
			}
		}
		/// <summary>
		/// Save the image to a stream
		/// </summary>
		/// <param name="aSt">Destination stream</param>
		/// <param name="ImgFormat">Image format</param>
		/// <param name="curRect">Size of the image</param>
		public virtual void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect)
		{
			Bitmap image = CreateImage(curRect);
			image.Save(aSt, ImgFormat);
		}
		/// <summary>
		/// Save the image to the clipboard
		/// </summary>
		public virtual void SaveImageToClipboard(DRect curRect)
		{
			Bitmap bm = CreateImage(curRect);
			Clipboard.SetDataObject(bm);
		}
		public void SaveAsDXF(string fName, System.IntPtr handle, System.Windows.Forms.Form aForm)
		{
		}
		//-----------------------------------------------------------------
		private Bitmap CreateImage(DRect aCurRect)
		{
			this.GetExtents();
			DRect R = aCurRect;
			// The bitmap takes the drawing's shape inside the requested size. Example: extents
			// 200x100 in 300x300 give 300x150.
			double uRad = this.AbsWidth / this.AbsHeight;
			double uRadAspect = (double)aCurRect.Width / (double)aCurRect.Height;
				
			if (uRadAspect > uRad)
				R.Width = (int)(R.Height * uRad);
			else if (uRadAspect < uRad)
				R.Height = (int)(R.Width / uRad);
			else
				R = aCurRect;
			
			Bitmap img = new Bitmap((int)R.Width, (int)R.Height);
			Graphics g = Graphics.FromImage(img);
			// The background contrasts with the default color, so default-colored lines stay
			// visible.
			if (defaultColor == System.Drawing.Color.White)
				g.FillRectangle(new SolidBrush(System.Drawing.Color.Black), 0, 0, img.Width, img.Height);
			else
				g.FillRectangle(new SolidBrush(System.Drawing.Color.White), 0, 0, img.Width, img.Height);
			// This flag keeps Draw from refilling with backgroundColor.
			isImageDraw = true;
			this.Draw(g, new System.Drawing.Rectangle(0, 0, (int)R.Width, (int)R.Height),
				new System.Drawing.Rectangle(0, 0, img.Width, img.Height));
			isImageDraw = false;
			return img;
		}
		//---------------------------------------------------------------------
		public virtual DPoint GetCADCoords(float AXScaled, float AYScaled)
		{
			DPoint vCentrExt, vCentrBox, vN, result;
			DPoint vRealVector = new DPoint();
			vCentrBox.X = (currentLayout.Box.right + currentLayout.Box.left) * 0.5;
			vCentrBox.Y = (currentLayout.Box.top + currentLayout.Box.bottom) * 0.5;
			vCentrBox.Z = (currentLayout.Box.z2 + currentLayout.Box.z1) * 0.5;
			vCentrExt.X = (extents.right + extents.left) * 0.5;
			vCentrExt.Y = (extents.bottom + extents.top) * 0.5;
			vCentrExt.Z = (extents.z2 + extents.z1) * 0.5;
			DPoint vRealVectorX = GetRealImagePoint(new DPoint(1, 0, 0));
			DPoint vRealVectorY = GetRealImagePoint(new DPoint(0, 1, 0));
			// AXScaled and AYScaled are fractions of the extents' width and height, measured from
			// the left and bottom. Z of the result is always 0.
			vRealVector.X = extents.left + this.AbsWidth * AXScaled - vCentrExt.X;
			vRealVector.Y = extents.bottom + this.AbsHeight * AYScaled - vCentrExt.Y;
			vN.X = vRealVector.X * vRealVectorX.X + vRealVector.Y * vRealVectorX.Y + vCentrBox.X;
			vN.Y = vRealVector.X * vRealVectorY.X + vRealVector.Y * vRealVectorY.Y + vCentrBox.Y;
			vN.Z = 0;
			result = vN;
			return result;
		}
		//---------------------------------------------------------------------
		private void BoxPoint(DPoint P)
		{
			Point vPt;
			vPt = GetPoint(P);
			this.iRect.ExpandRect(vPt);
			// Only the first eight points are stored; index keeps counting past them.
			if (this.index < 8)
				this.iPoints[this.index] = vPt;
			this.index++;

		}

		//---------------------------------------------------------------------
		private Color SGStringToColor(string aVal)
		{
			int i;
			try
			{
				i = Convert.ToInt32(aVal);
			}
			catch (Exception)
			{
				// A non-numeric color in the line-weight table means ByLayer.
				return CADConst.clByLayer;
			}
			return CADConverter.IntToColor(i);
		}
		//---------------------------------------------------------------------
		private void ApplyPen(object Sender)
		{
			int i;
			int j;
			float lWidth = 0;
			System.Drawing.Color ClRGB;
			bool isSolid = false;
			if (Sender is CADPenLine)
				isSolid = ((CADPenLine)Sender).Pen.DashStyle != DashStyle.Solid;

			double LineThickness = ((CADEntity)Sender).Thickness;
			if (Sender is CADPenLine)
				LineThickness = ((CADPenLine)Sender).thickness;
			if (isSolid || LineThickness == 0 || !this.isShowLineWeight)
				lWidth = 0;
			else
			{
				CADConst.TextParms(ref draw);
				// Line weight in mm becomes pixels. Example: at 96 dpi mmToPixelX is 0.3072, so
				// 0.5 rounds to 2.
				lWidth = (int)Math.Round(LineThickness / mmToPixelX);
			}
			if (lWidth <= 0)
				lWidth = nullWidth;


			lWidth =(float)(lineWeightScale * lWidth);
			
			// colorToLineWeight entries are "color=width" strings. A matching color replaces the
			// width. A width that is not a number returns before pen.Width is set.
			if (colorToLineWeight.Count != 0)
				for (i = 0; i < colorToLineWeight.Count; i++)
				{
					j = ((string)colorToLineWeight[i]).IndexOf("=");
					if (j != -1)
					{
						ClRGB = SGStringToColor(((string)colorToLineWeight[i]).Substring(0, j).Trim());
						try
						{
							if ((pen.Color == ClRGB) || ((pen.Color == CADConst.clNone) && (ClRGB == Color.Black)) ||
								((ClRGB == CADConst.clNone) && (pen.Color == this.defaultColor)))//black fix...
								lWidth = (int)Math.Round(Convert.ToSingle(((string)colorToLineWeight[i]).Substring(j + 1).Trim()) / mmToPixelX);
						}
						catch (Exception)
						{
							return;
						}

						lWidth = (int)Math.Round(lineWeightScale * lWidth);
					}
				}
			pen.Width = lWidth;
			// With lineScaled off every line gets nullWidth.
			if (!lineScaled) pen.Width = nullWidth;
			
			// White pens keep their color in every draw mode.
			if (pen.Color != Color.White)
            {
                switch(drawMode)
                {
			    case CADDrawMode.Black:
				    pen.Color = defaultColor;
				    break;
			    case CADDrawMode.Gray:
				    pen.Color = Color.Gray;
				    break;
			    default: break;
                }
            }
			SetSelectedStyle(Sender);
		}
		//-------------------------------------------------------------
		private void DrawPoint(object sender)
		{
            this.ApplyPen(sender);
			Point pt;
			// ready means the projected point came from BoxPoint.
			if (this.ready)
				pt = this.iPoints[0];
			else
				pt = GetPoint(((CADPoint)sender).Point);
			if (IsDrawOnBitMap)
			{
				AddSelectionMatrix(sender);
				ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLine(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, pt.X, pt.Y, pt.X + 1, pt.Y);
			}

			// A three-pixel cross.
			gr.DrawLine(pen, pt.X - 1, pt.Y, pt.X + 1, pt.Y);
			gr.DrawLine(pen, pt.X, pt.Y - 1, pt.X, pt.Y + 1);
		}
		//---------------------------------------------------------------
		
		private void SetEntityVisibility(object ACADFile)
		{
			if (ACADFile is CADImage)
			{
				((CADImage)ACADFile).TextVisible = textVisible;
				((CADImage)ACADFile).DimensionsVisible = dimensionsVisible;
			}
		}

		public void AddScaledDXF(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation)
		{
			// The added image gets this image's text and dimension visibility before it is
			// attached.
			SetEntityVisibility(ACADFile);
			converter.AddXRef(ACADFile, AName, APos, AScale, Rotation);
			GetExtents();
		}

		public void AddScaledDXFEx(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation)
		{
			SetEntityVisibility(ACADFile);
			converter.AddXRefEx(ACADFile, AName, APos, AScale, Rotation, this.CurrentLayout);
			GetExtents();
		}

		private void LoadPsgHElemToPoly(ArrayList vList)
		{
			pointFpoly = new Point[vList.Count];
			int j, i;
			Point Pt; DPoint D;
			D = new DPoint();
			i = 0;
			for (j = 0; j < vList.Count; j++)
			{
				D.X = ((CAD2DPoint)vList[j]).X;
				D.Y = ((CAD2DPoint)vList[j]).Y;
				Pt = GetPoint(D);
				pointFpoly[i] = new Point(Pt.X, Pt.Y);
				i++;
			}
		}
		private void LoadPsgHElemToPolyCADCoords(ArrayList vList)
		{
			pointFpoly = new Point[vList.Count];
			int j, i;
			DPoint D;
			D = new DPoint();
			i = 0;
			for (j = 0; j < vList.Count; j++)
			{
				D.X = ((CAD2DPoint)vList[j]).X;
				D.Y = ((CAD2DPoint)vList[j]).Y;
				// No projection: drawing coordinates are truncated straight to pixels.
				pointFpoly[i] = new Point((int)D.X, (int)D.Y);
				i++;
			}
		}

        private void Load2DPointToPoly(ArrayList vList)
        {
            Point Pt;
            DPoint D;
            D = new DPoint();
            pointFpoly = new Point[vList.Count];
            for (int j = 0; j < vList.Count; j++)
            {
                D.X = ((CAD2DPoint)vList[j]).X;
                D.Y = ((CAD2DPoint)vList[j]).Y;
                Pt = GetPoint(D);
                pointFpoly[j] = Pt;
            }
        }
		private void DrawGradient(System.Drawing.Color color1, System.Drawing.Color color2, System.Drawing.Region vMainRGN)
		{
			// Fewer than three points, or bounds under a pixel, draw nothing. LinearGradientBrush
			// needs a non-empty rectangle.
			if (pointFpoly == null || pointFpoly.Length < 3)
				return;
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddPolygon(pointFpoly);
				RectangleF bounds = path.GetBounds();
				if (bounds.Width < 1 || bounds.Height < 1)
					return;
				if (IsDrawOnBitMap)
					ObjectsSelection.CurrentSelection.selectionMatrix.Graph.FillPath(ObjectsSelection.CurrentSelection.selectionMatrix.Brush, path);
				using (LinearGradientBrush gradient = new LinearGradientBrush(bounds, color1, color2, LinearGradientMode.Horizontal))
					gr.FillPath(gradient, path);
			}
		}
		//---------------------------------------------------------------------
		private bool SameColor(System.Drawing.Color first, System.Drawing.Color second)
		{
			// Alpha is ignored. Color.Empty has RGB 0,0,0, so it matches any black.
			if (first.R == second.R && first.G == second.G && first.B == second.B) 
				return true;
			return false;
		}


		private void FillFromFlat(FlatEntity fEnt)
		{
			Point pt;
			if (poly.Capacity < fEnt.Points.Count)
				poly.Capacity = fEnt.Points.Count;
			poly.Clear();
			// poly holds Point objects here, one entry per point, unlike the coordinate pairs used
			// elsewhere.
			for (int i = 0; i < fEnt.PCount(); i++)
			{
				pt = GetPoint(fEnt.GetXY(i));
				Point p = new Point(pt.X, GetPoint(fEnt.GetXY(i)).Y);
				poly.Add(p);
			}
		}
		private void DrawFlatPoly(object sender)
		{
			int ind = 0;
			Point[] pts;
			FlatPoly aEnt = (FlatPoly)sender;
			ApplyPen((FlatPoly)sender);
			if (IsDrawOnBitMap)
				AddSelectionMatrix(sender);
			FillFromFlat(aEnt);
			if ( SameColor(pen.Color, CADConst.clNone)|| SameColor (pen.Color, Color.Empty))
				pen.Color = defaultColor;
			for (int j = 0; j < aEnt.Counts.Count; j++)
			{
				pts = new Point[(int)aEnt.Counts[j]];
				for (int k = 0; k < pts.Length; k++)
				{
					pts[k] = (Point)poly[ind];
					ind++;
				}
				if (IsDrawOnBitMap)
					ObjectsSelection.CurrentSelection.selectionMatrix.Graph.DrawLines(ObjectsSelection.CurrentSelection.selectionMatrix.Pen, pts);
				gr.DrawLines(pen, pts);
			}

		}

		protected virtual double GetLineScale()
		{
			return 1.0;
		}

		private void DrawFlatHatch(object sender)
		{
			int ind = 0;
			int[] cnts;
			Point[] pts;
			FlatHatch aEnt = (FlatHatch) sender;
			ApplyPen((FlatHatch)sender);
			FillFromFlat(aEnt);
			SolidBrush vSBr;
			if (SameColor(((FlatHatch)sender).Color, CADConst.clNone))
				vSBr = new SolidBrush(this.defaultColor);
			else
				vSBr = new SolidBrush(((FlatHatch)sender).Color);
			ArrayList vCounts = new ArrayList();
			ArrayList vIndexes = new ArrayList();
			if (IsDrawOnBitMap)
				AddSelectionMatrix(sender);
			hatchCounts.Clear();
			// Counts layout per group: n, then n point counts, then one more value kept in
			// hatchCounts. A null entry ends the list. Example: [2, 4, 3, x] gives two polygons of
			// 4 and 3 points, read in turn from poly.
			for (int j = 0; j < aEnt.Counts.Count; j++)
			{
				if (aEnt.Counts[j] == null)
					break;
				int val = (int)(aEnt.Counts[j]);
				cnts = new int[val];
				j++;
				for (int i = 0; i < val; i++)
				{
					cnts[i] = (int)((aEnt.Counts[j]));
					j++;
				}
				vIndexes.Add(cnts);
				hatchCounts.Add(aEnt.Counts[j]);
				vCounts.Add(val);
			}
			for (int i = 0; i < hatchCounts.Count; i++)
				for (int j = 0; j < (int)vCounts[i]; j++)
				{
					pts = new Point[((int[])vIndexes[i])[j]];
					for (int k = 0; k < pts.Length; k++)
					{
						pts[k] = (Point)poly[ind];
						ind++;
					}
					gr.FillPolygon(vSBr, pts);
				}
		}
		private void DrawHatch(object sender)
		{
			ArrayList boundary;
			Region vMainRGN;
			CADHatch vActiveHatch;
			if (sender is CADHatch)
				vActiveHatch = (CADHatch)sender;
			else
				vActiveHatch = null;
			CADPolyPolygon vEnt;
			vEnt = (CADPolyPolygon)sender;
			vMainRGN = new Region(new System.Drawing.Rectangle(0, 0, 0, 0));
			ApplyPen(sender);
			if (IsDrawOnBitMap)
				AddSelectionMatrix(sender);
			for (int j = 0; j < vEnt.Boundaries.Count; j++)
			{
				poly.Clear();
				boundary = (ArrayList)vEnt.Boundaries[j];
				Load2DPointToPoly(boundary);
			}
			// Non-hatch polygons use a gradient when one is named. Otherwise they are filled only
			// when there is a single boundary.
			if (vActiveHatch == null)
			{
				if ((sender is CADGradientPolygon) && (((CADGradientPolygon)sender).GradientName != "" && ((CADGradientPolygon)sender).GradientName != null))
				{
					DrawGradient(pen.Color, ((CADGradientPolygon)sender).gradientColor, vMainRGN);
				}
				else
					if (vEnt.Boundaries.Count == 1)
					{
						if (IsDrawOnBitMap)
							ObjectsSelection.CurrentSelection.selectionMatrix.Graph.FillPolygon(ObjectsSelection.CurrentSelection.selectionMatrix.Brush, pointFpoly);
						gr.FillPolygon(new System.Drawing.SolidBrush(pen.Color), pointFpoly);
					}
				return;
			}
			// Pair mode keeps parsedLines unpruned so start and end points stay paired.
			isPolyPolyLine = true;
			try
			{
				CreateIntList(vActiveHatch.ParsedLines, false);
			}
			finally
			{
				isPolyPolyLine = false;
			}
			// Normal style draws the points as one connected line; other styles draw them as
			// separate segments.
			if (vActiveHatch.HatchStyle == CADHatchStyle.Normal)
				DrawPoly(intPoints);
			else
				DrawPolyPolyLine(intPoints);
		}
		private void DrawImage(object sender)
		{
			CADImageEnt bitmap = (CADImageEnt)sender;
			bitmap.FindPicture(converter);
			if (bitmap.picture == null)
				return;
			// Takes back the extra pixel DrawEntity added, so the picture matches its box.
			iRect.right--; iRect.bottom--;
			float ang = (float)bitmap.rotate;
			if (IsDrawOnBitMap)
				AddSelectionMatrix(sender);
			if (ang != 0.0)
			{
                if (IsDrawOnBitMap)
					ObjectsSelection.CurrentSelection.selectionMatrix.Graph.FillRectangle(ObjectsSelection.CurrentSelection.selectionMatrix.Brush,
						new Rectangle((int)(-iRect.Width / 2), (int)(-iRect.Height / 2), (int)(iRect.Width), (int)(iRect.Height)));
                gr.DrawImage(bitmap.picture, new Rectangle((int)(-iRect.Width / 2), (int)(-iRect.Height / 2), (int)(iRect.Width), (int)(iRect.Height)));
                
            }
			else
			{
				if (IsDrawOnBitMap)
					ObjectsSelection.CurrentSelection.selectionMatrix.Graph.FillRectangle(ObjectsSelection.CurrentSelection.selectionMatrix.Brush,
						new Rectangle((int)iRect.left, (int)iRect.top, (int)(iRect.Width), (int)(iRect.Height)));
                gr.DrawImage(bitmap.picture,
					new Rectangle((int)iRect.left, (int)iRect.top, (int)(iRect.Width), (int)(iRect.Height)));
			}
		}
		private void AddSelectionMatrix(object val)
		{
			// Entities drawn inside an insert register null instead of themselves.
			if (draw.insert == null)
				ObjectsSelection.CurrentSelection.selectionMatrix.AddElement((CADEntity)val);
			else
				ObjectsSelection.CurrentSelection.selectionMatrix.AddElement(null);
		}
		private void SetSelectedStyle(object sender)
		{
			// pen is shared, so unselected entities must reset the dash style. Selected inserts
			// also get a frame two pixels outside their box.
			if (((CADEntity)sender).selected)
			{
				pen.DashStyle = DashStyle.Dash;
				pen.Color = defaultColor;
				if (sender is CADInsert)
				{
					Point pt1 = GetPoint((sender as CADInsert).Box.TopLeft);
					Point pt2 = GetPoint((sender as CADInsert).Box.BottomRight);
					gr.DrawRectangle(pen, pt1.X - 2, pt1.Y - 2, pt2.X - pt1.X + 4, pt2.Y - pt1.Y + 4);
				}
			}
			else
				pen.DashStyle = DashStyle.Solid;
		}
        //-------------------------------------------------------------------------------------------
		public static CADEntity Select(int x, int y, bool select)
		{
			// The previous selection is cleared first. Null means nothing was hit at that point.
			UndoSelect();
			CADEntity Ent = ObjectsSelection.CurrentSelection.selectionMatrix.GetMatrix(x, y);
			if (Ent == null)
				return null;
			Ent.selected = select;
			selEntity = Ent;
			return selEntity;
		}
		public System.Drawing.Region GetSelectEntityRegion(float scale, System.Drawing.Rectangle rect)
		{
			// Covers the current and previous selection so both repaint.
			System.Drawing.Region reg1 = this.GetBoxEntity(selEntity, scale, rect);
			System.Drawing.Region reg2 = this.GetBoxEntity(prevSelEntity, scale, rect);
			if (reg1 != null && reg2 != null)
				reg1.Union(reg2);
			else if (reg1 == null)
				return reg2;
			return reg1;
		}
		public void InvalidateSelectEntity(System.Windows.Forms.Control cl1, float scale)
		{
			if (selEntity == null)
				return;
			Point p1;
			Point p2;
			p1 = this.GetPoint(selEntity.Box.TopLeft);
			p2 = this.GetPoint(selEntity.Box.BottomRight);
			int gap;
			if (selEntity.Box.z1 != 0 || selEntity.Box.z2 != 0)
			{
				gap = (int)((selEntity.Box.z1 + selEntity.Box.z2) * Math.Sin(0.5) * scale);
				cl1.Invalidate(new Rectangle(p1.X - 2 - gap/2, p1.Y - 2 - gap/2, p2.X - p1.X + 5 + gap, p2.Y - p1.Y + 5 + gap));
			}
			else
				cl1.Invalidate(new Rectangle(p1.X - 2, p1.Y - 2, p2.X - p1.X + 5, p2.Y - p1.Y + 5));

		}
		private System.Drawing.Region GetBoxEntity(CADEntity ent, float scale, System.Drawing.Rectangle rect)
		{
			if (ent == null)
				return null;
			System.Drawing.Rectangle boxRect;
			Point p1;
			Point p2;
			p1 = this.GetPoint(ent.Box.TopLeft);
			p2 = this.GetPoint(ent.Box.BottomRight);

            // Boxes with depth, or a 3D drawing, repaint the whole rectangle.
            if (ent.Box.z1 != 0 || ent.Box.z2 != 0 || Is3D)
            {
				return new System.Drawing.Region(rect);
			}
			else
				boxRect = new System.Drawing.Rectangle(p1.X - 10, p1.Y - 10, p2.X - p1.X + 15, p2.Y - p1.Y + 15);

			return new System.Drawing.Region(boxRect);
		}

		internal static void UndoSelect()
		{
			if (selEntity != null)
			{
				selEntity.selected = false;
				// Kept so the old selection's area can be repainted.
				prevSelEntity = selEntity;
				selEntity = null;
			}
		}
		private void SetIsWithoutMargins(bool Value)
		{
			isWithoutMargins = Value;
			// Reassigning the layout reruns the extents with the new margin setting.
			if (currentLayout != null)
				this.CurrentLayout = currentLayout;
		}

	}
}
