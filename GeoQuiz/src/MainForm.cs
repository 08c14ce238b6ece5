/*
 * Main window of the map quiz. The drop-down lists the .dat map modules in the current folder, and
 * choosing one loads it into the map control. Find Maps opens the download dialog and lists the
 * modules again when the dialog reports a change. Moving over the map writes the coordinates, and
 * the name of any object under the pointer, into the title.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using SelteLin.MPR;

namespace GeoQuiz
{
	public class MainForm : Form
	{
		private Panel top;
		private ComboBox modules;
		private Button find;
		private MPRControl map;

		public MainForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.top = new Panel();
			this.modules = new ComboBox();
			this.find = new Button();
			this.map = new MPRControl();
			this.top.SuspendLayout();
			this.SuspendLayout();
			// 
			// top
			// 
			this.top.Controls.Add(this.find);
			this.top.Controls.Add(this.modules);
			this.top.Dock = DockStyle.Top;
			this.top.Name = "top";
			this.top.Size = new Size(640, 31);
			this.top.TabIndex = 0;
			// 
			// modules
			// 
			this.modules.DropDownStyle = ComboBoxStyle.DropDownList;
			this.modules.Location = new Point(4, 5);
			this.modules.Name = "modules";
			this.modules.Size = new Size(174, 21);
			this.modules.TabIndex = 0;
			this.modules.SelectedIndexChanged += new EventHandler(this.modules_SelectedIndexChanged);
			// 
			// find
			// 
			this.find.Location = new Point(184, 4);
			this.find.Name = "find";
			this.find.Size = new Size(90, 23);
			this.find.TabIndex = 1;
			this.find.Text = "&Find Maps...";
			this.find.UseVisualStyleBackColor = true;
			this.find.Click += new EventHandler(this.find_Click);
			// 
			// map
			// 
			this.map.Dock = DockStyle.Fill;
			this.map.Name = "map";
			this.map.TabIndex = 1;
			this.map.CoordChangeEvent += new CoordChangeEventDelegate(this.map_CoordChangeEvent);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(640, 511);
			this.Controls.Add(this.map);
			this.Controls.Add(this.top);
			this.Name = "MainForm";
			this.Text = "GeoQuiz";
			this.Load += new EventHandler(this.MainForm_Load);
			this.top.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			ListModules();
		}

		/// <summary>
		/// Lists the map modules in the current folder, where DloadForm downloads them, and
		/// shows the first.
		/// </summary>
		private void ListModules()
		{
			// Sorting puts the list, and so the module shown first, in file-name order.
			string[] files = Directory.GetFiles(".", "*.dat");
			Array.Sort(files);
			modules.Items.Clear();
			foreach (string f in files)
				modules.Items.Add(Path.GetFileNameWithoutExtension(f));
			if (modules.Items.Count > 0)
				modules.SelectedIndex = 0;
		}

		private void modules_SelectedIndexChanged(object sender, EventArgs e)
		{
			string module = (string)modules.SelectedItem;
			if (module == null)
				return;

			MPRDataSet data_set = new MPRDataSet();
			try
			{
				using (BinaryReader reader = new BinaryReader(File.OpenRead(module + ".dat")))
					data_set.Load(reader);
			}
			catch (Exception ex)
			{
				MessageBox.Show ("Error loading map module:" + ex.Message, "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Hand);
				// After a failed load the map keeps its previous data set.
				return;
			}
			map.dataSet = data_set;
			map.InitView();
			map.Invalidate();
			map.Focus();
		}

		private void find_Click(object sender, EventArgs e)
		{
			using (DloadForm dlg = new DloadForm())
			{
				dlg.ShowDialog(this);
				if (dlg.changed)
					ListModules();
			}
		}

		private void map_CoordChangeEvent(object sender, GeoPoint pt)
		{
			string name = null;
			if (map.dataSet != null)
			{
				// The 3-pixel radius is turned into world units, so the hit tolerance is the same
				// on screen at any zoom.
				MapObject obj = map.dataSet.HitTest(pt, map.viewPort.ScrDistToWorld(3));
				if (obj != null)
					name = obj.name;
			}
			// Coordinates are millionths of a degree, so x 6000000 prints as 6.0000. The name is
			// left empty when nothing is hit.
			Text = String.Format("GeoQuiz - {0:F4}, {1:F4} {2}", pt.x / 1000000.0, pt.y / 1000000.0, name);
		}
	}
}
