/*
 * Mission journal with a tutorials tab and a milestones tab. Each tab sets a filter on the mission
 * list, clears the selection and rebuilds the list from active missions followed by completed
 * ones. Selecting a mission highlights its slab and opens the info window with that mission.
 * Closing the info window also closes the journal.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo {
    public class JournalWindowScript : WindowPanelBaseScript {
        [SerializeField]
        protected TabsManagerScript tabs;
        [SerializeField]
        protected TextButtonAutoListScript missionsList;
        [SerializeField]
        protected TutorialWindowScript missionInfoWindow;

        protected PlayerMissionSystem missionsSystem;
        protected PlayerMissionType selectedMission;
        protected List<TabButtonSlabScript> tabButtons;
        protected SelectableTextSlabScript lastSelected;
        protected int selectedTab = -1;

        public PlayerMissionType SelectedMission { get => selectedMission; }

        public void Initialize(PlayerMissionSystem missionsSystem) {
            Initialize(TextUtils.GetText("general.journal"));

            tabs.Initialize(new[] {
                new TabsManagerScript.TabData() {
                    title = TextUtils.GetText("windows.journal.tutorial-tab"),
                    onSelect = ShowTutorials
                },
                new TabsManagerScript.TabData() {
                    title = TextUtils.GetText("windows.journal.milestones-tab"),
                    onSelect = ShowMilestones
                }
            },0);

            this.missionsSystem = missionsSystem;

            missionsList.getActions = x =>
                new UnityActions() {
                    onClick = () => SelectTutorialMission((PlayerMissionType)x)
                };

            // Removing before adding keeps one subscription even when Initialize runs repeatedly.
            missionInfoWindow.onClose -= Close;
            missionInfoWindow.onClose += Close;
            ShowTutorials();
            // Cleared so the next selection doesn't try to unhighlight a slab from an earlier
            // list.
            lastSelected = null;
        }

        public void SelectTutorialMission(PlayerMissionType mission) {
            selectedMission = mission;
            // The slab is null when the mission is filtered out of the current tab; the info
            // window still opens for it.
            var slab = missionsList.GetSlab(mission) as SelectableTextSlabScript;
            if (lastSelected != null) {
                lastSelected.SetSelected(false);
                lastSelected = null;
            }
            if (slab != null) {
                slab.SetSelected(true);
                lastSelected = slab;
            }
            RefreshSelected();
        }

        protected void ShowTutorials() {
            missionsList.shouldShow = x => ((PlayerMissionType)x).IsMilestone == false;
            selectedMission = null;
            RefreshDisplay();
        }

        protected void ShowMilestones() {
            missionsList.shouldShow = x => ((PlayerMissionType)x).IsMilestone == true;
            selectedMission = null;
            RefreshDisplay();
        }

        protected override void RefreshDisplay() {
            base.RefreshDisplay();
            // Active missions come first, then completed ones.
            var list = new MyContainer<ITextSlabContent>(missionsSystem.ActiveMissions);
            list.Add(missionsSystem.CompletedMissions);

            missionsList.Initialize(list);
            missionsList.ResetDisplay();
            RefreshSelected();
        }

        protected void RefreshSelected() {
            missionInfoWindow.gameObject.SetActive(selectedMission != null);
            if (selectedMission != null) {
                missionInfoWindow.Initialize(selectedMission);
                // Reopened on each selection, so switching missions replays the window's opening.
                missionInfoWindow.Reopen();
            }
        }
    }
}
