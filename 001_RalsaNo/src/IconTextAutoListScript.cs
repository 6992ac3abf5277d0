/*
 * Icon-and-text list that uses the getPrefabForItem delegate when assigned and otherwise the
 * serialized slabPrefab for every item.
 */
using UnityEngine;

namespace RalsaNo {
    public class IconTextAutoListScript : DelegateAutoListScript<IIconTextSlabData, IconTextSlabBase> {
        [SerializeField]
        protected IconTextSlabBase slabPrefab;

        protected override IconTextSlabBase GetPrefabForItem(IIconTextSlabData item) {
            if (getPrefabForItem != null) return getPrefabForItem(item);
            return slabPrefab;
        }
    }
}
