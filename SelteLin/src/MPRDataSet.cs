using System.Drawing;
using System.IO;

namespace SelteLin {
namespace MPR {
/// <summary>
/// A map data set: draw classes and layers of map objects. The file is little-endian:
/// - header, 12 bytes: int32 version (only 4 is read), int32 number of draw classes, int32
///   number of layers;
/// - the draw classes, 74 bytes each (DrawClass.Load), id 1 first;
/// - the layers, 16 bytes each (Layer.Load), in drawing order;
/// - at each layer's oExtra, when it is not 0: its 32-byte name and int32 min_zoom;
/// - layer types 1, 2 and 3 have objects: at oLayerIndex - 4 the uint32 size of the index
///   (4 + 4 * count), then count uint32 offsets; at each offset - 4 the uint32 size of the
///   object's record, then the record. Type 1 holds PointMapObject, type 2 LineMapObject when
///   flags bit 1 is set, else PolyMapObject, and type 3 CatPointMapObject. Type 0 (background)
///   and type 4 (export areas) have none.
/// </summary>
public class MPRDataSet
{
	const int VERSION = 4;

	DrawClass[] dcs;
	Layer[] layers;

	public void Load(BinaryReader reader)
	{
		int i;

		if (reader.ReadInt32() != VERSION)
			throw new InvalidDataException("Unsupported map data set version.");

		dcs = new DrawClass[reader.ReadInt32()];
		layers = new Layer[reader.ReadInt32()];

		for (i = 0; i < dcs.Length; i++)
		{
			dcs[i] = new DrawClass();
			dcs[i].Load(reader);
		}

		for (i = 0; i < layers.Length; i++)
		{
			layers[i] = new Layer();
			layers[i].Load(reader,dcs);
		}

		foreach (Layer layer in layers)
		{
			layer.LoadExtra(reader);

			if (layer.type < 1 || layer.type > 3)
				continue;

			layer.num_objs = layer.CountObjs(reader);
			uint[] offsets = new uint[layer.num_objs];
			for (i = 0; i < layer.num_objs; i++)
				offsets[i] = reader.ReadUInt32();

			layer.objs = new MapObject[layer.num_objs];
			for (i = 0; i < layer.num_objs; i++)
			{
				reader.BaseStream.Seek(offsets[i]-4,SeekOrigin.Begin);
				uint cbSize = reader.ReadUInt32();

				if (layer.type == 1)
				{
					PointMapObject p = new PointMapObject();
					p.Load(reader);
					layer.objs[i] = p;
				}
				else if (layer.type == 3)
				{
					CatPointMapObject p = new CatPointMapObject();
					p.Load(reader);
					layer.objs[i] = p;
				}
				else if ((layer.flags & 1) != 0)
				{
					LineMapObject p = new LineMapObject(layer.theme);
					p.Load(reader,cbSize);
					layer.objs[i] = p;
				}
				else
				{
					PolyMapObject p = new PolyMapObject(layer.theme);
					p.Load(reader,cbSize);
					layer.objs[i] = p;
				}
			}
		}
	}

	/// <summary>
	/// The union of all objects' bounds, hidden layers included. Empty when there are none.
	/// </summary>
	Rectangle CalcBounds()
	{
		Rectangle r = Rectangle.Empty;
		bool first = true;

		foreach (Layer layer in layers)
		{
			for (int i = 0; i < layer.num_objs; i++)
			{
				Rectangle b = layer.objs[i].GetBounds();
				r = first ? b : Rectangle.Union(r,b);
				first = false;
			}
		}
		return r;
	}

	public GeoPoint CalcMidPoint()
	{
		Rectangle r = CalcBounds();
		return new GeoPoint((r.Left+r.Right)>>1,(r.Top+r.Bottom)>>1);
	}

	public int GetExtentX()
	{
		return CalcBounds().Width;
	}

	public void Render(ViewPort view)
	{
		foreach (Layer layer in layers)
			layer.Render(view);
	}

	/// <summary>
	/// Looks from the last layer to the first, hidden layers included, so that named areas
	/// (theme 6) are found. Returns null when no object is hit.
	/// </summary>
	public MapObject HitTest(GeoPoint pt, int pnt_radius)
	{
		for (int l = layers.Length-1; l >= 0; l--)
		{
			for (int i = 0; i < layers[l].num_objs; i++)
			{
				if (layers[l].objs[i].Hit(pt,pnt_radius))
					return layers[l].objs[i];
			}
		}
		return null;
	}
}
}
}
