using System;
using System.Windows.Forms;

namespace CompactViewer
{
	static class Program
	{
		/// <summary>
		/// CompactViewer [file]: shows the drawing given as the first argument, or one picked with File > Open
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			MainForm form = new MainForm();
			// If the file cannot be opened, a message is shown and the form still runs without a
			// drawing.
			if (args.Length > 0 && !form.OpenFile(args[0]))
				form.CannotOpen(args[0]);
			Application.Run(form);
		}
	}
}
