/*
 * Destination selection list that uses the getPrefabForItem delegate when one is assigned and
 * otherwise the serialized slabPrefab.
 */
using UnityEngine;

namespace RalsaNo {
    public class DestinationSelectionAutoListScript : DelegateAutoListScript<MapGenParams, DestinationSelectionSlabScript> {
        [SerializeField]
        protected DestinationSelectionSlabScript slabPrefab;

        protected override DestinationSelectionSlabScript GetPrefabForItem(MapGenParams item) {
            if (getPrefabForItem != null) return getPrefabForItem(item);
            return slabPrefab;
        }
    }
}
