/*
 * Build limit that allows a construction only where each footprint tile already holds a required
 * map object type. The type is read from config, and the fail message is prepared once in the
 * constructor. The city-tile object gets its own "in city" text, while any other object gets a
 * message naming it.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ConstructionComponentBuildOnObject : TypeComponent, IBuildLimitsComponent
    {
        public MapObjectType RequiredObj { get; protected set; }
        protected string failMessage;

        protected ConstructionType ConstructionType => (ConstructionType)TypeEntity.Type;

        public ConstructionComponentBuildOnObject(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
        {
            if (!(entity.Type is ConstructionType))
            {
                Debug.LogException(new LoggedException("ConstructionComponentBuildOnObject did not receive a construction type but " + entity.Type.GetType().Name));
            }

            RequiredObj = TypesManager.GetByKeyWithNull<MapObjectType>(componentConfig.GetValueOrDefault<string>(ConfigConstants.PropertyMapObject, null));
            // The message is computed once here, so CanBuild needs no text lookup per tile.
            failMessage = (RequiredObj.Key == ConfigConstants.ObjectCityTile) ? TextUtils.GetText("messages.build.cantbuild.incity") : TextUtils.GetText("messages.build.cantbuild.onobject", RequiredObj.Name);
        }

        public bool CanBuild(MapInstance map, WorldPosition position, int rotation, out string failMessage)
        {
            // Checks the tiles covered by the object's size at the given rotation, returning false
            // at the first one lacking the object.
            foreach (GridPosition pos in new MapObjectPositionCalc(position, ConstructionType.ConstructedObject.Size, rotation, true).gridPositions)
            {
                if (!IsValidTile(map, pos, out failMessage))
                {
                    return false;
                }
            }

            failMessage = null;
            return true;
        }

        public bool IsValidTile(MapInstance map, GridPosition pos)
        {
            return map.BuildOnObjectManager.DoesTileHaveObj(RequiredObj, pos);
        }

        public bool IsValidTile(MapInstance map, GridPosition pos, out string failMessage)
        {
            // The message is set even when the tile is valid, so callers must check the return
            // value before showing it.
            failMessage = this.failMessage;
            return IsValidTile(map, pos);
        }
    }
}
