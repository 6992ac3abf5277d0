/*
 * Build-limit component for construction types that lets a placement pass only when every grid
 * tile the constructed object would cover is connected to the map's power system. CanBuild expands
 * the world position, object size and rotation into grid positions and checks them one by one
 * through IsValidTile, stopping at the first tile that fails.
 */
using System;
using Infrastructure;

namespace RalsaNo {
    public class ConstructionComponentPowerRequired : TypeComponent, IBuildLimitsComponent
    {
        protected string failMessage;

        protected ConstructionType ConstructionType {
            get { return (ConstructionType) TypeEntity.Type; }
        }

        public ConstructionComponentPowerRequired(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig) 
        {
            if (!(entity.Type is ConstructionType))
            {
                UnityEngine.Debug.LogException(new LoggedException("ConstructionComponentObjectRequired did not receive a construction type but " + entity.Type.GetType().Name));
            }
            // Looked up once here, so each failing check hands back the same localized text.
            failMessage = TextUtils.GetText("messages.build.cantbuild.power");
        }
		
		public bool CanBuild(MapInstance map, WorldPosition position, int rotation, out string failMessage) {
            foreach(GridPosition gridPosition in new MapObjectPositionCalc(position, ConstructionType.ConstructedObject.Size, rotation).gridPositions) {
			    if(!IsValidTile(map, gridPosition, out failMessage)) {
					return false;
				}
			}
			// Reached only when no tile failed, so a null message goes with a true result.
			failMessage = null;
			return true;
		}

        public bool IsValidTile(MapInstance map, GridPosition pos)
        {
            return map.PowerSystem.IsConnected(pos);
        }

        public bool IsValidTile(MapInstance map, GridPosition pos, out string failMessage)
        {
            failMessage = this.failMessage;
            return IsValidTile(map, pos);
        }
    }
}
