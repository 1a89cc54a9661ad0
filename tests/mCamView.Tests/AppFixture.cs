using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace mCamView.Tests
{
	/// <summary>
	/// One mCamView form for the whole run, on its own UI thread, started as Program.Main starts
	/// it, in a working directory whose mCamView.xml holds three cameras. The helper's standard
	/// error goes to helper.log there, so tests read what the helper stand-in did.
	/// </summary>
	public class AppFixture
	{
		public readonly string WorkDir = Path.Combine(Path.GetTempPath(), "mCamView.Tests." + Process.GetCurrentProcess().Id);
		public readonly string RepoRoot;
		public mCamView Form;
		public readonly Thread UiThread;

		[DllImport("libc")] private static extern int open(string path, int flags, int mode);
		[DllImport("libc")] private static extern int dup2(int oldfd, int newfd);

		public AppFixture()
		{
			RepoRoot = Path.GetDirectoryName(new Uri(typeof(AppFixture).Assembly.CodeBase).LocalPath);
			while (!Directory.Exists(Path.Combine(RepoRoot, "stubs")))
			{
				RepoRoot = Path.GetDirectoryName(RepoRoot);
			}
			Directory.CreateDirectory(WorkDir);
			Directory.SetCurrentDirectory(WorkDir);
			File.WriteAllText("mCamView.xml", "<settings><mCamView><ViewStyle>large</ViewStyle>"
				+ "<Item><CamName>Garden</CamName><CamID>001001001</CamID><Password>view01</Password></Item>"
				+ "<Item><CamName>Door</CamName><CamID>002002002</CamID><Password>view02</Password></Item>"
				+ "<Item><CamName>Far</CamName><CamID>003003003</CamID><Password>view03</Password></Item>"
				+ "</mCamView></settings>");
			Environment.SetEnvironmentVariable("GSSCM_CAMERAS", Path.Combine(RepoRoot, "stubs/Gsscm/cameras.txt"));
			dup2(open(Path.Combine(WorkDir, "helper.log"), 0x441 /* O_WRONLY|O_CREAT|O_APPEND */, 420), 2);

			// Installed as the start command installs it.
			Directory.CreateDirectory("/Program Files/Philips");
			string player = Directory.GetFiles(Path.Combine(RepoRoot, "stubs/player/bin"), "Platform4PocketPlayer.exe", SearchOption.AllDirectories).First();
			File.Copy(player, "/Program Files/Philips/Platform4PocketPlayer.exe", true);
			Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Philips\\Platform4PocketPlayer").Close();
			ManualResetEvent created = new ManualResetEvent(false);
			UiThread = new Thread(delegate()
			{
				Form = new mCamView();
				created.Set();
				Application.Run(Form);
			});
			UiThread.Start();
			created.WaitOne();
		}

		public ListView List
		{
			get { return (ListView)Form.Controls[0]; }
		}

		public T Ui<T>(Func<T> f)
		{
			return (T)Form.Invoke(f);
		}

		public void Ui(Control on, MethodInvoker f)
		{
			on.Invoke(f);
		}

		/// <summary>Clicks without waiting, since the click may open a modal box.</summary>
		public void Click(MenuItem item)
		{
			Form.BeginInvoke(new MethodInvoker(item.PerformClick));
		}

		public MenuItem Menu(params string[] path)
		{
			Menu menu = Form.Menu;
			MenuItem item = null;
			foreach (string text in path)
			{
				item = menu.MenuItems.Cast<MenuItem>().First(m => m.Text == text);
				menu = item;
			}
			return item;
		}

		public MenuItem Context(string text)
		{
			return Ui(() => List.ContextMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == text));
		}

		public string[] Names()
		{
			return Ui(() => List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
		}

		/// <summary>Selects the item of that name, adding it through the Add dialog when missing.</summary>
		public void Select(string name, string camID, string password)
		{
			if (!Names().Contains(name))
			{
				Click(Menu("Options", "Add"));
				Form dialog = WaitForm(f => f is CamIDInfo);
				Fill(dialog, name, camID, password);
				Press(dialog, "OK");
				WaitFor(() => Names().Contains(name));
			}
			Ui(() =>
			{
				List.SelectedIndices.Clear();
				List.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
				return 0;
			});
		}

		public void Unselect()
		{
			Ui(() => { List.SelectedIndices.Clear(); return 0; });
		}

		public void Fill(Form dialog, string name, string camID, string password)
		{
			Ui(dialog, delegate
			{
				dialog.Controls["camname_textBox"].Text = name;
				dialog.Controls["camid_textBox"].Text = camID;
				dialog.Controls["password_textBox"].Text = password;
			});
		}

		/// <summary>Clicks a dialog's button without waiting for what it opens.</summary>
		public void Press(Form dialog, string text)
		{
			Button button = dialog.Controls.OfType<Button>().First(b => b.Text == text);
			dialog.BeginInvoke(new MethodInvoker(button.PerformClick));
		}

		public Form WaitForm(Func<Form, bool> match)
		{
			Form found = null;
			WaitFor(delegate
			{
				Form[] open;
				try { open = Application.OpenForms.Cast<Form>().ToArray(); }
				catch (InvalidOperationException) { return false; }
				found = open.FirstOrDefault(f => f.Visible && match(f));
				return found != null;
			});
			return found;
		}

		/// <summary>Waits for a message box, answers it with that button and returns its text.</summary>
		public string Answer(string button)
		{
			Form box = WaitForm(f => f.GetType().Name == "MessageBoxForm");
			bool offUiThread = Ui(() => box.InvokeRequired);
			string text = string.Join("|", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box)));
			box.Invoke(new MethodInvoker(delegate
			{
				Button b = box.Controls.OfType<Button>().FirstOrDefault(c => c.Text == button);
				if (b != null) b.PerformClick(); else box.Close();
			}));
			WaitFor(() => !box.IsHandleCreated);
			// Every box, a reply's too, is built on the UI thread: libgdiplus is not safe across threads.
			Assert.False(offUiThread);
			return text;
		}

		public string HelperLog()
		{
			using (FileStream s = new FileStream(Path.Combine(WorkDir, "helper.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return new StreamReader(s).ReadToEnd();
			}
		}

		/// <summary>Waits until the helper log holds the line start, counting only lines after mark.</summary>
		public string WaitLog(int mark, string text)
		{
			string line = null;
			WaitFor(delegate
			{
				line = HelperLog().Substring(mark).Split('\n').FirstOrDefault(l => l.Contains(text));
				return line != null;
			});
			return line;
		}

		public void WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!condition())
			{
				if (DateTime.Now > end)
				{
					throw new TimeoutException("Timed out; helper log:\n" + HelperLog());
				}
				Thread.Sleep(100);
			}
		}

		public static void KillPlayers()
		{
			foreach (string dir in Directory.GetDirectories("/proc"))
			{
				try
				{
					if (File.ReadAllText(Path.Combine(dir, "cmdline")).Contains("Platform4PocketPlayer"))
					{
						Process.GetProcessById(int.Parse(Path.GetFileName(dir))).Kill();
					}
				}
				catch (Exception) { }
			}
		}

		public static void Xdotool(string arguments)
		{
			Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false });
			if (!xdotool.WaitForExit(10000))
			{
				xdotool.Kill();
			}
		}
	}

	[CollectionDefinition("app")]
	public class AppCollection : ICollectionFixture<AppFixture>
	{
	}

	/// <summary>Runs the tests of a class in the order of their names.</summary>
	public class ByName : ITestCaseOrderer
	{
		public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
		{
			return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
		}
	}
}
