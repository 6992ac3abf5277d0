/*
 * Completes while the selected-object panel is open and its selected object is of the building
 * type read from "object"; a closed or missing panel gives false.
 */
using Infrastructure;

namespace RalsaNo
{
public class MissionObjectiveSelectBuilding : MissionObjectiveBase
{
    protected MapObjectType buildingType;
    
    public MissionObjectiveSelectBuilding(ConfigEntity objectiveConfig) : base(objectiveConfig)
    {
        buildingType = objectiveConfig.GetValue<MapObjectType>("object");
        
        SetTexts(buildingType.Name);
    }

    public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
    {
        var panel = SelectedObjectPanelScript.Instance;
        if (panel != null && panel.IsOpen)
        {
            return panel.SelectedObject?.Type == buildingType;
        }

        return false;
    }
}
}
