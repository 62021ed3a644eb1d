/*
 * Holds a block's entities and decides when the block counts as loaded. AddEntity accepts entities
 * only until the loaded flag is set, and renumbers viewports so the one with the smallest handle
 * holds the first index given out. Loaded may first attach an external reference drawing. It then
 * either loads a paper-space-named block through the group base, or computes the bounding box; in
 * the second case the block stays unloaded while a visible insert still has its own converter.
 * Properties expose the raw flags, name, offset and external reference path.
 */
namespace CADImport
{
    using System;
    using System.Windows.Forms;

    public class CADBlock : CADGroup
    {
        private byte flags;
        /// <summary>
        /// Index of the first visible insert whose resolveConverter is set, as found by ApplyBox,
        /// or -1 when no such insert is pending.
        /// </summary>
        internal int inserts;
        /// <summary>
        /// Counts every AddEntity call, whether the entity is accepted or not.
        /// </summary>
        private int lCount;
        /// <summary>
        /// Once true, AddEntity rejects further entities.
        /// </summary>
        internal bool loaded;
        private string name;
        internal DPoint offset;
        internal string softPointerID;
        private bool specPaperSpace;
        internal CADXRef xRef;
        private string xrefPath;

        public CADBlock()
        {
            this.name = "";
            this.Complex = true;
            this.inserts = -1;
            this.specPaperSpace = false;
            this.xRef = null;
            this.xrefPath = "";
            this.softPointerID = "";
        }

        /// <summary>
        /// Rejected entities (any CADSeqend, or anything after loading) still count in lCount and,
        /// if viewports, still get numbered. Each viewport takes the next ordIndex. One with a
        /// smaller handle than the current minimum swaps ordIndex with it, so the smallest handle
        /// holds the first index: A (handle 5) gets k, B (handle 3) gets k+1, and the swap gives B
        /// k and A k+1.
        /// </summary>
        public override bool AddEntity(CADEntity E)
        {
            this.lCount++;
            bool flag = !this.loaded && !(E is CADSeqend);
            if (E is CADViewPort)
            {
                this.viewPortOrdIndex++;
                ((CADViewPort) E).ordIndex = this.viewPortOrdIndex;
                ((CADViewPort) E).paperSpaceBlock = this;
                if (this.viewPortOrdIndex == 0)
                {
                    this.viewPortWithMinIndex = (CADViewPort) E;
                }
                if (E.Handle < this.viewPortWithMinIndex.Handle)
                {
                    CADConst.SwapInts(ref this.viewPortWithMinIndex.ordIndex, ref ((CADViewPort) E).ordIndex);
                    this.viewPortWithMinIndex = (CADViewPort) E;
                }
            }
            if (flag)
            {
                this.entities.Add(E);
            }
            return flag;
        }

        /// <summary>
        /// On success the loaded external reference becomes an entity of this block; on failure
        /// xRef is reset to null and nothing is added. Loaded calls this while loaded is still
        /// false, so AddEntity accepts it.
        /// </summary>
        private void AddFromXrefPath(CADConverter AConverter)
        {
            this.xRef = new CADXRef();
            this.xRef.Layer = this.Layer;
            if (this.xRef.AddCADImage(this.xrefPath))
            {
                this.xRef.Loaded(AConverter);
                this.AddEntity(this.xRef);
            }
            else
            {
                this.xRef = null;
            }
        }

        /// <summary>
        /// Unions the boxes of visible entities, leaving out CADAttdef entries whose Flags is 0.
        /// The first included CADInsert that has a resolveConverter resets the box to
        /// CADConst.BadRect and records its index. That keeps Loaded from marking the block loaded,
        /// so a later call runs the check again.
        /// </summary>
        internal void ApplyBox()
        {
            this.box = CADConst.BadRect();
            this.inserts = -1;
            for (int i = 0; i < this.Count; i++)
            {
                if (this.entities[i].Visibility)
                {
                    if (((!(this.entities[i] is CADAttdef) || (((CADAttdef)this.entities[i]).Flags != 0))))
                    {
                        CADConst.UnionDRect(ref this.box, this.entities[i].Box);
                        if ((this.entities[i] is CADInsert) && (((CADInsert) this.entities[i]).resolveConverter != null))
                        {
                            this.box = CADConst.BadRect();
                            this.inserts = i;
                            break;
                        }
                    }
                }
            }
        }

        internal void ChkBox(CADConverter AConverter)
        {
            this.Loaded(AConverter);
        }

        public override void Loaded(CADConverter AConverter)
        {
            if (!this.loaded)
            {
                // Entity count is taken before any external reference is added, so the paper-space
                // test depends only on the block's own entities.
                int count = this.entities.Count;
                // Any bit of 0x24 in flags, or the 4 bit together with a non-empty xrefPath,
                // attaches the external reference.
                if ((((this.flags & 0x24) > 0) || ((((this.flags & 4) > 0) && (this.xrefPath != "")))))
                {
                    this.AddFromXrefPath(AConverter);
                }
                // A block whose upper-cased name contains CADConst.sPaperSpace and that has
                // entities is loaded through the group base and marked loaded at once.
                if (((this.name.ToUpper().IndexOf(CADConst.sPaperSpace) != -1) && (count > 0)))
                {
                    this.specPaperSpace = true;
                    this.PaperSpace = 2;
                    base.Loaded(AConverter);
                    this.loaded = true;
                }
                else
                {
                    this.ApplyBox();
                    this.loaded = this.inserts == -1;
                }
            }
        }

        public byte Flags
        {
            get
            {
                return this.flags;
            }
            set
            {
                this.flags = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public DPoint Offset
        {
            get
            {
                return this.offset;
            }
            set
            {
                this.offset = value;
            }
        }

        internal bool SpecPaperSpace
        {
            get
            {
                return this.specPaperSpace;
            }
        }

        public string XrefPath
        {
            get
            {
                return this.xrefPath;
            }
            set
            {
                this.xrefPath = value;
            }
        }

        public override string EntName
        {
            get
            {
                // Falls back to the base entity name when the block name is empty.
                string text = this.name;
                if (text == "")
                {
                    text = base.EntName;
                }
                return text;
            }
        }
    }
}
