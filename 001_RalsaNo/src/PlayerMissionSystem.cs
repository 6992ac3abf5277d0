/*
 * Runs the player's missions. A serializable State keeps, by PlayerMissionType id, the progress of
 * each active mission, a queue of missions waiting to start and the set of completed ones, while a
 * runtime set mirrors the active missions as types. The constructor drops ids whose types no
 * longer exist, seeds a fresh game with milestones and starting missions, and defers replaying
 * loaded missions to the first Simulate. Each Simulate runs ongoing mission actions and then
 * tries, in order, the next message, an objective step and a queued activation, returning after
 * the first that happens. The three callbacks report activation, objective completion and mission
 * completion to listeners.
 */
namespace RalsaNo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;
    using UnityEngine;

    public class PlayerMissionSystem
    {
        public Action<PlayerMissionType> onMisisonActivated;
        /// <summary>
        /// Also invoked with a null objective when a mission leaves its intro messages, because
        /// AdvanceObjective reports the previous objective, which does not exist yet at that point.
        /// </summary>
        public Action<PlayerMissionType, MissionObjectiveBase> onObjectiveComplete;
        public Action<PlayerMissionType> onMissionComplete;

        /// <summary>
        /// Only this part is saved; everything else is rebuilt from it in the constructor and on
        /// the first Simulate.
        /// </summary>
        [Serializable]
        public class State
        {
            /// <summary>
            /// A negative currentObjective means the mission's own intro messages are still
            /// showing; equal to the objective count means all objectives are done and the mission
            /// waits to be finalized.
            /// </summary>
            public Dictionary<int, PlayerMissionState> activeMissions;
            public Queue<int> activateQueue;
            public HashSet<int> completeMissions;

            public State()
            {
                this.activeMissions = new Dictionary<int, PlayerMissionState>();
                this.activateQueue = new Queue<int>();
                this.completeMissions = new HashSet<int>();
            }
        }

        protected State state;
        /// <summary>
        /// Empty until CacheActiveMissions copies afterLoadActiveMissionsTemp into it on the first
        /// Simulate.
        /// </summary>
        protected HashSet<PlayerMissionType> activeMissions;
        protected HashSet<PlayerMissionType> afterLoadActiveMissionsTemp;

        /// <summary>
        /// Set by ShowObjectiveText; showOnlyCurrentMessage is the index of the last message shown
        /// from showOnlyObjective, -1 before the first.
        /// </summary>
        protected PlayerMissionType showOnlyMission;
        protected MissionObjectiveBase showOnlyObjective;
        protected int showOnlyCurrentMessage;

        /// <summary>
        /// Filled only for a fresh game and set to null once those milestones are activated.
        /// </summary>
        protected HashSet<PlayerMissionType> milestonesToActivate;

        public IEnumerable<PlayerMissionType> CompletedMissions => this.state.completeMissions.Select(x => TypesManager.GetByIdWithNull<PlayerMissionType>(x));
        public IEnumerable<PlayerMissionType> ActiveMissions => this.activeMissions;

        public PlayerMissionSystem(State state, SystemsManager systemsManager)
        {
            this.state = state;

            // RemoveMissingMissions iterates a snapshot of the ids, so the lambda can remove from
            // the same collection it was given.
            RemoveMissingMissions(systemsManager, this.state.activeMissions.Keys,
                (x) => { this.state.activeMissions.Remove(x); });

            RemoveMissingMissions(systemsManager, this.state.completeMissions, (x) => { this.state.completeMissions.Remove(x); });

            // A Queue cannot remove an arbitrary item, so the ids are filtered in a list and a new
            // queue is built in the same order.
            var activateCopy = new List<int>(this.state.activateQueue);
            RemoveMissingMissions(systemsManager, activateCopy, (x) => { activateCopy.Remove(x); });
            this.state.activateQueue = new Queue<int>(activateCopy);

            // Only a state with no active, queued or completed missions counts as a new game.
            // Milestones bypass EnqueueMission and its checks; starting missions go through it, so
            // disabled tutorials or unmet prerequisites keep them out.
            if (state.activateQueue.Count == 0 && state.activeMissions.Count == 0 && state.completeMissions.Count == 0)
            {
                this.milestonesToActivate = new HashSet<PlayerMissionType>();
                foreach (var mission in TypesManager.Instance.GetAllEntities<PlayerMissionType>())
                {
                    if (mission.IsMilestone)
                    {
                        this.milestonesToActivate.Add(mission);
                    }
                    else if (mission.IsStartingMission)
                    {
                        this.EnqueueMission(mission);
                    }
                }
            }

            this.afterLoadActiveMissionsTemp = new HashSet<PlayerMissionType>(state.activeMissions.Select(x => TypesManager.Instance.GetById<PlayerMissionType>(x.Key)));
            this.activeMissions = new HashSet<PlayerMissionType>();

            // The Help key makes the last active mission show its current messages again.
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Help, ReshowObjectiveMessage, false);
        }

        private void RemoveMissingMissions(SystemsManager systemsManager, IEnumerable<int> ids, Action<int> removeAction)
        {
            foreach (var id in ids.ToArray())
            {
                var key = TypesManager.Instance.GetKeyFromId<PlayerMissionType>(id);
                if (!TypesManager.Instance.HasEntity<PlayerMissionType>(key))
                {
                    Utils.LogException("Missing mission with key: " + key);
                    removeAction(id);
                }
            }
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Happens on the first Simulate only; milestones are activated directly, not through
            // the queue.
            if (this.milestonesToActivate != null && this.milestonesToActivate.Count > 0)
            {
                foreach (var mission in this.milestonesToActivate)
                {
                    this.ActivateMission(mission);
                }

                this.milestonesToActivate = null;
            }

            // Replaying loaded missions takes the whole tick, so their objectives are checked from
            // the next Simulate on.
            if (this.afterLoadActiveMissionsTemp.Count > 0)
            {
                this.CacheActiveMissions();
                return;
            }

            if (this.activeMissions.Count == 0 && this.state.activateQueue.Count == 0)
            {
                return;
            }

            // Ongoing actions run every tick, even while the tutorial window is open.
            foreach (var mission in this.activeMissions)
            {
                foreach (var missionAction in mission.Actions)
                {
                    missionAction.PerformOngoing(deltaTime, unscaledTime);
                }
            }

            // While a tutorial window is open, no message, objective step or activation happens,
            // so popups never stack.
            if (this.IsTutorialWindowOpen())
            {
                return;
            }

            if (this.CheckAndShowNextMessage())
            {
                return;
            }

            if (this.CheckAndAdvanceObjectives(deltaTime, unscaledTime))
            {
                return;
            }

            // Queued missions start one per tick, and only on ticks where no message or objective
            // step happened.
            if (this.state.activateQueue.Count > 0)
            {
                this.ActivateMission(TypesManager.GetByIdWithNull<PlayerMissionType>(this.state.activateQueue.Dequeue()));
                return;
            }
        }

        public void OpenMissionWindow(PlayerMissionType mission)
        {
            SystemsManager.Instance.PanelManager.ToggleJournalWindow().SelectTutorialMission(mission);
        }

        public void ShowPopupText(string title, TutorialMessageInstance msg)
        {
            SystemsManager.Instance.PanelManager.ShowTutorial(null, msg, null);
        }

        public void EnqueueMission(string missionKey)
        {
            this.EnqueueMission(TypesManager.GetByKeyWithNull<PlayerMissionType>(missionKey));
        }

        public void EnqueueMission(PlayerMissionType mission)
        {
            // Tutorial missions are dropped, not deferred, when tutorials are disabled.
            if (mission.IsTutorial && SystemsManager.Instance.GameState.tutorialsDisabled)
            {
                return;
            }

            // A repeating mission is taken out of the completed set, so the check below lets it
            // queue again.
            if (mission.IsRepeating)
            {
                this.state.completeMissions.Remove(mission.Id);
            }

            // The queue itself is not checked for duplicates; ActivateMission ignores a mission
            // already active or complete.
            if (this.state.completeMissions.Contains(mission.Id)
                || this.state.activeMissions.ContainsKey(mission.Id))
            {
                return;
            }

            foreach (var prereq in mission.PrereqMissions)
            {
                if (!this.IsMissionComplete(prereq))
                {
                    return;
                }
            }

            // Each entry pairs a mission with an objective index. Unless that mission is complete,
            // it must be active with currentObjective beyond the index; for index 2 that needs
            // currentObjective 3 or more, the same rule as IsObjectiveComplete.
            foreach (var prereq in mission.PrereqObjectives)
            {
                if (!this.IsMissionComplete(prereq.Key))
                {
                    var activeMission = this.state.activeMissions.GetOrDefault(prereq.Key.Id);
                    if (activeMission == null)
                    {
                        return;
                    }


                    if (activeMission.currentObjective <= prereq.Value)
                    {
                        return;
                    }
                }
            }


            // Prerequisites are checked only here, when the mission is queued, and not again when
            // it is dequeued.
            this.state.activateQueue.Enqueue(mission.Id);
        }

        public void EnqueueMissions(IEnumerable<PlayerMissionType> missions)
        {
            if (missions == null)
            {
                return;
            }

            foreach (var mission in missions)
            {
                this.EnqueueMission(mission);
            }
        }

        /// <summary>
        /// For index 1, a currentObjective of 2 means objective 1 is done; a completed mission
        /// counts every objective as done.
        /// </summary>
        public bool IsObjectiveComplete(PlayerMissionType mission, int objectiveIndex)
        {
            if (this.state.completeMissions.Contains(mission.Id))
            {
                return true;
            }

            var state = this.state.activeMissions.GetOrDefault(mission.Id);
            return state != null && state.currentObjective > objectiveIndex;
        }

        /// <summary>
        /// Unlike IsObjectiveComplete, this is also true while the objective at the index is the
        /// current one.
        /// </summary>
        public bool IsObjectiveCompleteOrActive(PlayerMissionType mission, int objectiveIndex)
        {
            if (this.state.completeMissions.Contains(mission.Id))
            {
                return true;
            }

            var state = this.state.activeMissions.GetOrDefault(mission.Id);
            return state != null && state.currentObjective >= objectiveIndex;
        }

        public bool IsMissionComplete(PlayerMissionType mission)
        {
            return this.state.completeMissions.Contains(mission.Id);
        }
        public bool IsMissionComplete(string missionKey)
        {
            return this.state.completeMissions.Contains(TypesManager.Instance.GetByKey<PlayerMissionType>(missionKey).Id);
        }

        /// <summary>
        /// From the next Simulate without an open tutorial window, each message of the objective is
        /// shown in turn, one per tick; -1 makes the first increment show message 0.
        /// </summary>
        public void ShowObjectiveText(PlayerMissionType mission, MissionObjectiveBase objective)
        {
            this.showOnlyMission = mission;
            this.showOnlyObjective = objective;
            this.showOnlyCurrentMessage = -1;
        }

        /// <summary>
        /// Replays events for loaded missions so listeners can rebuild their view: activation, then
        /// each objective before the current one as complete, then StepStarted on the current
        /// objective if there is one.
        /// </summary>
        protected void CacheActiveMissions()
        {
            foreach (var mission in this.afterLoadActiveMissionsTemp)
            {
                this.activeMissions.Add(mission);
                this.onMisisonActivated?.Invoke(mission);

                var state = this.state.activeMissions[mission.Id];
                for (int i = 0; i < state.currentObjective; i++)
                {
                    this.onObjectiveComplete?.Invoke(mission, mission.Objectives[i]);
                }

                if (state.currentObjective >= 0 && state.currentObjective < mission.Objectives.Count)
                {
                    mission.Objectives[state.currentObjective].StepStarted();
                }
            }

            this.afterLoadActiveMissionsTemp.Clear();
        }

        protected bool IsTutorialWindowOpen()
        {
            return SystemsManager.Instance.PanelManager.TutorialWindow.IsOpen;
        }

        /// <summary>
        /// Returns true when this tick was spent on a message. Messages of ShowObjectiveText go
        /// first, then the first active mission with a message left, either from its intro
        /// (negative objective) or from its current objective. The index still advances for
        /// missions that are not popups, so an objective with 3 messages takes 3 ticks, from
        /// currentMessage -1 to 2, before its completion is checked.
        /// </summary>
        protected bool CheckAndShowNextMessage()
        {
            if (this.showOnlyObjective != null && this.showOnlyMission != null)
            {
                if (this.showOnlyCurrentMessage < this.showOnlyObjective.Messages.Length - 1)
                {
                    this.showOnlyCurrentMessage++;
                    this.ShowPopupText(this.showOnlyMission.Name, this.showOnlyObjective.Messages[this.showOnlyCurrentMessage]);
                    return true;
                }

                this.showOnlyObjective = null;
                this.showOnlyMission = null;
            }

            foreach (var mission in this.activeMissions)
            {

                var state = this.state.activeMissions[mission.Id];
                if (state.currentObjective < 0
                    && state.currentMessage < mission.Messages.Length - 1)
                {
                    state.currentMessage++;
                    if (mission.IsPopup)
                    {
                        this.ShowPopupText(mission.Name, mission.Messages[state.currentMessage]);
                    }

                    return true;
                }

                if (state.currentObjective >= 0
                    && state.currentObjective < mission.Objectives.Count)
                {
                    var objective = mission.Objectives[state.currentObjective];
                    if (state.currentMessage < objective.Messages.Length - 1)
                    {
                        state.currentMessage++;
                        if (mission.IsPopup)
                        {
                            this.ShowPopupText(mission.Name, objective.Messages[state.currentMessage]);
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when a step was taken. A mission with a negative currentObjective moves to
        /// objective 0; a non-milestone stops there, while a milestone goes on in the same call, so
        /// a milestone with no objectives reaches 0 &gt;= 0 and is finalized at once.
        /// </summary>
        protected bool CheckAndAdvanceObjectives(float deltaTime, float unscaledTime)
        {
            foreach (var mission in this.activeMissions)
            {
                var state = this.state.activeMissions[mission.Id];

                if (state.currentObjective < 0)
                {
                    this.AdvanceObjective(mission, state);
                    if (!mission.IsMilestone)
                    {
                        return true;
                    }
                }

                // Finalizing happens a tick after the last objective is passed, since
                // AdvanceObjective only moves currentObjective to the count.
                if (state.currentObjective >= mission.Objectives.Count)
                {
                    this.FinalizeMission(mission);
                    return true;
                }

                if (mission.Objectives[state.currentObjective].IsObjectiveComplete(deltaTime, unscaledTime))
                {
                    this.AdvanceObjective(mission, state);
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// The previous objective is ended and logged before the next is started; currentMessage
        /// resets to -1 so the new objective's messages are shown from the first.
        /// </summary>
        protected void AdvanceObjective(PlayerMissionType mission, PlayerMissionState missionState)
        {
            var prevObj = missionState.currentObjective >= 0 ? mission.Objectives[missionState.currentObjective] : null;
            missionState.currentObjective++;
            missionState.currentMessage = -1;
            var curObj = missionState.currentObjective < mission.Objectives.Count ? mission.Objectives[missionState.currentObjective] : null;

            if (prevObj != null)
            {
                prevObj.StepEnded();

                if (!mission.NoAnaltics)
                {
                    AnalyticsManager.LogObjectiveComplete(mission, prevObj);
                }
            }
            this.onObjectiveComplete?.Invoke(mission, prevObj);

            if (curObj != null)
            {
                curObj.StepStarted();

                if (!mission.NoAnaltics)
                {
                    AnalyticsManager.LogObjectiveStarted(mission, curObj);
                }
            }
        }

        /// <summary>
        /// Actions run and next missions are queued while the finished mission is still active and
        /// not yet in completeMissions, so EnqueueMission's prerequisite checks see it in that
        /// state.
        /// </summary>
        protected void FinalizeMission(PlayerMissionType finishedMission)
        {
            if (finishedMission.IsEndTutorial)
            {
                SystemsManager.Instance.GameState.tutorialFinished = true;
                SystemsManager.Instance.Hud.SetMilestoneDisplay(true);
            }

            if (!finishedMission.NoAnaltics)
            {
                AnalyticsManager.LogMissionComplete(finishedMission);
            }

            foreach (var action in finishedMission.Actions)
            {
                action.PerformAfter();
            }

            foreach (var mission in finishedMission.NextMissions)
            {
                this.EnqueueMission(mission);
            }

            this.state.activeMissions.Remove(finishedMission.Id);
            this.activeMissions.Remove(finishedMission);
            this.state.completeMissions.Add(finishedMission.Id);

            // Milestone rewards are given without the reward popup; other missions show the popup
            // with the rewards before they are given.
            if (finishedMission.Rewards != null && finishedMission.Rewards.TypesCount > 0)
            {
                if (!finishedMission.IsMilestone)
                {
                    SystemsManager.Instance.PanelManager.ShowTutorial(TextUtils.GetText("events.tutorial-reward.title"), new TutorialMessageInstance()
                    {
                        text = TextUtils.FormatHighlight(TextUtils.GetText("events.tutorial-reward.text"), "#85E29B")
                    }, finishedMission.Rewards);
                }
                GameUtils.GivePlayerItems(finishedMission.Rewards);
            }

            this.onMissionComplete?.Invoke(finishedMission);
        }

        /// <summary>
        /// Starts the mission with a new PlayerMissionState; its intro messages and first objective
        /// follow through later Simulate ticks.
        /// </summary>
        protected void ActivateMission(PlayerMissionType mission)
        {
            if (this.state.completeMissions.Contains(mission.Id)
                || this.state.activeMissions.ContainsKey(mission.Id))
            {
                return;
            }

            if (!mission.NoAnaltics)
            {
                AnalyticsManager.LogMissionStarted(mission);
            }

            this.state.activeMissions[mission.Id] = new PlayerMissionState();
            this.activeMissions.Add(mission);
            foreach (var missionAction in mission.Actions)
            {
                missionAction.PerformBefore();
            }

            this.onMisisonActivated?.Invoke(mission);
        }

        /// <summary>
        /// Only the dictionary's last entry in enumeration order is reset; CheckAndShowNextMessage
        /// then shows its intro or current objective messages again from the first.
        /// </summary>
        protected void ReshowObjectiveMessage()
        {
            if (this.state.activeMissions.Count > 0)
            {
                this.state.activeMissions.Last().Value.currentMessage = -1;
            }
        }
    }
}
