/*
 * Starts a saved game. It applies the saved game modes (none when null), creates the global
 * systems and initializes the per-game systems from the state. It then announces the load, shows
 * the city map, centers the camera on a command center and finally unloads unused assets.
 */
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class LoadGameStarter {
		public void StartLoadGame(SystemsManager systemsManager, State.GameState gameState) {
			GameConfig.SetGameModes(gameState.gameModes ?? new string[] { });
			
			GlobalSystemsManager.CreateNew(gameState);
			systemsManager.InitializeSystems(gameState, null);
			
			PubsubManager.Instance.DispatchOnGameLoaded();

			var map = systemsManager.MapManager.CityMap;
			systemsManager.MapManager.DisplayMap(map);

			MapObjectType mapObjectType = TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectCommandCenter);
			// First() throws if the map has no command center.
			MapObject commandCenter = map.ObjectsManager.GetObjectsOfType(mapObjectType).First();
	        
			systemsManager.CameraScript.PositionCamera(commandCenter.CenterPosition, false);
			Resources.UnloadUnusedAssets();
		}
	}
}
