/*
 * Tests the mahjong Layout and Level classes without running the game: which tiles are free, how
 * removing tiles and layers reshapes the stack, that every level's faces leave it solvable, that a
 * hint pair is free and matching, and that a saved level loads back the same. layoutOf and
 * clearable both call updateTouchableTiles after adding tiles and before any Touchable is read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class LevelTests
{
	private static Layout layoutOf(params (int layer, int x, int y)[] tiles)
	{
		var layout = new Layout();
		foreach (var t in tiles) layout.addTile(t.layer, new Vector2Int(t.x, t.y));
		layout.updateTouchableTiles();
		return layout;
	}

	private static string[] levelNames()
	{
		var gamePlay = new GamePlay();
		gamePlay.load();
		return gamePlay.Levels;
	}

	/// <summary>True when some order of removing free equal pairs empties the tiles.</summary>
	private static bool clearable(List<(int layer, Vector2Int position, int face)> tiles)
	{
		if (tiles.Count == 0) return true;
		var layout = new Layout();
		// Added lowest layer first, since addTile puts a tile given a layer past the top onto the
		// next layer up, so a higher layer added early could be lowered.
		foreach (var t in tiles.OrderBy(t => t.layer)) layout.addTile(t.layer, t.position).FaceId = t.face;
		layout.updateTouchableTiles();
		var free = layout.Tiles.Where(t => t.Touchable).ToList();
		// Depth-first over every free pair of equal faces, each branch rebuilding a layout from
		// the other tiles; the first branch that empties the tiles succeeds.
		for (int i = 0; i < free.Count; i++)
			for (int j = i + 1; j < free.Count; j++)
				if (free[i].FaceId == free[j].FaceId)
				{
					var rest = layout.Tiles.Where(t => t != free[i] && t != free[j]).Select(t => (t.Layer, t.Position, t.FaceId)).ToList();
					if (clearable(rest)) return true;
				}
		return false;
	}

	[Fact]
	public void FreeTilesAreUncoveredWithAtMostOneSideTouched()
	{
		var layout = layoutOf(
			(0, 0, 0), (0, 2, 0), (0, 4, 0), (1, 1, 0),   // a row, its left pair covered by a tile above
			(0, 36, 4), (0, 38, 4),                       // at the right edge of the grid
			(0, 10, 8), (0, 12, 9), (0, 8, 9));           // neighbours touching one row of the tile only
		bool[] free = layout.Tiles.Select(t => t.Touchable).ToArray();
		// (0,4,0) is free with only its left side touched; (0,10,8) is not, as (0,8,9) and
		// (0,12,9), each overlapping it by one row, touch both its sides.
		Assert.Equal(new[] { false, false, true, true, true, true, false, true, true }, free);
	}

	[Fact]
	public void RemovingTheLastTileOfALayerDropsTheLayerAndLowersTheTilesAbove()
	{
		var layout = layoutOf((0, 0, 0), (1, 0, 0), (2, 0, 0));
		Tile bottom = layout.Tiles[0], middle = layout.Tiles[1], top = layout.Tiles[2];

		// Layer 1 empties, so three layers become two and top drops from layer 2 to 1, still
		// covering bottom.
		layout.removeTile(middle);
		Assert.Equal(2, layout.Layers.Count);
		Assert.Equal(1, top.Layer);
		Assert.Equal(top.TileId, layout.Layers[1].getCell(0, 0));
		Assert.Null(layout.getTile(middle.TileId));
		layout.updateTouchableTiles();
		Assert.False(bottom.Touchable);

		layout.removeTile(top);
		layout.removeTile(bottom);
		Assert.Empty(layout.Tiles);
		Assert.Single(layout.Layers);
		Assert.Equal(0, layout.Layers[0].getCell(0, 0));

		// a layer past the top becomes the one next above it
		Assert.Equal(1, layout.addTile(5, new Vector2Int(0, 0)).Layer);

		// the top layer goes with its tile, and only that layer
		layout.removeLayer(1);
		Assert.Single(layout.Layers);
		Assert.Empty(layout.Tiles);
	}

	[Fact]
	public void FacesOfEveryLevelLeaveItClearable()
	{
		foreach (string name in levelNames())
		{
			var level = new Level();
			level.loadFromFile(name);
			foreach (Layout layout in level.Layouts)
			{
				// Each layout must get faces from 1 to 20 and pass the brute-force clearable
				// check.
				Assert.True(layout.calcFaceIds(), name);
				Assert.All(layout.Tiles, t => Assert.InRange(t.FaceId, 1, 20));
				Assert.True(clearable(layout.Tiles.Select(t => (t.Layer, t.Position, t.FaceId)).ToList()), name);
			}
		}

		// a tile right under another can never be freed with a partner
		Assert.False(layoutOf((0, 0, 0), (1, 0, 0)).calcFaceIds());
		// two such left over, yet the free pair of the whole layout counts
		var stuck = new Layout();
		foreach (var (layer, x) in new[] { (0, 0), (1, 0), (2, 0), (0, 10) }) stuck.addTile(layer, new Vector2Int(x, 0));
		Assert.True(stuck.calcFaceIds());
	}

	[Fact]
	public void RandomPairIsTwoFreeTilesOfOneFace()
	{
		var layout = layoutOf((0, 0, 0), (0, 2, 0), (0, 4, 0), (0, 8, 0));
		int[] faces = { 1, 1, 2, 2 };
		// Tiles[1] at x 2 has neighbours on both sides, so Tiles[2] and Tiles[3], both face 2, are
		// the only free equal pair, and each of the ten draws must give them.
		for (int i = 0; i < faces.Length; i++) layout.Tiles[i].FaceId = faces[i];

		for (int i = 0; i < 10; i++)
		{
			Assert.True(layout.getRandomPair(out Tile a, out Tile b));
			Assert.Equal(new[] { layout.Tiles[2], layout.Tiles[3] }, new[] { a, b }.OrderBy(t => t.Position.x));
		}

		// Face 3 leaves no two free tiles alike, so the call fails and sets both outputs to null.
		layout.Tiles[3].FaceId = 3;
		Assert.False(layout.getRandomPair(out Tile none, out Tile none2));
		Assert.Null(none);
		Assert.Null(none2);
	}

	[Fact]
	public void ALevelWrittenToAStreamLoadsBackTheSame()
	{
		foreach (string name in levelNames())
		{
			var level = new Level();
			level.loadFromFile(name);
			// Setting the last layout as current checks that its index survives the round trip.
			level.CurrentLayoutIndex = level.Layouts.Count - 1;
			var stream = new MemoryStream();
			level.saveToStream(stream);
			var loaded = new Level();
			Assert.True(loaded.loadFromXmlData(new StreamReader(new MemoryStream(stream.ToArray())).ReadToEnd()));

			Assert.Equal((level.LevelName, level.BackGround, level.CutScene, level.CurrentLayoutIndex, level.Layouts.Count),
				(loaded.LevelName, loaded.BackGround, loaded.CutScene, loaded.CurrentLayoutIndex, loaded.Layouts.Count));
			for (int i = 0; i < level.Layouts.Count; i++)
			{
				Layout a = level.Layouts[i], b = loaded.Layouts[i];
				Assert.Equal((a.DialogBefore, a.DialogAfter, a.Ispy, a.IspyGameMode, a.TransparentIspy, a.Color.r, a.Color.g, a.Color.b),
					(b.DialogBefore, b.DialogAfter, b.Ispy, b.IspyGameMode, b.TransparentIspy, b.Color.r, b.Color.g, b.Color.b));
				// Tiles are compared in order by layer and position only; faces are not checked.
				Assert.Equal(a.Tiles.Select(t => (t.Layer, t.Position.x, t.Position.y)), b.Tiles.Select(t => (t.Layer, t.Position.x, t.Position.y)));
			}
		}
	}
}
