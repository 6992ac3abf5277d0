/*
 * Entry scene startup: initializes both analytics SDKs with the game's version number, then the
 * analytics manager, then loads the title scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RalsaNo {
	public class LaunchSceneScript : MonoBehaviour {
		public GoogleAnalyticsV4 googleAnalytics;
		
		protected void Start() {
			GameAnalyticsSDK.GameAnalytics.SetBuildAllPlatforms(GameConfig.VersionNumber);
			GameAnalyticsSDK.GameAnalytics.Initialize();
			
			googleAnalytics.InitInsteadOfAwake(GameConfig.VersionNumber);
			AnalyticsManager.Initialize();
            
			SceneManager.LoadScene("TitleScene");
		}
	}
}
