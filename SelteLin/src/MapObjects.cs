/*
 * Loads map layers, draw styles and map objects from a binary stream and draws them onto a
 * Graphics surface through a viewport that converts between integer world coordinates and screen
 * pixels. Each Layer reads a fixed header that picks its DrawClass by a 1-based index, and can
 * then read a minimum-zoom value and an object count by seeking to stored offsets. Layer.Render
 * either floods the map rectangle or, when the zoom check passes, asks each object to render with
 * the layer's DrawClass. Objects fall back to colours keyed on obj_type when that DrawClass is
 * null. Hit and GetBounds work in world units, while Render goes through ViewPort.WorldToScr.
 */
using System.Drawing;
using System.Text;
using System.IO;

namespace SelteLin {
namespace MPR {
/// <summary>
/// Holds the drawing surface and the current pan and zoom. hdc, map_rect, the offsets and
/// zoom_factor must all be set before any object renders.
/// </summary>
public class ViewPort
{
	public const int MAX_ZOOM_SCALE = 900000;

	public Graphics hdc;
	public int xoffset;
	public int yoffset;		// Position of MPR window from SW corner
	public float zoom_factor;
	public Rectangle map_rect;

	public Bitmap[] pop_bmps;

	public ViewPort()
	{
		map_rect = new Rectangle();
	}

	/// <summary>
	/// Scales the offset from the world centre (xoffset, yoffset), flips Y, then moves it to the
	/// centre of map_rect. Example: xoffset 1000, zoom 0.5, pt.x 1200 gives 100, plus half of a
	/// 400-pixel width gives 300 when Left is 0.
	/// </summary>
	public Point WorldToScr(GeoPoint pt)
	{
		Point spt = new Point();

		spt.X = (int)((pt.x-xoffset)*zoom_factor);

		// Screen point y grows down so we have to adjust for that
		spt.Y = -(int)((pt.y-yoffset)*zoom_factor);

		// Adjust for center of window offset
		spt.X += map_rect.Width>>1;
		spt.Y += map_rect.Height>>1;

		// Adjust for non-zero origin of ocean window.
		spt.Y += map_rect.Top;
		spt.X += map_rect.Left;
		return spt;
	}

	/// <summary>
	/// Undoes WorldToScr step by step in reverse order. The integer casts truncate, so a round trip
	/// can land a world unit or so away from the starting point.
	/// </summary>
	public GeoPoint ScrToWorld(Point spt)
	{
		// Adjust for non-zero origin of ocean window.
		GeoPoint gpt = new GeoPoint();

		spt.X -= map_rect.Left;
		spt.Y -= map_rect.Top;

		// Adjust for center of window offset
		spt.X -= map_rect.Width >> 1;
		spt.Y -= map_rect.Height >> 1;

		gpt.x = (int)(spt.X/zoom_factor)+xoffset;

		// Screen point y grows down so we have to adjust for that
		gpt.y = yoffset-(int)(spt.Y/zoom_factor);

		return gpt;
	}

	/// <summary>
	/// Converts a pixel distance into world units, for example to turn a click radius into the
	/// pnt_radius given to Hit.
	/// </summary>
	public int ScrDistToWorld(int d)
	{
		return (int)(d/zoom_factor);
	}

	public int WorldDistToScr(int d)
	{
		return (int)(d*zoom_factor);
	}

	/// <summary>
	/// A null pen draws nothing, which is how a DrawClass with no outline colour suppresses lines.
	/// </summary>
	public void DrawVectors(Point[] pts, Pen hPen)
	{
		if (hPen != null)
			hdc.DrawLines(hPen,pts);
	}

	/// <summary>
	/// Fills first and then outlines, so the outline stays visible over the fill. Either step is
	/// skipped when its brush or pen is null.
	/// </summary>
	public void DrawPoly(Point[] pts, Brush hBrush, Pen hPen)
	{
		if (hBrush != null)
			hdc.FillPolygon(hBrush,pts);
		if (hPen != null)
			hdc.DrawPolygon(hPen,pts);
	}

}

class MyStrFunc
{
	/// <summary>
	/// Returns the index of the first zero byte, or the array length if there is none, so
	/// fixed-width name fields are cut at their terminator.
	/// </summary>
	public static int StrLen(byte[] str)
	{
		int i;
		for (i = 0; i < str.Length; i++)
		{
			if (str[i] == 0)
				break;
		}
		return i;
	}
}
class RGBColorType
{
	/// <summary>
	/// Reads four bytes in alpha, red, green, blue order. An alpha byte of 255 yields Color.Empty,
	/// which callers treat as "no colour". Any other value yields an opaque colour built from r, g
	/// and b.
	/// </summary>
	public static Color Load(BinaryReader reader)
	{
		byte bAlpha = reader.ReadByte();
		byte r = reader.ReadByte();
		byte g = reader.ReadByte();
		byte b = reader.ReadByte();

		if (bAlpha != 255)
			return Color.FromArgb(r,g,b);
		return Color.Empty;
	}
}

public class DrawClass
{
	public SolidBrush hFillBrush;
	public Pen hFillPen;
	public Pen hOutlinePen;
	public Color text_color;

