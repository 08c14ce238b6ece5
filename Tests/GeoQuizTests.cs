/*
 * Tests GeoQuiz through its real forms. Each test gets its own temporary current folder, copies or
 * downloads map modules into it, and pumps the message loop with Ui.Pump until a condition holds.
 * Download tests start a local map server and make it the default web proxy. The modal windows are
 * worked by a WinForms timer whose ticks run inside their message loops.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using GeoQuiz;
using SelteLin.MPR;
using Xunit;

namespace Tests
{
	/// <summary>Each test runs in a new current folder, where GeoQuiz keeps its map modules.</summary>
	public class GeoQuizTests : IDisposable
	{
		readonly string prev_dir = Environment.CurrentDirectory;
		/// <summary>
		/// The random name keeps tests apart, and ListModules scans the current folder, so only the
		/// files a test puts there are listed.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Process server;

		public GeoQuizTests()
		{
			Directory.CreateDirectory(dir);
			Environment.CurrentDirectory = dir;
		}

		public void Dispose()
		{
			if (server != null)
				server.Kill();
			// The previous folder is restored before the delete, so the temporary folder is no
			// longer the current directory when it is removed.
			Environment.CurrentDirectory = prev_dir;
			Directory.Delete(dir, true);
		}

		/// <summary>Starts the map server stand-in on a free port as the proxy for maps.example.</summary>
		void StartServer()
		{
			// Work posted to the current synchronization context then runs on this thread when
			// Ui.Pump calls DoEvents.
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			// Port 0 lets the system choose a free port. The listener stops at once so that the
			// server process can bind that port.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			server = Process.Start(new ProcessStartInfo("python3",
				string.Format("\"{0}mapserver.py\" {1} \"{0}maps\"", Ui.Stubs, port)) { UseShellExecute = false });
			// Web requests through the default proxy now reach the local server.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
			// Waits, for at most Ui.Pump's 10 seconds, until the server accepts connections.
			Ui.Pump(() =>
			{
				try { new TcpClient("127.0.0.1", port).Close(); return true; }
				catch (SocketException) { return false; }
			});
		}

		static string[] Items(System.Collections.IEnumerable items)
		{
			return items.Cast<string>().ToArray();
		}

		[Fact]
		public void StartShowsTheLocalModulesAndNamesThePlaceUnderTheMouse()
		{
			File.Copy(Ui.Stubs + "maps/river.dat", "river.dat");
			File.Copy(Ui.Stubs + "maps/islands.dat", "islands.dat");
			using (MainForm form = new MainForm())
			{
				form.Show();
				ComboBox modules = Ui.Find<ComboBox>(form, "modules");
				MPRControl map = Ui.Find<MPRControl>(form, "map");
				// The files were copied river first, but ListModules sorts them.
				Assert.Equal(new[] { "islands", "river" }, Items(modules.Items));

				// Index 1 is river, and the change handler loads river.dat into the map.
				modules.SelectedIndex = 1;
				System.Drawing.Point p = map.viewPort.WorldToScr(MapTests.Deg(6.0, 46.6));
				// The mouse position goes in lParam, y in the high word and x in the low. The
				// map's coordinate event then sets the title.
				Ui.Send(map, 0x200, 0, (p.Y << 16) | p.X);
				Assert.Contains("Long Lake", form.Text);
				Assert.True(map.Focused);
			}
		}

		[Fact]
		public void FindMapsListsTheServersModules()
		{
			StartServer();
			using (DloadForm dialog = new DloadForm())
			{
				dialog.Show();
				ListBox maps = Ui.Find<ListBox>(dialog, "maps");
				Ui.Pump(() => !maps.Items.Contains("Scanning, please wait..."));
				Assert.Equal(new[] { "islands", "river" }, Items(maps.Items));
			}
		}

		[Fact]
		public void DownloadWithNothingSelectedDoesNothing()
		{
			StartServer();
			using (DloadForm dialog = new DloadForm())
			{
				dialog.Show();
				ListBox maps = Ui.Find<ListBox>(dialog, "maps");
				Ui.Pump(() => maps.Items.Contains("river"));
				Ui.Find<Button>(dialog, "dload").PerformClick();
				// Runs the message loop for half a second with no condition, giving any download
				// time to start.
				Ui.Pump(() => false, 500);
				Assert.False(dialog.changed);
				Assert.True(Ui.Find<Button>(dialog, "dload").Enabled);
				Assert.Empty(Directory.GetFiles("."));
			}
		}

		[Fact]
		public void DownloadThatFailsIsReported()
		{
			StartServer();
			bool reported = false;
			using (DloadForm dialog = new DloadForm())
			using (System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 50 })
			{
				dialog.Show();
				ListBox maps = Ui.Find<ListBox>(dialog, "maps");
				Ui.Pump(() => maps.Items.Contains("river"));
				// The server is stopped only after the list has arrived, so just the download
				// fails. Setting it to null keeps Dispose from killing it again.
				server.Kill();
				server.WaitForExit();
				server = null;
				// Plays the user, who closes the error message
				user.Tick += (sender, e) =>
				{
					Form box = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Text == "Error");
					if (box != null)
					{
						reported = true;
						box.Close();
					}
				};
				user.Start();
				maps.SelectedItem = "river";
				Ui.Find<Button>(dialog, "dload").PerformClick();
				// The Download button becoming enabled again marks the end of the attempt.
				Ui.Pump(() => Ui.Find<Button>(dialog, "dload").Enabled);

				Assert.True(reported);
				Assert.False(dialog.changed);
				Assert.Empty(Directory.GetFiles("."));
			}
		}

		[Fact]
		public void DownloadBringsTheModuleIntoTheMainWindow()
		{
			StartServer();
			int progress = 0;
			using (MainForm form = new MainForm())
			using (System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 50 })
			{
				form.Show();
				// The 20-second limit makes the timer press Done even if the download never
				// finishes, so the modal dialog still closes.
				DateTime end = DateTime.Now.AddSeconds(20);
				// Plays the user in the modal dialog: choose river, Download, then Done
				user.Tick += (sender, e) =>
				{
					DloadForm dialog = Application.OpenForms.OfType<DloadForm>().FirstOrDefault();
					if (dialog == null)
						return;
					ListBox maps = Ui.Find<ListBox>(dialog, "maps");
					if (dialog.changed || DateTime.Now > end)
					{
						progress = Ui.Find<ProgressBar>(dialog, "progress").Value;
						Ui.Find<Button>(dialog, "done").PerformClick();
					}
					else if (maps.SelectedItem == null && maps.Items.Contains("river"))
					{
						maps.SelectedItem = "river";
						Ui.Find<Button>(dialog, "dload").PerformClick();
					}
				};
				user.Start();
				// ShowDialog inside this click returns only when the dialog closes, so the timer
				// does all the work in the meantime.
				Ui.Find<Button>(form, "find").PerformClick();

				Assert.Equal(100, progress);
				Assert.Equal(File.ReadAllBytes(Ui.Stubs + "maps/river.dat"), File.ReadAllBytes("river.dat"));
				// Only river.dat is in the folder. It is listed because the dialog reported a
				// change.
				Assert.Equal(new[] { "river" }, Items(Ui.Find<ComboBox>(form, "modules").Items));
			}
		}
	}
}
