/*
 * Unit display definition whose prefab names are prefixed with "Units/" when a prefab is set.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
public class UnitPrefabDisplay : MapEntityPrefabDisplay, IUnitDisplayDefinition
{
	public UnitPrefabDisplay(UnitType type, ConfigEntity config) : base(type, config)
	{
		if (prefabName != null) {
			prefabName = "Units/" + prefabName;
		}
	}
}
}