	/// <summary>
	/// Reads one fixed-size style record of 74 bytes: a 40-byte name, three colours, six
	/// single-byte settings and 16 skipped bytes. Only the colours are kept; the fill colour
	/// produces both a brush and a matching pen.
	/// </summary>
	public void Load(BinaryReader reader)
	{
		byte[] name_bytes;

		name_bytes = reader.ReadBytes(40);
		Color clr;

		clr = RGBColorType.Load(reader);
		if (clr != Color.Empty)
			hOutlinePen = new Pen(clr);
		else
			hOutlinePen = null;
		
		clr = RGBColorType.Load(reader);
		if (clr != Color.Empty)
		{
			hFillBrush = new SolidBrush(clr);
			hFillPen = new Pen(clr);
		}
		else
		{
			hFillBrush = null;
			hFillPen = null;
		}
		text_color = RGBColorType.Load(reader);

		byte f_is_line, line_style, f_is_text, font_size_type;
		byte font_size, font_style;

		f_is_line = reader.ReadByte();
		line_style = reader.ReadByte();
		f_is_text = reader.ReadByte();
		font_size_type = reader.ReadByte();
		font_size = reader.ReadByte();
		font_style = reader.ReadByte();
		reader.ReadBytes(16);
	}
}

/// <summary>
/// obj_type selects the fallback colours when no DrawClass is given. MAX_WORLD_DIST serves both as
/// the starting bound and as the "nothing near" distance.
/// </summary>
public abstract class MapObject
{
	public const int MAX_NAME_LEN = 42;
	public byte obj_type;
	public string name;
	public const int MAX_WORLD_DIST = 180000000;

	public abstract void Render(ViewPort view, DrawClass dc);
	public abstract GeoPoint GetMidPoint();
	public abstract Rectangle GetBounds();
	public abstract bool Hit(GeoPoint pt, int pnt_radius);

	public MapObject(byte o_type)
	{
		obj_type = o_type;
		name = null;
	}

	/// <summary>
	/// Uses only the first num_pts entries. Top is the minimum y and Bottom is the maximum, because
	/// world Y is not flipped here. With zero points the rectangle keeps its starting extremes and
	/// gets negative width and height.
	/// </summary>
	public Rectangle CalcBounds(GeoPoint[] pts, int num_pts)
	{
		int x1, y1, x2, y2;
		int i;

		x1 = MAX_WORLD_DIST;
		x2 = -MAX_WORLD_DIST;

		y1 = +90000000;
		y2 = -90000000;
		for (i = 0; i < num_pts; i++)
		{
			GeoPoint pt;
			pt = pts[i];
			if (pt.x < x1) x1 = pt.x;
			if (pt.y < y1) y1 = pt.y;
			if (pt.x > x2) x2 = pt.x;
			if (pt.y > y2) y2 = pt.y;
		}

		return new Rectangle(x1, y1, x2 - x1, y2 - y1);
	}
}

class LineMapObject : MapObject
{
	public int num_pts;			
	public GeoPoint[] shape_pts;

	public LineMapObject(byte o_type)
		:base(o_type)
	{
		num_pts = 0; shape_pts = null;
	}

	/// <summary>
	/// cbSize is not read. The point count is checked against the bytes left in the stream before
	/// the array is allocated, so a corrupt count throws instead of allocating a huge array.
	/// </summary>
	public void Load(BinaryReader reader, uint cbSize)
	{
		byte[] name_bytes;

		name_bytes = reader.ReadBytes(MAX_NAME_LEN);
		name = System.Text.Encoding.UTF8.GetString(name_bytes,0,MyStrFunc.StrLen(name_bytes));
		num_pts = reader.ReadInt32();
		if (num_pts < 0 || num_pts > reader.BaseStream.Length - reader.BaseStream.Position)
			throw new InvalidDataException("Invalid point count in map object.");

		shape_pts = new GeoPoint[num_pts];
		for (int i = 0; i < num_pts; i++)
		{
			shape_pts[i] = new GeoPoint();
			shape_pts[i].Load(reader);
		}
	}

