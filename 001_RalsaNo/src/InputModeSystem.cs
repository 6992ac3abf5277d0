/*
 * Base for the game's input modes. Activation registers the Esc and right-click handlers, sets the
 * mode's cursor and shows its context hint; deactivation undoes these and calls back the caller.
 * Each frame, Simulate turns the left mouse button's state into drag start, drag move, drag end or
 * plain mouse move calls that subclasses override. By default both Esc and a right click end the
 * mode.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
    public abstract class InputModeSystem {
	    #region Core variables
	    protected bool active = false;
	    protected InputManager inputManager;
	    /// <summary>
	    /// Callback given to ActivateMode; it also decides whether onExitMode fires.
	    /// </summary>
	    protected System.Action onModeDeactivated;
	    protected WorldPosition lastMousePosition;
	    /// <summary>
	    /// Non-null only while a left-button drag is in progress; Simulate uses it to choose
	    /// between drag handling and plain-move handling.
	    /// </summary>
	    protected WorldPosition dragStartWorldPosition;
	    
	    public event System.Action onExitMode;
	    protected string shownContextHint;
	    
	    protected virtual string ContextHintsText => null;
	    public bool IsActive => active;
		public virtual string DefaultCursor => "cursor-generic";
	    #endregion
	    
	    #region Initialize
	    public InputModeSystem(InputManager inputManager) {
		    this.inputManager = inputManager;
	    }
	    #endregion

	    #region Mode management
	    public virtual void ActivateMode(System.Action onModeDeactivated) {
			this.onModeDeactivated = onModeDeactivated;
			Register();
			SystemsManager.Instance.CursorManager.SetCursor(DefaultCursor);
			active = true;
			dragStartWorldPosition = null;
			// Cleared here; subclasses that need the mouse position set it again after calling
			// this.
			lastMousePosition = null;
			if(!string.IsNullOrEmpty(ContextHintsText)) {
				// A hint left over from an earlier activation is hidden before the new one is
				// shown.
				if(shownContextHint != null) {
					SystemsManager.Instance.PanelManager.HideContextHintsWindow(shownContextHint);
				}
				shownContextHint = ContextHintsText;
				SystemsManager.Instance.PanelManager.ShowContextHintsWindow(shownContextHint, ContextHintsWindowScript.PriorityInputMode);
			}
		}

	    public virtual void EscClicked() {
		    // Sets the not-handled flag to false, marking this Esc press as consumed by the mode.
		    SystemsManager.Instance.EscClickedAndNotHandled = false;
		    DeactivateMode();
	    }

	    public virtual void DeactivateMode() {
			// A second deactivation logs an exception and stops, so handlers are not unregistered
			// twice.
			if(!active) {
				UnityEngine.Debug.LogException(new LoggedException("Deactivating inactive input mode"));
				return;
			}
			active = false;

			Unregister();
			
			if (shownContextHint != null) {
				SystemsManager.Instance.PanelManager.HideContextHintsWindow(shownContextHint);
			}

			// onExitMode fires only when a deactivation callback was supplied, and after that
			// callback.
			if (onModeDeactivated != null) {
				onModeDeactivated();
				onExitMode?.Invoke();
			}
		}
	    
	    public virtual void Simulate(float deltaTime, float unscaledTime) {
			var mouseWorldPosition = inputManager.GetMapMousePosition();
		    // A new press starts a drag, a held button reports moves as DragMoved, and a release
		    // runs DragEnded. For example, press, move and release over three frames give
		    // DragStarted, DragMoved and DragEnded, with no MouseMovedNoDrag in between.
		    if (inputManager.IsMouseDownStart(0)) {
				DragStarted(mouseWorldPosition);
			} else if(inputManager.IsMouseHeld(0) && dragStartWorldPosition != null) {
			    if (lastMousePosition != mouseWorldPosition) {
				    DragMoved(mouseWorldPosition);
			    }
		    } else if(dragStartWorldPosition!= null) {
		        DragEnded();
		        lastMousePosition = mouseWorldPosition;
		        // Returning early skips the plain-move check on the frame the button is released.
		        return;
		    }
		    if(lastMousePosition != mouseWorldPosition && dragStartWorldPosition == null) {
			    MouseMovedNoDrag(mouseWorldPosition);
		    }
		    
		    lastMousePosition = mouseWorldPosition;
		}
	    #endregion
	    
	    #region Command registering
	    protected virtual void Register() {
		    inputManager.RegisterKeyPressed(KeyId.Cancel, EscClicked, false);
		    inputManager.RegisterMouseClick(1, RightMouseClicked);

	    }
	    protected virtual void Unregister() {
		    inputManager.UnregisterKeyPressed(KeyId.Cancel, EscClicked, false);
		    inputManager.UnregisterMouseClick(1, RightMouseClicked);
	    }
	    #endregion
	    
	    #region Commands
	    /// <summary>
	    /// A right click ends the mode unless a subclass overrides this.
	    /// </summary>
	    protected virtual void RightMouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position) {
		    DeactivateMode();
	    }
	    #endregion
	    #region Mouse control
	    protected virtual void DragStarted(WorldPosition newMousePosition) {
		    dragStartWorldPosition = newMousePosition;
	    }

	    protected virtual void DragMoved(WorldPosition newMousePosition) { }

	    protected virtual void DragEnded() {
		    dragStartWorldPosition = null;
	    }
	    
	    protected virtual void MouseMovedNoDrag(WorldPosition newMousePosition) { }
	    #endregion
    }
}
