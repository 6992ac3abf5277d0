/*
 * Keeps the tutorial mission panel showing one active tutorial mission. Initialize makes this
 * monitor the mission system's activation and completion handler, replacing any handlers set
 * before, and then shows the first active tutorial. A newly activated tutorial appears only if
 * nothing is shown yet. Completing the shown mission moves the panel to the next active tutorial,
 * or hides it when none is left.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class HudTutorialMissionMonitor : MonoBehaviour
    {
        #region definitions

        [SerializeField] protected HudActiveMissionScript display;

        #endregion


        #region members

        protected PlayerMissionSystem missionsSystem;

        #endregion

        public void Initialize(PlayerMissionSystem missionsSystem)
        {
            this.missionsSystem = missionsSystem;
            this.missionsSystem.onMisisonActivated = MissionActivated;
            this.missionsSystem.onMissionComplete = MissionComplete;
            CheckAndActivateTutorial();
        }

        protected void MissionActivated(PlayerMissionType mission)
        {
            // A newly activated tutorial never replaces one that is already displayed.
            if (mission.IsTutorial && display.CurrentMission == null)
            {
                DisplayMission(mission);
            }
        }

        protected void MissionComplete(PlayerMissionType mission)
        {
            // Completion of a mission other than the displayed one is ignored.
            if (display.CurrentMission == mission)
            {
                CheckAndActivateTutorial();
            }
        }

        protected void CheckAndActivateTutorial()
        {
            // Takes the first tutorial in ActiveMissions order; with none, the display is
            // disabled.
            foreach (var activeMission in missionsSystem.ActiveMissions)
            {
                if (activeMission.IsTutorial)
                {
                    DisplayMission(activeMission);
                    return;
                }
            }
            display.DisableDisplay();
        }

        protected void DisplayMission(PlayerMissionType mission)
        {
            display.gameObject.SetActive(true);
            display.Initialize(missionsSystem, mission, null);
        }
    }
}
