/*
 * Sets up the settings window: three volume controls tied to mixer parameters, a resolution
 * dropdown with a fullscreen toggle, three saved toggles and a button that opens key binding. The
 * static properties read the toggles' saved values by the same keys and defaults that Initiaze
 * passes, so other code can query them without the window open. SetMouseConfinement applies the
 * cursor state: third-person view forces a locked, hidden cursor, and other views follow the
 * confine setting.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Infrastructure;
using TMPro;

namespace RalsaNo
{
    /// <summary>
    /// Window script for the settings window.
    /// </summary>
    public class SettingsWindowScript : WindowPanelBaseScript
    {
        // Display Settings Files
        public const string MusicSetting = "MusicVolume";
        /// <summary>
        /// Public so other code can use the same mixer parameter and setting names. The master
        /// volume uses the literal "MasterVolume" instead.
        /// </summary>
        public const string SfxSetting = "SfxVolume";

        [SerializeField] protected AudioMixer audioMixer = null;
        [SerializeField] protected Transform controlsParent = null;
        [SerializeField] protected SettingsVolumeScript masterVolume = null;
        [SerializeField] protected SettingsVolumeScript musicVolume = null;
        [SerializeField] protected SettingsVolumeScript sfxVolume = null;
        [SerializeField] protected SettingsDropdownScript resolutionControl = null;
        [SerializeField] protected SettingsToggleScript fullscreenToggle = null;
        [SerializeField] protected SettingsToggleScript confineCursorToggle = null;
        [SerializeField] protected SettingsToggleScript takeoffViewToggle = null;
        [SerializeField] protected SettingsToggleScript targetMarkerToggle = null;
        [SerializeField] protected TextButtonSlabScript keyBindButton = null;

        /// <summary>
        /// Reads the same key and default (true) that confineCursorToggle is given in Initiaze, so
        /// both agree before anything is saved.
        /// </summary>
        public static bool IsMouseConfined
        {
            get => SettingsToggleScript.GetValueStatic("mouse-confine", true);
        }

        public static bool IsTakeoffView => SettingsToggleScript.GetValueStatic("takeoff-view", true);

        /// <summary>
        /// Defaults to false, matching the targetMarkerToggle setup. The two other toggles default
        /// to true.
        /// </summary>
        public static bool IsAimingMarker => SettingsToggleScript.GetValueStatic("target-marker", false);

        #region Public Methods
        /// <summary>
        /// Set up the initial display for the Settings Window.
        /// </summary>
        public void Initiaze()
        {
            Initialize(TextUtils.GetText("windows.settings.title"));

            // Set up controls in Unity
            masterVolume.Initialize(audioMixer, "MasterVolume", "master-volume");
            musicVolume.Initialize(audioMixer, MusicSetting, "music-volume");
            sfxVolume.Initialize(audioMixer, SfxSetting, "sfx-volume");

            SetupResolutionControls();

            // Only the cursor toggle gets a callback, so the cursor changes as soon as it is
            // switched. The takeoff and target marker values are read on demand through the static
            // properties.
            confineCursorToggle.Initialize(SetMouseConfinement, "mouse-confine", true);
            takeoffViewToggle.Initialize(null, "takeoff-view", true);
            targetMarkerToggle.Initialize(null, "target-marker", false);

            keyBindButton.Initialize(null, new UnityActions()
            {
                onClick = () => PanelManagerScript.OpenKeyBindWindow()
            });
        }

        /// <summary>
        /// Applies the cursor state from the saved confine setting, except in third-person view.
        /// </summary>
        public static void SetMouseConfinement()
        {
            // Lock onto center in 3rd person
            if (CameraScript.Instance != null && CameraScript.Instance.IsThird)
            {
                // Third-person view locks the cursor to the center; the saved confine setting
                // applies only outside third person.
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                // Returns early so the saved confine setting cannot undo the center lock.
                return;
            }

            SetMouseConfinement(IsMouseConfined);
        }

        public static void SetMouseConfinement(bool confine)
        {
            // Confined keeps the cursor inside the game window, and None frees it.
            Cursor.lockState = confine ? CursorLockMode.Confined : CursorLockMode.None;
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Handler for display refresh.
        /// </summary>
        protected override void RefreshDisplay()
        {
            // Only the volume controls are refreshed. The resolution and toggle controls keep the
            // state set in Initiaze.
            masterVolume.RefreshDisplay();
            musicVolume.RefreshDisplay();
            sfxVolume.RefreshDisplay();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Set up resolution dropdown and fullscreen.
        /// </summary>
        private void SetupResolutionControls()
        {
            // Drops resolutions with an aspect ratio of 1.3 or less. For example, 1280 x 1024
            // (1.25) is removed, while 1024 x 768 (about 1.333) is kept.
            var minAspect = 1.3f;
            Resolution[] resolutions = Screen.resolutions.Where(x => (x.width / (float)x.height) > minAspect).ToArray();
            // These labels, such as "1920 x 1080", serve as both the option values and the display
            // texts, so the current resolution is matched by comparing strings.
            var resTexts = resolutions.Select(x => $"{x.width} x {x.height}").ToArray();
            // Exclusive fullscreen reports the display mode through Screen.currentResolution,
            // while windowed modes use the window size. If the result is not in the list, IndexOf
            // returns -1 and the selection falls back to index 0.
            var curRes = (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen) ? $"{Screen.currentResolution.width} x {Screen.currentResolution.height}" : $"{Screen.width} x {Screen.height}";

            // Find index of what is current
            int selectedIndex = Math.Max(0, Array.IndexOf(resTexts, curRes));

            // Setup normal resolution
            resolutionControl.Initialize(resTexts, resTexts, (index, s) =>
            {
                // The index points into the filtered resolutions array, which is in the same order
                // as resTexts because both come from it.
                Resolution reso = resolutions[index];
                // Keeps the current fullscreen mode, so picking a resolution never toggles
                // fullscreen.
                Screen.SetResolution(reso.width, reso.height, Screen.fullScreenMode, reso.refreshRate);
            }, "resolution", selectedIndex, "windows.settings");

            // Setup fullscreen
            fullscreenToggle.Initialize((val) =>
            {
                var reso = Screen.currentResolution;
                // Switches mode at the current display resolution.
                Screen.SetResolution(reso.width, reso.height, val ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed, reso.refreshRate);
                // Update others with current res
                resolutionControl.SetSelectedOption($"{reso.width} x {reso.height}", $"{reso.width} x {reso.height}");
                // The dropdown is locked while in exclusive fullscreen, matching the initial state
                // set below.
                resolutionControl.SetInteractive(!val);
            }, "fullscreen", Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen, true);

            // Setup not selectable is full screen mode
            resolutionControl.SetInteractive(Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen);
        }
        #endregion
    }
}
