/*
 * Root of the in-game HUD: it hands each child panel the game system that panel reads. Initialize
 * wires the children once, starts with the attack meter and pause indicator hidden, and shows the
 * milestone display only if the tutorial is finished. Simulate then forwards each frame's timing
 * to the panels that update by call. It also shows the pause indicator when no game time passes
 * and keeps the attack meter's visibility in step with the debug setting.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class HudScript : MonoBehaviour
    {
        #region properties

        public AttackMeterScript AttackMeter { get { return attackMeterScript; } }

        #endregion


        #region definitions

        [SerializeField] private DayTimeScript dayTime;
        [SerializeField] private HudBottomLeftScript bottomLeftScript;
        [SerializeField] private HudBottomCenterScript bottomCenterScript;
        [SerializeField] private HudItemCountScript itemCounter;
        [SerializeField] private WarningsPanelScript warningPanel;
        [SerializeField] private AttackMeterScript attackMeterScript;
        [SerializeField] private MinimapPanelScript minimapScript;
        [SerializeField] private CurrentResearchScript currentResearchScript;
        [SerializeField] private HudCitySizeScript citySize;
        [SerializeField] private HudLaunchCityScript launchUi;
        [SerializeField] private SplashMessageSystem splashSystem;
        [SerializeField] private HudCollectedItemsScript collectedItems;
        [SerializeField] private GameObject pausedArea;
        [SerializeField] private HudTutorialMissionMonitor tutorialMonitor;
        [SerializeField] private HudActiveMissionScript milestonesDisplay;
        [SerializeField] private DebugToolsWindowScript debugTools;

        #endregion

        public void Initialize(SystemsManager systemsManager)
        {
            dayTime.Initialize(systemsManager.TimeManager); 
            itemCounter.Initialize(systemsManager);
            bottomLeftScript.Initialize(systemsManager);
            warningPanel.Initialize(systemsManager.warningsSystem);
            // Stays hidden until Simulate finds the debug setting asking for it.
            attackMeterScript.gameObject.SetActive(false);
            minimapScript.Initialize(systemsManager.MapManager, systemsManager.PubsubManager, systemsManager.CameraScript);
            bottomCenterScript.Initialize(systemsManager);
            currentResearchScript.Initialize(systemsManager.ResearchManager);
            citySize.Initialize(systemsManager.CitySizeManager);
            launchUi.Initialize(systemsManager.MapManager, systemsManager.PubsubManager);
            splashSystem.Initialize();
            collectedItems.Initialize();
            tutorialMonitor.Initialize(systemsManager.PlayerMissionsSystem);
            milestonesDisplay.InitializeMilestones(systemsManager.PlayerMissionsSystem, null);
            debugTools.Initiaze();
            
            // Milestones stay hidden during the tutorial; SetMilestoneDisplay is public so the
            // display can be switched later.
            SetMilestoneDisplay(SystemsManager.Instance.GameState.tutorialFinished);
            pausedArea.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only some children are ticked here; the item counter refreshes itself from its own
        /// Update.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            dayTime.Simulate(deltaTime, unscaledTime);
            bottomLeftScript.Simulate(deltaTime, unscaledTime);
            bottomCenterScript.Simulate(deltaTime, unscaledTime);
            currentResearchScript.Simulate(deltaTime, unscaledTime);
            citySize.Simulate(deltaTime, unscaledTime);
            splashSystem.Simulate(deltaTime, unscaledTime);
            collectedItems.Simulate(deltaTime, unscaledTime);
            launchUi.Simulate(deltaTime, unscaledTime);
            // A frame whose delta is exactly zero is treated as paused and shows the paused area.
            pausedArea.gameObject.SetActive(deltaTime == 0);
            // SetActive is called only when the current state differs from the debug flag, so the
            // object is not set every frame.
            if (attackMeterScript.gameObject.activeSelf != DebugSettings.Instance.showAttackBar)
            {
                attackMeterScript.gameObject.SetActive(DebugSettings.Instance.showAttackBar);
            }
        }

        public void SetMilestoneDisplay(bool display)
        {
            milestonesDisplay.gameObject.SetActive(display);
        }
    }
}
