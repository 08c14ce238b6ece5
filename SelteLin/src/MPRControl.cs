/*
 * A Windows Forms map view that draws an MPRDataSet through a shared ViewPort holding the offset,
 * zoom factor, screen rectangle and current Graphics. Load and resize keep the ViewPort's
 * rectangle equal to the control's size, and InitView centres and fits the data, so dataSet must
 * be set before InitView is called. Arrow keys pan, '+' and '-' zoom, and each change asks for a
 * repaint. Painting renders the dataset, raises ExtraDrawEvent and draws edge marks, while mouse
 * moves report world coordinates through CoordChangeEvent. GeoPoint is the integer point type they
 * share.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.IO;

namespace SelteLin
{
	namespace MPR
	{
		public delegate void CoordChangeEventDelegate(object sender, GeoPoint pt);
		public delegate void ExtraDrawEventDelegate(object sender);

		public class MPRControl : System.Windows.Forms.UserControl
		{
			/// <summary> 
			/// Required designer variable.
			/// </summary>
			private System.ComponentModel.IContainer components;
			
			public MPRDataSet dataSet = null;
			public ViewPort   viewPort;

			CoordChangeEventDelegate coord_change_event_deleg = null;
			/// <summary>
			/// Adding and removing handlers is synchronized, so subscribers on different threads
			/// don't lose each other's changes to the delegate.
			/// </summary>
			public event CoordChangeEventDelegate CoordChangeEvent {
				[MethodImpl(MethodImplOptions.Synchronized)]
				add { coord_change_event_deleg += value; }
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove { coord_change_event_deleg -= value; }
			}		

			ExtraDrawEventDelegate extra_draw_event_deleg = null;
			/// <summary>
			/// Raised during OnPaint after the dataset is drawn, while viewPort.hdc still holds
			/// that paint's Graphics.
			/// </summary>
			public event ExtraDrawEventDelegate ExtraDrawEvent {
				[MethodImpl(MethodImplOptions.Synchronized)]
				add { extra_draw_event_deleg += value; }
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove { extra_draw_event_deleg -= value; }
			}		
		
			public MPRControl()
			{
				System.Resources.ResourceManager rm =
                new System.Resources.ResourceManager("SelteLin.MPR.MPRControl", typeof(MPRControl).Assembly);

				viewPort = new ViewPort();

				// Five bitmaps are read from the control's resources under the names P00 to P04.
				viewPort.pop_bmps = new Bitmap[5];

				viewPort.pop_bmps[0] = ((System.Drawing.Bitmap)(rm.GetObject("P00")));
				viewPort.pop_bmps[1] = ((System.Drawing.Bitmap)(rm.GetObject("P01")));
				viewPort.pop_bmps[2] = ((System.Drawing.Bitmap)(rm.GetObject("P02")));
				viewPort.pop_bmps[3] = ((System.Drawing.Bitmap)(rm.GetObject("P03")));
				viewPort.pop_bmps[4] = ((System.Drawing.Bitmap)(rm.GetObject("P04")));

				// The key handler is attached here, not by the designer, and only receives arrow
				// keys because IsInputKey claims them.
				KeyDown += new KeyEventHandler(MPRControl_KeyDown);

				// This call is required by the Windows.Forms Designer.
				InitializeComponent();
			}

			/// <summary> 
			/// Clean up any resources being used.
			/// </summary>
			protected override void Dispose( bool disposing )
			{
				if( disposing )
				{
					if(components != null)
						components.Dispose();
				}
				base.Dispose( disposing );
			}

			#region Component Designer generated code
			/// <summary> 
			/// Required method for Designer support - do not modify 
			/// the contents of this method with the code editor.
			/// </summary>
			private void InitializeComponent()
			{
				this.SuspendLayout();
				// 
				// MPRControl
				// 
				this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
				this.AutoScaleMode =System.Windows.Forms.AutoScaleMode.Font;
				this.AutoSize = true;
				this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
				this.BackColor = System.Drawing.SystemColors.Window;
				this.MinimumSize = new System.Drawing.Size(50, 50);
				this.Name = "MPRControl";
				this.Size = new System.Drawing.Size(50, 50);
				this.Load += new System.EventHandler(this.MPRControl_Load);
				this.ResumeLayout(false);

			}
			#endregion

			private void MPRControl_Load(object sender, System.EventArgs e)
			{
				this.Dock = DockStyle.Fill;

				viewPort.map_rect.X = 0;
				viewPort.map_rect.Y = 0;
				viewPort.map_rect.Width  = this.Width;
				viewPort.map_rect.Height = this.Height;
			}

			/// <summary>
			/// Throws if dataSet is null. Starting at zoom 1, the loop halves zoom_factor until the
			/// data's X extent fits map_rect.Width or the zoom falls to 0.000001 or below. It only
			/// ever zooms out, never above 1. For example, if the extent maps to 3000 px at zoom 1
			/// in an 800 px view, then 1, 0.5 and 0.25 are tried, and it stops at 0.25 if that
			/// gives 750 px.
			/// </summary>
			public void InitView() 
			{
				GeoPoint mid_pt = dataSet.CalcMidPoint();

				viewPort.xoffset = mid_pt.x;
				viewPort.yoffset = mid_pt.y;

				int extentX = dataSet.GetExtentX();

				for (viewPort.zoom_factor = 1.0f;
					 viewPort.zoom_factor > 0.000001f &&
					 viewPort.WorldDistToScr(extentX) > viewPort.map_rect.Width;
					 viewPort.zoom_factor /= 2);
			}

			/// <summary>
			/// Each step divides or multiplies by 1.5, so one ZoomOut undoes one ZoomIn up to float
			/// rounding.
			/// </summary>
			public void ZoomOut() 
			{
				viewPort.zoom_factor /= 1.5f;
				Invalidate();
			}

			public void ZoomIn() 
			{
				viewPort.zoom_factor *= 1.5f;
				Invalidate();
			}

			public void PanLeft()
			{
				// A pan moves a quarter of the view in world units. With a width of 800 and a zoom
				// of 2, 800/4 is 200 and 200/2 gives 100 units. The width is divided as an int
				// before the float division.
				viewPort.xoffset -= (int)((viewPort.map_rect.Width/4) / viewPort.zoom_factor);
				Invalidate();
			}

			public void PanRight()
			{
				viewPort.xoffset += (int)((viewPort.map_rect.Width/4) / viewPort.zoom_factor);
				Invalidate();
			}

			public void PanUp()
			{
				// World y grows north, so Up raises yoffset and Down lowers it.
				viewPort.yoffset += (int)((viewPort.map_rect.Height/4) / viewPort.zoom_factor);
				Invalidate();
			}

			public void PanDown()
			{
				viewPort.yoffset -= (int)((viewPort.map_rect.Height/4) / viewPort.zoom_factor);
				Invalidate();
			}

			protected override void OnKeyPress(KeyPressEventArgs e)
			{
				switch (e.KeyChar) 
				{
					case '-':
					ZoomOut();
					e.Handled = true;
					break;

					case '+':
					ZoomIn();
					e.Handled = true;
					break;

					default:
					break;
				}
			
				// Unhandled keys still reach the base class and any KeyPress subscribers.
				if (e.Handled)
					return;

				base.OnKeyPress(e);
			}

			protected override bool IsInputKey(Keys keyData)
			{
				// The arrow keys pan the map, so they must reach MPRControl_KeyDown.
				return keyData == Keys.Left || keyData == Keys.Right || keyData == Keys.Up ||
					keyData == Keys.Down || base.IsInputKey(keyData);
			}

			protected void MPRControl_KeyDown(object sender,KeyEventArgs e)
			{
				switch (e.KeyCode) 
				{
					case Keys.Left:
						PanLeft();
						e.Handled = true;
						break;

					case Keys.Right:
						PanRight();
						e.Handled = true;
						break;

					case Keys.Up:
						PanUp();
						e.Handled = true;
						break;

					case Keys.Down:
						PanDown();
						e.Handled = true;
						break;

					default:
						break;
				}
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{			
				base.OnMouseMove(e);

				// The screen-to-world conversion only runs when someone is subscribed.
				if (coord_change_event_deleg != null) 
				{
					GeoPoint mouse_to_world = viewPort.ScrToWorld(new Point(e.X,e.Y));
					coord_change_event_deleg(this,mouse_to_world);
				}
			}

			protected override void OnResize(System.EventArgs e)
			{
				base.OnResize(e);

				viewPort.map_rect.X = 0;
				viewPort.map_rect.Y = 0;
				viewPort.map_rect.Width  = this.Width;
				viewPort.map_rect.Height = this.Height;
			
				Invalidate();
			}

			/// <summary>
			/// The four edge marks are drawn even when no dataset is set. Each is 20 px long and 3
			/// px in from an edge, centred on that edge.
			/// </summary>
			protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
			{
				base.OnPaint(e);
			
				if (dataSet != null) 
				{
					viewPort.hdc = e.Graphics;

					dataSet.Render(viewPort);
			
					if (extra_draw_event_deleg != null)
						extra_draw_event_deleg(this);
				}
			
				int mid_height = this.Size.Height/2;
				int mid_width  = this.Size.Width/2;

				e.Graphics.DrawLine(Pens.Black,new Point(3,mid_height - 10),new Point(3,mid_height + 10));
				e.Graphics.DrawLine(Pens.Black,new Point(this.Size.Width - 3,mid_height - 10),new Point(this.Size.Width - 3,mid_height + 10));
				e.Graphics.DrawLine(Pens.Black,new Point(mid_width - 10,3),new Point(mid_width + 10,3));
				e.Graphics.DrawLine(Pens.Black,new Point(mid_width - 10,this.Size.Height - 3),new Point(mid_width + 10,this.Size.Height - 3));
			}
		}

		public struct GeoPoint 
		{ 
			public int x; 
			public int y; 

			public GeoPoint(int _x,int _y)
			{
				x = _x;
				y = _y;
			}

			/// <summary>
			/// Reads two 32-bit integers, x then y, in BinaryReader's little-endian format.
			/// </summary>
			public void Load(BinaryReader reader) 
			{
				x = reader.ReadInt32();
				y = reader.ReadInt32();
			}
		
			/// <summary>
			/// Approximates the Euclidean distance as dx + dy minus half the smaller one. For
			/// points 3 and 4 apart this gives 7 - 1 = 6, against a true 5. It overestimates but
			/// never needs a square root.
			/// </summary>
			public int FastHypot(GeoPoint other) 
			{
				int xoffset = other.x;
				int yoffset = other.y;

				if ((xoffset -= x) < 0) 
					xoffset = -xoffset;

				if ((yoffset -= y) < 0)
					yoffset = -yoffset;

				return (xoffset + yoffset) - ((xoffset > yoffset ? yoffset : xoffset) >> 1);
			}

			public GeoPoint Clone() 
			{
				return(new GeoPoint(x,y));
			}

			/// <summary>
			/// The default struct, at (0,0).
			/// </summary>
			public static GeoPoint Empty = new GeoPoint();
		}
	}
}
