/*
 * Records, per tag, the tiles where map components ask displays with that tag to be hidden. It
 * raises onHideTagsChanged for each tile as those components come and go. IsShouldHideByTags
 * reports whether any of the given tags is hidden at a tile.
 */
namespace RalsaNo;
using System.Collections.Generic;

using System;
using Infrastructure;

public class HiddenDisplayObjectsManager
{
	public event Action<string,GridPosition,bool> onHideTagsChanged;
	
	protected Dictionary<string, HashSet<GridPosition>> hiddenTags = new Dictionary<string, HashSet<GridPosition>>();

	public HiddenDisplayObjectsManager(MapInstance map)
	{
		map.ObjectsManager.RegisterComponentHandler<MapObjectComponentHidesTags>(AddComponent, RemoveComponent);
	}

	public bool IsShouldHideByTags(IEnumerable<string> tags, GridPosition pos)
	{
		// No tags means nothing hides the object.
		if (tags == null)
			return false;
		
		foreach (var tag in tags)
		{
			var posList = hiddenTags.GetOrDefault(tag);
			if (posList?.Contains(pos) ?? false)
				return true;
		}

		return false;
	}

	private void AddComponent(MapObjectComponentHidesTags comp)
	{
		foreach (var pos in comp.GridPositions)
		{
			hiddenTags.GetOrAddNew(comp.Tag).Add(pos);
			onHideTagsChanged?.Invoke(comp.Tag, pos, true);
		}
	}

	private void RemoveComponent(MapObjectComponentHidesTags comp)
	{
		foreach (var pos in comp.GridPositions)
		{
			// A tile listed by two components with the same tag is stored once, so removing either
			// one clears it. The event fires even when the tag was never stored.
			hiddenTags.GetOrDefault(comp.Tag)?.Remove(pos);
			onHideTagsChanged?.Invoke(comp.Tag, pos, false);
		}
	}
}
