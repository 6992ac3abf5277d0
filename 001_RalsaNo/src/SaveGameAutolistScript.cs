/*
 * Save game list that uses the getPrefabForItem delegate when present and otherwise the serialized
 * slabPrefab.
 */
using UnityEngine;

namespace RalsaNo {
    public class SaveGameAutolistScript : DelegateAutoListScript<SaveGameMetadata, SaveGameSlabScript> {
        [SerializeField]
        protected SaveGameSlabScript slabPrefab;

        protected override SaveGameSlabScript GetPrefabForItem(SaveGameMetadata item) {
            if (getPrefabForItem != null) return getPrefabForItem(item);
            return slabPrefab;
        }
    }
}
