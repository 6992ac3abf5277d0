/*
 * Grid drag input mode that passes the dragged start and end tiles to a caller-supplied callback,
 * with optional hint text and a settable default cursor. With singleSelect, it leaves the mode
 * after the first selection.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class SelectMultiTileGridInputMode : GridDragInputMode {
		public string defaultCursor;
		protected Action<GridPosition, GridPosition> onSelect;
		protected bool singleSelect;
		protected string hintsText;

		public override string DefaultCursor {
			get {
				return defaultCursor;
			}
		}

		protected override string ContextHintsText {
			get {
				return hintsText;
			}
		}

		public SelectMultiTileGridInputMode(Action<GridPosition, GridPosition> onSelect, 
				bool singleSelect = false, string hintsText = null) :
				base(SystemsManager.Instance.InputManager) {
			this.hintsText = hintsText;
			this.onSelect = onSelect;
			this.singleSelect = singleSelect;
		}
		
		protected override void PerformAction(GridPosition startPos, GridPosition endPos) {
			onSelect(startPos, endPos);
			if (singleSelect) {
				// Deactivation happens after the callback, so the callback still runs while the
				// mode is active.
				DeactivateMode();
			}
		}		
	}
}
