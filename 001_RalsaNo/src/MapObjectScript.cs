/*
 * Puts a warning marker above a displayed map object while the map's warning manager lists
 * warnings for it. Register shows a marker for warnings already present and subscribes to the
 * manager's add and remove events. The marker is built from the object's full warning list. On
 * each removal it is destroyed and rebuilt from what remains. Visibility set through
 * SetWarningsShown carries over to each rebuilt marker.
 */
namespace RalsaNo;

using System;
using Infrastructure;

public class MapObjectScript : MapEntityScript
{
	bool showWarnings = true;

	private DisabledObjectsSystem disabledSystem;

	private MapObjectWarningManager warningManager;

	private MapObjectWarningAreaScript warningObj;

	/// <summary>
	/// The flag is the desired visibility; it is stored so a marker created later starts in the
	/// same state.
	/// </summary>
	public void SetWarningsShown(bool show)
	{
		showWarnings = show;
		if (warningObj != null)
			warningObj.gameObject.SetActive(show);
	}

	protected override void Unregister()
	{
		if (disabledSystem != null)
		{
			warningManager.onWarningAdded -= WarningAdded;
			warningManager.onWarningRemoved -= WarningRemoved;
		}

		base.Unregister();
	}

	protected override void Register()
	{
		// The cast assumes the displayed entity is a MapObject.
		var obj = (MapObject)entity;

		disabledSystem = obj.MapInstance.DisableSystem;

		warningManager = obj.MapInstance.WarningManager;
		var warnings = warningManager.GetObjectWarnings(obj);
		if (warnings != null && !warnings.IsEmpty())
			ShowWarnings(obj);

		warningManager.onWarningAdded += WarningAdded;
		warningManager.onWarningRemoved += WarningRemoved;

		base.Register();
	}

	protected void WarningAdded(MapObject obj, MapObjectWarningData warning)
	{
		// The shared manager raises these events for every object, so other objects are ignored.
		// An existing marker is left as it is.
		if (obj != entity || warningObj != null)
			return;
		ShowWarnings(obj);
	}

	protected void WarningRemoved(MapObject obj, MapObjectWarningData warning)
	{
		if (obj != entity || warningObj == null)
			return;
		// Destroys the marker, then rebuilds it from the remaining warnings, or leaves it gone if
		// none remain.
		HideWarnings(obj);
		var warnings = warningManager.GetObjectWarnings(obj);
		if (warnings == null || warnings.IsEmpty())
			return;
		ShowWarnings(obj);
	}

	protected void ShowWarnings(MapObject obj)
	{
		var warnings = warningManager.GetObjectWarnings(obj);
		var prefab = ResourceLoader<MapObjectWarningAreaScript>.GetResource("Prefabs/Markers", "MapObjWarningsPrefab");
		warningObj = Instantiate(prefab);
		warningObj.transform.localScale = prefab.transform.localScale;
		warningObj.transform.SetParent(transform);
		// Raised above the shared marker offset by the object type's height.
		warningObj.transform.localPosition = NumericConstants.TempDisableMarkerPosition + (UnityEngine.Vector3.up * obj.Type.Height);

		warningObj.Initialzie(warnings, obj);

		SetWarningsShown(showWarnings);
	}

	protected void HideWarnings(MapObject obj)
	{
		Destroy(warningObj.gameObject);
		warningObj = null;
	}
}
