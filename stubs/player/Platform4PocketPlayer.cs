// Stand-in for the external RTSP player (Platform4PocketPlayer.exe) that mCamView starts with
// the stream's URL. It plays no video: its window, titled "Pocket Player", shows the URL.
using System;
using System.Windows.Forms;

namespace Platform4PocketPlayer
{
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			string url = args.Length > 0 ? args[0] : "";
			Console.Error.WriteLine("Pocket Player: " + url);
			Form form = new Form();
			form.Text = "Pocket Player - " + url;
			Label label = new Label();
			label.Dock = DockStyle.Fill;
			label.Text = url;
			form.Controls.Add(label);
			Application.Run(form);
		}
	}
}
