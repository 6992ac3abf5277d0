/*
 * Window wrapper around a TextButtonAutoListScript. Initialize sets the title and installs the
 * per-item action getter before handing the contents to the list. RefreshDisplay rebuilds the list
 * after the base refresh.
 */
using Infrastructure;
using System;

namespace RalsaNo
{
    //Similar to TextButtonAutoListScript, but in a panel form
    public class TextButtonListPanelScript : WindowPanelBaseScript
    {
        [UnityEngine.SerializeField] private TextButtonAutoListScript autolist;

        public void Initialize(string title, IContainer<ITextSlabContent> contents, Func<ITextSlabContent, UnityActions> actionsGetter)
        {
            Initialize(title);
            autolist.getActions = actionsGetter;
            autolist.Initialize(contents);
        }

        protected override void RefreshDisplay()
        {
            base.RefreshDisplay();
            autolist.ResetDisplay();
        }
    }
}
