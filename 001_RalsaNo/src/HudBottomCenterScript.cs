/*
 * Fills the bottom-centre HUD with the player mech's health, heat and overheat warning, the
 * quickbar, an inventory button and the list of status effects. Initialize takes the player
 * character and wires the quickbar, the button and the inventory key. It must run before Simulate,
 * which reads that character every frame to refresh the bars.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
  public class HudBottomCenterScript : MonoBehaviour
  {
    #region Properties
    public static HudBottomCenterScript Instance { get; protected set; }
    #endregion //Properties

    #region Fields
    [SerializeField] protected WidgetProgressBar healthBar = null;
    [SerializeField] protected TextMeshProUGUI healthText = null;
    [SerializeField] protected WidgetProgressBar heatBar = null;
    [SerializeField] protected CanvasGroup overheatOverlay = null;
    [SerializeField] protected QuickbarPanelScript quickbar = null;
    [SerializeField] protected ColorChangingHudButtonScript inventoryButton = null;
    [SerializeField] protected IconTextAutoListScript statusEffects = null;
    protected SystemsManager systemsManager = null;
    protected PlayerCharacter playerCharacter = null;
    protected float overheatBlinkTime;
    #endregion //Fields

    public void Initialize(SystemsManager systemsManager)
    {
      this.systemsManager = systemsManager;
      playerCharacter = PlayerCharacter.Instance;

      quickbar.Initialize(playerCharacter, UseQuickbar, true);
      overheatBlinkTime = GameConfig.Config.GetValue<float>("display.overheat.blink-time");

      inventoryButton.Initialize(new HudButtonData
      {
        onClick = ToggleInventory,
        sprite = Utils.GetSprite("Sprites/Buttons", "main_button_inventory"),
        hoverText = TextUtils.GetTextFromKeyAndId("hud.buttons.{0}", "inventory"),
      });

      // The inventory key and the button share the same toggle, so both open and close the
      // character window.
      systemsManager.InputManager.RegisterKeyPressed(KeyId.Inventory, Utils.GetActionIfNotControl(ToggleInventory));
      statusEffects.Initialize(systemsManager.StatusEffectsSystem.DisplayedMechEffects);
      statusEffects.ResetDisplay();
    }

    public void Simulate(float deltaTime, float unscaledtime)
    {
      var mechHealth = playerCharacter.PlayerUnit.GetComponentOfType<MapEntityComponentHealth>();
      float cHealth = mechHealth.Health;
      float mHealth = mechHealth.MaxHealth;

      healthBar.Value = cHealth / mHealth;
      // Rounding up shows a nearly dead mech as still alive; e.g. 12.2 of 100 reads "13 / 100".
      healthText.text = $"{Mathf.CeilToInt(cHealth)} / {Mathf.CeilToInt(mHealth)}";
      heatBar.Value = playerCharacter.CurrentHeatPercent;

      var isOverheat = playerCharacter.IsOverheat;
      overheatOverlay.gameObject.SetActive(isOverheat);

      if (isOverheat)
      {
        var overheatBlinkValue = overheatBlinkTime / 2;
        var passedAlert = Time.unscaledTime % overheatBlinkTime;
        // The same triangle wave as the threat blink: with a 1-second period the overlay is clear
        // at 0 s, fully opaque at 0.5 s and clear again at 1 s. Unscaled time keeps it blinking
        // during a pause.
        overheatOverlay.alpha = 1 - Mathf.Abs(overheatBlinkValue - passedAlert) / overheatBlinkValue;
      }
    }

    protected void UseQuickbar(int index)
    {
      var item = playerCharacter.Quickbar.GetItem(index);
      // An empty quickbar slot does nothing.
      if (item != null)
        playerCharacter.UseQuickbar(item);
    }

    protected void ToggleInventory()
    {
      SystemsManager.Instance.PanelManager.ToggleCharacterWindow();
    }
  }
}
