/*
 * Places a block reference in a drawing, with its insertion point, scale, rotation, extrusion and
 * its own attribute entities. Loaded builds a transform matrix and a bounding box from the block's
 * box. Reading Box while resolveConverter is set first runs Resolve, which looks the block up by
 * name and then reruns Loaded. When the converter's AutoInsert is on and a block is present,
 * Invoke becomes a nested walk. It saves the converter parameters, makes this insert the current
 * one, and multiplies its matrix into the parameter matrix. It then visits the attributes and the
 * block's entities and restores the saved parameters.
 */
namespace CADImport
{
    using System;
    using System.Drawing;

    public class CADInsert : CADCustomVertex
    {
        /// <summary>
        /// Built in Loaded from four matrices combined in this order: the negated block offset, the
        /// scale, the extrusion with rotation, and the translation to the insertion point.
        /// </summary>
        internal CADMatrix matrix;
        /// <summary>
        /// The insert that was current in the converter parameters when this one was entered;
        /// RealLayer and RealColor walk this chain outward.
        /// </summary>
        private CADInsert owner;
        internal CADBlock block;
        internal DPoint scale;
        internal float angle;
        /// <summary>
        /// sin and cos are set only by SetAngle; the Angle setter leaves them unchanged.
        /// </summary>
        private double sin;
        private double cos;
        private CADEntityCollection attribs;
        internal DRect box;
        /// <summary>
        /// Matrix of the parameter snapshot taken on entry to Invoke; Attrib maps attribute start
        /// points through it.
        /// </summary>
        private CADMatrix prevMatrixPtr;
        internal string name;
        internal DPoint extrusion;
        /// <summary>
        /// While non-null, the next read of Box resolves the block before returning the box.
        /// </summary>
        internal CADConverter resolveConverter;
        private Color color = CADConst.clByLayer;
        /// <summary>
        /// True only while Invoke is walking the block's entities.
        /// </summary>
        private bool enters;

        public float Angle
        {
            get
            {
                return this.angle;
            }
            set
            {
                this.angle = value;
            }
        }

        internal CADEntityCollection Attribs
        {
            get
            {
                return this.attribs;
            }
        }

        public CADBlock Block
        {
            get
            {
                return this.block;
            }
            set
            {
                this.block = value;
            }
        }

        public override DRect Box
        {
            get
            {
                if (this.resolveConverter != null)
                {
                    this.Resolve(this.resolveConverter);
                }
                return this.box;
            }
        }

        internal bool Enters
        {
            get
            {
                return this.enters;
            }
            set
            {
                this.enters = value;
            }
        }

        public DPoint Extrusion
        {
            get
            {
                return this.extrusion;
            }
            set
            {
                this.extrusion = value;
            }
        }

        public DPoint Scale
        {
            get
            {
                return this.scale;
            }
            set
            {
                this.scale = value;
            }
        }

        internal CADInsert Owner
        {
            get
            {
                return this.owner;
            }
        }

        public override int Count
        {
            get
            {
                return this.attribs.Count;
            }
        }

        public override CADEntityCollection Entities
        {
            get
            {
                return this.attribs;
            }
        }

        public override Color Color
        {
            get
            {
                return this.color;
            }
            set
            {
                this.color = value;
            }
        }

        public override string EntName
        {
            get
            {
                string str = "";
                if (this.block != null)
                {
                    str = this.block.Name;
                }
                return str;
            }
        }

        public CADInsert()
        {
            this.scale = new DPoint(1.0, 1.0, 1.0);
            this.extrusion.Z = 1.0;
            this.color = CADConst.clByLayer;
            this.attribs = new CADEntityCollection();
            this.matrix = new CADMatrix();
            this.matrix.IdentityMat();
        }

        /// <summary>
        /// A missing layer or layer "0" defers to the enclosing insert, recursively; with no owner
        /// the insert's own layer, possibly null, is returned.
        /// </summary>
        internal CADLayer RealLayer()
        {
            CADLayer layer = base.Layer;
            if ((layer == null) || (layer.Name == "0"))
            {
                if (this.owner != null)
                {
                    layer = this.owner.RealLayer();
                }
            }
            return layer;
        }

        /// <summary>
        /// The block is looked up again only when a name is stored; Loaded then recomputes matrix
        /// and box.
        /// </summary>
        private void Resolve(CADConverter AConverter)
        {
            if ((this.name != null) && (this.name != ""))
            {
                this.block = this.FindBlock(AConverter, this.name);
            }
            if (this.block != null)
            {
                this.block.ChkBox(AConverter);
            }
            this.Loaded(AConverter);
        }

