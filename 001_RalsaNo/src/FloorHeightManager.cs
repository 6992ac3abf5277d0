/*
 * Keeps each grid tile's floor height from the floor components the map reports as added or
 * removed; a tile without a floor reads 0.
 */
namespace RalsaNo;

using System.Collections.Generic;
using Infrastructure;

public class FloorHeightManager
{
	public Dictionary<GridPosition, float> heights = new Dictionary<GridPosition, float>();

	public FloorHeightManager(MapInstance map)
	{
		map.ObjectsManager.RegisterComponentHandler<MapObjectComponentFloor>(AddFloor, RemoveFloor);
	}

	public float GetHeight(GridPosition pos)
	{
		return heights.GetOrDefault(pos, 0);
	}

	private void AddFloor(MapObjectComponentFloor floor)
	{
		foreach (var p in floor.GridPositions)
			heights[p] = floor.FloorHeight;
	}

	private void RemoveFloor(MapObjectComponentFloor floor)
	{
		foreach (var p in floor.GridPositions)
			heights.Remove(p);
	}
}
