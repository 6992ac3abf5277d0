/*
 * Tracks game time, threat time and per-map time in the saved TimeManagerState and derives each
 * frame's simulation step from Unity's clock. Simulate must run once per frame before anything
 * reads simulationFrameTime, unscaledFrameTime or cyclePassed. Pausing works through
 * Time.timeScale, which Simulate reads back into paused, and the static properties give frame
 * times even without a live SystemsManager.
 */
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo {
  public class TimeManager {
    // the amount of time since the last simulation frame
    public float simulationFrameTime;
    public float unscaledFrameTime;

    // the time between threat (wave) check
    public float cycleTime;

    // if a wave time was passed since the last simulation
    public bool cyclePassed;
    
    private bool paused;
    private TimeManagerState state;
    private StatModifierType threatIntervalModifier;
    private StatModifierType difficultyThreatModifier;

    public bool IsPaused => paused;
    public float GameTime => state.gameTime;
    public float ThreatTime => state.threatTime;
    public float TimeInMap => state.timeInMap;

    /// <summary>
    /// Example: with cycleTime 60 and gameTime 125, CycleNumber is 2 and TimeInCycle is 5.
    /// </summary>
    public int CycleNumber { get { return Mathf.FloorToInt(state.gameTime / cycleTime); } }
    public float TimeInCycle { get { return state.gameTime % cycleTime; } }
    // mostly for debug
    public string RealTimeInGameStr {
      get {
        // Example: 3725 seconds gives hours 1, minutes 2 and seconds 5, shown as 1:02:05.
        int iTime = Mathf.FloorToInt(state.realTimeInGame);
        float seconds = iTime % 60;
        float minutes = (iTime / 60) % 60;
        float hours = iTime / 3600;
        return $"{hours}:{minutes.ToString("00")}:{seconds.ToString("00")}";
      }
    }
    
    public static float UnscaledDeltaTime {
      get {
        if (SystemsManager.Instance?.TimeManager != null) {
          return SystemsManager.Instance.TimeManager.unscaledFrameTime;
        }
        return Time.unscaledDeltaTime;
      }
    }

    public static float SimulationFrameTime {
      get {
        if (SystemsManager.Instance?.TimeManager != null) {
          return SystemsManager.Instance.TimeManager.simulationFrameTime;
        }
        return Time.deltaTime;
      }
    }

    private float lastTimeScale = 1.0f;

    public TimeManager(TimeManagerState state) {
      this.state = state;
      cycleTime = GameConfig.CycleTimeInSeconds;
      threatIntervalModifier = TypesManager.Instance.GetByKey<StatModifierType>("threat-interval");
      difficultyThreatModifier = TypesManager.Instance.GetByKey<StatModifierType>("df-threat-time");
    }

    public void Simulate() {
      // Caps the step at 0.1 s times the time scale: a 0.25 s hitch advances 0.1 s at scale 1 and
      // 0.2 s at scale 2. At scale 0 Unity's deltaTime is 0, so the step is 0.
      simulationFrameTime = Mathf.Min(Time.deltaTime, 0.1f * Time.timeScale);
      unscaledFrameTime = (simulationFrameTime > 0f && DebugSettings.Instance.unscaledTimeIsScaled) ? Time.deltaTime : Time.unscaledDeltaTime;
      paused = Time.timeScale == 0f;
      state.realTimeInGame += unscaledFrameTime;
      if (!paused) {
        int lastCycle = CycleNumber;
        SetTime(state.gameTime + simulationFrameTime);
        state.timeInMap += simulationFrameTime;
        
        if (!DebugSettings.Instance.pauseThreatTime) {
          // A base length of 1.0 is scaled by both modifiers, and threat time advances by the
          // frame step divided by the result; if the modifiers make the length 2, a 0.1 s step
          // adds 0.05.
          float playMapLength = StatModifiersManager.Instance.ApplyModifiers(1.0f, null, threatIntervalModifier);
          playMapLength = StatModifiersManager.Instance.ApplyModifiers(playMapLength, null, difficultyThreatModifier);
          float realToGameTimeMultiplier = simulationFrameTime / playMapLength;
          state.threatTime += realToGameTimeMultiplier;
        }

        int currentCycle = CycleNumber;
        // True only on a simulated frame whose step crosses a cycle boundary, for example gameTime
        // 119.95 to 120.05 with cycleTime 60; while paused this block is skipped and the previous
        // value stays.
        cyclePassed = currentCycle > lastCycle;
      }
    }

    public void Pause() {
      paused = true;
      // Only a positive scale is remembered, so pausing twice keeps the pre-pause scale and
      // Unpause restores it, for example 3 rather than 0.
      if (Time.timeScale > 0f) {
        lastTimeScale = Time.timeScale;
      }
      Time.timeScale = 0;
    }
    public void Unpause() {
      paused = false;
      Time.timeScale = lastTimeScale;
    }

    public void TogglePause() {
      if (paused) {
        Unpause();
      } else {
        Pause();
      }
    }

    public void SetTime(float time) {
      state.gameTime = time;
    }

    // Resets the time in each map, for example: the threat time, when you move the player to a new one
    public void ResetTimeInMap() {
      state.threatTime = 0;
      state.timeInMap = 0 ;
    }

    public void AdvanceThreatTime(float amount) {
      state.threatTime += amount;
    }
  }

}
