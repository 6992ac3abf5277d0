/*
 * Sends game events to Google Analytics by overriding each AnalyticsInstance logging method with
 * one or two calls to GoogleAnalyticsV4's LogEvent, passing a category, an action, a label and a
 * numeric value. Fixed events use hard-coded category and action strings with entity keys in the
 * label. The generic events split one colon-separated string into those parts. Each call fetches
 * the tracker through getInstance() instead of holding a reference.
 */
namespace RalsaNo
{
    public class GoogleAnalyticsInstance : AnalyticsInstance
    {
        /// <summary>
        /// Passed to Split in LogGenericEvent so that no separator array is built on each call.
        /// </summary>
        char[] evSeparator = {':'};
        public override void LogMissionStarted(PlayerMissionType mission)
        {
            GoogleAnalyticsV4.getInstance().LogEvent("Mission", "Started", mission.Key, 1);
        }

        public override void LogMissionComplete(PlayerMissionType mission)
        {
            GoogleAnalyticsV4.getInstance().LogEvent("Mission", "Complete", mission.Key, 1);
        }
        
        public override void LogObjectiveStarted(PlayerMissionType mission, MissionObjectiveBase objective)
        {
            // The mission and objective keys are joined by a hyphen, so mission "m1" with
            // objective "o2" logs the label "m1-o2".
            GoogleAnalyticsV4.getInstance().LogEvent("Objective", "Started", mission.Key + "-" + objective.Key, 1);
        }

        public override void LogObjectiveComplete(PlayerMissionType mission, MissionObjectiveBase objective)
        {
            GoogleAnalyticsV4.getInstance().LogEvent("Objective", "Complete", mission.Key + "-" + objective.Key, 1);
        }
        
        public override void LogCraftingComplete(CraftingType recipe)
        {
            GoogleAnalyticsV4.getInstance().LogEvent("Crafting", "Crafted", recipe.Key, 1);
        }
        
        public override void LogBuildingBuilt(ConstructionType construction, int amount)
        {
            // Unlike the other fixed events, which log 1, this one logs the caller's amount as the
            // value.
            GoogleAnalyticsV4.getInstance().LogEvent("Construction", "Complete", construction.Key, amount);
        }
        
        public override void LogMapStarted(MapGenParams genParams)
        {
            // The biome key becomes the action and the difficulty goes into the label, so a
            // difficulty of 2 gives "Difficulty-2".
            GoogleAnalyticsV4.getInstance().LogEvent("Map-Started", genParams.biome.Key, "Difficulty-" + genParams.mapDifficulty, 1);
        }

        public override void LogMapEnded(MapGenParams genParams)
        {
            GoogleAnalyticsV4.getInstance().LogEvent("Map-Finished", genParams.biome.Key, "Difficulty-" + genParams.mapDifficulty, 1);
        }
     
        public override void LogNewGame(bool tutorialOn, bool relaxedOn)
        {
            GoogleAnalyticsV4.getInstance().LogEvent("MapNewGame", "Tutorial", tutorialOn ? "On" : "Off", 1);
            GoogleAnalyticsV4.getInstance().LogEvent("MapNewGame", "Relaxed", relaxedOn ? "On" : "Off", 1);
        }

        public override void LogGenericEvent(string ev, long val)
        {
            // A limit of 3 keeps later colons in the label: "Build:Road:a:b" yields "Build",
            // "Road" and "a:b". "Build" alone is logged with a null action and a null label. A
            // null ev throws from Split.
            string[] split = ev.Split(evSeparator, 3);
            GoogleAnalyticsV4.getInstance().LogEvent(split[0], split.Length > 1 ? split[1] : null, split.Length > 2 ? split[2]: null, val);
        }

        public override void LogGenericEvent(string ev)
        {
            LogGenericEvent(ev, 1);
        }
    }
}
