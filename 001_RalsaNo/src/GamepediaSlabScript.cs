/*
 * Lists one gamepedia entry by name, with a swappable selected background and an unseen marker
 * that Initialize hides until SetUnseen turns it on. Update calls Refresh every frame, so the
 * title follows changes to the entry's name.
 */
using UnityEngine;
using Infrastructure;
using TMPro;
using UnityEngine.UI;

namespace RalsaNo
{
    public class GamepediaSlabScript : SlabBaseScript<IGamepediaEntry>
    {
        [SerializeField]
        protected TextMeshProUGUI title = default;
        [SerializeField]
        protected Sprite selectedBackgroundSprite = default;
        [SerializeField]
        protected Sprite regularBackgroundSprite = default;
        [SerializeField]
        protected Image selectedBackgroundImage = default;
        [SerializeField]
        protected Image unseenImage = default;

        protected void Update()
        {
            Refresh();
        }
        public void Initialize(IGamepediaEntry obj, UnityActions actions, object[] properties)
        {
            base.Initialize(actions,obj);
            unseenImage.gameObject.SetActive(false);
            DisableAllTooltips = true;
            Refresh();
        }

        public override void Refresh()
        {
            title.text = obj.Name;           
        }

        public void SetSelected(bool selected)
        {
            // Callers toggle the highlight here. Refresh never touches the background, so the
            // choice persists across frames.
            selectedBackgroundImage.sprite = selected ? selectedBackgroundSprite : regularBackgroundSprite;
        }
        public void SetUnseen(bool isUnseen)
        {
            unseenImage.gameObject.SetActive(isUnseen);
        }

    }
}
