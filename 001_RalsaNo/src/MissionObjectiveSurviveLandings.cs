/*
 * Completes when the map number exceeds the configured amount; with amount 2, it completes once
 * MapNumber reaches 3.
 */
using Infrastructure;

namespace RalsaNo
{
public class MissionObjectiveSurviveLandings : MissionObjectiveBase
{
    protected int amount;

    public MissionObjectiveSurviveLandings(ConfigEntity objectiveConfig) : base(objectiveConfig)
    {
        amount = objectiveConfig.GetValue<int>(ConfigConstants.PropertyAmount);

        SetTexts(amount);
    }
    
    public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
    {
        return SystemsManager.Instance.MapManager.MapNumber > amount;
    }
}
}
