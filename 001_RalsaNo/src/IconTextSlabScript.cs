/*
 * Shows icon-text data as an icon, its display text and, when the data carries one, a level badge
 * over the icon. Initialize stores the data through the base slab, reads an optional small-icon
 * flag and calls Refresh, which subclasses also reuse.
 */
using UnityEngine;
using Infrastructure;
using TMPro;
using UnityEngine.UI;
namespace RalsaNo
{
    public class IconTextSlabScript : IconTextSlabBase
    {
        [SerializeField]
        protected TextMeshProUGUI displayText = default;
        [SerializeField]
        protected Image itemIcon = default;
        public Image IconImage => itemIcon;
        protected bool tryGetSmall = false;
        protected Image levelImage = null;

        protected override string HoverText => obj?.Hover;

        public override void Initialize(IIconTextSlabData obj, UnityActions actions, object[] properties = null)
        {
            base.Initialize(actions, obj);
            // Only a first property that is the boolean true switches to small icons; false or no
            // property leaves tryGetSmall as it was.
            if (properties != null && properties.Length > 0)
            {
                if (properties[0] is bool useSmallIcon)
                {
                    if (useSmallIcon)
                    {
                        tryGetSmall = true;
                    }
                }
            }
            Refresh();
        }
        public override void Refresh()
        {
            if (itemIcon != null)
            {
                var newSprite = obj.Icon;
                if (tryGetSmall)
                {
                    newSprite = GameUtils.TryGetSmallIcon(newSprite);
                }
                itemIcon.sprite = newSprite;
            }

            if (displayText != null)
            {
                displayText.text = obj.GetDisplayText();
            }

            // The level image is created lazily on top of the icon, and its sprite is swapped only
            // when it differs. It is destroyed once the data no longer has a level icon.
            if (obj is IHasLevelIcon levelIcon && levelIcon.LevelIcon != null)
            {
                if (levelImage == null)
                {
                    levelImage = Utils.CreateOntopImage(itemIcon.transform, levelIcon.LevelIcon, "LevelIcon");
                }
                else if(levelImage.sprite != levelIcon.LevelIcon)
                {
                    levelImage.sprite = levelIcon.LevelIcon;
                }
            }
            else if (levelImage != null)
            {
                Destroy(levelImage.gameObject);
                levelImage = null;
            } 
        }
    }
}
