/*
 * Completes once the city map's takeoff progress rises above zero; any missing link in the chain
 * counts as 0 and gives false.
 */
using Infrastructure;

namespace RalsaNo
{
public class MissionObjectiveStartLaunch : MissionObjectiveBase
{
    public MissionObjectiveStartLaunch(ConfigEntity objectiveConfig) : base(objectiveConfig)
    {
        SetTexts();
    }
    
    public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
    {
        return (SystemsManager.Instance?.MapManager?.CityMap?.TakeoffManager?.TakeoffProgress ?? 0f) > 0f;
    }
}
}
