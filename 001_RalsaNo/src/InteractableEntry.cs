/*
 * Pairs a map entity with its interactable component.
 */
namespace RalsaNo {
	public class InteractableEntry {
		public MapEntity mapEntity;
		public IInteractableComponent interactableComponent;
	}
}
