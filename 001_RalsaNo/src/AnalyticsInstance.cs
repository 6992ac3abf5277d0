/*
 * Abstract sink for gameplay analytics. Each subclass sends mission, objective, crafting,
 * building, map, new-game and generic events to its own backend, and AnalyticsManager forwards
 * every event to each instance in its list.
 */
using GameAnalyticsSDK;
using UnityEngine;

namespace RalsaNo
{
    public abstract class AnalyticsInstance
    {
        public abstract void LogMissionStarted(PlayerMissionType mission);
        public abstract void LogMissionComplete(PlayerMissionType mission);

        public abstract void LogObjectiveStarted(PlayerMissionType mission, MissionObjectiveBase objective);
        public abstract void LogObjectiveComplete(PlayerMissionType mission, MissionObjectiveBase objective);

        public abstract void LogCraftingComplete(CraftingType recipe);

        /// <summary>
        /// amount is the total built since the last flush, as summed by AnalyticsManager before
        /// calling.
        /// </summary>
        public abstract void LogBuildingBuilt(ConstructionType construction, int amount);

        public abstract void LogMapStarted(MapGenParams genParams);
        public abstract void LogMapEnded(MapGenParams genParams);

        public abstract void LogNewGame(bool tutorialOn, bool relaxedOn);

        public abstract void LogGenericEvent(string ev);
        public abstract void LogGenericEvent(string ev, long val);
    }
}
