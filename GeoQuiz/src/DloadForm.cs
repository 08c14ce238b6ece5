/*
 * Shows a fixed dialog that, on load, reads a server directory listing on a background worker and
 * lists each linked ".dat" file without its extension. Choosing a name and clicking Download
 * fetches that file asynchronously into the current working directory, with download events
 * driving the progress bar. The wait cursor is saved in prev_cursor when a scan or download starts
 * and restored when it ends or fails. The public changed flag is set after a successful download,
 * so the caller can read it once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.IO;

namespace GeoQuiz
{
	public class DloadForm : Form
	{
		private Label label1;
		private ListBox maps;
		private Button dload;
		private Button done;
		private Label label2;
		private ProgressBar progress;
		private BackgroundWorker scanWorker;
		private TextBox textBox1;
		private Cursor prev_cursor;
		public bool changed;

		private IContainer components = null;

		public DloadForm()
		{
			InitializeComponent();
			changed = false;
		}

		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.maps = new ListBox();
			this.dload = new Button();
			this.done = new Button();
			this.label2 = new Label();
			this.progress = new ProgressBar();
			this.scanWorker = new BackgroundWorker();
			this.textBox1 = new TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(13, 13);
			this.label1.Name = "label1";
			this.label1.Size = new Size(82, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Maps Available:";
			// 
			// maps
			// 
			this.maps.FormattingEnabled = true;
			this.maps.Items.AddRange(new object[] {
				"Scanning, please wait..."});
			this.maps.Location = new Point(16, 30);
			this.maps.Name = "maps";
			this.maps.Size = new Size(174, 160);
			this.maps.TabIndex = 1;
			// 
			// dload
			// 
			this.dload.Location = new Point(208, 30);
			this.dload.Name = "dload";
			this.dload.Size = new Size(75, 23);
			this.dload.TabIndex = 2;
			this.dload.Text = "&Download...";
			this.dload.UseVisualStyleBackColor = true;
			this.dload.Click += new EventHandler(this.dload_Click);
			// 
			// done
			// 
			this.done.DialogResult = DialogResult.OK;
			this.done.Location = new Point(16, 225);
			this.done.Name = "done";
			this.done.Size = new Size(75, 23);
			this.done.TabIndex = 3;
			this.done.Text = "Done";
			this.done.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(16, 197);
			this.label2.Name = "label2";
			this.label2.Size = new Size(51, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Progress:";
			// 
			// progress
			// 
			this.progress.Location = new Point(73, 196);
			this.progress.Name = "progress";
			this.progress.Size = new Size(207, 23);
			this.progress.TabIndex = 5;
			// 
			// textBox1
			// 
			this.textBox1.BorderStyle = BorderStyle.None;
			this.textBox1.Location = new Point(197, 69);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new Size(83, 103);
			this.textBox1.TabIndex = 6;
			this.textBox1.Text = "Select map from list first, then click 'Download' button";
			// 
			// DloadForm
			// 
			this.AcceptButton = this.done;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.done;
			this.ClientSize = new Size(292, 254);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.progress);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.done);
			this.Controls.Add(this.dload);
			this.Controls.Add(this.maps);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DloadForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Find Map Modules";
			this.Load += new EventHandler(this.DloadForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void dload_Click(object sender, EventArgs e)
		{
			string module = (string)maps.SelectedItem;
			if (module == null)
				return;

			prev_cursor = Cursor;
			Cursor = Cursors.WaitCursor;

			((Button)sender).Enabled = false;
			// Puts back the extension that the scan stripped from the listed name.
			module = module + ".dat";
			WebClient client = new WebClient();

			try
			{
				// The single trailing separator stops the prefix check from matching a sibling
				// folder, so "C:\maps" cannot accept "C:\maps2\x.dat". A name like "..\x.dat"
				// resolves outside baseDir, throws, and the catch block reports it.
				string baseDir = Path.GetFullPath(".").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
					+ Path.DirectorySeparatorChar;
				string target = Path.GetFullPath(Path.Combine(baseDir, module));
				if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
					throw new ArgumentException("Invalid map module name: " + module);

				progress.Minimum = 0;
				progress.Maximum = 100;
				client.DownloadProgressChanged += 
					new DownloadProgressChangedEventHandler (client_DownloadProgressChanged);
				client.DownloadFileCompleted += 
					new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);
				// Passing target as the user state lets the completion handler find and delete the
				// file if the download fails.
				client.DownloadFileAsync (new Uri (@"http://maps.example/GeoQuiz/" + module), target, target);
			}
			catch (Exception ex)
			{
				Cursor = prev_cursor;
				MessageBox.Show ("Error downloading map file:" + ex.Message, "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Hand);
				((Button)sender).Enabled = true;
			}
		}

		private void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			Cursor = prev_cursor;
			dload.Enabled = true;
			if (e.Error != null)
			{
				// The failed download leaves an empty or partial module behind
				File.Delete((string)e.UserState);
				MessageBox.Show ("Error downloading map file:" + e.Error.Message, "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			changed = true;
		}

		private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// ProgressPercentage runs from 0 to 100, matching the range set before the download
			// started.
			progress.Value = e.ProgressPercentage;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void DloadForm_Load(object sender, EventArgs e)
		{
			prev_cursor = Cursor;
			Cursor = Cursors.WaitCursor;
			scanWorker.DoWork +=new DoWorkEventHandler(scanWorker_DoWork);
			scanWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(scanWorker_RunWorkerCompleted);
			scanWorker.RunWorkerAsync ();
		}

		private void scanWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			WebClient client = new WebClient();
			e.Result = client.DownloadString(@"http://maps.example/GeoQuiz/.");
		}

		private void scanWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			Cursor = prev_cursor;
			if (e.Error != null)
			{
				// Clearing the list also removes the "Scanning" placeholder, so that text cannot
				// be chosen for download.
				maps.Items.Clear();
				MessageBox.Show ("Error scanning map list:" + e.Error.Message, "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			string res = (string)e.Result;
			int i=0;
			maps.Items.Clear();
			// Skipping 6 characters passes "HREF=" and its opening quote. For example,
			// HREF="world.dat" yields "world.dat", which is listed as "world" once the last four
			// characters are cut.
			while ((i = res.IndexOf ("HREF=", i)) >= 0)
			{
				i += 6;
				int end = res.IndexOf ('"', i);
				string f = res.Substring (i, end-i);
				if (f.Contains(".dat")) { 
					maps.Items.Add (f.Substring (0, f.Length - 4));
				}
				i = end+1;
			};					
		}
	}
}
