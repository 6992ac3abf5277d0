/*
 * Counts the configured time down by each check's deltaTime and completes once it drops below
 * zero; a time of 5 completes when the summed deltas exceed 5.
 */
using Infrastructure;

namespace RalsaNo
{
public class MissionObjectiveTimePassed : MissionObjectiveBase
{
    protected float time;

    public MissionObjectiveTimePassed(ConfigEntity objectiveConfig) : base(objectiveConfig)
    {
        time = objectiveConfig.GetValue<float>(ConfigConstants.PropertyTime);

        SetTexts();
    }
    
    public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
    {
        // Each call consumes time, since the field itself is decremented.
        time -= deltaTime;
        
        return time < 0;
    }
}
}
