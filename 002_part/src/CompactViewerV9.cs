using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using CADImportNetCompact;

namespace CompactViewer
{
	public enum Language
	{
		English = 0,
		Russian = 1
	};
	struct ScaleData
	{
		public Point position;
		public float scale;
	}
}
