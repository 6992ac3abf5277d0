/*
 * Shows a prefab for each edge-display component on the map and keeps those displays in step with
 * the map's components. Create builds a GameObject with this script. Initialize then stores the
 * map and display manager, subscribes EdgeAdded and EdgeRemoved to the map's object manager, and
 * sends the components already present through EdgeAdded. OnDestroy unsubscribes.
 */
namespace RalsaNo;
using System.Collections.Generic;

using UnityEngine;
using Infrastructure;

public class CityEdgesDisplayManager : MonoBehaviour
{
	/// <summary>
	/// Holds the container made for each component from EdgeAdded until EdgeRemoved, so that
	/// removal can find the display to take down.
	/// </summary>
	private Dictionary<MapObjectComponentEdgeDisplay, PrefabDisplayContainer> componentToDisplay = new Dictionary<MapObjectComponentEdgeDisplay, PrefabDisplayContainer>();
	private PrefabDisplayManager prefabDisplay;
	private MapInstance map;

	private void OnDestroy()
	{
		Unregister();
	}

	public static CityEdgesDisplayManager Create(Transform parent, MapInstance map, PrefabDisplayManager prefabDisplay)
	{
		var edgeManager = new GameObject("CityEdgesDisplayManager").AddComponent<CityEdgesDisplayManager>();
		edgeManager.transform.SetParent(parent);
		edgeManager.Initialize(edgeManager.transform, map, prefabDisplay);

		return edgeManager;
	}

	public void Initialize(Transform parent, MapInstance map, PrefabDisplayManager prefabDisplay)
	{
		this.map = map;
		this.prefabDisplay = prefabDisplay;
		Register();

		SetupInitialEdges();
	}

	protected void Register()
	{
		map.ObjectsManager.RegisterComponentHandler<MapObjectComponentEdgeDisplay>(EdgeAdded, EdgeRemoved);
	}

	protected void Unregister()
	{
		// map is only set by Initialize, so a component destroyed before Initialize never
		// subscribed and has nothing to remove.
		if (map != null)
			map.ObjectsManager.RemoveComponentHandler<MapObjectComponentEdgeDisplay>(EdgeAdded, EdgeRemoved);
	}

	protected void SetupInitialEdges()
	{
		var components = map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentEdgeDisplay>();

		foreach (var component in components)
			EdgeAdded(component);
	}

	protected void EdgeAdded(MapObjectComponentEdgeDisplay edge)
	{
		// The prefab is loaded from under "MapObjects/" and placed at the owning object's center
		// plus the component's own offset.
		var container = new PrefabDisplayContainer("MapObjects/" + edge.PrefabName, edge.MapObject.CenterPosition.ToVector3() + edge.PrefabPosition, edge.EulerAngles, edge.Name);
		prefabDisplay.AddDisplay(container, transform);
		componentToDisplay[edge] = container;
	}

	protected void EdgeRemoved(MapObjectComponentEdgeDisplay edge)
	{
		// A component with no stored container is ignored.
		var container = componentToDisplay.GetOrDefault(edge);
		if (container != null)
		{
			prefabDisplay.RemoveDisplay(container);
			componentToDisplay.Remove(edge);
		}
	}
}
