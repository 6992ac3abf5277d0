/*
 * Draws one HUD button from a HudButtonData: sprite, click action, an optional marker image on
 * top, and a hover shown through PanelManagerScript. Initialize stores the data, applies it with
 * Refresh and clears the selection mark. hoverActive records whether this button opened a hover,
 * so disabling the button closes only a hover it owns.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaNo
{
    public class HudButtonScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public HudButtonData Data => buttonData;
        public Image sprite;
        [SerializeField] protected Button button;
        [SerializeField] protected Image selectedImage;
        [SerializeField] protected string hoverKey;
        protected HudButtonData buttonData;
        protected bool hoverActive;
        protected Image onTopImage;


        /// <summary>
        /// Uses the data's hoverText when set, otherwise the localized hoverKey, otherwise an empty
        /// string, which means no hover is shown.
        /// </summary>
        protected string HoverText =>
            !string.IsNullOrEmpty(buttonData?.hoverText)
                ? buttonData.hoverText
                : (!string.IsNullOrEmpty(hoverKey) ? TextUtils.GetText(hoverKey) : "");


        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            // A complex hover getter takes priority over plain text, and it is called each time
            // the pointer enters.
            if (buttonData?.complexHoverGetter != null)
            {
                PanelManagerScript.ShowHover(buttonData.complexHoverGetter());
                hoverActive = true;
            }
            else if (!string.IsNullOrEmpty(HoverText))
            {
                PanelManagerScript.ShowHover(HoverText);
                hoverActive = true;
            }
        }


        public virtual void OnPointerExit(PointerEventData eventData)
        {
            PanelManagerScript.CloseHover();
            hoverActive = false;
        }


        protected virtual void OnDisable()
        {
            if (hoverActive)
            {
                PanelManagerScript.CloseHover();
                hoverActive = false;
            }
        }


        public void Initialize(HudButtonData buttonData)
        {
            this.buttonData = buttonData;

            Refresh();

            MarkSelected(false);
        }


        public virtual void MarkSelected(bool val)
        {
            // Unity reports a destroyed component as equal to null, so this avoids touching a
            // destroyed button from a stale reference.
            if (this == null)
            {
                return;
            }

            selectedImage?.gameObject?.SetActive(val);
        }


        public void SetOnTop(Sprite onTopSprite)
        {
            // No change means nothing to do. With no image and a null sprite, onTopImage?.sprite
            // is null too, so this also returns early.
            if (onTopImage?.sprite == onTopSprite)
            {
                return;
            }

            // The overlay image is created on first use, reused when the sprite changes, and
            // destroyed when the sprite becomes null.
            if (onTopSprite != null)
            {
                if (onTopImage == null)
                {
                    onTopImage = Utils.CreateOntopImage(transform, onTopSprite, "OnTopImage");
                }
                else
                {
                    onTopImage.sprite = onTopSprite;
                }
            }
            else if (onTopImage != null)
            {
                Destroy(onTopImage.gameObject);
                onTopImage = null;
            }

            // Writes the sprite back so the data matches what is shown.
            buttonData.onTopSprite = onTopSprite;
        }

        /// <summary>
        /// Reapplies everything from the data, so changes made to the HudButtonData appear after
        /// calling this.
        /// </summary>
        public void Refresh()
        {
            sprite.sprite = buttonData.sprite;

            button.SetOnClick(ButtonClicked);

            SetOnTop(buttonData.onTopSprite);
        }


        public virtual void SetInteractible(bool val)
        {
            button.interactable = val;
            // The sprite and the overlay are tinted with the button's own normal or disabled
            // color, so they match its state.
            sprite.color = val ? button.colors.normalColor : button.colors.disabledColor;

            if (onTopImage != null)
            {
                onTopImage.color = val ? button.colors.normalColor : button.colors.disabledColor;
            }
        }


        protected void ButtonClicked()
        {
            AudioManager.ClickSound();
            buttonData.onClick?.Invoke();
        }
    }
}
