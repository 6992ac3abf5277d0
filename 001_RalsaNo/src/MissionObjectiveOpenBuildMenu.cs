/*
 * Completes when the build interface reaches a configured state: with no "object" configured, when
 * the construction HUD is open, otherwise when the build manager's active construction is that
 * configured type.
 */
using Infrastructure;

namespace RalsaNo
{
public class MissionObjectiveOpenBuildMenu : MissionObjectiveBase
{
    protected ConstructionType building;
    
    public MissionObjectiveOpenBuildMenu(ConfigEntity objectiveConfig) : base(objectiveConfig)
    {
        building = objectiveConfig.GetValueOrDefault<ConstructionType>("object", null);
        
        SetTexts(building?.Name, building?.Category?.Name);
    }
    
    public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
    {
        if (building == null)
        {
            // A missing HUD instance yields false through the == true comparison.
            return HudBottomLeftScript.Instance?.ConstructionHud?.IsOpen == true;
        }
        
        return SystemsManager.Instance?.BuildManager?.CurrentActiveConstruction == building;
    }
}
}
