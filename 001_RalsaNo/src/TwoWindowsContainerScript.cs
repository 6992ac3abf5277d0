using Infrastructure;
using System;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// A window than can contain 2 other windows of specific types (like journal window, which contains mission window or research window)
    /// When one of them closes, whole container closes
    /// </summary>
    public class TwoWindowsContainerScript : WindowPanelBaseScript
    {
        [SerializeField] protected UnityEngine.UI.Button closeButton;
        [SerializeField] protected Transform contentObj;
        [SerializeField] protected GameObject darkener;
        private ITwoWindowsContent[] currentOpen;

        /// <summary>
        /// base.Awake is not called here.
        /// </summary>
        protected override void Awake ()
        {
            closeButton.SetOnClick(Close);
            darkener.SetActive(true);
        }


        /// <summary>
        /// Add specific child window to this one
        /// </summary>
        /// <param name="contents"></param>
        public void SetActiveChildren(params ITwoWindowsContent[] contents)
        {
            // Closing first also closes the children that were open before, while the old set is
            // still in currentOpen.
            Close();
            currentOpen = contents;
        }

        public override void Open()
        {
            closeButton.gameObject.SetActive(true);
            // SetActiveChildren must be called before Open; a null currentOpen throws here.
            foreach (var content in currentOpen)
            {
                content.Open();
                if (content is WindowPanelBaseScript window)
                {
                    Action whenChildCloses = null;
                    // The handler removes itself when it runs, so reopening adds only one handler
                    // per child and never closes the container twice.
                    whenChildCloses = () =>
                    {
                        window.onClose -= whenChildCloses;
                        Close();
                    };
                    window.onClose += whenChildCloses;

                    //Child windows might have their own close buttons. If yes, this one should be hidden, since we want to
                    //display only one of them
                    closeButton.gameObject.SetActive(!window.HasCloseButton);
                    window.rightClickClose = window.HasCloseButton;
                }
            }
            base.Open();
        }

        public override void Close()
        {
            // Children are closed only when the container is open, which stops the close chain
            // from repeating.
            if (IsOpen && currentOpen != null)
            {
                foreach (var content in currentOpen)
                {
                    content.Close();
                }
            }
            base.Close();
        }

        public T CreateChild<T>(T prefab) where T : Component, ITwoWindowsContent
        {
            var comp = Utils.InstantiateChild(prefab, contentObj);
            SetupChild(comp);
            return comp;
        }

        //Setups ("clears") default window rules, since there will be displayed only one window at the same time
        //and rules should be handled by container
        protected void SetupChild(ITwoWindowsContent child)
        {
            if (child is PanelBaseScript panel)
            {
                panel.showOpenAnimation = false;
            }
            if(child is WindowPanelBaseScript window)
            {
                window.rightClickClose = false;
            }
        }
    }
}
