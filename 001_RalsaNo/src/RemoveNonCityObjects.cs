/*
 * Strips a generated map down to its city. It removes display-only objects, objects whose centre
 * tile is outside the city area, and every unit except the player's unit.
 */
using System.Linq;
using Infrastructure;
namespace RalsaNo
{
	public class RemoveNonCityObjects: TileMapGenStep
	{
		protected string mapName;

		public RemoveNonCityObjects(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
		{
			mapName = config.GetValue<string>("mapname");
		}

		public override void PerformStep()
		{
			var map = gen.GetData<MapInstance>(mapName);

			// ToArray takes a copy first, so removing objects does not change the collection being
			// looped over.
			foreach(var obj in map.ObjectsManager.Objects.ToArray())
			{
				if(obj.Type.IsDisplayOnly || !map.CityAreaManager.IsCityTile(obj.CenterPosition.ToGridPosition()))
					map.ObjectsManager.RemoveObject(obj);
			}

			foreach(var unit in map.UnitsManager.Objects.ToArray())
			{
				if(unit != PlayerCharacter.Instance.PlayerUnit)
					map.UnitsManager.RemoveObject(unit);
			}
		}
	}
}
