/*
 * Tints a HUD button's sprite with one color when selected and another when not, and with the
 * button's disabled color while it is not interactable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
  public class ColorChangingHudButtonScript : HudButtonScript
  {
    [SerializeField] protected Color unselectedColor = new Color();
    [SerializeField] protected Color selectedColor = new Color();
    private bool selected = false;

    public override void MarkSelected(bool val)
    {
      base.MarkSelected(val);
      // Unity's overloaded null check catches a button destroyed during the base call.
      if(this == null) return;
      selected = val;
      sprite.color = selected ? selectedColor : unselectedColor;
    }

    public override void SetInteractible(bool val)
    {
      base.SetInteractible(val);
      // Because the selection is remembered, re-enabling restores the selected or unselected tint.
      sprite.color = val ? (selected ? this.selectedColor : unselectedColor) : button.colors.disabledColor;
    }
  }
}
