using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace RalsaNo.Host
{
    /// <summary>
    /// The root objects of each scene, as the Unity editor's scene files held them, registered
    /// with the stand-in's runtime under the scene's name.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            Engine.RegisterScene("LaunchScene", BuildLaunchScene);
            Engine.RegisterScene("TitleScene", BuildTitleScene);
            Engine.RegisterScene("GameScene", BuildGameScene);
        }

        private static void BuildLaunchScene()
        {
            var launch = Engine.CreateRoot("Launch", typeof(LaunchSceneScript), typeof(GoogleAnalyticsV4));
            launch.GetComponent<LaunchSceneScript>().googleAnalytics = launch.GetComponent<GoogleAnalyticsV4>();
        }

        private static void BuildTitleScene()
        {
            Engine.CreateRoot<TitleScreenMenuScript>("TitleMenu");
            // The scene's camera; the audio manager moves its listener off it.
            Engine.CreateRoot("Main Camera", typeof(Camera), typeof(AudioListener)).tag = "MainCamera";
            CreateRefSetter("windows-parent");
            CreateRefSetter("hover-parent");
            Engine.CreateRoot<EventSystem>("EventSystem");
        }

        private static void BuildGameScene()
        {
            var systemsManager = Engine.CreateRoot<SystemsManager>("SystemsManager");
            var gameSceneStart = Engine.CreateRoot<GameSceneStartScript>("GameSceneStart");
            gameSceneStart.systemsManager = systemsManager;

            // The loading screen that both the start script and SystemsManager switch.
            var loadingPanel = Engine.CreateRoot<Infrastructure.LoadingScreenScript>("LoadingPanel").gameObject;
            SetField(systemsManager, "loadingPanel", loadingPanel);
            SetField(gameSceneStart, "loadingPanel", loadingPanel);

            // The player mech prefab that the player-character unit's display names carries the
            // player's script, as the editor's prefab did.
            Resources.Load<PlayerCharacterScript>("Prefabs/Units/PlayerMech");

            // The game menu prefab's quit label carries a text-from-key, which ironman relabels.
            var quitText = Resources.Load<GameMenuWindowScript>("Prefabs/UI/Panels/GameMenuWindowPrefab").transform.Find("quitText").gameObject;
            if (quitText.GetComponent<Infrastructure.TextFromKey>() == null)
            {
                quitText.AddComponent<Infrastructure.TextFromKey>();
            }

            var mainCamera = Engine.CreateRoot("Main Camera", typeof(Camera), typeof(AudioListener), typeof(CameraScript));
            mainCamera.tag = "MainCamera";
            // The scene's camera looks down on the map at an angle.
            mainCamera.transform.eulerAngles = new Vector3(50f, 0f, 0f);
            SetField(systemsManager, "cameraScript", mainCamera.GetComponent<CameraScript>());
            var minimapCamera = Engine.CreateRoot("Minimap Camera", typeof(Camera), typeof(MinimapCameraScript));
            minimapCamera.tag = "MinimapCam";
            SetField(systemsManager, "minimapCameraScript", minimapCamera.GetComponent<MinimapCameraScript>());

            // The windows parent's first child is the container of the two-window panels.
            var windowsParent = CreateRefSetter("windows-parent");
            Engine.CreateRoot<TwoWindowsContainerScript>("TwoWindowsContainer").transform.SetParent(windowsParent.transform);
            SetField(systemsManager, "windowsParent", windowsParent.transform);
            CreateRefSetter("hover-parent");
            CreateRefSetter("music-player", typeof(AudioSource));
            Engine.CreateRoot<EventSystem>("EventSystem");
        }

        private static GameObject CreateRefSetter(string key, params Type[] components)
        {
            var obj = Engine.CreateRoot(key, components);
            SetField(obj.AddComponent<GameObjRefSetter>(), "key", key);
            return obj;
        }

        /// <summary>
        /// Sets a serialized field the way the editor's scene data did.
        /// </summary>
        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