	public override GeoPoint GetMidPoint()
	{
		Rectangle r;

		r = CalcBounds(shape_pts,num_pts);
		// Averages the bounding extremes with a shift. For x from 10 to 30 this gives 20.
		return new GeoPoint((r.Left+r.Right)>>1,(r.Top+r.Bottom)>>1);
	}

	public override Rectangle GetBounds()
	{
		return CalcBounds(shape_pts,num_pts);
	}

	/// <summary>
	/// Approximates the distance from pt to the segment without a projection. If pt is farther from
	/// either end than the segment is long, it returns the nearer endpoint distance. Otherwise it
	/// returns a+b-c, so distances of 5, 5 and 10 give 0, meaning pt lies on the segment.
	/// </summary>
	static int DistFromLine(GeoPoint pt, GeoPoint pt1, GeoPoint pt2)
	{
		int d;
		int a, b, c;
		a = pt.FastHypot(pt1);
		b = pt.FastHypot(pt2);
		c = pt1.FastHypot(pt2);

		if (a > c || b > c)
		{
			if (a < b)
				d = a;
			else
				d = b;
		}
		else
			d = a + b - c;
		return d;
	}

	/// <summary>
	/// Takes the smallest approximate distance over every consecutive pair of points. Reading
	/// shape_pts[0] requires at least one point. With a single point no segment is checked and
	/// min_dist stays MAX_WORLD_DIST.
	/// </summary>
	public override bool Hit(GeoPoint pt, int pnt_radius)
	{
		int i;

		GeoPoint prev_pt, cur_pt;
		i = 0;
		int dist;
		int min_dist;

		// Assume we aren't hit
		min_dist = MAX_WORLD_DIST;

		prev_pt = shape_pts[i++];

		while (i < num_pts)
		{
			cur_pt = shape_pts[i++];

			if ((dist = DistFromLine(pt,prev_pt,cur_pt)) < min_dist)
				min_dist = dist;

			prev_pt = cur_pt;
		}

		if (min_dist < pnt_radius)
			return true;

		return false;
	}

	public override void Render(ViewPort view, DrawClass dc)
	{
		int i;
		Pen hPen;

		if (dc != null)
		{
			hPen = dc.hOutlinePen;
		}
		else
		{
			if (obj_type == 6)
				hPen = Pens.Blue;
			else if (obj_type == 0)
				hPen = Pens.Blue;
			else if (obj_type == 1 || obj_type == 2)
				hPen = Pens.Orange;
			else if (obj_type == 3)
				hPen = Pens.Black;
			else
				hPen = Pens.Gray;
		}

		// At least two points are needed for DrawLines, so shorter lines are silently skipped.
		if (num_pts >= 2)
		{
			Point[] pt = new Point[num_pts];
			for (i = 0; i < num_pts; i++)
				pt[i] = view.WorldToScr(shape_pts[i]);
			view.DrawVectors(pt,hPen);
		}
	}
}

class PolyMapObject : MapObject
{
	public int num_pts;
	public GeoPoint[] shape_pts;

	public PolyMapObject(byte o_type)
		:base(o_type)
	{
		num_pts = 0; shape_pts = null;
	}

	public void Load(BinaryReader reader, uint cbSize)
	{
		byte[] name_bytes;

		name_bytes = reader.ReadBytes(MAX_NAME_LEN);
		name = System.Text.Encoding.UTF8.GetString(name_bytes,0,MyStrFunc.StrLen(name_bytes));
		num_pts = reader.ReadInt32();
		if (num_pts < 0 || num_pts > reader.BaseStream.Length - reader.BaseStream.Position)
			throw new InvalidDataException("Invalid point count in map object.");

		shape_pts = new GeoPoint[num_pts];
		for (int i = 0; i < num_pts; i++)
		{
			shape_pts[i] = new GeoPoint();
			shape_pts[i].Load(reader);
		}

	}

	public override GeoPoint GetMidPoint()
	{
		Rectangle r;

		r = CalcBounds(shape_pts,num_pts);
		return new GeoPoint((r.Left+r.Right)>>1,(r.Top+r.Bottom)>>1);
	}