        /// <summary>
        /// By-layer colours are replaced by this insert's colour, and if that is also by-layer the
        /// owner is asked in turn.
        /// </summary>
        private Color RealColor(Color AColor)
        {
            Color color = AColor;
            if ((color == CADConst.clByLayer) && (this != null))
            {
                color = this.color;
                if (color == CADConst.clByLayer)
                {
                    color = this.owner.RealColor(color);
                }
            }
            return color;
        }

        internal void SetAngle(double Value)
        {
            this.angle = (float)Value;
            this.sin = Math.Sin(CADConst.Radian(Value));
            this.cos = Math.Cos(CADConst.Radian(Value));
        }

        /// <summary>
        /// For each attribute the block is searched for a CADAttdef with the same tag. The
        /// assignment inside the condition sets flag on a tag match, and the attribute is then
        /// invoked regardless of its own flags. An attdef whose flag bit 2 is clear is also marked
        /// HasChanging. An attribute with no matching attdef is invoked only when its bit 1 is
        /// clear. For example, an attribute with Flags 1 is drawn if the block has its tag, and
        /// skipped otherwise.
        /// </summary>
        private void ApplyAttribs(CADConverter AConverter, CADEntityProc Proc)
        {
            bool flag = false;
            int count = this.attribs.Count;
            for (int i = 0; i < count; i++)
            {
                flag = false;
                if (this.block != null)
                {
                    CADEntity entity;
                    for (int j = 0; j < this.block.Count; j++)
                    {
                        entity = this.block.Entities[j];
                        if (((entity is CADAttdef) && (((CADAttrib)this.attribs[i]).Tag == ((CADAttdef)entity).Tag)) && ((flag = true) && ((((CADAttdef)entity).Flags & 2) == 0)))
                        {
                            ((CADAttdef)entity).HasChanging = true;
                        }
                        if (flag)
                        {
                            ((CADAttrib)this.attribs[i]).Invoke(AConverter, Proc);
                            break;
                        }
                    }
                }
                if (!flag && ((((CADAttrib)this.attribs[i]).Flags & 1) == 0))
                {
                    ((CADAttrib)this.attribs[i]).Invoke(AConverter, Proc);
                }
            }
        }

        internal override void Invoke(CADConverter AConverter, CADEntityProc Proc)
        {
            // Without AutoInsert or a block, the insert is handed to Proc as a single entity.
            this.enters = AConverter.AutoInsert && (this.block != null);
            if (!this.enters)
            {
                Proc(this);
            }
            if (this.enters)
            {
                // Snapshot of the parameters; CopyConv restores it at the end so changes made for
                // this level do not leak to siblings.
                CADIterate conv = (CADIterate)AConverter.Params.Clone();
                // The previous value is kept on the stack so a re-entrant walk of the same insert
                // restores it.
                CADMatrix prevMatrixPtr = this.prevMatrixPtr;
                this.prevMatrixPtr = conv.matrix;
                this.owner = AConverter.Params.insert;
                AConverter.Params.insert = this;
                AConverter.Params.xScale = 0f;
                AConverter.Params.yScale = 0f;
                AConverter.Params.color = this.color;
                this.ApplyAttribs(AConverter, Proc);
                AConverter.Params.xScale = 0f;
                AConverter.Params.yScale = 0f;
                // Nested entities are transformed by this insert's matrix combined with the
                // enclosing one.
                AConverter.Params.matrix = CADMatrix.MatXMat(this.matrix, AConverter.Params.matrix);
                AConverter.OnInsert(this);
                // The block is shared by every insert of it, so its PaperSpace is borrowed for
                // this walk and put back afterwards.
                int paperSpace = this.block.PaperSpace;
                this.block.PaperSpace = base.PaperSpace;
                this.block.Iterate(AConverter, Proc);
                this.block.PaperSpace = paperSpace;
                this.prevMatrixPtr = prevMatrixPtr;
                CADConst.CopyConv(AConverter, conv);
                // After the restore, the parameters' insert is again the enclosing one.
                this.owner = AConverter.Params.insert;
                this.enters = false;
                // A second OnInsert, now with enters false, marks leaving the block.
                AConverter.OnInsert(this);
            }
        }

        /// <summary>
        /// A found block is returned as is. When none is found and no name is stored yet, AName is
        /// remembered so Resolve can retry later.
        /// </summary>
        internal CADBlock FindBlock(CADConverter AConverter, string AName)
        {
            CADBlock block = (CADBlock)AConverter.Blocks[AName];
            if (block != null)
            {
                return block;
            }
            if ((this.name != null) && (this.name != ""))
            {
                return block;
            }
            this.name = AName;
            return block;
        }

        /// <summary>
        /// Uses the same bit 1 test that ApplyAttribs applies to attributes without a matching
        /// attdef.
        /// </summary>
        private void DoAttribsBox()
        {
            int count = this.attribs.Count;
            for (int i = 0; i < count; i++)
            {
                if ((((CADAttrib)this.attribs[i]).Flags & 1) == 0)
                {
                    CADConst.UnionDRect(ref this.box, ((CADAttrib)this.attribs[i]).box);
                }
            }
        }

