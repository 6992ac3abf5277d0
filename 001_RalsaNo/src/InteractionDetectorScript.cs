/*
 * Keeps the set of interactable map entities whose colliders currently touch this object's
 * collider. Collision events are routed to the trigger handlers. Entering records one entry per
 * clickable script that has an interactable component, grouped under that collider. Leaving or
 * disabling the collider removes its whole group.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class InteractionDetectorScript : MonoBehaviour {
		protected Dictionary<Collider, HashSet<InteractableEntry>> colliderToInteractable;
		protected HashSet<InteractableEntry> interactables;

		private void Awake() {
			colliderToInteractable = new Dictionary<Collider, HashSet<InteractableEntry>>();
			interactables = new HashSet<InteractableEntry>();
		}

		private void OnCollisionEnter(Collision collision) {
			OnTriggerEnter(collision.collider);
		}
		
		private void OnCollisionExit(Collision collision) {
			OnTriggerExit(collision.collider);
		}

		private void OnTriggerEnter(Collider other) {
			bool objectsMatched = false;
			
			foreach (var clickable in other.GetComponents<IClickableMapScript>()) {
				MapEntity mapEntity = clickable.MapEntity.ThisMapEntity;
			
				IInteractableComponent interactableComponent = null;
				if (mapEntity is TypedMapEntity typedMapEntity) {
					// The entity's type components are checked first; the entity's own components
					// are only a fallback.
					interactableComponent = typedMapEntity.TypeBase.TypeComponents.GetComponentOfType<IInteractableComponent>();
				}

				if (interactableComponent == null) {
					interactableComponent = mapEntity.GetComponentOfType<IInteractableComponent>();
				}
				
				if (interactableComponent != null) {
					var entry = new InteractableEntry() { interactableComponent = interactableComponent, mapEntity = mapEntity };
					interactables.Add(entry);
					colliderToInteractable.GetOrAddNew(other).Add(entry);
					objectsMatched = true;
				}
			}

			if (objectsMatched) {
				// A helper component is added so that disabling the other object also runs
				// OnTriggerExit and clears its entries.
				other.gameObject.AddComponent<NotifyMeWhenDisabledScript>().onDisabled += () => OnTriggerExit(other);
			}
		}

		private void OnTriggerExit(Collider other) {
			if (colliderToInteractable.ContainsKey(other)) {
				foreach (var entry in colliderToInteractable[other]) {
					interactables.Remove(entry);
				}
				colliderToInteractable.Remove(other);
				// Removes the helper added on enter.
				Destroy(other.gameObject.GetComponent<NotifyMeWhenDisabledScript>());
			}
		}

		public IEnumerable<InteractableEntry> GetInteractables() {
			return interactables;
		}
	}
}