	public override Rectangle GetBounds()
	{
		return CalcBounds(shape_pts,num_pts);
	}

	/// <summary>
	/// Numbers v1's position around v2 counter-clockwise with Y up: 0 is upper right, 1 is upper
	/// left, 2 is lower left and 3 is lower right. Points on the dividing lines count toward the
	/// lower or left side.
	/// </summary>
	static int quadrant(GeoPoint v1, GeoPoint v2)
	{
		if (v1.x <= v2.x)
			return (v1.y <= v2.y) ? 2 : 1;
		else
			return (v1.y <= v2.y) ? 3 : 0;
	}
	static int x_intercept(GeoPoint pt1, GeoPoint pt2, int yy)
	{
		int x2;

		/* pt1.y - pt2.y should not be 0 because of previous quadrant crossing adjustment
		 */
		x2 = pt2.x - (int)((long)(pt2.y-yy)*(long)(pt1.x-pt2.x)/(pt1.y-pt2.y));
		return x2;
	}

	/// <summary>
	/// Normalises the quadrant change along one edge to a signed quarter turn. A jump of ±3 is a
	/// wrap between 0 and 3. A jump of ±2 crosses diagonally, so the edge's x at pt.y shows which
	/// side of pt it passed and sets the sign.
	/// </summary>
	static int adjust_delta(int delta, GeoPoint vertex, GeoPoint next_vertex, GeoPoint pt)
	{
		switch(delta)
		{
		case	3: delta = -1; break;
		case	-3: delta = 1; break;
		case	2: 
		case	-2: 	// horizontal edge
			if (x_intercept(vertex,next_vertex,pt.y) > pt.x)
				delta = -delta; 
			break;
		}
		return delta;
	}

	/// <summary>
	/// Winding test: the quarter turns are summed around the closed ring, and ±4 means pt is
	/// enclosed once. For example, quadrants 2, 3, 0, 1 give steps 1, -3→1, 1, 1, totalling 4. At
	/// least one point is required.
	/// </summary>
	public override bool Hit(GeoPoint pt, int pnt_radius)
	{
		int quad; 
		int entry_quad;
		int delta = 0;    
		int edge_delta;
		int next_quad, next;    
		int i;

		i = entry_quad = 0;

		quad = quadrant(shape_pts[i],pt);
		do
		{
		  next = i+1;
		  // entry_quad stays 0, so this wraps the last vertex back to the first and closes the
		  // ring.
		  if (next-entry_quad == num_pts)
			  next = 0;

		  next_quad = quadrant(shape_pts[next],pt); 

		  edge_delta = next_quad-quad;
		  edge_delta = adjust_delta(edge_delta,shape_pts[i],shape_pts[next],pt);
		  delta += edge_delta;
		  quad = next_quad;
		  i = next;

		} while (i != entry_quad);

		if (delta == 4 || delta == -4)
			return true; 
		return false;
	    
	}

	public override void Render(ViewPort view, DrawClass dc)
	{
		int i;
		Brush hBrush;
		Pen hPen;

		// Object types above 4 are never drawn as areas.
		if (obj_type > 4)
			return;

		if (dc != null)
		{
			hBrush = dc.hFillBrush;
			hPen = dc.hOutlinePen;
		}
		else
		{
			if (obj_type == 0)
			{
				hBrush = Brushes.Blue;
				hPen = Pens.Blue;
			}
			else if (obj_type == 2)
			{
				hBrush = Brushes.White;
				hPen = Pens.White;
			}
			else if (obj_type == 4)
			{
				hBrush = Brushes.Brown;
				hPen = Pens.Brown;
			}
			else
			{
				hBrush = Brushes.Green;
				hPen = Pens.Green;
			}
		}

		if (num_pts >= 3)
		{
			// Holds one extra slot so the outline closes back on the first vertex.
			Point[] pt = new Point[num_pts+1];
			for (i = 0; i < num_pts; i++)
				pt[i] = view.WorldToScr(shape_pts[i]);
			pt[num_pts] = pt[0];  // Join to first pt
			view.DrawPoly(pt,hBrush,hPen);
		}
	}
}

/// <summary>
/// Has no loader here. Its bounds and midpoint are empty, it never hits and it draws nothing, so it
/// only takes a slot in a layer.
/// </summary>
class ExportAreaMapObject : MapObject
{
	public GeoPoint rmin;
	public GeoPoint rmax;
	public byte[] data;
	public ExportAreaMapObject(byte o_type)
		:base(o_type)
	{
	}

