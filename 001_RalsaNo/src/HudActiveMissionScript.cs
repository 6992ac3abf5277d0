/*
 * HUD widget with two modes. In single-mission mode it lists a mission's objectives up to and
 * including the first incomplete one. In milestone mode it lists the first objective of up to a
 * configured number of pending milestones. It subscribes to the mission system's
 * objective-complete event and marks the matching slab complete. A mission then refreshes at once;
 * a milestone shows a splash and refreshes after a delay, and the timer restarts on each new
 * completion.
 */
using Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo {
    //displays information about the players current active mission
    public class HudActiveMissionScript : MonoBehaviour {
        [SerializeField]
        protected TextMeshProUGUI title;
        [SerializeField]
        protected Transform container;
        [SerializeField]
        protected Button button;

        protected PlayerMissionSystem missionsSystem;
        protected PlayerMissionType mission;
        protected Action<PlayerMissionType, MissionObjectiveBase> objectiveClickAction;
        protected bool isMilestones;
        protected Dictionary<MissionObjectiveBase, HudObjectiveSlabScript> displayedObjectives;
        protected HashSet<PlayerMissionType> coroutineMissions;
        protected Coroutine updateLaterCoroutine;

        protected int milestoneAmount;
        protected float objectiveCompleteDelay;

        public PlayerMissionType CurrentMission { get => mission; }


        public void Initialize(PlayerMissionSystem missionsSystem, PlayerMissionType mission, Action<PlayerMissionType, MissionObjectiveBase> objectiveClickAction) {
            this.mission = mission;
            title.text = mission.Name;
            isMilestones = false;
            button.SetOnClick(OpenTutorialInJournal);
            InitializeCommon(missionsSystem, objectiveClickAction);
        }

        public void InitializeMilestones(PlayerMissionSystem missionsSystem, Action<PlayerMissionType, MissionObjectiveBase> objectiveClickAction) {
            title.text = TextUtils.GetText("general.milestones");
            isMilestones = true;
            InitializeCommon(missionsSystem, objectiveClickAction);
        }

        protected void InitializeCommon(PlayerMissionSystem missionsSystem, Action<PlayerMissionType, MissionObjectiveBase> objectiveClickAction) {
            // Subscribes only when a different system is passed, so calling Initialize again with
            // the same system adds no duplicate handler.
            if(missionsSystem != this.missionsSystem) {
                this.missionsSystem = missionsSystem;

                missionsSystem.onObjectiveComplete += ObjectiveComplete;
            }
            displayedObjectives = new Dictionary<MissionObjectiveBase, HudObjectiveSlabScript>();
            this.objectiveClickAction = objectiveClickAction;


            // Both config values are re-read on every initialization.
            milestoneAmount = GameConfig.Config.GetValue<int>("display.milestones.display-amount");
            objectiveCompleteDelay = GameConfig.Config.GetValue<float>("display.milestones.complete-delay");

            RefreshDisplay();
        }

        public void DisableDisplay() {
            gameObject.SetActive(false);
            mission = null;
        }

        public void SetTitle(string newTitle) {
            title.text = newTitle;
        }

        protected void RefreshDisplay() {
            if (isMilestones) {
                RefreshDisplayMilestone();
                return;
            }

            RefreshDisplayMission();
        }

        protected void RefreshDisplayMilestone() {
            container.DestroyChildren();
            displayedObjectives = new Dictionary<MissionObjectiveBase, HudObjectiveSlabScript>();
            var prefab = ResourceLoader<HudObjectiveSlabScript>.GetResource("Prefabs/UI/Slabs", "HudObjectiveSlabPrefab");

            int amountDisplayed = 0;
            foreach (var mission in TypesManager.Instance.GetAllEntities<PlayerMissionType>().
                    Where(x => x.IsMilestone)) {
                if (missionsSystem.IsMissionComplete(mission)) {
                    continue;
                }

                if (missionsSystem.IsObjectiveComplete(mission, 0)) {
                    continue;
                }

                if (mission.MilestonePrereq != null && !missionsSystem.IsMissionComplete(mission.MilestonePrereq)) {
                    continue;
                }

                MissionObjectiveBase objective = mission.Objectives[0];
                var slab = Utils.InstantiateChild(prefab, container);
                slab.Initialize(objective, false, objectiveClickAction == null ? (UnityEngine.Events.UnityAction)null : () => objectiveClickAction(mission, objective));

                displayedObjectives[objective] = slab;
                amountDisplayed++;

                // Stops after milestoneAmount slabs, e.g. 3 shows at most three. The count is at
                // least 1 when compared, so a value of zero or less never matches and every
                // eligible milestone is listed.
                if (amountDisplayed == milestoneAmount) {
                    break;
                }
            }

            // When nothing is pending the widget is hidden. Otherwise it is reactivated only once
            // the tutorial is finished; before that its active state is left as it is.
            if (amountDisplayed == 0) {
                DisableDisplay();
            } else if (SystemsManager.Instance.GameState.tutorialFinished) {
                // Shown again only where the HUD shows milestones, once the tutorial is finished.
                gameObject.SetActive(true);
            }
        }

        protected void RefreshDisplayMission() {
            if(mission == null) {
                return;
            }

            container.DestroyChildren();
            displayedObjectives = new Dictionary<MissionObjectiveBase, HudObjectiveSlabScript>();
            var prefab = ResourceLoader<HudObjectiveSlabScript>.GetResource("Prefabs/UI/Slabs", "HudObjectiveSlabPrefab");

            if(mission.Objectives.Count == 0) {
                gameObject.SetActive(false);
            }

            // Completed objectives are listed in order and the loop stops after the first
            // incomplete one. For example, [done, done, open, open] gives three slabs, the last
            // one incomplete.
            for (int i = 0; i < mission.Objectives.Count; i++) {
                var objective = mission.Objectives[i];
                bool complete = missionsSystem.IsObjectiveComplete(mission, i);

                var slab = Utils.InstantiateChild(prefab, container);
                slab.Initialize(objective, complete, objectiveClickAction == null ? (UnityEngine.Events.UnityAction)null : () => objectiveClickAction(mission, objective));

                displayedObjectives[objective] = slab;

                if (!complete) {
                    break;
                }
            }
        }

        protected void ObjectiveComplete(PlayerMissionType mission, MissionObjectiveBase objective) {
            // Completions for objectives this widget doesn't show leave every slab unchanged, but
            // in mission mode they still trigger a refresh below.
            if (objective != null && displayedObjectives.ContainsKey(objective)) {
                displayedObjectives[objective].SetComplete(true);
                if (!isMilestones) {
                    AudioManager.PlayClipAtCamera("objective-complete");
                }
            }

            if (isMilestones) {
                if (objective != null && SplashMessageSystem.Instance != null) {
                    string title = TextUtils.GetText("messages.milestones.milestone-complete");
                    SplashMessageSystem.Instance.ShowMilestoneSplash(title, objective.Text, "milestone-achieved");
                }

                // Cancels any pending refresh so several completions within the delay lead to one
                // refresh after the last one.
                if (updateLaterCoroutine != null) {
                    CoroutineRunner.Instance.StopCoroutine(updateLaterCoroutine);
                }

                // Runs on the shared CoroutineRunner instead of this component, so the coroutine
                // isn't tied to this GameObject's active state.
                updateLaterCoroutine = CoroutineRunner.Instance.StartCoroutine(RefreshLater(objectiveCompleteDelay));
                return;
            }

            RefreshDisplay();
        }

        protected void OpenTutorialInJournal() {
            // The button is wired only in single-mission mode; this toggles the journal and
            // selects the mission there.
            if(mission != null) {
                SystemsManager.Instance.PanelManager.ToggleJournalWindow().SelectTutorialMission(mission);
            }
        }

        private IEnumerator RefreshLater(float time) {
            //wait one frame
            yield return null;
            yield return new WaitForSeconds(time);

            // The handle is cleared before refreshing, so a later completion does not try to stop
            // a finished coroutine.
            updateLaterCoroutine = null;
            RefreshDisplay();
        }
    }
}
