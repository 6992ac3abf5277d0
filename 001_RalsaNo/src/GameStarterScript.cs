/*
 * Static entry points that switch to GameScene and run a start-up coroutine on a new GameStarter
 * object kept alive with DontDestroyOnLoad. Each coroutine yields a frame so the loading screen
 * renders, then re-fetches SystemsManager.Instance and clears global singletons where needed. It
 * then hands off to NewGameStarter, LoadGameStarter or NewMapStarter, unpauses time, hides the
 * loading screen and destroys its object. LoadNewMap does not change scene first; after building
 * the map it reloads the scene from the state through ReloadFromState.
 */
using System.Collections;
using Infrastructure;
using RalsaNo;
using RalsaNo.State;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RalsaNo
{
	public class GameStarterScript : MonoBehaviour
	{
		public SystemsManager systemsManager;

		public static void StartNewGame()
		{
			var starter = LoadGameScene(randomizeTips: true);
			starter.StartCoroutine(starter.NewGameCoroutine("gamestart"));
		}

		public static void LoadGame(GameState loadState)
		{
			var starter = LoadGameScene(randomizeTips: true);
			starter.StartCoroutine(starter.LoadGameCoroutine(loadState));
		}

		public static void ReloadFromState(GameState loadState)
		{
			var starter = LoadGameScene(randomizeTips: false);
			starter.StartCoroutine(starter.LoadGameCoroutine(loadState));
		}

		public static void LoadNewMap(GameState state, MapGenParams genParams)
		{
			AnalyticsManager.LogMapStarted(genParams);
			var starter = new GameObject("GameStarter").AddComponent<GameStarterScript>();
			starter.StartCoroutine(starter.LoadNewMapCoroutine(state, genParams));
		}

		protected static GameStarterScript LoadGameScene(bool randomizeTips)
		{
			if(randomizeTips)
			{
				LoadingScreenScript.RandomizeKey();
			}
			SystemsManager.Instance?.LoadingScreen?.Activate(randomizeTips);

			// Marks the launch so GameSceneStartScript in the loaded scene skips its own
			// bootstrap.
			GameSceneStartScript.launchedFromMenu = true;
			SceneManager.LoadScene("GameScene");
			var starter = new GameObject("GameStarter").AddComponent<GameStarterScript>();
			// This is the old scene's SystemsManager; SceneManager.LoadScene completes on the next
			// frame, so Init fetches the new instance after the first yield.
			starter.systemsManager = SystemsManager.Instance;
			DontDestroyOnLoad(starter.gameObject);
			return starter;
		}

		protected IEnumerator NewGameCoroutine(string newGameConfig)
		{
			// start empty, so loading screen can get a frame to render itself
			yield return null;
			Init(false);

			yield return null;
			// Global systems and input are cleared after the scene switch and before the starter
			// runs.
			GlobalSystemsManager.DestroyInstance();
			InputManager.ClearInstance();

			systemsManager.startConfig = newGameConfig;

			var starter = new NewGameStarter();
			starter.StartNewGame(systemsManager, disableIronmanDefault: false);

			systemsManager.TimeManager.Unpause();
			Close(true);
		}

		protected IEnumerator LoadGameCoroutine(GameState loadState)
		{
			// start empty, so loading screen can get a frame to render itself
			yield return null;
			Init(false);

			yield return null;
			GlobalSystemsManager.DestroyInstance();
			InputManager.ClearInstance();

			var starter = new LoadGameStarter();
			starter.StartLoadGame(systemsManager, loadState);

			systemsManager.TimeManager.Unpause();
			Close(true);
		}

		protected IEnumerator LoadNewMapCoroutine(GameState state, MapGenParams genParams)
		{
			// start empty, so loading screen can get a frame to render itself
			yield return null;
			Init(true);

			yield return null;
			var starter = new NewMapStarter();
			starter.LoadNewMap(systemsManager, state, genParams.biome.GenName + "-travel", genParams);

			systemsManager.TimeManager.Unpause();
			// No press-any-key prompt here, since the scene is reloaded right after.
			Close(false);

			// Cleanup map and all static references
			Utils.StartProfiler("Reloading scene");
			// Destroy takes effect at the end of the frame, so this call still runs: it loads
			// GameScene again and starts LoadGameCoroutine with the same state on a new starter,
			// without a new tip.
			ReloadFromState(state);
			Utils.EndProfiler("Reloading scene");
		}

		protected void Init(bool newTip)
		{
			systemsManager = SystemsManager.Instance;
			systemsManager.LoadingScreen.Activate(newTip);
		}

		protected void Close(bool pressAnyKey)
		{
			systemsManager.LoadingScreen.Deactivate(pressAnyKey);
			Destroy(gameObject);
		}
	}
}
