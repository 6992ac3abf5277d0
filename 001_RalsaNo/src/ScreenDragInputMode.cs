/*
 * Base for input modes that act on a screen-space rectangle dragged with the mouse. The start
 * point is captured in screen pixels, and a UI highlight rectangle follows the drag. On release,
 * the subclass's PerformAction receives both corners before the preview is hidden.
 */
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo {
	public abstract class ScreenDragInputMode : InputModeSystem {
		protected Vector3 dragStart;
		protected RectTransform highlightObj;

		protected ScreenDragInputMode(InputManager inputManager) : base(inputManager) {
		}
		
		public override void DeactivateMode() {
			DestroyPreviews();
			base.DeactivateMode();
		}
		
		protected override void DragStarted(WorldPosition newMousePosition) {
			base.DragStarted(newMousePosition);
			dragStart = Input.mousePosition;
		}

		protected override void DragMoved(WorldPosition newMousePosition) {
			base.DragMoved(newMousePosition);
			UpdateDragPreview(Input.mousePosition);
		}

		protected override void DragEnded() {
			PerformAction(dragStart, Input.mousePosition);
			base.DragEnded();
			DestroyPreviews();
		}

		protected abstract void PerformAction(Vector3 dragStart, Vector3 dragEnd);

		protected virtual void DestroyPreviews() {
			// The highlight is hidden rather than destroyed, because UpdateDragPreview shows the
			// same object again on the next drag.
			highlightObj.gameObject.SetActive(false);
		}

		protected virtual void UpdateDragPreview(Vector3 dragEnd) {
			Vector3 lowerLeft = Vector3.Min(dragStart, dragEnd);
			Vector3 upperRight = Vector3.Max(dragStart, dragEnd);
			
			Vector3 delta = upperRight - lowerLeft;
			Vector3 deltaDiv2 = delta / 2;
			// Example: a drag from (100,50) to (40,200) gives corners (40,50) and (100,200), size
			// (60,150) and center (70,125).
			Vector3 pos = upperRight - deltaDiv2;

			highlightObj.anchoredPosition = pos;
			highlightObj.sizeDelta = delta;
			highlightObj.gameObject.SetActive(true);
		}
	}
}
