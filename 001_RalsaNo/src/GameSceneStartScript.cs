/*
 * Boots the game scene when it is opened directly rather than through the menu starters. It either
 * switches to the title scene, or applies quick map generation shortcuts and then quick-loads,
 * loads a pending loadState, or starts a new game before destroying itself. The static
 * launchedFromMenu flag is set here and by GameStarterScript, so later loads of the scene skip
 * this bootstrap.
 */
using System.Collections;
using Infrastructure;
using RalsaNo;
using RalsaNo.State;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RalsaNo
{
	public class GameSceneStartScript : MonoBehaviour
	{
		[SerializeField]
		private GameObject loadingPanel;
		[SerializeField]
		private bool switchToMainMenu;

		[SerializeField]
		[Tooltip("Quick map gen by using a cached islands map, no decorations, and preset positions for city lights")]
		private bool quickMapGen;
		[SerializeField]
		[Tooltip("Only use cached islands map, the other shortcuts will be disabled. Slower, but map visuals will be like a real game")]
		private bool realQuickMapGen;

		public static GameState loadState;

		public static bool launchedFromMenu = false;

		public SystemsManager systemsManager;

		private IEnumerator Start()
		{
			if(launchedFromMenu)
			{
				yield break;
			}

			if (switchToMainMenu)
			{
				loadingPanel.SetActive(true);
				SceneManager.LoadScene("TitleScene");
				yield break;
			}

			// Set before anything starts, so a later load of this scene returns at once.
			launchedFromMenu = true;
			loadingPanel.SetActive(true);
			// Waits one frame with the loading panel shown.
			yield return null;
			loadingPanel.SetActive(false);

			GlobalSystemsManager.DestroyInstance();

			if(quickMapGen || realQuickMapGen)
			{
				Infrastructure.TileMapGenVoronoiIslandsMap.islandsMapFileName = "IslandsMap.data";
				// realQuickMapGen only swaps in the cached islands map; quickMapGen alone also
				// skips blocker objects, spawn objects, variations and city lights.
				if (!realQuickMapGen)
				{
					MapGenBlockerObjects.skip = true;
					MapGenSpawnObjects.skip = true;
					VariationsDistributionManager.skip = true;
					CityLightsManager.skip = true;
				}
			}

			if (DebugSettings.Instance.autoLoad)
			{
				DebugSettings.Instance.autoLoad = false;
				SaveGameSystem.QuickLoad();
				yield break;
			}
			else
			{
				if(loadState != null)
				{
					var starter = new LoadGameStarter();
					starter.StartLoadGame(systemsManager, loadState);
					// Cleared after use so a later direct start begins a new game instead of
					// reloading this state.
					loadState = null;
				}
				else
				{
					// default new game
					var starter = new NewGameStarter();
					starter.StartNewGame(systemsManager, true);
				}
			}
			Destroy(gameObject);
		}
	}
}
