/*
 * Gives a pen entity a name for table records, and reports that name as the entity name, using the
 * base name when it is empty.
 */
using System.Windows.Forms;

namespace CADImport
{
    public class CADPenTableItem : CADPenEntity
    {
        internal string name;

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

        public override string EntName
        {
            get
            {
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