	public override GeoPoint GetMidPoint()
	{
		return GeoPoint.Empty;
	}

	public override Rectangle GetBounds()
	{
		return Rectangle.Empty;
	}

	public override bool Hit(GeoPoint pt, int pnt_radius)
	{
		return false;

	}

	public override void Render(ViewPort view, DrawClass dc)
	{
	}
}

class PointMapObject : MapObject
{
	public byte icon_id;
	public GeoPoint pos;

	public PointMapObject()
		:base(0)
	{
	}

	/// <summary>
	/// The 41-byte name plus the icon byte fill the same 42 bytes that other objects use for a
	/// name, and the position follows.
	/// </summary>
	public void Load(BinaryReader reader)
	{
		byte[] name_bytes;

		name_bytes = reader.ReadBytes(41);
		name = System.Text.Encoding.UTF8.GetString(name_bytes,0,MyStrFunc.StrLen(name_bytes));
		icon_id = reader.ReadByte();

		pos = new GeoPoint();
		pos.Load(reader);
		
	}

	public override GeoPoint GetMidPoint()
	{
		return pos;
	}

	public override Rectangle GetBounds()
	{
		return new Rectangle(pos.x,pos.y,0,0);
	}

	public override bool Hit(GeoPoint pt, int pnt_radius)
	{
		return (pos.FastHypot(pt) < pnt_radius);

	}

	public override void Render(ViewPort view, DrawClass dc)
	{
		Point spos = view.WorldToScr(pos);

		// Is it inside the window?
		if (spos.X < view.map_rect.Left || spos.X >= view.map_rect.Right ||
			spos.Y < view.map_rect.Top || spos.Y >= view.map_rect.Bottom)
			return;

		// Bit 64 marks an icon. After clearing bits 64 and 32, values 0-4 select a pop_bmps image
		// or a 6-pixel square from the fill brush. For example, 97 becomes 1. Any other value
		// draws nothing.
		if ((icon_id & 64) != 0)
		{
			byte i = (byte)(icon_id & ~64);

			// Sanitize icon
			i &= 223;

			if (i < 5)
			{
				if (dc != null && dc.hFillBrush != null)
				{
					view.hdc.FillRectangle(dc.hFillBrush,spos.X-3,spos.Y-3,6,6);
				}
				else
				{
					// The image is centred on the point using half its width for both axes.
					Bitmap p = view.pop_bmps[i];
					int d = p.Width>>1;
					view.hdc.DrawImage(p,new Point(spos.X-d,spos.Y-d));
				}
				return;
			}
		}
		else
		{
			// Otherwise just draw a point
			Rectangle r = new Rectangle(spos.X-1,spos.Y-1,3,3);
			view.hdc.FillRectangle(dc != null && dc.hFillBrush != null ? dc.hFillBrush : Brushes.Yellow,r); 
			view.hdc.DrawRectangle(Pens.Gray,r); 
		}
	}

}

// Old style catpnt.. for version 4
class CatPointMapObject : MapObject
{
	public byte category;
	public byte sub_type;
	public byte rating;
	public byte flags;
	public int features;
	public GeoPoint pos;
	public string notes;

	private const int MAX_NOTES_LEN = 1024;

	public CatPointMapObject()
		:base(2)
	{
	}

	public void Load(BinaryReader reader)
	{
		byte[] name_bytes;

		name_bytes = reader.ReadBytes(MAX_NAME_LEN);
		name = System.Text.Encoding.UTF8.GetString(name_bytes,0,MyStrFunc.StrLen(name_bytes));
		category = reader.ReadByte();
		sub_type = reader.ReadByte();
		rating = reader.ReadByte();
		flags = reader.ReadByte();

		pos = new GeoPoint();
		pos.Load(reader);

		// The features field is present in the stream only when flag bit 8 is set, so skipping
		// this read would misalign every later field.
		if ((flags & 8) != 0)
			features = reader.ReadUInt16();
		else
			features = 0;

		// max notes
		int i = 0;
		byte[] rdBytes = new byte[MAX_NOTES_LEN];
		byte ch;
		// Reads up to the zero terminator so the stream ends up past the notes, but keeps at most
		// MAX_NOTES_LEN bytes.
		while ((ch = reader.ReadByte()) != 0)
		{
			// Keep reading to the terminator, but store no more than the maximum
			if (i < MAX_NOTES_LEN)
				rdBytes[i++] = ch;
		}

		notes = System.Text.Encoding.UTF8.GetString(rdBytes, 0, i);
	}

