/*
 * Keeps, per component type, handlers to run when components of that type appear on or leave an
 * entity, and runs them as entities are cached and uncached. Registering wraps each typed callback
 * in an untyped delegate and stores it under the original delegate, in a TypeSubs bucket keyed by
 * the registered type. Dispatch walks every bucket and runs a bucket's handlers whenever the
 * component is an instance of its key, so one component can fire the handlers of several buckets,
 * such as one for a class and one for its base. CallEntityAddHandlers must run before
 * CallEntityRemoveHandlers for the same entity, since that pair subscribes to and then
 * unsubscribes from the entity's child-component events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Infrastructure;

using UnityEngine;
using UnityEngine.Serialization;

namespace RalsaNo
{
	public class ComponentHandlerManager<TEntity> where TEntity : GameEntity, IHasType
	{
		/// <summary>
		/// Handler for a component on the entity itself; it receives only the component.
		/// </summary>
		public delegate void InstanceHandler(GameComponent c);

		/// <summary>
		/// Handler for a component reached through the entity's type, so it also receives the
		/// entity it is being reported for.
		/// </summary>
		public delegate void TypeHandler(TEntity ent, GameComponent c);

		/// <summary>
		/// One bucket per type passed to a Register or Remove call; buckets are created on demand
		/// and are never removed, even once empty.
		/// </summary>
		protected Dictionary<Type, TypeSubs> subsPerType = new Dictionary<Type, TypeSubs>();

		public ComponentHandlerManager()
		{
		}

		public void RegisterComponentHandler<T>(Action<T> addFunc, Action<T> removeFunc)
		{
			GetTypeSubs<T>().RegisterHandler(addFunc, removeFunc);
		}

		public void RegisterTypeComponentHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc)
		{
			GetTypeSubs<T>().RegisterTypeHandler(addFunc, removeFunc);
		}

		public void RemoveComponentHandler<T>(Action<T> addFunc, Action<T> removeFunc)
		{
			GetTypeSubs<T>().RemoveHandler(addFunc, removeFunc);
		}

		public void RemoveTypeComponentHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc)
		{
			GetTypeSubs<T>().RemoveTypeHandler(addFunc, removeFunc);
		}

		/// <summary>
		/// Add handlers run first for instance components and then for type components. It
		/// subscribes to later child adds and removals before they run, so a component a handler
		/// adds (a power user's disabling, say) is reported too; the components present before are
		/// taken first, so none is reported twice.
		/// </summary>
		public TEntity CallEntityAddHandlers(TEntity obj)
		{
			GameComponent[] components = obj.GetComponents().ToArray();
			obj.onChildComponentAdded += CallComponentAddHandlers;
			obj.onChildComponentRemoved += CallComponentRemoveHandlers;
			foreach (GameComponent c in components)
			{
				CallComponentAddHandlers(c);
			}

			components = obj.TypeBase.TypeComponents.GetComponents().ToArray();
			foreach (GameComponent c2 in components)
			{
				CallComponentTypeAddHandlers(obj, (TypeComponent)c2);
			}

			return obj;
		}

		public void CallEntityRemoveHandlers(TEntity obj)
		{
			// Removal mirrors adding: instance handlers run first, then type handlers, and the
			// child-event subscriptions are dropped only after both, so components that removal
			// handlers remove are still reported.
			GameComponent[] components = obj.GetComponents().ToArray();
			foreach (GameComponent c in components)
			{
				CallComponentRemoveHandlers(c);
			}

			components = obj.TypeBase.TypeComponents.GetComponents().ToArray();
			foreach (GameComponent c2 in components)
			{
				CallComponentTypeRemoveHandlers(obj, (TypeComponent)c2);
			}

			obj.onChildComponentAdded -= CallComponentAddHandlers;
			obj.onChildComponentRemoved -= CallComponentRemoveHandlers;
		}

		/// <summary>
		/// Buckets are keyed by the exact T, so registering for a base class and for a subclass
		/// gives two separate buckets.
		/// </summary>
		protected TypeSubs GetTypeSubs<T>()
		{
			Type typeFromHandle = typeof(T);
			if (!subsPerType.ContainsKey(typeFromHandle))
			{
				subsPerType[typeFromHandle] = new TypeSubs();
			}

			return subsPerType[typeFromHandle];
		}

		protected void CallComponentAddHandlers(GameComponent comp)
		{
			foreach (KeyValuePair<Type, TypeSubs> item in subsPerType)
			{
				Type key = item.Key;
				// IsInstanceOfType matches subclasses and implemented interfaces, and this check
				// is what lets the cast inside the wrapper delegate succeed.
				if (!key.IsInstanceOfType(comp))
				{
					continue;
				}

				foreach (InstanceHandler value in item.Value.origToAddSub.Values)
				{
					value(comp);
				}
			}
		}

		protected void CallComponentTypeAddHandlers(TEntity obj, TypeComponent comp)
		{
			foreach (KeyValuePair<Type, TypeSubs> item in subsPerType)
			{
				Type key = item.Key;
				if (!key.IsInstanceOfType(comp))
				{
					continue;
				}

				foreach (TypeHandler value in item.Value.origToTypeAdd.Values)
				{
					value(obj, comp);
				}
			}
		}

		protected void CallComponentRemoveHandlers(GameComponent comp)
		{
			foreach (KeyValuePair<Type, TypeSubs> item in subsPerType)
			{
				Type key = item.Key;
				if (!key.IsInstanceOfType(comp))
				{
					continue;
				}

				foreach (InstanceHandler value in item.Value.origToRemoveSub.Values)
				{
					value(comp);
				}
			}
		}

		protected void CallComponentTypeRemoveHandlers(TEntity obj, TypeComponent comp)
		{
			foreach (KeyValuePair<Type, TypeSubs> item in subsPerType)
			{
				Type key = item.Key;
				if (!key.IsInstanceOfType(comp))
				{
					continue;
				}

				foreach (TypeHandler value in item.Value.origToTypeRemove.Values)
				{
					value(obj, comp);
				}
			}
		}

		public class TypeSubs
		{
			/// <summary>
			/// Each map is keyed by the caller's original delegate, so registering the same method
			/// again is ignored, and Remove finds the wrapper when given an equal delegate;
			/// delegates compare equal when their target and method match.
			/// </summary>
			public Dictionary<object, InstanceHandler> origToAddSub = new Dictionary<object, InstanceHandler>();

			public Dictionary<object, InstanceHandler> origToRemoveSub = new Dictionary<object, InstanceHandler>();

			public Dictionary<object, TypeHandler> origToTypeAdd = new Dictionary<object, TypeHandler>();

			public Dictionary<object, TypeHandler> origToTypeRemove = new Dictionary<object, TypeHandler>();

			public void RegisterHandler<T>(Action<T> addFunc, Action<T> removeFunc)
			{
				// Add and remove callbacks are tracked independently, and either may be null so
				// that only the other is registered.
				if (addFunc != null && !origToAddSub.ContainsKey(addFunc))
				{
					origToAddSub[addFunc] = delegate (GameComponent x)
				{
					// The double cast through object lets a GameComponent be converted to an
					// unconstrained T; it holds because dispatch only reaches this wrapper after
					// the type check.
					addFunc((T)(object)x);
				};
				}

				if (removeFunc != null && !origToRemoveSub.ContainsKey(removeFunc))
				{
					origToRemoveSub[removeFunc] = delegate (GameComponent x)
				{
					removeFunc((T)(object)x);
				};
				}
			}

			public void RemoveHandler<T>(Action<T> addFunc, Action<T> removeFunc)
			{
				if (addFunc != null)
				{
					// Removing a delegate that was never registered does nothing.
					origToAddSub.Remove(addFunc);
				}

				if (removeFunc != null)
				{
					origToRemoveSub.Remove(removeFunc);
				}
			}

			public void RegisterTypeHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc)
			{
				if (addFunc != null && !origToTypeAdd.ContainsKey(addFunc))
				{
					origToTypeAdd[addFunc] = delegate (TEntity o, GameComponent x)
				{
					addFunc(o, (T)(object)x);
				};
				}

				if (removeFunc != null && !origToTypeRemove.ContainsKey(removeFunc))
				{
					origToTypeRemove[removeFunc] = delegate (TEntity o, GameComponent x)
				{
					removeFunc(o, (T)(object)x);
				};
				}
			}

			public void RemoveTypeHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc)
			{
				if (addFunc != null)
				{
					origToTypeAdd.Remove(addFunc);
				}

				if (removeFunc != null)
				{
					origToTypeRemove.Remove(removeFunc);
				}
			}
		}
	}
}
