/*
 * Maps an occupancy grid of 20 by 10 tiles to a flat row-major array, with each tile covering
 * Tile.Size cells. A 0 marks a free cell; any other value is the id of the tile covering it.
 */
using UnityEngine;


public class Layer
{
	public static int CellCount { get { return GridSize.x * GridSize.y; } }
	/// <summary>
	/// The world size of one cell: a tile's floor size divided by its cell count along that axis.
	/// </summary>
	public static readonly float CellWidth = Tile.TileFloor.x / (float)Tile.Size.x;
	public static readonly float CellHeight = Tile.TileFloor.y / (float)Tile.Size.y;
	public static readonly Vector2Int GridSize = new Vector2Int(20 * Tile.Size.x, 10 * Tile.Size.y);

	public int[] Cells = new int[CellCount];

	public Layer()
	{
		clearCells();
	}

	public void clearCells()
	{
		for (int i = 0; i < CellCount; ++i)
		{
			Cells[i] = 0;
		}
	}

	// add
	public void addTile(Tile tile)
	{
		// Writes the tile's id into every cell of its footprint, starting at Position and
		// overwriting what is there. Coordinates must keep the footprint inside the grid.
		for (int y = 0; y < Tile.Size.y; ++y)
		{
			for (int x = 0; x < Tile.Size.x; ++x)
			{
				int index = getCellIndex(tile.Position.x + x, tile.Position.y + y);
				Cells[index] = tile.TileId;
			}
		}
	}

	// remove
	public void removeTile(Tile tile)
	{
		// Zeroes the whole footprint, whatever id each cell held.
		for (int y = 0; y < Tile.Size.y; ++y)
		{
			for (int x = 0; x < Tile.Size.x; ++x)
			{
				int index = getCellIndex(tile.Position.x + x, tile.Position.y + y);
				Cells[index] = 0;
			}
		}
	}

	public int getCellIndex(int x, int y)
	{
		// Row-major order: in a grid 40 cells wide, cell (3, 2) is index 83.
		return y * GridSize.x + x;
	}

	public int getCell(int x, int y)
	{
		int index = getCellIndex(x, y);
		return Cells[index];
	}

	public bool castByRect(RectInt rect)
	{
		// Returns true as soon as any cell in the rectangle is occupied. A rectangle of zero width
		// or height gives false.
		for (int y = 0; y < rect.height; ++y)
		{
			for (int x = 0; x < rect.width; ++x)
			{
				int index = getCellIndex(rect.x + x, rect.y + y);
				if (Cells[index] != 0)
				{
					return true;
				}
			}
		}

		return false;
	}
}