        /// <summary>
        /// The box starts as CADConst.BadRect. It stays that way unless the block has entities or
        /// attributes and its inserts counter is negative.
        /// </summary>
        public override void Loaded(CADConverter AConverter)
        {
            base.converter = AConverter;
            this.box = CADConst.BadRect();
            // An empty block without attributes, or one with a positive inserts counter, is loaded
            // here first.
            if ((this.block != null) && (((this.block.entities.Count == 0) && (this.attribs.Count == 0)) || (this.block.inserts > 0)))
            {
                if (!this.block.loaded)
                {
                    this.block.Loaded(AConverter);
                }
                if (this.block.inserts < 0)
                {
                    this.resolveConverter = null;
                }
            }
            if (((this.block != null) && ((this.block.entities.Count != 0) || (this.attribs.Count != 0))) && (this.block.inserts < 0))
            {
                if ((this.block.xRef != null) && (AConverter.XRefs[this.block.xRef.Name] == null))
                {
                    // Each external reference is added to the converter's list only once, keyed by
                    // name.
                    AConverter.XRefs.Add(this.block.xRef);
                }
                this.resolveConverter = null;
                this.box = this.block.box;
                if (CADConst.Extruded(this.extrusion))
                {
                    CADConst.DoExtrusion(ref base.point, this.extrusion);
                }
                this.matrix = CADMatrix.MatXMat(CADMatrix.StdMat(new DPoint(1.0, 1.0, 1.0), CADExtrusion.Reverse(this.block.Offset)), CADMatrix.StdMat(this.scale, new DPoint()));
                this.matrix = CADMatrix.MatXMat(this.matrix, CADExtrusion.MatFromExtr(this.extrusion, this.angle));
                this.matrix = CADMatrix.MatXMat(this.matrix, CADMatrix.StdMat(new DPoint(1.0, 1.0, 1.0), base.point));
                // Corners are transformed only for a valid box from a block with entities;
                // attribute boxes are then added untransformed.
                if ((this.block.entities.Count > 0) && !CADConst.IsBadRect(this.box))
                {
                    CADConst.TransRectCorners(ref this.box, this.matrix);
                }
                this.DoAttribsBox();
                // Inserts without a layer fall back to layer "0".
                if (base.Layer == null)
                {
                    base.Layer = AConverter.LayerByName("0");
                }
            }
        }

        private void ExpR(double X, double Y, double Z, ref DRect R)
        {
            DPoint ps;
            ps.X = X;
            ps.Y = Y;
            ps.Z = Z;
            ps = this.matrix.PtXMat(ps);
            CADConst.ExpandDRect(ref R, ps);
        }

        /// <summary>
        /// Replaces the box with the smallest axis-aligned box around its eight transformed
        /// corners.
        /// </summary>
        private void ApplyExtrusion()
        {
            DRect R = new DRect();
            R = CADConst.BadRect();
            this.ExpR(this.box.left, this.box.top, this.box.z1, ref R);
            this.ExpR(this.box.left, this.box.top, this.box.z2, ref R);
            this.ExpR(this.box.left, this.box.bottom, this.box.z1, ref R);
            this.ExpR(this.box.left, this.box.bottom, this.box.z2, ref R);
            this.ExpR(this.box.right, this.box.top, this.box.z1, ref R);
            this.ExpR(this.box.right, this.box.top, this.box.z2, ref R);
            this.ExpR(this.box.right, this.box.bottom, this.box.z1, ref R);
            this.ExpR(this.box.right, this.box.bottom, this.box.z2, ref R);
            this.box = R;
        }

        /// <summary>
        /// Only attributes are accepted; false tells the caller the entity was not stored.
        /// </summary>
        public override bool AddEntity(CADEntity E)
        {
            bool flag = E is CADAttrib;
            if (flag)
            {
                this.attribs.Add(E);
            }
            return flag;
        }

        /// <summary>
        /// Returns the first attribute with tag S, or null. P is written only when the insert has
        /// been entered at least once, so prevMatrixPtr is set; otherwise P is left as passed in.
        /// </summary>
        public CADAttrib Attrib(string S, ref DPoint P)
        {
            int count = this.attribs.Count;
            for (int i = 0; i < count; i++)
            {
                CADAttrib attrib = (CADAttrib)this.attribs[i];
                if (attrib.Tag == S)
                {
                    if (this.prevMatrixPtr != null)
                    {
                        P = this.prevMatrixPtr.PtXMat(attrib.startPoint);
                    }
                    return attrib;
                }
            }
            return null;
        }

        private CADEntity GetEntity(int Index)
        {
            return this.attribs[Index];
        }
    }
}
