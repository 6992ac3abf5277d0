/*
 * Forwards game events to the GameAnalytics SDK, either as progression events or as design events.
 * Mission and map starts and completions form start/complete progression pairs. Missions use the
 * mission key followed by "Mission-Main", objectives use "Mission" followed by the mission key and
 * the objective key, and maps use "Map", the biome key and a difficulty label. Player actions,
 * new-game settings and generic events become design events whose IDs are colon-separated paths.
 */
using Infrastructure;



namespace RalsaNo
{
    public class GameAnalyticsInstance : AnalyticsInstance
    {
        public override void LogMissionStarted(PlayerMissionType mission)
        {
            // The mission key comes first here, while the objective events below put the literal
            // "Mission" first, so the two kinds of event end up under different top-level
            // progression names.
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, mission.Key, "Mission-Main");
        }

        public override void LogMissionComplete(PlayerMissionType mission)
        {
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, mission.Key, "Mission-Main");
        }

        public override void LogObjectiveStarted(PlayerMissionType mission, MissionObjectiveBase objective)
        {
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Mission", mission.Key, objective.Key );
        }

        public override void LogObjectiveComplete(PlayerMissionType mission, MissionObjectiveBase objective)
        {
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Mission", mission.Key, objective.Key );
        }

        public override void LogCraftingComplete(CraftingType recipe)
        {
            // The recipe key becomes the last part of the "PlayerActions:Craft" path, and no value
            // is attached.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("PlayerActions:Craft:"+recipe.Key);
        }

        public override void LogBuildingBuilt(ConstructionType construction, int amount)
        {
            // The number of buildings is sent as the design event's value, for example 3 for three
            // buildings placed at once.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("PlayerActions:Build:"+construction.Key, amount);
        }

        public override void LogMapStarted(MapGenParams genParams)
        {
            // For a map difficulty of 2, the third level reads "Difficulty-2"; LogMapEnded builds
            // the same hierarchy, so starts and ends pair up.
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Map", genParams.biome.Key, "Difficulty-"+genParams.mapDifficulty);
        }

        public override void LogMapEnded(MapGenParams genParams)
        {
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Map", genParams.biome.Key, "Difficulty-"+genParams.mapDifficulty);
        }

        public override void LogNewGame(bool tutorialOn, bool relaxedOn)
        {
            // Each new game sends two separate design events, one for the tutorial setting and one
            // for the relaxed setting.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("MileStone:NewGame:Tutorial:"+(tutorialOn?"On":"Off"));
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("MileStone:NewGame:Relaxed:"+(relaxedOn?"On":"Off"));
        }

        public override void LogGenericEvent(string ev, long val)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(ev, val);

        }

        public override void LogGenericEvent(string ev)
        {                    
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(ev);

        }
        
    }
}
