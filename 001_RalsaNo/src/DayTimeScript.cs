/*
 * Shows the day counter, the progress through the current cycle and the enemy threat level, and
 * adds a blinking red background at extreme threat. Initialize stores the time manager and reads
 * the blink period from config; Simulate refreshes everything each frame.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
  public class DayTimeScript : MonoBehaviour
  {
    #region Fields
    [SerializeField] private TextMeshProUGUI timeText = null;
    [SerializeField] private WidgetProgressBar currentCycleProgress = null;
    [SerializeField] private TextMeshProUGUI threatLevelText = null;
    [SerializeField] private CanvasGroup redBgCanvasGroup = null;
    protected float endBlinkTime;
    private TimeManager timeManager = null;
    #endregion //Fields

    #region Behaviors
    void OnDestroy()
    {
    }
    #endregion Behaviors

    public void Initialize(TimeManager timeManager)
    {
      this.timeManager = timeManager;
      endBlinkTime = GameConfig.Config.GetValue<float>("display.attack-meter.end-blink-time");
    }

    public void Simulate(float deltaTime, float unscaeldTime)
    {
      var time = timeManager.TimeInCycle;
      var dayNumber = timeManager.CycleNumber;
      // E.g. 90 time units into a 360-unit cycle fills a quarter of the bar.
      currentCycleProgress.Value = time / timeManager.cycleTime;
      timeText.text = TextUtils.GetText("hud.daytime", dayNumber);
      ShowThreatLevel();
    }

    protected void ShowThreatLevel()
    {
      var spawnSystem = SystemsManager.Instance?.MapManager?.CityMap?.EnemySpawnSystem;
      if (spawnSystem != null)
      {
        // The localization key ends with the threat level, so each level needs its own text entry.
        threatLevelText.text = TextUtils.GetText("hud.enemy-meter.threat-level." + spawnSystem.CurrentThreatLevel);
        var isLastThreat = spawnSystem?.IsExtremeThreat() == true;
        redBgCanvasGroup.gameObject.SetActive(isLastThreat);

        if (isLastThreat)
        {
          var threatBlinkValue = endBlinkTime / 2;
          // A triangle wave on unscaled time, so it keeps blinking while game time is paused. With
          // a 2-second period, alpha is 0 at 0 s, 1 at 1 s and 0 again at 2 s.
          var passedAlert = Time.unscaledTime % endBlinkTime;
          redBgCanvasGroup.alpha = 1 - Mathf.Abs(threatBlinkValue - passedAlert) / threatBlinkValue;
        }
      }
    }
  }
}
