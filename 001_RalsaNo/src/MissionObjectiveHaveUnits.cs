/*
 * Completes when the city map holds at least the configured number of units of one type, the
 * amount defaulting to 1; units are recounted on every check.
 */
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
public class MissionObjectiveHaveUnits : MissionObjectiveBase
{
    protected UnitType unitType;
    protected int amount;

    public MissionObjectiveHaveUnits(ConfigEntity objectiveConfig) : base(objectiveConfig)
    {
        unitType = objectiveConfig.GetValue<UnitType>(ConfigConstants.PropertyUnit);
        amount = objectiveConfig.GetValueOrDefault(ConfigConstants.PropertyAmount, 1);

        SetTexts(unitType.Name, amount);
    }
    
    public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
    {
        var units = SystemsManager.Instance?.MapManager?.CityMap?.UnitsManager.GetObjectsOfType(unitType);

        // With no city map the query gives null and the objective stays incomplete.
        return units is not null && units.Count() >= amount;
    }
}
}
