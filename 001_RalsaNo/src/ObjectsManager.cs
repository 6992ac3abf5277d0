/*
 * Extends the entity registry for map objects with two lookup indexes: which objects occupy each
 * grid tile, and which objects carry each resource type. The cache and uncache hooks fill and
 * empty the tile index from each object's positions. The resource index is kept by a handler for
 * resource components, registered the first time an object is cached. Moving an object goes
 * through a full removal and re-add, so both indexes are rebuilt for its new position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Infrastructure;

using RalsaNo.State;

using UnityEngine;
using UnityEngine.Serialization;

namespace RalsaNo
{
	public class ObjectsManager : MapEntityManager<MapObject>
	{
		protected Dictionary<GridPosition, HashSet<MapObject>> objectPerTile;

		protected Dictionary<ItemType, HashSet<MapObject>> resourceObjects;

		public IEnumerable<MapObject> MapObjects => Objects.Cast<MapObject>();

		public bool IsMoving { get; protected set; }

		protected ObjectsManagerState State => (ObjectsManagerState)state;

		public ObjectsManager(ObjectsManagerState state, MapInstance map)
			: base(state, map)
		{
			resourceObjects = new Dictionary<ItemType, HashSet<MapObject>>();
			objectPerTile = new Dictionary<GridPosition, HashSet<MapObject>>();
			IsMoving = false;
		}

		public HashSet<MapObject> GetObjectsWithResource(ItemType resource)
		{
			// When the resource is present, the returned set is the index's own set, so it changes
			// as objects are cached or uncached.
			if (!resourceObjects.ContainsKey(resource))
			{
				return new HashSet<MapObject>();
			}

			return resourceObjects[resource];
		}

		public IEnumerable<MapObject> GetObjectsInTileOrNull(GridPosition pos)
		{
			// Null means no object was ever cached on the tile; tiles whose objects have all left
			// keep an empty set, so they return an empty sequence instead.
			if (!objectPerTile.ContainsKey(pos))
			{
				return null;
			}

			return objectPerTile[pos];
		}

		public IEnumerable<MapObject> GetObjectsInTile(GridPosition pos)
		{
			if (!objectPerTile.ContainsKey(pos))
			{
				return new MapObject[0];
			}

			return objectPerTile[pos];
		}

		public IEnumerable<T> GetComponentsInTile<T>(GridPosition pos)
		{
			List<T> components = new List<T>();
			foreach (MapObject objectsInTile in GetObjectsInTile(pos))
			{
				components.AddRange(objectsInTile.GetComponentsOfType<T>());
			}

			return components;
		}

		public IEnumerable<T> GetAllComponentsOfType<T>()
		{
			List<T> components = new List<T>();
			foreach (MapObject o in Objects)
			{
				components.AddRange(o.GetComponentsOfType<T>());
			}

			return components;
		}

		public List<KeyValuePair<MapObject, T>> GetAllTypeComponentsOfType<T>()
		{
			List<KeyValuePair<MapObject, T>> components = new List<KeyValuePair<MapObject, T>>();
			foreach (MapObject o in Objects)
			{
				foreach (T item in o.Type.TypeComponents.GetComponentsOfType<T>())
				{
					components.Add(new KeyValuePair<MapObject, T>(o, item));
				}
			}

			return components;
		}

		public IEnumerable<MapObject> GetObjectsInRange(MapObjectPositionCalc calc, float distance, Func<MapObject, bool> filter)
		{
			List<MapObject> res = new List<MapObject>();
			HashSet<MapObject> already = new HashSet<MapObject>();
			// The search covers the object's tile rectangle grown on every side by the distance
			// rounded up; for distance 2.5 and corners (5,5) and (6,6), that is x and y from 2 to
			// 9, 64 tiles, less those out of bounds.
			int num = Mathf.CeilToInt(distance);
			for (int i = calc.botLeft.x - num; i <= calc.topRight.x + num; i++)
			{
				for (int j = calc.botLeft.y - num; j <= calc.topRight.y + num; j++)
				{
					if (!map.IsInBounds(i, j))
					{
						continue;
					}

					GridPosition pos = new GridPosition(i, j);
					foreach (MapObject item in GetObjectsInTile(pos))
					{
						// Objects spanning several tiles are examined once, and an object rejected
						// by distance or filter is not checked again on later tiles.
						if (already.Contains(item))
						{
							continue;
						}

						already.Add(item);
						// The distance method's result is compared against distance times 100, so
						// it is on a scale 100 times that of distance; a null filter accepts every
						// object in range.
						if (!(item.GetDistanceMultiplied(calc) > distance * 100f) && (filter == null || filter(item)))
						{
							res.Add(item);
						}
					}
				}
			}

			return res;
		}

		public MapObject MoveObject(MapObject origObj, WorldPosition pos, int rotation)
		{
			// The object passes through the full removal path, including remove events, handlers
			// and ObjectDestroyed, before it is re-added from its own updated state; IsMoving
			// stays true throughout so listeners can check it.
			IsMoving = true;
			RemoveObject(origObj);
			origObj.SetPosition(pos, rotation);
			MapObject result = AddObject(origObj._GetState());
			IsMoving = false;
			return result;
		}

		protected override void InitializeSelfHandlers()
		{
			RegisterComponentHandler<MapObjectComponentResource>(CacheResource, UncacheResource);
			base.InitializeSelfHandlers();
		}

		protected override MapObject CreateNewEntity(GameEntityState objState)
		{
			MapObjectState state = (MapObjectState)objState;
			try
			{
				return new MapObject(state, map);
			}
			catch (Exception exception)
			{
				// Returning null makes the caller treat the state as failed, and during
				// CacheObjects that state is dropped.
				Debug.LogError("Couldn't create object, exception below.");
				Debug.LogException(exception);
				return null;
			}
		}

		protected override void CacheObjInternal(MapObject obj)
		{
			foreach (GridPosition position in obj.Positions)
			{
				if (!objectPerTile.ContainsKey(position))
				{
					objectPerTile[position] = new HashSet<MapObject>();
				}

				objectPerTile[position].Add(obj);
			}
		}

		protected override void UncacheObjInternal(MapObject obj)
		{
			foreach (GridPosition position in obj.Positions)
			{
				objectPerTile[position].Remove(obj);
			}
		}

		protected void CacheResource(MapObjectComponentResource component)
		{
			ItemType resource = component.Resource;
			if (!resourceObjects.ContainsKey(resource))
			{
				resourceObjects[resource] = new HashSet<MapObject>();
			}

			resourceObjects[resource].Add(component.MapObject);
		}

		protected void UncacheResource(MapObjectComponentResource component)
		{
			ItemType resource = component.Resource;
			resourceObjects[resource].Remove(component.MapObject);
		}
	}
}
