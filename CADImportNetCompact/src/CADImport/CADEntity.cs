/*
 * Defines the base drawing entity, whose virtual members return neutral defaults (a bad rectangle,
 * zero count, no layer, visible) so subclasses override only what they support. It also defines an
 * entity that carries a converter, and a table group that collects child entities. A converter
 * hands entities to a callback through Invoke, which first asks IsInvoke whether the entity's Box
 * falls within the converter's viewport rectangle. GetBoxPoints reads the overridable Box and
 * feeds its corners to a point callback. CADTable refuses sequence-end markers and renumbers
 * viewports so the lowest handle seen holds the lowest ordinal.
 */
using System;
using HPGL2;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace CADImport
{
    /// <summary>
    /// Base entity type: most members are virtual, with empty setters and default getters, so a
    /// subclass that does not override a property silently ignores writes and reports the default.
    /// </summary>
    public class CADEntity
    {
        /// <summary>
        /// Marks entities that own sub-entities; AssignEntity copies it and CADTable's constructor
        /// sets it to true.
        /// </summary>
        internal bool complex = false;
        public event EventHandler DrawEvent;

        internal bool Complex
        {
            get { return complex; }
            set { complex = value; }
        }

        public virtual DRect Box
        {
            // An invalid rectangle means no extent; GetBoxPoints and IsInvoke pass it on to
            // CADConst helpers instead of reading coordinates directly.
            get { return CADConst.BadRect(); }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual System.Drawing.Color Color
        {
            get { return CADConst.clNone; }
            set { }
        }

        public virtual CADEntityCollection Entities
        {
            get { return null; }
        }

        internal virtual double Thickness
        {
            get { return 0; }
            set { }
        }

        public virtual string EntName
        {
            get
            {
                // Strips the namespace and CAD prefix from the full type name, e.g.
                // CADImport.CADTable gives Table; a type outside this namespace keeps its full
                // name.
                string name = GetType().ToString();
                name = name.Replace("CADImport.CAD", "");
                return name;
            }
        }

        public virtual CADLayer Layer
        {
            get { return null; }
            set { }
        }

        internal virtual int PaperSpace
        {
            get { return 0; }
            set { }
        }

        public virtual bool Visibility
        {
            get { return true; }
            set { }
        }

        internal bool selected = false;

        /// <summary>
        /// CADObjectEntity starts this at -1, and CADTable compares it to rank viewports.
        /// </summary>
        protected long handle;

        public virtual long Handle
        {
            get { return handle; }
            set { handle = value; }
        }


        internal virtual string SrcEnd
        {
            get { return ""; }
            set { }
        }

        internal virtual string SrcStart
        {
            get { return ""; }
            set { }
        }

        public virtual void OnDraw(object Sender)
        {
            if (DrawEvent != null)
                DrawEvent(Sender);
        }

        public virtual int LWeight
        {
            get { return 0; }
            set { }
        }

        public virtual void SetLType(CADEntity Value) { }

        /// <summary>
        /// Copies only the fields held at this level; CADObjectEntity's overload adds the
        /// converter.
        /// </summary>
        internal virtual void AssignEntity(CADEntity source)
        {
            complex = source.complex;
            handle = source.handle;
        }

        /// <summary>
        /// Получает точки рамки объекта в мировой СК (перемещаемые объекты) или в
        /// плоскости (другие) и передает их по одной в процедуру
        /// </summary>
        /// <param name="Proc">Класс передаваемый и вызываемый при каждой точке</param>
        /// <param name="Full">Передавать две или все точки рамки</param>
        public virtual bool GetBoxPoints(FPointProc Proc, bool Full)
        {
            DRect tr;
            bool result = false;
            tr = Box; // Box переопределяется у некоторых объектов
            // When Box reports a bad rectangle, Proc is never called.
            if (CADConst.IsBadRect(tr)) return result;
            Proc(tr.TopLeft);
            Proc(tr.BottomRight);
            if (!Full) return result;
            // In full mode the six remaining corners follow, combining left/right, top/bottom and
            // z1/z2, for eight points in total.
            Proc(new DPoint(tr.left, tr.top, tr.z2));
            Proc(new DPoint(tr.left, tr.bottom, tr.z1));
            Proc(new DPoint(tr.left, tr.bottom, tr.z2));
            Proc(new DPoint(tr.right, tr.top, tr.z1));
            Proc(new DPoint(tr.right, tr.top, tr.z2));
            Proc(new DPoint(tr.right, tr.bottom, tr.z1));
            return result;
        }

        /// <summary>
        /// Добавить объект в подчиненные объекты текущего
        /// Проверка для групп объектов, портфельных чертежей и других подобных
        /// </summary>
        public virtual bool AddEntity(CADEntity E)
        {
            return false;
        }


        #region Invoke
        /// <summary>
        /// Передает объект в процедуру Proc, если он отображается.
        /// Отдельная обработка для групп объектов
        /// </summary>
        internal virtual void Invoke(CADConverter AConverter, CADEntityProc Proc)
        {
            if (IsInvoke(AConverter))
                Proc(this);
        }

        /// <summary>
        /// Вызывается при окончании загрузки всех частей файла
        /// </summary>
        public virtual void Loaded(CADConverter AConverter) { }

        /// <summary>
        /// Проверка отображаемости объекта (попадание в отображаемую область)
        /// </summary>
        internal virtual bool IsInvoke(CADConverter AConverter)
        {
            int rCode;
            bool result = true;
            // Clipping applies only when the converter asks for viewport cutting; otherwise every
            // entity is invoked.
            if (AConverter.ViewPortCut)
            {
                rCode = CADConst.IntersectRects(Box, AConverter.viewPortRect, AConverter.Params.matrix);
                // IntersectRects compares Box with the viewport rectangle using the converter's
                // matrix: code 1 keeps the entity, code 0 keeps it only in Import mode, and -1 or
                // any other code drops it.
                if ((rCode == -1) || ((rCode != 1) && ((AConverter.ImportMode != ImportMode.Import) || (rCode != 0))))
                    result = false;
            }
            return result;
        }
        #endregion
    }

    public class CADObjectEntity : CADEntity
    {
        protected CADConverter converter;

        public CADConverter Converter
        {
            set { converter = value; }
            get { return converter; }
        }

        public CADObjectEntity()
            : base()
        {
            // Object entities start with handle -1 rather than the default zero.
            handle = -1;
        }

        /// <summary>
        /// This is an overload, not an override, so it is chosen only when the argument's static
        /// type is CADObjectEntity; both entities then share the same converter reference.
        /// </summary>
        internal virtual void AssignEntity(CADObjectEntity source)
        {
            base.AssignEntity(source);
            converter = source.converter;
        }
    }


    public class CADTable : CADGroup
    {
        internal string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public override string EntName
        {
            get
            {
                string result = name;
                // An unnamed table falls back to the type-derived name, Table.
                if (result == "") result = base.EntName;
                return result;
            }
        }

        public CADTable()
        {
            name = "";
            Complex = true;
        }

        public override bool AddEntity(CADEntity E)
        {
            // CADSeqend entries are refused and reported back as false; every other entity is
            // stored.
            bool result = !(E is CADSeqend);
            if (result)
            {
                if (E is CADViewPort)
                {
                    // Each viewport receives the next ordinal from the group-wide counter.
                    viewPortOrdIndex++;
                    (E as CADViewPort).ordIndex = viewPortOrdIndex;
                    // When the incremented counter reaches zero, this viewport becomes the
                    // lowest-handle reference.
                    if (viewPortOrdIndex == 0) viewPortWithMinIndex = (CADViewPort)E;
                    // A later viewport with a smaller handle swaps ordinals with the reference, so
                    // the lowest handle seen so far holds the smallest ordinal; e.g. if handle 10
                    // gets ordinal 0 and handle 5 then gets 1, the swap leaves 5 with 0 and 10
                    // with 1.
                    if (E.Handle < viewPortWithMinIndex.Handle)
                    {
                        //swap
                        CADConst.SwapInts(ref viewPortWithMinIndex.ordIndex, ref (E as CADViewPort).ordIndex);
                        viewPortWithMinIndex = (CADViewPort)E;
                    }
                }
                entities.Add(E);
            }
            return result;
        }
        
    }

}
