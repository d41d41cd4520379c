using UnityEngine;

/// <summary>
/// One tile of a layout: its id, layer, cell position and face, and its scene object while the
/// mahjong scene shows it.
/// </summary>
public class Tile
{
	// A tile covers 2 by 2 cells, so the 20 by 10 tile grid is 40 by 20 cells.
	public static readonly Vector2Int Size = new Vector2Int(2, 2);
	// The tile picture in pixels: the floor at its bottom left, the top face 20 pixels right of it
	// and 20 pixels above it (y runs downward in the picture).
	public static readonly Vector2Int TileSize = new Vector2Int(160, 200);
	public static readonly RectInt TileFloor = new RectInt(0, 20, 140, 180);
	public static readonly RectInt TileCeil = new RectInt(20, 0, 140, 180);

	private const string NamePrefix = "tile_";

	public Tile(int tileId)
	{
		TileId = tileId;
	}

	public static string uid2name(int uid)
	{
		return NamePrefix + uid;
	}

	public static int name2uid(string name)
	{
		int uid;
		if (name.StartsWith(NamePrefix) && int.TryParse(name.Substring(NamePrefix.Length), out uid))
		{
			return uid;
		}
		return 0;
	}

	public int TileId { get; private set; }
	public int Layer { get; set; }
	public Vector2Int Position { get; set; }
	public int FaceId { get; set; }
	public bool Touchable { get; set; }
	public object GameObject { get; set; }
}
