using Infrastructure;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Script for the save/load windows.
    /// </summary>
    public class SaveLoadWindowScript : WindowPanelBaseScript
    {
        // Serialized Fields
        [SerializeField] private SaveGameAutolistScript savesAutoList = null;

        // Protected Fields
        protected List<SaveGameMetadata> saves;

        // Public Properties

        #region Public Methods
        /// <summary>
        /// Get the currently opened instance of save load window.
        /// </summary>
        public static SaveLoadWindowScript Instance { get; protected set; }

        /// <summary>
        /// Set up the initial display for the save load Window.
        /// </summary>
        /// <param name="title">The title of the panel.</param>
        /// <param name="saves">Saves from which to create content.</param>
        /// <param name="allowUnsupportedBuilds">Whether to allow unsupported builds.</param>
        /// <param name="onClickAction">Action to perform on click.</param>
        public void Initialize(
            string title,
            List<SaveGameMetadata> saves,
            bool allowUnsupportedBuilds,
            Action<SaveGameMetadata> onClickAction)
        {
            Initialize(title);

            Instance = this;
            this.saves = saves;
            savesAutoList.Initialize(saves);
            // A null filter enables every save; otherwise saves with builds below
            // MinSavegameVersion are disabled.
            savesAutoList.shouldEnable = allowUnsupportedBuilds ? null : (x => x.buildNum >= GameConfig.MinSavegameVersion);
            savesAutoList.getActions = x => new UnityActions() { onClick = () => onClickAction(x) };
        }

        /// <summary>
        /// Removes a save file from the list.
        /// </summary>
        /// <param name="save">The save file to be removed.</param>
        public void RemoveSave(SaveGameMetadata save)
        {
            // Shares the list passed to Initialize, so the removal also shows in the caller's
            // list.
            saves.Remove(save);
            RefreshDisplay();
        }

        /// <summary>
        /// Close the save/load window.
        /// </summary>
        public override void Close()
        {
            // Unload unnused assets from screenshots
            Resources.UnloadUnusedAssets();
            base.Close();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Handler for display refresh.
        /// </summary>
        protected override void RefreshDisplay()
        {
            // Save entries hold screenshot textures, so unused assets are released after each
            // rebuild and on close.
            savesAutoList.ResetDisplay();
            // Unload unnused assets from screenshots
            Resources.UnloadUnusedAssets();
        }
        #endregion
    }
}
