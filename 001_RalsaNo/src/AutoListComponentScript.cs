/*
 * Keeps one UI slab per item of a container under a layout group, with subclasses choosing each
 * item's prefab. ResetDisplay rebuilds all slabs in the order given by the sort keys. If the
 * container is an IContainer, its add and remove events then add or destroy single slabs. If it is
 * an IRequiresUpdate, a coroutine calls DoUpdate once per frame while the object is active.
 * Initialize must come before ResetDisplay, and slabs stays null until ResetDisplay first runs, so
 * Count, AllSlabs and GetSlab depend on it having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo {
	public abstract class AutoListComponentScript<T, P> : MonoBehaviour where T : IIdentifiable where P : MonoBehaviour, ISlab<T> {
		[SerializeField]
		protected MonoBehaviour items;

		protected IEnumerable<T> container;
		/// <summary>
		/// Maps each displayed item to its slab; ItemAdded, ItemRemoved and RefreshSlab all find
		/// slabs by the item's equality.
		/// </summary>
		protected Dictionary<T, P> slabs;
		/// <summary>
		/// Sort keys applied in list order, the first as the primary key; null keeps container
		/// order.
		/// </summary>
		private List<Func<T, double>> sorts;
		public List<Func<T, double>> Sorts {
			set { 
				sorts = value;
			}
		}
		/// <summary>
		/// Replaces any list set through Sorts with this single key.
		/// </summary>
		public Func<T, double> Sort {
			set {
				sorts = new List<Func<T, double>>(1);
				sorts.Add(value);
			}
		}
		
		public int Count {
			get {
				return this.slabs.Count;
			}
		}
		
		public IEnumerable<P> AllSlabs {
			get { return this.slabs.Values; }
		}

		public IEnumerable<T> AllItems {
			get { return this.slabs.Keys; }
		}

		/// <summary>
		/// Falls back to the first LayoutGroup among the children when items isn't assigned in the
		/// inspector; CreateSlab parents every slab under items.transform.
		/// </summary>
		protected virtual void Awake() {
			if( items == null ) {
				items = this.GetComponentInChildren<LayoutGroup>();
			}
			if( items == null ) {
				Debug.LogError("Couldn't find LayoutGroup in "+base.name);
			}
		}

		protected void OnDestroy() {
			RemoveListeners();
		}

		/// <summary>
		/// Unity stops a component's coroutines when its object is deactivated, so the update loop
		/// is started again on each enable.
		/// </summary>
		protected void OnEnable() {
			IRequiresUpdate uc;
			if( (uc=this.container as IRequiresUpdate)!=null ) {
				StartCoroutine(UpdateContainerCoroutine(uc));
			}
		}

		public virtual void Initialize(IEnumerable<T> container) {
			// Unsubscribes from the previous container first, so its events no longer reach this
			// list.
			this.RemoveListeners();
			this.container = container;
			IContainer<T> observable;
			if( (observable=container as IContainer<T>)!=null ) {
				observable.onItemAdded += ItemAdded;
				observable.onItemRemoved += ItemRemoved;
			}

			// StartCoroutine can't run on an inactive object, and OnEnable starts the loop later
			// in that case; StopAllCoroutines leaves only the loop for the new container running.
			if( this.gameObject.activeInHierarchy) {
				IRequiresUpdate uc;
				if( (uc=this.container as IRequiresUpdate)!=null ) {
					StopAllCoroutines();
					StartCoroutine(UpdateContainerCoroutine(uc));
				} else {
					StopAllCoroutines();
				}
			}
		}

		public P GetSlab(T item) {
			return this.slabs[item];
		}

		public IEnumerable<P> GetAllSlabs() {
			if (this.slabs == null) {
				return null;
			}
			return this.slabs.Values;
		}

		public virtual void ResetDisplay() {
			if (this.container == null) {
				Debug.LogError("Container is null");
				return;
			}
			// Every child under items is destroyed and the map rebuilt, so slabs added by events
			// are recreated too.
			items.transform.DestroyChildren();
			this.slabs = new Dictionary<T, P>();
			IEnumerable<T> displayItems = container;
			if (sorts != null) {
				IOrderedEnumerable<T> ordered = null;
				// Example: with keys [cost, name] this builds OrderBy(cost).ThenBy(name); an empty
				// list leaves ordered null and keeps container order.
				for (int i = 0; i < sorts.Count; ++i) {
					if (ordered == null) {
						ordered = displayItems.OrderBy(sorts[i]);
					} else {
						ordered = ordered.ThenBy(sorts[i]);
					}
				}
				if (ordered != null) {
					displayItems = ordered;
				}
			}
			int index = 0;
			foreach (var entity in displayItems) {
				// The running index becomes the sibling index, so the slab order under the layout
				// group follows the sorted order.
				AddSlab(entity, index++);
			}
		}

		public void RefreshSlab(T item) {
			this.slabs[item].gameObject.SetActive(ShouldShow(item));
			this.slabs[item].Enabled = ShouldEnable(item);
			this.slabs[item].Refresh();
		}

		#region Subclass to implement methods
		protected abstract P GetPrefabForItem(T item);

		protected virtual void AddSlab(T item, int index) {
			if (this.slabs == null) {
				return;
			}
			// The SlabInitialized hook runs after the slab's own Initialize and before Enabled and
			// visibility are applied.
			this.slabs[item] = CreateSlab(item, index);
			SlabInitialized(this.slabs[item], item, index);
			this.slabs[item].Enabled = ShouldEnable(item);
			this.slabs[item].gameObject.SetActive(ShouldShow(item));
		}

		protected virtual UnityEngine.Events.UnityAction GetOnClick(T item) {
			return null;
		}
		protected virtual UnityEngine.Events.UnityAction GetOnHover(T item) {
			return null;
		}
		protected virtual UnityEngine.Events.UnityAction GetOnUnhover(T item) {
			return null;
		}
		protected virtual string GetClickSound(T item) {
			return "click";
		}
		protected virtual UnityActions GetActions(T item) {
			return new UnityActions {
				onClick = GetOnClick(item),
				onHover = GetOnHover(item),
				onUnhover = GetOnUnhover(item),
				getClickSound = () => GetClickSound(item)
			};
		}

		/// <summary>
		/// Names the instance like "Row (iron)" for prefab Row and item key iron.
		/// </summary>
		protected P CreateSlab(T item, int index) {
			P slab = GetPrefabForItem(item).InstantiateChild(items.transform);
			slab.transform.SetSiblingIndex(index);
			slab.name = string.Format("{0} ({1})", GetPrefabForItem(item).name, item.Key);
			slab.Initialize(item, GetActions(item), GetProperties(item));
			return slab;
		}

		protected void RemoveListeners() {
			if (this.container == null) {
				return;
			}
			IContainer<T> observable;
			if( (observable=this.container as IContainer<T>)!=null ) {
				observable.onItemAdded -= ItemAdded;
				observable.onItemRemoved -= ItemRemoved;
			}
		}

		// override this component if some items are supposed to be shown/hidden
		protected virtual bool ShouldShow(T item) {
			return true;
		}
		
		// override this component if some items are supposed to be enabled/disabled
		protected virtual bool ShouldEnable(T item)
		{
			return true;
		}
		
		// if the children are supposed to be reorderable, set this to true;
		protected virtual bool AreChildrenReorderable() {
			return false;
		}
		// override this method for reordering slabs
		protected virtual void ItemReordered(T item, int newIndex) {}
		protected virtual void SlabInitialized(P slab, T item, int index) {}
		// these properties get passed to the initialize function of each slab
		protected virtual object[] GetProperties(T item) {
			return new object[0];
		}
		#endregion

		#region Callbacks when container changes
		/// <summary>
		/// The index is the item's position in the container's own enumeration, not in the sorted
		/// order, so the third element gets index 2; an item that isn't found adds nothing.
		/// </summary>
		protected virtual void ItemAdded(string id, T item) {
			int index = 0;
			foreach (var obj in container) {
				if (EqualityComparer<T>.Default.Equals(obj, item)) {
					AddSlab(item, index);
					return;
				}
				++index;
			}
		}

		protected virtual void ItemRemoved(string id, T item) {
			if (this.slabs == null) {
				return;
			}
			if (!this.slabs.ContainsKey(item)) {
				return;
			}
			
			// Destroy takes effect at frame end, but the entry is removed at once, so lookups stop
			// finding the item immediately.
			Destroy(this.slabs[item].gameObject);
			this.slabs.Remove(item);
		}
		#endregion

		#region Coroutines for IRequiresUpdate
		/// <summary>
		/// Runs until stopped, with one DoUpdate per frame.
		/// </summary>
		protected virtual IEnumerator UpdateContainerCoroutine(IRequiresUpdate cont) {
			while (true) {
				cont.DoUpdate();
				yield return null;
			}
		}
		#endregion
	}
}
