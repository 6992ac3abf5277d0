/*
 * Autolist component whose hooks are set as delegate fields instead of overridden in a subclass.
 * Each override calls its delegate when one is assigned and otherwise falls back to the base
 * behaviour. The exceptions are GetPrefabForItem, which calls getPrefabForItem directly, and
 * AreChildrenReorderable, which returns isReorderable. The subclasses shown override
 * GetPrefabForItem to pick a prefab.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    /// <summary>
    /// An AutoListComponentScript meant for one-or-two offs: assigning methods to the base methods to simplify class-inheritance boilerplate.
    /// </summary>
    public class DelegateAutoListScript<T, P> : AutoListComponentScript<T, P>
    where T : IIdentifiable
    where P : MonoBehaviour, ISlab<T> {
        public Func<T, UnityActions> getActions;
        public Func<T, bool> shouldEnable;
        public Func<T, bool> shouldShow;
        public Action<P, T, int> slabInitialized;
        public Action<T, int> itemReordered;
        public Func<T, object[]> getProperties;
        public Func<T, P> getPrefabForItem;
        public Func<T, bool> getDisableAllHovers;

        /// <summary>
        /// Hidden from the Inspector, so it is set from code; AreChildrenReorderable returns it.
        /// </summary>
        [HideInInspector]
        public bool isReorderable;

        protected override P GetPrefabForItem(T item) {
            // There is no fallback here: getPrefabForItem must be assigned unless a subclass
            // overrides this method.
            return getPrefabForItem(item);
        }

    #region AutoList Methods

        protected override UnityActions GetActions(T item) {
            if (getActions == null)
                return base.GetActions(item);
            return getActions(item);
        }

        protected override bool ShouldShow(T item) {
            if (shouldShow == null)
                return base.ShouldShow(item);
            return shouldShow(item);
        }

        protected override bool ShouldEnable(T item) {
            if (shouldEnable == null)
                return base.ShouldEnable(item);
            return shouldEnable(item);
        }

        protected override bool AreChildrenReorderable() {
            return isReorderable;
        }

        protected override void ItemReordered(T item, int newIndex) {
            if (itemReordered == null) {
                base.ItemReordered(item, newIndex);
                return;
            }

            itemReordered(item, newIndex);
        }

        protected override object[] GetProperties(T item) {
            if (getProperties == null)
                return base.GetProperties(item);
            return getProperties(item);
        }

        protected override void SlabInitialized(P slab, T item, int index) {
            // The hover-disabling delegate runs before either initializer path, so it applies
            // whether or not slabInitialized is set.
            if (getDisableAllHovers != null) slab.DisableAllTooltips = getDisableAllHovers(item);
            if (slabInitialized == null) {
                base.SlabInitialized(slab, item, index);
                return;
            }

            slabInitialized(slab, item, index);
        }

    #endregion
    }
}
