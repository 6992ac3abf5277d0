/*
 * Base registry for the entities of one kind on one map, mirroring a persistent id-to-state
 * dictionary with live entity objects. CacheObj turns a state into an entity: it calls the
 * subclass factory, stores the result by id, runs the subclass hook, raises the added events and
 * reports the entity's components to the registered handlers; UncacheObj undoes these steps in the
 * same order. Loading takes two phases: CacheObjects builds all entities, then InitAfterCaching
 * initializes them. Entities cached after the map has finished caching are initialized at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Infrastructure;

using RalsaNo.State;

using UnityEngine;

namespace RalsaNo
{
	public abstract class MapEntityManager<TEntity> : IMapEntityManager where TEntity : MapEntity, IHasType
	{
		protected MapEntityManagerState state;

		protected Dictionary<uint, TEntity> objects = new Dictionary<uint, TEntity>();

		protected MapInstance map;

		protected ComponentHandlerManager<TEntity> componentHandlerManager = new ComponentHandlerManager<TEntity>();

		protected bool initializedSelfHandlers;

		public virtual IEnumerable<TEntity> Objects => objects.Values;
		public event Action<MapEntity> onEntityAdded;
		public event Action<MapEntity> onEntityRemoved;
		public event Action<TEntity> onObjectAdded;
		public event Action<TEntity> onObjectRemoved;

		public MapEntityManager(MapEntityManagerState state, MapInstance map)
		{
			this.state = state;
			this.map = map;
			// The typed events forward to the MapEntity-typed ones, so subscribers to either see
			// every add and removal.
			onObjectAdded += (x) => onEntityAdded?.Invoke(x);
			onObjectRemoved += (x) => onEntityRemoved?.Invoke(x);
		}

		public void CacheObjects()
		{
			List<uint> cacheFailed = new List<uint>();
			foreach (KeyValuePair<uint, GameEntityState> objectState in state.objectStates)
			{
				if (CacheObj(objectState.Value) == null)
				{
					cacheFailed.Add(objectState.Key);
				}
			}

			// Failed ids are collected and removed after the loop, because removing from
			// objectStates while enumerating it would throw; this drops states whose entity could
			// not be created.
			foreach (uint item in cacheFailed)
			{
				state.objectStates.Remove(item);
			}
		}

		public void InitAfterCaching()
		{
			foreach (var item in objects.Values)
			{
				item.InitAfterCaching();
			}
		}

		public TEntity AddObject(GameEntityState objState)
		{
			// The state is stored before caching, keyed by its own id, and replaces any state
			// already under that id.
			state.objectStates[objState.id] = objState;
			return CacheObj(objState);
		}

		public void RemoveObject(TEntity obj)
		{
			// The state is removed first, then the entity is uncached and its removal handlers
			// run; ObjectDestroyed is called only after all removal events and handlers have run.
			state.objectStates.Remove(obj.EntityId);
			UncacheObj(obj);
			obj.ObjectDestroyed();
		}

		public IEnumerable<TEntity> GetObjectsOfType(TypeBase type)
		{
			// Lazy query over the live dictionary: it reflects later adds and removals, and
			// enumerating it while entities are being added or removed throws.
			return objects.Values.Where(x => x.TypeBase == type);
		}

		public TEntity GetObjectById(uint id)
		{
			if (!objects.ContainsKey(id))
			{
				return null;
			}

			return objects[id];
		}

		public T GetComponentFromRef<T>(MapObjectComponentRefState reference) where T : class
		{
			GameEntity objectById = GetObjectById(reference.objectId);
			if (objectById == null)
			{
				return null;
			}

			return objectById.GetComponentById<T>(reference.componentId);
		}

		public void RegisterComponentHandler<T>(Action<T> addFunc, Action<T> removeFunc)
		{
			componentHandlerManager.RegisterComponentHandler(addFunc, removeFunc);
		}

		public void RegisterTypeComponentHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc)
		{
			componentHandlerManager.RegisterTypeComponentHandler(addFunc, removeFunc);
		}

		public void RemoveComponentHandler<T>(Action<T> addFunc, Action<T> removeFunc)
		{
			componentHandlerManager.RemoveComponentHandler(addFunc, removeFunc);
		}

		public void RemoveTypeComponentHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc)
		{
			componentHandlerManager.RemoveTypeComponentHandler(addFunc, removeFunc);
		}

		protected virtual void InitializeSelfHandlers()
		{
			initializedSelfHandlers = true;
		}

		protected virtual TEntity CacheObj(GameEntityState objState)
		{
			TEntity val = CreateNewEntity(objState);
			if (val == null)
			{
				return null;
			}

			objects[objState.id] = val;
			CacheObjInternal(val);
			if (this.onObjectAdded != null)
			{
				this.onObjectAdded(val);
			}

			// Self handlers are registered on the first cache, before the component handlers run,
			// so the first entity's components already reach them.
			if (!initializedSelfHandlers)
			{
				InitializeSelfHandlers();
			}

			componentHandlerManager.CallEntityAddHandlers(val);
			if (map.IsFinishedCaching)
			{
				val.InitAfterCaching();
			}

			return val;
		}

		protected abstract TEntity CreateNewEntity(GameEntityState objState);

		protected virtual void CacheObjInternal(TEntity obj)
		{
		}

		protected void UncacheObj(TEntity obj)
		{
			objects.Remove(obj.EntityId);
			UncacheObjInternal(obj);
			if (this.onObjectRemoved != null)
			{
				this.onObjectRemoved(obj);
			}

			if (!initializedSelfHandlers)
			{
				InitializeSelfHandlers();
			}

			componentHandlerManager.CallEntityRemoveHandlers(obj);
		}

		protected virtual void UncacheObjInternal(TEntity obj)
		{
		}
	}
}
