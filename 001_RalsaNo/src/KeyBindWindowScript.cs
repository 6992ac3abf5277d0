/*
 * Rebuilds one key-binding control per configurable key, in KeyBindingUtils order, each time
 * Initialize runs. The reset button restores the default keys and runs Initialize again, so the
 * controls show the new values.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo {
    //shows the configurable key bindings and lets the player reset them
    public class KeyBindWindowScript : WindowPanelBaseScript {
        [SerializeField]
        protected Transform controlsParent;

        [SerializeField]
        protected SettingsKeyBindControl controlPrefab;
        [SerializeField]
        protected TextButtonSlabScript resetButton;

        //close window if the cancel key is hit
        private void Update() {
            // Ignored while a key prompt is open, so a cancel that ends the prompt doesn't also
            // close this window. Nothing happens when there is no InputManager.
            if(InputManager.Instance?.IsKeyDown(KeyId.Cancel) == true && !KeyPromptWindowScript.IsOpenStatic) {
                Close();
            }
        }

        public void Initialize() {
            Initialize(TextUtils.GetText("windows.keybind.title"));

            // Clearing first keeps a second Initialize, such as the one after a reset, from
            // duplicating controls.
            controlsParent.DestroyChildren();
            foreach(KeyId key in KeyBindingUtils.KeysByOrder) {
                if(KeyBindingUtils.IsConfigurable(key)) {
                    var control = Utils.InstantiateChild(controlPrefab, controlsParent);
                    control.Initialize(key);
                }
            }

            resetButton.Initialize(new TextSlabContent(TextUtils.GetText("windows.keybind.reset"), null, "reset"), new UnityActions() { onClick = ResetClicked});
        }

        //reset the keys
        void ResetClicked() {
            KeyBindingUtils.ResetKeys();
            Initialize();
        }
    }
}
