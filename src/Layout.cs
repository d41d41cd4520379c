/*
 * Holds one board of tiles stacked in layers: a flat tile list, an id lookup and per-layer grids,
 * which addTile, removeTile and removeLayer keep in step. updateTouchableTiles marks which tiles
 * are free, and getRandomPair looks among them for two tiles with equal FaceId. calcFaceIds deals
 * face ids by replaying removals on a copy of the board, so each pair is drawn from tiles that are
 * free at the same moment. The layout also carries the dialog, ispy and colour settings that Level
 * saves and loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class Layout
{
	public const int ScreenWidth = 3840;
	public const int ScreenHeight = 2160;
	
	public enum IspyMode
	{
		SingleNormal,
		SingleSilhouette,
		PairsNormal,
		PairsIdentical,
	}
	
	public IspyMode IspyGameMode;
	
	/// <summary>
	/// Any other value gives "single_normal", and str2mode maps any unknown string to SingleNormal,
	/// so the two round-trip for all four modes.
	/// </summary>
	public static string mode2str(IspyMode gameMode)
	{
		switch (gameMode)
		{
			case IspyMode.PairsIdentical:
				return "pairs_identical";
			case IspyMode.PairsNormal:
				return "pairs_normal";
			case IspyMode.SingleSilhouette:
				return "single_silhouette";
			default:
				return "single_normal";
		}
	}
	
	public static IspyMode str2mode(string str)
	{
		switch (str)
		{
			case "pairs_identical":
				return IspyMode.PairsIdentical;
			case "pairs_normal":
				return IspyMode.PairsNormal;
			case "single_silhouette":
				return IspyMode.SingleSilhouette;
			default:
				return IspyMode.SingleNormal;
		}
	}
	
	/// <summary>
	/// Starts with one empty layer; clear restores this state, and removeTile never drops the last
	/// layer.
	/// </summary>
	public Layout()
	{
		Layers.Add(new Layer());
	}
	
	/// <summary>
	/// Works on a copy with the same layers and positions, keyed by the copy's ids back to the real
	/// tiles, so removals never touch this layout. Each round pairs off the tiles touchable in the
	/// copy and gives both tiles of a pair the same random face from 1 to 20, since Random.Range
	/// excludes its int upper bound. If a round removes nothing, every unset tile gets one shared
	/// face, and the result is whether this layout now has a matching touchable pair. Otherwise it
	/// returns true once one tile or none remains.
	/// </summary>
	public bool calcFaceIds()
	{
		Layout clearLayout = new Layout();
		Dictionary<int, Tile> tileCorr = new Dictionary<int, Tile>();
		foreach (Tile tile in Tiles)
		{
			Tile clearTile = clearLayout.addTile(tile.Layer, tile.Position);
			tileCorr.Add(clearTile.TileId, tile);
		}
		List<Tile> touchable = new List<Tile>();
		// Counts tiles not yet dealt; e.g. 7 tiles leave 1 after three pairs, the loop ends, and
		// that tile gets no face here.
		int divisor = Tiles.Count;
		while (divisor > 1)
		{
			touchable.Clear();
			clearLayout.updateTouchableTiles();
			foreach (Tile tile in clearLayout.Tiles)
				if (tile.Touchable)
					touchable.Add(tile);
			int divisorOld = divisor;
			while (touchable.Count >= 2)
			{
				// Index 0 is the first tile of the pair, so the partner is drawn from 1 to
				// Count-1; with exactly two it is index 1.
				int id = touchable.Count > 2 ? Random.Range(1, touchable.Count) : touchable.Count - 1;
				int rnd = Random.Range(1, 21);
				tileCorr[touchable[0].TileId].FaceId = rnd;
				clearLayout.removeTile(touchable[0]);
				tileCorr[touchable[id].TileId].FaceId = rnd;
				clearLayout.removeTile(touchable[id]);
				// The higher index goes first so that index 0 still points at the first tile.
				touchable.RemoveAt(id);
				touchable.RemoveAt(0);
				divisor -= 2;
			}
			// No pair could be removed, e.g. a single tile is touchable while the rest stay
			// covered; repeating the round would give the same result forever.
			if (divisorOld == divisor)
			{
				int rnd = Random.Range(1, 21);
				foreach (KeyValuePair<int, Tile> pair in tileCorr)
					if (pair.Value.FaceId == 0)
						pair.Value.FaceId = rnd;
				Tile tileA, tileB;
				updateTouchableTiles();
				return getRandomPair(out tileA, out tileB);
			}
		}
		return true;
	}

	public void clear()
	{
		mLayers.Clear();
		mTiles.Clear();
		mTileMap.Clear();
		mLayers.Add(new Layer());
	}
	
	/// <summary>
	/// A layer index at or past the end appends just one layer and uses it, e.g. layer 5 with two
	/// layers becomes layer 2. Ids come from a static counter shared by all layouts, so the copy in
	/// calcFaceIds gets ids distinct from the originals.
	/// </summary>
	public Tile addTile(int layer, Vector2Int position)
	{
		if (layer >= Layers.Count)
		{
			Layers.Add(new Layer());
			layer = Layers.Count - 1;
		}
		Tile result = new Tile(TileIdCounter++);
		result.Layer = layer;
		result.Position = position;
		Tiles.Add(result);
		mTileMap.Add(result.TileId, result);
		Layers[layer].addTile(result);
		return result;
	}
	
	public Tile getTile(int tileId)
	{
		if (mTileMap.ContainsKey(tileId))
		{
			return mTileMap[tileId];
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Scans from the top layer down and returns the highest layer whose castByRect reports a hit,
	/// or -1 when none does.
	/// </summary>
	public int castLayerByRect(RectInt rect)
	{
		for (int i = Layers.Count - 1; i >= 0; i--)
		{
			if (Layers[i].castByRect(rect))
			{
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Lower layers come first. Within a layer, a tile a full width to the right sorts earlier, and
	/// a tile a full height smaller in y sorts earlier. Tiles whose spans overlap on both axes
	/// compare equal.
	/// </summary>
	public void sortTiles()
	{
		Tiles.Sort((Tile tileL, Tile tileR) => 
		{
		    if (tileL.Layer != tileR.Layer)
				return tileL.Layer < tileR.Layer ? -1 : 1;
			if (tileL.Position.x >= tileR.Position.x + Tile.Size.x)
				return -1;
			if (tileL.Position.x <= tileR.Position.x - Tile.Size.x)
				return 1;
			if (tileL.Position.y >= tileR.Position.y + Tile.Size.y)
				return 1;
			if (tileL.Position.y <= tileR.Position.y - Tile.Size.y)
				return -1;
			return 0;
		});
	}

	/// <summary>
	/// After the tile leaves the map, the list and its layer grid, an emptied layer is removed
	/// unless it is the only one, and this renumbers the layers above it.
	/// </summary>
	public void removeTile(Tile tile)
	{
		mTileMap.Remove(tile.TileId);
		Tiles.Remove(tile);
		Layers[tile.Layer].removeTile(tile);
		if (Layers.Count > 1 && !layerHasTiles(tile.Layer))
		{
			removeLayer(tile.Layer);
		}
	}
	
	/// <summary>
	/// Tiles above the removed index drop one layer number, so that Tile.Layer still indexes Layers
	/// after RemoveAt.
	/// </summary>
	public void removeLayer(int layer)
	{
		List<Tile> tiles = new List<Tile>();
		foreach (Tile tile in Tiles)
		{
			if (tile.Layer == layer)
			{
				tiles.Add(tile);
			}
			else if (tile.Layer > layer)
			{
				tile.Layer--;
			}
		}
		// The layer goes as a whole, so its tiles leave without removeTile dropping it once more.
		foreach (Tile tile in tiles)
		{
			mTileMap.Remove(tile.TileId);
			Tiles.Remove(tile);
		}
		Layers.RemoveAt(layer);
	}
	
	public bool layerHasTiles(int layer)
	{
		foreach (Tile tile in Tiles)
		{
			if (tile.Layer == layer)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Collects the touchable tiles, shuffles them when there are more than two, and returns the
	/// first two distinct ones with equal FaceId. With no such pair both outs are null and the
	/// result is false. It reads Touchable as last computed, so call updateTouchableTiles first.
	/// </summary>
	public bool getRandomPair(out Tile tileA, out Tile tileB)
	{
		List<Tile> possibleTiles = new List<Tile>();
		foreach (Tile tile in Tiles)
		{
			if (tile.Touchable)
			{
				possibleTiles.Add(tile);
			}
		}
		if (possibleTiles.Count > 2)
		{
			for (int i = 0; i < possibleTiles.Count; i++)
			{
				int r = Random.Range(0, possibleTiles.Count);
				if (i == r)
					continue;
				Tile temp = possibleTiles[r];
				possibleTiles[r] = possibleTiles[i];
				possibleTiles[i] = temp;
			}
		}
		foreach (Tile tileSrc in possibleTiles)
		{
			foreach (Tile tileDst in possibleTiles)
			{
				if (tileDst == tileSrc)
					continue;
				if (tileDst.FaceId == tileSrc.FaceId)
				{
					tileA = tileSrc;
					tileB = tileDst;
					return true;
				}
			}
		}
		tileA = null;
		tileB = null;
		return false;
	}
	
	/// <summary>
	/// A tile is touchable unless a higher layer's castByRect hits its rect, or its own layer has a
	/// nonzero cell somewhere in the column just left of it and somewhere in the column just right
	/// of it. Neighbour columns past the grid edge are not checked, so an edge tile is never
	/// blocked sideways.
	/// </summary>
	public void updateTouchableTiles()
	{
		foreach (Tile tile in Tiles)
		{
			tile.Touchable = true;
			RectInt rect = new RectInt(tile.Position.x, tile.Position.y, Tile.Size.x, Tile.Size.y);
			for (int i = Layers.Count - 1; i > tile.Layer; i--)
			{
				if (Layers[i].castByRect(rect))
				{
					tile.Touchable = false;
					break;
				}
			}
			
			if (tile.Touchable)
			{
				bool leftTouch = false;
				bool rightTouch = false;
				for (int y = 0; y < Tile.Size.y; y++)
				{
					if (tile.Position.x > 0)
					{
						if (Layers[tile.Layer].getCell(tile.Position.x - 1, tile.Position.y + y) != 0)
						{
							leftTouch = true;
						}
					}
					if (tile.Position.x < Layer.GridSize.x - Tile.Size.x)
					{
						if (Layers[tile.Layer].getCell(tile.Position.x + Tile.Size.x, tile.Position.y + y) != 0)
						{
							rightTouch = true;
						}
					}
					if (leftTouch && rightTouch)
					{
						tile.Touchable = false;
						break;
					}
				}
			}
		}
	}

	private static int TileIdCounter = 1024;
	
	public List<Layer> Layers { get { return mLayers; } }
	public List<Tile> Tiles { get { return mTiles; } }
	
	public string DialogBefore { get; set; }
	public string DialogAfter { get; set; }
	public string Ispy { get; set; }
	public bool TransparentIspy { get; set; }
	public Color Color { get; set; }
	
	private List<Layer> mLayers = new List<Layer>();
	private List<Tile> mTiles = new List<Tile>();
	/// <summary>
	/// Lookup by TileId for getTile, updated by every path that adds or removes tiles.
	/// </summary>
	private Dictionary<int, Tile> mTileMap = new Dictionary<int, Tile>();
}
