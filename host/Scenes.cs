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
            CreateRefSetter("windows-parent");
            CreateRefSetter("hover-parent");
            Engine.CreateRoot<EventSystem>("EventSystem");
        }

        private static void BuildGameScene()
        {
            var systemsManager = Engine.CreateRoot<SystemsManager>("SystemsManager");
            Engine.CreateRoot<GameSceneStartScript>("GameSceneStart").systemsManager = systemsManager;

            var mainCamera = Engine.CreateRoot("Main Camera", typeof(Camera), typeof(CameraScript));
            mainCamera.tag = "MainCamera";
            SetField(systemsManager, "cameraScript", mainCamera.GetComponent<CameraScript>());
            Engine.CreateRoot("Minimap Camera", typeof(Camera)).tag = "MinimapCam";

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
