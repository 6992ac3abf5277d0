/*
 * Shows the research HUD element. Initialize wires the research window button and looks up the
 * research-points item type. Each frame, Simulate shows exactly one of three views: no labs, labs
 * without a subject, or the current subject with its progress bar and name.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
  public class CurrentResearchScript : MonoBehaviour
  {
    #region Fields
    [SerializeField] private GameObject currentResearchObj = null;
    [SerializeField] private GameObject noSubjectObj = null;
    [SerializeField] private GameObject noLabsObj = null;
    [SerializeField] private WidgetProgressBar researchProgress = null;
    [SerializeField] private TextMeshProUGUI researchSubjectText = null;
    [SerializeField] private HudButtonScript openResearchButton = null;
    private ResearchManager researchManager = null;
    private ItemType researchItem = null;
    #endregion //Fields

    #region Initialization
    public void Initialize(ResearchManager researchManager)
    {
      this.researchManager = researchManager;
      openResearchButton.Initialize(new HudButtonData
      {
        onClick = () => 
          SystemsManager.Instance.PanelManager.ToggleResearchWindow(),
        sprite = Utils.GetSprite("Sprites/Buttons", "main_button_research"),
        hoverText = TextUtils.GetText("general.research")
      });
      // The research-points item type is looked up once here rather than on every frame.
      researchItem = TypesManager.Instance.GetByKey<ItemType>("research-points");
    }

    public void Simulate(float deltaTime, float unscaledTime)
    {
      ResearchType currResearch = researchManager.CurrentResearch;
      var map = SystemsManager.Instance.MapManager.CityMap;
      // A city map with no research production, or no city map at all, counts as having no labs.
      bool hasResearch = map != null && map.ProductionSystem.HasResearch;

      currentResearchObj.SetActive(hasResearch && currResearch != null);
      noSubjectObj.SetActive(hasResearch && currResearch == null);
      noLabsObj.SetActive(!hasResearch);

      // Without a subject there is nothing more to fill in, and the progress below needs one.
      if (currResearch == null)
        return;

      // Fraction of the subject's required points; e.g. 50 gathered out of 200 fills a quarter of
      // the bar.
      researchProgress.Value = researchManager.GetResearchProgress(currResearch) / currResearch.ResearchPoints;

      researchManager.GetResearchProgressExact(currResearch, out int current, out int required);
      // The text shows the subject's name.
      researchSubjectText.text =
        string.Format("{0}", currResearch.Name, current, required, SystemsManager.Instance.EconomyBalanceSystem.GetBalance(researchItem));
    }
    #endregion //Initialization
  }
}
