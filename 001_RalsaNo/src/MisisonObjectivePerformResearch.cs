/*
 * Completes once the research manager reports that the research type named in the config is
 * finished. The research type is also passed to the objective text.
 */
using Infrastructure;

namespace RalsaNo
{
    public class MisisonObjectivePerformResearch : MissionObjectiveBase
    {
        ResearchType neededResearch;
        public MisisonObjectivePerformResearch(ConfigEntity objectiveConfig) : base(objectiveConfig)
        {
            // The required research comes from the config and must be present, since GetValue is
            // used rather than GetValueOrDefault.
            neededResearch = objectiveConfig.GetValue<ResearchType>(ConfigConstants.PropertyResearchRequired);
            SetTexts(neededResearch);
        }

        public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
        {
            return SystemsManager.Instance.ResearchManager.IsResearchComplete(neededResearch);
        }
    }
}
