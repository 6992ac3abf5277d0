/*
 * Keeps the set of resource components and the subset whose map objects are enabled. It raises
 * onResourceAdded and onResourceRemoved when a component enters or leaves that subset. Membership
 * changes come from the object manager's add and remove handlers and from the disable system's
 * enable and disable events.
 */
using Infrastructure;
using System;
using System.Collections.Generic;

namespace RalsaNo
{
	public class ResourcesSystem
	{
		protected DisabledObjectsSystem disableSystem;

		public event Action<MapObjectComponentResource> onResourceAdded;
		public event Action<MapObjectComponentResource> onResourceRemoved;

		protected HashSet<MapObjectComponentResource> resourceComponents = new HashSet<MapObjectComponentResource>();
		/// <summary>
		/// Components whose objects are currently enabled; each listener event fires only when
		/// membership here changes.
		/// </summary>
		protected HashSet<MapObjectComponentResource> enabledResources = new HashSet<MapObjectComponentResource>();

		public ResourcesSystem(MapInstance map)
		{
			disableSystem = map.DisableSystem;
			map.ObjectsManager.RegisterComponentHandler<MapObjectComponentResource>(AddResource, RemoveResource);

			disableSystem.onObjectEnabled += ObjectEnabled;
			disableSystem.onObjectDisabled += ObjectDisabled;
		}

		protected void AddResource(MapObjectComponentResource component)
		{
			resourceComponents.Add(component);
			// A component added while its object is disabled raises no event until the object is
			// enabled.
			if (disableSystem.IsObjectEnabled(component.MapObject))
			{
				ResourceEnabled(component);
			}
			
		}

		protected void RemoveResource(MapObjectComponentResource component)
		{
			resourceComponents.Remove(component);
			if(enabledResources.Contains(component))
			{
				ResourceDisabled(component);
			}

			
		}

		protected void ResourceEnabled(MapObjectComponentResource component)
		{
			enabledResources.Add(component);

			onResourceAdded?.Invoke(component);
		}

		protected void ResourceDisabled(MapObjectComponentResource component)
		{
			enabledResources.Remove(component);

			onResourceRemoved?.Invoke(component);
		}

		protected void ObjectEnabled(MapObject obj)
		{
			MapObjectComponentResource[] comps = obj.GetComponentsOfType<MapObjectComponentResource>();

			foreach (MapObjectComponentResource comp in comps)
			{
				// The Contains check stops a component that is already counted from raising
				// onResourceAdded twice.
				if (!enabledResources.Contains(comp))
				{
					ResourceEnabled(comp);
				}
			}
		}

		protected void ObjectDisabled(MapObject obj)
		{
			MapObjectComponentResource[] comps = obj.GetComponentsOfType<MapObjectComponentResource>();

			foreach (MapObjectComponentResource comp in comps)
			{
				if (enabledResources.Contains(comp))
				{
					ResourceDisabled(comp);
				}
			}
		}
	}
}
