/*
 * Lists the building upgrades of a map object type and builds the upgrade widget for the currently
 * selected object. Upgrades is computed on first access by GetUpgrades and then kept in _upgrades.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjTypeComponentUpgradable : TypeComponent
    {
        protected HashSet<BuildingUpgradeType> _upgrades;
        public HashSet<BuildingUpgradeType> Upgrades => _upgrades ?? (_upgrades = GetUpgrades()); 
        public float OrderValue => 99;

        public MapObjTypeComponentUpgradable(
            GameComponentState state,
            TypeEntity entity,
            ConfigEntity componentConfig)
            : base(state, entity, componentConfig)
        {
            if (!(entity.Type is MapObjectType))
            {
                Debug.LogException(new LoggedException("MapObjTypeComponentUpgradable did not receive a MapObjectType but " + entity.Type.GetType().Name));
            }
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetBuildingUpgradesScript.Create(this, SelectedObjectPanelScript.Instance.SelectedObject);
        }

        public HashSet<BuildingUpgradeType> GetUpgrades()
        {
            HashSet<BuildingUpgradeType> upgrades = new HashSet<BuildingUpgradeType>();
            MapObjectType mapObjectType = (MapObjectType)TypeBase;
            // Upgrade types are found by the key pattern "{Key}-{i}", starting at 2 and stopping
            // at the first missing number. For a type keyed "mill" with "mill-2" and "mill-3"
            // registered, both are added and the loop ends at "mill-4", so a gap ends the search.
            int i = 2;
            while (
                TypesManager.Instance.HasEntity<BuildingUpgradeType>($"{mapObjectType.Key}-{i}")
                )
            {
                upgrades.Add(TypesManager.Instance.GetByKey<BuildingUpgradeType>($"{mapObjectType.Key}-{i}"));
                i++;
            }

            return upgrades;
        }
    }
}
