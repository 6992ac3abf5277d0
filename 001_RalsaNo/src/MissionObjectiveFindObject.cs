/*
 * Completes once the player's unit comes within a configured range of any map object of a given
 * type on the city map. The constructor binds to the current city map if one exists and subscribes
 * to the city-map-set event, so a later map switch rebinds the objective. On each bind the object
 * set is rebuilt from the map's existing objects and then kept current through the map's add and
 * remove events. StepEnded removes those map handlers.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
public class MissionObjectiveFindObject : MissionObjectiveBase
{
    protected MapObjectType objectToFind;
    protected MapInstance map;
    protected float distance;

    protected HashSet<MapObject> objects = new HashSet<MapObject>();
    protected HashSet<Unit> playerUnits = new HashSet<Unit>();

    public MissionObjectiveFindObject(ConfigEntity objectiveConfig) : base(objectiveConfig)
    {
        objectToFind = objectiveConfig.GetValue<MapObjectType>(ConfigConstants.PropertyMapObject);
        // Range defaults to 7 when the config has no "range" entry.
        distance = objectiveConfig.GetValueOrDefault("range", 7f);

        SetTexts(objectToFind.Name);

        // The pattern only matches a non-null map; this local map shadows the field of the same
        // name.
        if (SystemsManager.Instance.MapManager?.CityMap is { } map)
        {
            CityMapSet(map);
        }
        SystemsManager.Instance.PubsubManager.cityMapSet += CityMapSet;
    }
    
    public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
    {
        var playerUnit = PlayerCharacter.Instance.PlayerUnit;
        // Squared distances avoid a square root: with the default range 7, any object at a squared
        // distance of at most 49 from the player unit completes the objective.
        var targetDist = distance * distance;

        foreach (var mapObject in objects)
        {
            if (mapObject.GetDistanceSquared(playerUnit) <= targetDist)
            {
                return true;
            }
        }

        return false;
    }
    
    public override void StepEnded()
    {
        base.StepEnded();
        Unregister();
    }

    protected void CityMapSet(MapInstance map)
    {
        // Handlers on the previous map come off first so its events no longer change this
        // objective's sets.
        if (this.map != null)
        {
            Unregister();
        }

        this.map = map;
        // Fresh sets drop objects and units that belonged to the previous map; the objects already
        // on the new map are tracked from the start.
        objects = new HashSet<MapObject>(map.ObjectsManager.GetObjectsOfType(objectToFind));
        playerUnits = new HashSet<Unit>();
        
        // Player unit additions and removals keep playerUnits in step with the new map.
        map.UnitsManager.RegisterComponentHandler<UnitComponentPlayerControlled>(PlayerUnitAdded, PlayerUnitRemoved);
        map.ObjectsManager.onObjectAdded += ObjectAdded;
        map.ObjectsManager.onObjectRemoved += ObjectRemoved;
    }

    protected void Unregister()
    {
        map.UnitsManager.RemoveComponentHandler<UnitComponentPlayerControlled>(PlayerUnitAdded, PlayerUnitRemoved);
        map.ObjectsManager.onObjectAdded -= ObjectAdded;
        map.ObjectsManager.onObjectRemoved -= ObjectRemoved;
    }

    protected void PlayerUnitAdded(UnitComponentPlayerControlled playerComp)
    {
        playerUnits.Add(playerComp.Unit);
    }

    protected void PlayerUnitRemoved(UnitComponentPlayerControlled playerComp)
    {
        playerUnits.Remove(playerComp.Unit);
    }

    /// <summary>
    /// Only objects of the sought type enter or leave the set.
    /// </summary>
    protected void ObjectAdded(MapObject obj)
    {
        if (obj.Type == objectToFind)
        {
            objects.Add(obj);
        }
    }

    protected void ObjectRemoved(MapObject obj)
    {
        if (obj.Type == objectToFind)
        {
            objects.Remove(obj);
        }
    }
}
}
