/*
 * Tests the map library against islands.dat: loading and its checks, drawing by layer and draw
 * class, fitting the view, keyboard zoom and pan, mouse coordinates, extra drawing and hit
 * testing. Drawing is checked by reading pixel colours from a snapshot at world positions given in
 * degrees.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SelteLin.MPR;
using Xunit;

namespace Tests
{
	public class MapTests
	{
		/// <summary>
		/// Window message numbers handed to Ui.Send.
		/// </summary>
		const int WM_KEYDOWN = 0x100, WM_CHAR = 0x102, WM_MOUSEMOVE = 0x200;

		static MPRDataSet Load(byte[] bytes)
		{
			MPRDataSet data_set = new MPRDataSet();
			data_set.Load(new BinaryReader(new MemoryStream(bytes)));
			return data_set;
		}

		static byte[] Islands()
		{
			return File.ReadAllBytes(Ui.Stubs + "maps/islands.dat");
		}

		internal static GeoPoint Deg(double x, double y)
		{
			// World coordinates are millionths of a degree, rounded, so Deg(10.6, 57.2) is
			// (10600000, 57200000).
			return new GeoPoint((int)Math.Round(x * 1000000), (int)Math.Round(y * 1000000));
		}

		/// <summary>Shows islands.dat in a 640x480 map beside a button, as GeoQuiz's window does.</summary>
		static MPRControl Show(Form form)
		{
			MPRControl map = new MPRControl();
			form.Controls.Add(new Button());
			form.Controls.Add(map);
			form.ClientSize = new Size(640, 480);
			form.Show();
			map.dataSet = Load(Islands());
			// InitView runs after dataSet is set, because it fits the view to that data.
			map.InitView();
			map.Focus();
			return map;
		}

		static int ColorAt(MPRControl map, double x, double y)
		{
			using (Bitmap bmp = Ui.Snap(map))
			{
				Point p = map.viewPort.WorldToScr(Deg(x, y));
				// The world point is mapped to its screen pixel in the snapshot and compared as
				// ARGB.
				return bmp.GetPixel(p.X, p.Y).ToArgb();
			}
		}

		[Fact]
		public void LoadReadsTheWholeDataSet()
		{
			MPRDataSet data_set = Load(Islands());

			// x from the two islands, y from the hidden named area that spans the map
			Assert.Equal(3700000, data_set.GetExtentX());
			// 3700000 is 3.7 degrees. The midpoint is the centre of the union of all object
			// bounds.
			Assert.Equal(Deg(12.05, 56.5), data_set.CalcMidPoint());
		}

		[Fact]
		public void LoadRefusesAnotherVersionAndABadPointCount()
		{
			byte[] bytes = Islands();
			bytes[0] = 5;
			Assert.Throws<InvalidDataException>(() => Load(bytes));

			bytes = Islands();
			// The 12-byte header, two 74-byte draw classes and one 16-byte layer bring the offset
			// to layer 1's entry, and oLayerIndex sits 4 bytes into it: 12 + 148 + 16 + 4 = 180.
			int index = BitConverter.ToInt32(bytes, 12 + 2 * 74 + 16 + 4);	// layer 1's oLayerIndex
			// The first index entry is the offset of layer 1's first object record.
			int record = BitConverter.ToInt32(bytes, index);
			// Writing int.MaxValue at byte 42 of that record must make Load throw.
			BitConverter.GetBytes(int.MaxValue).CopyTo(bytes, record + 42);
			Assert.Throws<InvalidDataException>(() => Load(bytes));
		}

		[Fact]
		public void ShowDrawsEachLayerAndHidesTheHiddenOnes()
		{
			using (Form form = new Form())
			{
				MPRControl map = Show(form);
				int sea = Color.FromArgb(70, 130, 180).ToArgb(), land = Color.FromArgb(150, 190, 110).ToArgb();

				Assert.Equal(sea, ColorAt(map, 12.1, 56.5));	// background class; The Sound, theme 6, undrawn
				Assert.Equal(sea, ColorAt(map, 11.2, 56.5));	// the concave island's bay
				Assert.Equal(land, ColorAt(map, 10.6, 56.5));
				Assert.Equal(Color.Orange.ToArgb(), ColorAt(map, 10.4, 56.5));
				Assert.Equal(Color.FromArgb(200, 0, 0).ToArgb(), ColorAt(map, 10.6, 57.2));	// town icon
				Assert.Equal(Color.Yellow.ToArgb(), ColorAt(map, 11.5, 57.0));	// category point

				// One step out passes the towns' min_zoom; the islands stay
				Ui.Send(map, WM_CHAR, '-');
				Assert.Equal(land, ColorAt(map, 10.6, 57.2));
			}
		}

		[Fact]
		public void ShowLeavesOutWhatADrawClassHasNoColourFor()
		{
			byte[] bytes = Islands();
			// Draw classes follow the 12-byte header at 74 bytes each, so 12 + 44 and 12 + 74 + 44
			// are the same byte in the first two classes.
			bytes[12 + 44] = 255;		// Sea, the background's class: no fill
			bytes[12 + 74 + 44] = 255;	// Land, the islands' class: no fill
			// 208 is 12 + 2 × 74 + 3 × 16, the start of the fourth layer's entry. Id 1 is the
			// first draw class.
			bytes[208 + 12] = 1;		// the roads take Sea, which has no outline
			using (Form form = new Form())
			{
				MPRControl map = Show(form);
				// The geometry is unchanged, so the view still fits, and the snapshot redraws with
				// the new set.
				map.dataSet = Load(bytes);
				int back = map.BackColor.ToArgb();

				Assert.Equal(back, ColorAt(map, 10.6, 56.5));	// inside the island, drawn by its outline alone
				Assert.Equal(back, ColorAt(map, 10.4, 56.5));	// the road undrawn
				Assert.Equal(Color.FromArgb(200, 0, 0).ToArgb(), ColorAt(map, 10.6, 57.2));	// the town above them
			}
		}

		[Fact]
		public void InitViewFitsTheDataWidth()
		{
			using (Form form = new Form())
			{
				MPRControl map = Show(form);

				Assert.Equal(Deg(12.05, 56.5).x, map.viewPort.xoffset);
				Assert.Equal(Deg(12.05, 56.5).y, map.viewPort.yoffset);
				// The 3.7-degree width fits inside the 640-pixel map but spans more than half of
				// it.
				Assert.InRange(map.viewPort.WorldDistToScr(3700000), 321, 640);
			}
		}

		[Fact]
		public void PlusAndMinusZoom()
		{
			using (Form form = new Form())
			{
				MPRControl map = Show(form);
				float zoom = map.viewPort.zoom_factor;

				Ui.Send(map, WM_CHAR, '+');
				// '+' multiplies the zoom by 1.5. '-' undoes it, matching to 6 decimal places
				// because of float rounding.
				Assert.Equal(zoom * 1.5f, map.viewPort.zoom_factor);
				Ui.Send(map, WM_CHAR, '-');
				Assert.Equal(zoom, map.viewPort.zoom_factor, 6);
			}
		}

		[Fact]
		public void ArrowKeysPan()
		{
			using (Form form = new Form())
			{
				MPRControl map = Show(form);
				int x = map.viewPort.xoffset, y = map.viewPort.yoffset;
				// A pan step is a quarter of the 640 by 480 map, turned into world units.
				int step_x = (int)(160 / map.viewPort.zoom_factor), step_y = (int)(120 / map.viewPort.zoom_factor);

				Ui.Send(map, WM_KEYDOWN, (int)Keys.Left);
				Assert.Equal(x - step_x, map.viewPort.xoffset);
				Ui.Send(map, WM_KEYDOWN, (int)Keys.Up);
				Assert.Equal(y + step_y, map.viewPort.yoffset);
				Ui.Send(map, WM_KEYDOWN, (int)Keys.Right);
				Ui.Send(map, WM_KEYDOWN, (int)Keys.Down);
				// Right and Down undo the two earlier steps.
				Assert.Equal(x, map.viewPort.xoffset);
				Assert.Equal(y, map.viewPort.yoffset);
				Assert.True(map.Focused);
			}
		}

		[Fact]
		public void MouseMoveReportsTheWorldPosition()
		{
			using (Form form = new Form())
			{
				MPRControl map = Show(form);
				GeoPoint seen = GeoPoint.Empty, town = Deg(10.6, 57.2);
				map.CoordChangeEvent += (sender, pt) => seen = pt;

				Point p = map.viewPort.WorldToScr(town);
				Ui.Send(map, WM_MOUSEMOVE, 0, (p.Y << 16) | p.X);
				// One screen pixel of world distance allows for WorldToScr rounding to whole
				// pixels.
				Assert.InRange(seen.x - town.x, -map.viewPort.ScrDistToWorld(1), map.viewPort.ScrDistToWorld(1));
				Assert.InRange(seen.y - town.y, -map.viewPort.ScrDistToWorld(1), map.viewPort.ScrDistToWorld(1));
			}
		}

		[Fact]
		public void ExtraDrawIsOnTopOfTheMap()
		{
			using (Form form = new Form())
			{
				MPRControl map = Show(form);
				map.ExtraDrawEvent += sender =>
				{
					Point p = map.viewPort.WorldToScr(Deg(10.6, 57.2));
					map.viewPort.hdc.FillRectangle(Brushes.Magenta, p.X - 10, p.Y - 10, 20, 20);
				};
				// The handler's square covers the town icon, so it is drawn after the layers.
				Assert.Equal(Color.Magenta.ToArgb(), ColorAt(map, 10.6, 57.2));
			}
		}

		[Fact]
		public void HitTestFindsTheTopObjectAtAPoint()
		{
			MPRDataSet data_set = Load(Islands());
			Func<double, double, string> at = (x, y) =>
			{
				// The radius 20000 is 0.02 degrees.
				MapObject obj = data_set.HitTest(Deg(x, y), 20000);
				return obj == null ? null : obj.name;
			};

			Assert.Equal("Nordby", at(10.619, 57.2));	// a point within the radius
			// 10.62 is exactly 20000 from the town at 10.6, so a point at the radius is not hit
			// and the island below is found.
			Assert.Equal("Westholm", at(10.62, 57.2));	// at the radius: the island under it
			Assert.Equal("Coast Road", at(10.41, 56.5));
			Assert.Equal("Westholm", at(10.43, 56.5));
			Assert.Equal("Horseshoe Bay", at(11.2, 56.5));	// the concave island's bay: a hidden named area
			Assert.Equal("West Harbour", at(11.5, 57.0));	// the last layer first
			// No object lies here, so the result is null.
			Assert.Null(at(10.0, 58.5));
		}
	}
}
