/*
 * Build limit that rejects a construction if any tile of its footprint is blocked for the tag read
 * from the component config. CanBuild checks the grid positions covered by the object's size and
 * rotation, and stops at the first blocked tile. The map's BlockedTilesManager answers each tile
 * check.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ConstructionComponentBlocked : TypeComponent, IBuildLimitsComponent
    {
        protected string blockTag;

        protected ConstructionType ConstructionType => (ConstructionType)TypeEntity.Type;

        public ConstructionComponentBlocked(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
        {
            // A wrong type is only logged; construction continues.
            if(!(entity.Type is ConstructionType))
            {
                Debug.LogException(new LoggedException("ConstructionComponentBlocked did not receive a construction type but " + entity.Type.GetType().Name));
            }

            blockTag = componentConfig.GetValue<string>(ConfigConstants.PropertyTag);
        }

        public bool CanBuild(MapInstance map, WorldPosition position, int rotation, out string failMessage)
        {
            // The footprint depends on rotation, so the same object can pass in one rotation and
            // fail in another.
            foreach (GridPosition pos in new MapObjectPositionCalc(position, ConstructionType.ConstructedObject.Size, rotation, true).gridPositions)
            {
                if (!IsValidTile(map, pos, out failMessage))
                {
                    return false;
                }
            }

            // Reached only when every footprint tile passed, so no message is reported.
            failMessage = null;
            return true;
        }

        public bool IsValidTile(MapInstance map, GridPosition pos)
        {
            return !map.BlockedTilesManager.IsTileBlocked(pos.x, pos.y, blockTag);
        }

        public bool IsValidTile(MapInstance map, GridPosition pos, out string failMessage)
        {
            bool res = IsValidTile(map, pos);

            failMessage = res ? null : TextUtils.GetText("messages.build.cantbuild.blocked");

            return res;
        }
    }
}
