/*
 * Window content listing items as icon-and-text slabs. Initialize sets the window title only when
 * a window base is attached, then hands the contents to the list. SetActions supplies the function
 * that gives each item its actions.
 */
using UnityEngine;
using System;
using Infrastructure;

namespace RalsaNo
{
    public class HudStorageAreaScript : WindowPanelBaseScript, ITwoWindowsContent
    {
        #region definitions

        [SerializeField] protected IconTextAutoListScript itemsList;

        public override void Open()
        {
            base.Open();
        }

        #endregion

        protected override void RefreshDisplay()
        {
            // The list display is reset before the base window refresh runs.
            itemsList.ResetDisplay();
            base.RefreshDisplay();
        }

        public void Initialize(IContainer<IIconTextSlabData> contents)
        {
            // The title is set only when a window base is present; the list is initialized either
            // way.
            if (windowBase != null)
            {
                base.Initialize(TextUtils.GetText("windows.inventory.title"));
            }
            itemsList.Initialize(contents);
        }

        public void SetActions(Func<IIconTextSlabData, UnityActions> actionsGetter)
        {
            // Replaces any getter set before.
            itemsList.getActions = actionsGetter;
        }
    }
}
