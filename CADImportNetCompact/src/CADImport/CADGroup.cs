/*
 * Drawable entities carry a layer, visibility, paper space and line type scale. Groups add a list
 * of children and a bounding box rebuilt from their visible children. Sections pass on only the
 * children that belong to the converter's current paper space. Copying between entities goes
 * through AssignEntity, which takes from the source only the fields its type has.
 */
namespace CADImport
{
    using System;

    /// <summary>
    /// Отображаемый объект: слой, видимость, пространство (модель/лист), масштаб типа линии
    /// </summary>
    public class CADPlotEntity : CADObjectEntity
    {
        internal CADLayer layer;
        internal bool visibility = true;
        internal int paperSpace;
        internal float lineTypeScale = 1;

        public override CADLayer Layer
        {
            get
            {
                return this.layer;
            }
            set
            {
                this.layer = value;
            }
        }

        public override bool Visibility
        {
            get
            {
                return this.visibility;
            }
            set
            {
                this.visibility = value;
            }
        }

        internal override int PaperSpace
        {
            get
            {
                return this.paperSpace;
            }
            set
            {
                this.paperSpace = value;
            }
        }

        /// <summary>
        /// Reads and writes the same field as Visibility, so here setting either one changes both.
        /// </summary>
        public virtual bool Visible
        {
            get
            {
                return this.visibility;
            }
            set
            {
                this.visibility = value;
            }
        }

        public float LineTypeScale
        {
            get
            {
                return this.lineTypeScale;
            }
            set
            {
                this.lineTypeScale = value;
            }
        }

        /// <summary>
        /// Base fields are copied first, then layer, visibility and paper space come from the
        /// source. The converter comes only from a CADObjectEntity and the line type scale only
        /// from a CADPlotEntity, so any other source leaves this entity's own values in place.
        /// </summary>
        internal override void AssignEntity(CADEntity Source)
        {
            base.AssignEntity(Source);
            if (Source is CADObjectEntity)
            {
                this.converter = ((CADObjectEntity) Source).Converter;
            }
            this.layer = Source.Layer;
            this.visibility = Source.Visibility;
            this.paperSpace = Source.PaperSpace;
            if (Source is CADPlotEntity)
            {
                this.lineTypeScale = ((CADPlotEntity) Source).lineTypeScale;
            }
        }

        internal virtual void AssignEntity(CADPlotEntity Source)
        {
            // The cast selects the CADEntity overload above. Without it, this call would resolve
            // to this same method and recurse without end.
            this.AssignEntity((CADEntity) Source);
        }
    }

    /// <summary>
    /// Группа объектов (блок, полилиния, таблица, раздел): список подчиненных объектов и их рамка
    /// </summary>
    public class CADGroup : CADPlotEntity
    {
        internal CADEntityCollection entities = new CADEntityCollection();
        /// <summary>
        /// Loaded resets the box to this value before uniting, so a group with no visible children
        /// ends with this value.
        /// </summary>
        internal DRect box = CADConst.BadRect();
        // порядок видовых экранов листа: первый (с наименьшим Handle) - сам лист
        internal int viewPortOrdIndex = -1;
        internal CADViewPort viewPortWithMinIndex;

        public override DRect Box
        {
            get
            {
                return this.box;
            }
        }

        public override int Count
        {
            get
            {
                return this.entities.Count;
            }
        }

        public override CADEntityCollection Entities
        {
            get
            {
                return this.entities;
            }
        }

        public override bool AddEntity(CADEntity E)
        {
            this.entities.Add(E);
            // Always accepts the child. The collection keys it by name (see
            // CADEntityCollection.Add), and children with equal keys are all kept.
            return true;
        }

        /// <summary>
        /// Передает подчиненные объекты в процедуру Proc
        /// </summary>
        public virtual void Iterate(CADConverter AConverter, CADEntityProc Proc)
        {
            for (int i = 0; i < this.entities.Count; i++)
            {
                // Every child is passed on in list order, whatever its visibility or paper space;
                // CADSection narrows this.
                this.entities[i].Invoke(AConverter, Proc);
            }
        }

        /// <summary>
        /// Рамка группы - объединение рамок видимых подчиненных объектов
        /// </summary>
        public override void Loaded(CADConverter AConverter)
        {
            this.converter = AConverter;
            this.box = CADConst.BadRect();
            for (int i = 0; i < this.entities.Count; i++)
            {
                // Hidden children are skipped, so they don't widen the group's box.
                if (this.entities[i].Visibility)
                {
                    CADConst.UnionDRect(ref this.box, this.entities[i].Box);
                }
            }
        }
    }

    /// <summary>
    /// Раздел файла (TABLES, BLOCKS, ENTITIES): объекты текущего пространства
    /// </summary>
    public class CADSection : CADTable
    {
        public override void Iterate(CADConverter AConverter, CADEntityProc Proc)
        {
            for (int i = 0; i < this.entities.Count; i++)
            {
                // paperSpace defaults to 0, so an entity that was never given a paper space is
                // passed on only while the converter's PaperSpace is 0.
                if (this.entities[i].PaperSpace == AConverter.PaperSpace)
                {
                    this.entities[i].Invoke(AConverter, Proc);
                }
            }
        }
    }
}
