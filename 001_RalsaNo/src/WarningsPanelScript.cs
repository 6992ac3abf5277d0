/*
 * Shows the WarningsSystem's active warnings in an auto list. The list is bound to the system's
 * container, and each slab it builds is cast to WarningSlabScript and asked to start blinking when
 * needed.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    //This script takes an existing WarningsSystem and shows the player the active warnings
    public class WarningsPanelScript : MonoBehaviour
    {
        #region Inspector-set

        [SerializeField] protected IconTextAutoListScript warningsList;

        #endregion

        protected WarningsSystem warningsSystem;

        public void Initialize(WarningsSystem warningsSystem)
        {
            this.warningsSystem = warningsSystem;
            warningsList.Initialize(warningsSystem.ActiveWarnings);
            warningsList.ResetDisplay();
            warningsList.slabInitialized = SlabInitialized;
        }

        protected void SlabInitialized(IconTextSlabBase slab, IIconTextSlabData slabData, int index)
        {
            // The cast throws if the list produces a slab of any other type.
            var slabScript = (WarningSlabScript)slab;

            var data = slabScript.WarningData;

            slabScript.StartBlinkIfNeeded();
        }
    }
}