	public override GeoPoint GetMidPoint()
	{
		return pos;
	}

	public override Rectangle GetBounds()
	{
		return new Rectangle(pos.x,pos.y,0,0);
	}

	public override bool Hit(GeoPoint pt, int pnt_radius)
	{
		return (pos.FastHypot(pt) < pnt_radius);

	}

	public override void Render(ViewPort view, DrawClass dc)
	{
		Point spos = view.WorldToScr(pos);

		// Is it inside the window?
		if (spos.X < view.map_rect.Left || spos.X >= view.map_rect.Right ||
			spos.Y < view.map_rect.Top || spos.Y >= view.map_rect.Bottom)
			return;

		Rectangle r = new Rectangle(spos.X-1,spos.Y-1,3,3);
		view.hdc.FillRectangle(Brushes.Yellow,r);
		view.hdc.DrawRectangle(Pens.Gray,r);
	}
}

/// <summary>
/// Describes one map layer: its header offsets, draw class and loaded objects. num_objs bounds the
/// part of objs that Render walks.
/// </summary>
class Layer
{
	private const int MAX_LAYER_NAME = 32;
	public DrawClass dc;
	public byte type;
	public byte theme; // usage
	public byte flags; // 1 = line of poly;
	public uint oLayerIndex;
	public uint oExtra;
	public int min_zoom;
	public int num_objs;
	public MapObject[] objs;

	public void Render(ViewPort view)
	{
		int i;
		Brush hBrush;

		// Type 0 is a background that fills the whole map rect, ignoring zoom and objects. A draw
		// class with no fill colour leaves it unfilled.
		if (type == 0)
		{
			if (dc != null)
				hBrush = dc.hFillBrush;
			else
			{
				if (theme == 2)
					hBrush = Brushes.Blue;
				else
					hBrush = Brushes.White;
			}
			if (hBrush != null)
				view.hdc.FillRectangle(hBrush,view.map_rect);
		}
		else
		{
			/* We don't show named areas now (maybe make it a map property) and
			 * export areas aren't meant to be seen. 
			 */

			if (theme == 6 || theme == 7)
				return;

			// Min zoom is determined by the height of window
			int z = (int)(view.map_rect.Height/view.zoom_factor);    
			z /= 9000;
			if (z > min_zoom)
				return;

			for (i = 0; i < num_objs; i++)
			{
				MapObject p;
				p = objs[i];
				if (p != null)
					p.Render(view,dc);
			}
		}
	}

    /// <summary>
    /// Reads the layer header: type, theme, one skipped byte, flags and two stream offsets. Type 4
    /// instead ends with an export rectangle offset and gets no draw class. For other types the
    /// draw-class id is 1-based, and 0 or an out-of-range id leaves dc null.
    /// </summary>
    public void Load(BinaryReader reader, DrawClass[] dcs)
	{
		byte id;

		dc = null;
		type = reader.ReadByte();
		theme = reader.ReadByte();
		reader.ReadByte();
		flags = reader.ReadByte();

		oLayerIndex = reader.ReadUInt32();
		oExtra = reader.ReadUInt32();

		if (type == 4)
		{
			uint oExportRect = reader.ReadUInt32();
			return ;
		}

		id = reader.ReadByte();

		if (id != 0 && dcs != null && id <= dcs.Length)
			dc = dcs[id-1];
		reader.ReadBytes(3);
	}

	/// <summary>
	/// Moves the stream to oExtra, skips the 32-byte name and reads min_zoom, so callers must seek
	/// again before reading anything else.
	/// </summary>
	public void LoadExtra(BinaryReader reader)
	{
		if (oExtra == 0)
			return;

		reader.BaseStream.Seek(oExtra,SeekOrigin.Begin);
		byte[] name_bytes = reader.ReadBytes(MAX_LAYER_NAME);
		min_zoom = reader.ReadInt32();
	}

	/// <summary>
	/// Moves the stream position. The index is read as 4-byte entries, so an oNext of 404 gives 100
	/// objects.
	/// </summary>
	public int CountObjs(BinaryReader reader)
	{
		reader.BaseStream.Seek(oLayerIndex-4,SeekOrigin.Begin);

		// Read in next offset and subtract our oLayer to get cbSize
		uint oNext = reader.ReadUInt32();

		// subtract 4 for cbSize
		return ((int)(oNext-4)/4);
	}

}
}
}
