/*
 * Completes when the city map holds enough buildings of a given type, carrying a given tag, or
 * both, with type and tag counts summed. StepStarted counts the matching objects already on the
 * map and subscribes to object additions, which then raise the count; StepEnded unsubscribes. With
 * gain set, only buildings added since the step started count toward the amount.
 */
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
public class MissionObjectiveHaveBuilding : MissionObjectiveBase
{
    protected MapObjectType buildingType;
    protected string tag;
    protected int amount;
    protected int currentAmount;

    protected int startingAmount;
    protected bool gain;
    
    public MissionObjectiveHaveBuilding(ConfigEntity objectiveConfig) : base(objectiveConfig)
    {
        buildingType = objectiveConfig.GetValueOrDefault<MapObjectType>(ConfigConstants.PropertyMapObject, null);
        tag = objectiveConfig.GetValueOrDefault<string>("tag", null);
        // The amount defaults to 1 and gain to false.
        amount = objectiveConfig.GetValueOrDefault(ConfigConstants.PropertyAmount, 1);
        gain = objectiveConfig.GetValueOrDefault("gain", false);
        
        var construction = buildingType?.GetConstruction();
        
        SetTexts(buildingType?.Name, amount, construction?.Category?.Name);
    }

    public override void StepStarted()
    {
        base.StepStarted();
        
        var map = SystemsManager.Instance?.MapManager?.CityMap;
        currentAmount = 0;

        // Either the type or the tag may be absent; each one present adds its own count.
        if (buildingType != null)
        {
            currentAmount = map.ObjectsManager.GetObjectsOfType(buildingType).Count();
        }

        if (!string.IsNullOrEmpty(tag))
        {
            currentAmount += map.ObjectsManager.Objects.Where(x => x.Type.HasTag(tag)).Count();
        }

        startingAmount = currentAmount;
        
        map.ObjectsManager.onObjectAdded += ObjectAdded;
    }
    
    public override void StepEnded()
    {
        (SystemsManager.Instance?.MapManager?.CityMap).ObjectsManager
            .onObjectAdded -= ObjectAdded;
        
        base.StepEnded();
    }

    public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
    {
        // With 3 matching buildings at start and amount 2, the objective is complete at once
        // without gain, but with gain the count must reach 5.
        return (gain ? currentAmount - startingAmount : currentAmount) >= amount;
    }

    protected void ObjectAdded(MapObject obj)
    {
        if (obj.Type == buildingType)
        {
            currentAmount += 1;
        }

        if (!string.IsNullOrEmpty(tag) && obj.Type.HasTag(tag))
        {
            currentAmount += 1;
        }
    }
}
}
