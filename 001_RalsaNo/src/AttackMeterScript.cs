/*
 * Shows a threat progress bar with markers for upcoming attack times along it. Initialize
 * subscribes to the pub-sub timePassed event, clears any old markers and places one marker per
 * event time in ascending order. Each TimePassed call then refreshes the bar from the time
 * manager's ThreatTime and removes markers whose time has passed. Because the queue holds the
 * markers earliest-first, the removal loop can stop at the first one still in the future.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
  public class AttackMeterScript : MonoBehaviour
  {
    #region Fields
    [SerializeField] WidgetProgressBar progressBar = null;
    [SerializeField] Transform markersParent = null;
    [SerializeField] TextMeshProUGUI landingNumText = null;
    protected float maxTime;
    protected TimeManager timeManager = null;
    #endregion //Fields

    public void Initialize(TimeManager timeManager, IEnumerable<float> times, float maxTime, int landingNum, int threatLevel)
    {
      this.timeManager = timeManager;
      // Removing the handler before adding it keeps repeated Initialize calls from registering it
      // twice.
      SystemsManager.Instance.PubsubManager.timePassed -= TimePassed;
      SystemsManager.Instance.PubsubManager.timePassed += TimePassed;

      while (indicators.Count > 0)
        DestroyNextIndicator();

      this.maxTime = maxTime;
      indicators = new Queue<KeyValuePair<float, GameObject>>();

      // Sorting before enqueuing keeps the queue in time order, which the removal loop in
      // TimePassed relies on.
      foreach (var x in times.OrderBy(x => x))
      {
        var indicator = CreateIndicator(x);
        if (indicator != null)
        {
          indicators.Enqueue(new KeyValuePair<float, GameObject>(x, indicator));
        }
      }

      progressBar.Value = timeManager.ThreatTime / maxTime;
      landingNumText.text = TextUtils.GetText("hud.enemy-meter.landingnum", landingNum);

      gameObject.SetActive(DebugSettings.Instance.showAttackBar);
    }

    protected GameObject CreateIndicator(float eventTime)
    {
      // The position along the bar is the event time as a fraction of maxTime; e.g. eventTime 300
      // with maxTime 600 gives 0.5, which centres the marker horizontally.
      float fill = Mathf.Clamp(eventTime / maxTime, 0f, 1f);

      // Events at the very end of the bar get no marker and are left out of the queue.
      if (fill > 0.99f)
        return null;

      var indicatorObject = Utils.InstantiateChild(ResourceLoader<GameObject>.GetResource("Prefabs/UI", "AttackMarkerHudPrefab"), markersParent);
      var t = indicatorObject.transform as RectTransform;
      var position = new Vector2(fill, 0.5f);
      t.anchorMax = position;
      t.anchorMin = position;
      t.anchoredPosition = Vector3.zero;

      return indicatorObject;
    }

    protected void TimePassed(float deltaTime, float unscaledTime)
    {
      var spawnSystem = SystemsManager.Instance?.MapManager?.CityMap?.EnemySpawnSystem;

      // While the meter is hidden, the bar is not refreshed and no markers are removed.
      if (!gameObject.activeInHierarchy)
        return;

      progressBar.Value = Mathf.Clamp(timeManager.ThreatTime / maxTime, 0f, 1f);

      while (indicators.Count > 0 && (indicators.Peek().Key < timeManager.ThreatTime))
      {
        DestroyNextIndicator();
      }
    }

    protected void DestroyNextIndicator()
    {
      Destroy(indicators.Dequeue().Value);
    }

    protected Queue<KeyValuePair<float, GameObject>> indicators = new Queue<KeyValuePair<float, GameObject>>();
  }
}
