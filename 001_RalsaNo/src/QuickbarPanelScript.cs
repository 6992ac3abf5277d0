using System;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// Base script for quickbars.
    /// </summary>
    public class QuickbarPanelScript : PanelBaseScript
    {
        //Serialized Fields
        [SerializeField] protected QuickbarSlabScript[] quickbarSlabs;

        //Protected Fields
        protected PlayerCharacter playerCharacter;
        /// <summary>
        /// One entry per slab, indexed alongside quickbarSlabs; the slabs keep references to these
        /// objects, so they are updated in place rather than replaced.
        /// </summary>
        protected IconTextSlabData[] quickbarData;
        protected Sprite emptyQuickbarSprite;

        protected Action<int> onClick;

        // Private Fields
        private bool showCooldownAndState;

        #region Unity Methods
        /// <summary>
        /// Called every frame.
        /// </summary>
        private void Update()
        {
            // Polls every frame so cooldown fill and counts track the player without events;
            // returns early until Initialize has set a player.
            RefreshDisplay();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Init and setup initial display for the quickbar panel.
        /// </summary>
        /// <param name="playerCharacter">The player character.</param>
        /// <param name="onClick">The action to perform on clicking the quickbar.</param>
        /// <param name="showCooldownAndState">Whether to show cooldown and indicate if the quickbar entry can be used.</param>
        public void Initialize(PlayerCharacter playerCharacter, Action<int> onClick, bool showCooldownAndState)
        {
            this.playerCharacter = playerCharacter;
            this.onClick = onClick;
            this.showCooldownAndState = showCooldownAndState;

            // Must be sized before the slab loop, since each slab is initialized with its own data
            // entry.
            quickbarData = new IconTextSlabData[quickbarSlabs.Length];
            for (int i = 0; i < quickbarSlabs.Length; i++)
            {
                // Hotkey label is one-based: slab 0 shows "1".
                quickbarData[i] = new IconTextSlabData(null, "quickbar" + i, (i + 1).ToString(), null);
                // The lambda in GetQuickbarActions captures index, so each slab reports its own
                // position to onClick.
                quickbarSlabs[i].Initialize(quickbarData[i], GetQuickbarActions(i));
            }

            // Loaded after the slab loop but before the first refresh, which needs it for empty
            // slots.
            emptyQuickbarSprite = ResourceLoader<Sprite>.GetResource("Sprites/Ui", "transparent");

            RefreshDisplay();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Refresh the display showing the status of each quickbar entry.
        /// </summary>
        protected override void RefreshDisplay()
        {
            base.RefreshDisplay();

            if (playerCharacter == null)
            {
                return;
            }

            for (int i = 0; i < quickbarSlabs.Length; i++)
            {
                QuickbarEntry quickbarEntry = playerCharacter.Quickbar.GetItem(i);

                // Empty slots get the transparent sprite instead of a null icon.
                quickbarData[i].SetIcon(quickbarEntry?.Icon ?? emptyQuickbarSprite);
                quickbarData[i].SetLevelIcon(quickbarEntry?.LevelIcon ?? emptyQuickbarSprite);

                if (quickbarEntry == null)
                {
                    quickbarData[i].SetText(null);
                    quickbarData[i].SetHover(null);
                    quickbarSlabs[i].Refresh();
                    quickbarSlabs[i].SetCooldown(0);
                    // An empty slot is clickable only when cooldown and state are not shown.
                    quickbarSlabs[i].Enabled = !showCooldownAndState;
                }
                else
                {
                    int count = quickbarEntry.Count;
                    float cooldownPercentage = 0;

                    if (showCooldownAndState)
                    {
                        float total;
                        playerCharacter.GetQuickbarCooldown(i, out total, out cooldownPercentage);
                    }

                    // A negative count shows no number, for entries without a stack size; zero
                    // still shows "0".
                    quickbarData[i].SetText(quickbarEntry == null ? null : count >= 0 ? count.ToString() : "");
                    quickbarData[i].SetHover(quickbarEntry?.Hover);
                    quickbarSlabs[i].SetCooldown(cooldownPercentage);
                    // With state shown, a slab is usable only when off cooldown and count is
                    // nonzero, so a negative count stays usable.
                    quickbarSlabs[i].Enabled = !showCooldownAndState || cooldownPercentage <= 0 && count != 0;
                    // Refresh comes after the cooldown and enabled state are set, unlike the empty
                    // branch.
                    quickbarSlabs[i].Refresh();
                }
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Get the actions for a specific quickbar slab.
        /// </summary>
        /// <param name="index">Which quickbar is it.</param>
        /// <returns>The actions for the quickbar slab.</returns>
        protected UnityActions GetQuickbarActions(int index)
        {
            return new UnityActions()
            {
                onClick = () => onClick(index),
            };
        }
        #endregion
    }
}
