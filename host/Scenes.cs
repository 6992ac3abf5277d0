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
            Engine.DataComponentAdded = AddListAndPanelData;
        }

        /// <summary>
        /// What the editor's prefab data gave every list and panel of a kind, wherever the stand-in makes one
        /// (scene roots, filled references, Resources.Load'ed prefabs).
        /// </summary>
        private static void AddListAndPanelData(Component component)
        {
            // An auto-list's object carries the layout group its slabs go under, set as its items.
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(AutoListComponentScript<,>))
                {
                    SetField(component, "items", component.GetComponent<UnityEngine.UI.LayoutGroup>() ?? component.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>());
                }
            }
            // Every unit's display object carries a collider, which the attacks' triggers touch.
            if (component is UnitScript && component.GetComponent<Collider>() == null)
            {
                component.gameObject.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            }
            // An icon-text list shows its entries on the icon-text slab prefab, unless its own data names another.
            if (component is IconTextAutoListScript && GetField(component, "slabPrefab") == null)
            {
                SetField(component, "slabPrefab", Resources.Load<IconTextSlabScript>("Prefabs/UI/Slabs/IconTextSlabPrefab"));
            }
            // The selected object panel's widgets go into a vertical layout group.
            if (component is SelectedObjectPanelScript && GetField(component, "widgetsContainer") == null)
            {
                var widgetsContainer = new GameObject("widgetsContainer", typeof(RectTransform));
                widgetsContainer.transform.SetParent(component.transform);
                SetField(component, "widgetsContainer", widgetsContainer.AddComponent<UnityEngine.UI.VerticalLayoutGroup>());
            }
            // Its upgrade button sits in its level line, which hides both for a building with no upgrades.
            if (component is SelectedObjectPanelScript && GetField(component, "levelLine") == null)
            {
                var levelLine = new GameObject("levelLine", typeof(RectTransform));
                levelLine.transform.SetParent(component.transform);
                SetField(component, "levelLine", levelLine);
                var upgradeButton = new GameObject("upgradeButton", typeof(RectTransform));
                upgradeButton.transform.SetParent(levelLine.transform);
                SetField(component, "upgradeButton", upgradeButton.AddComponent<UnityEngine.UI.Button>());
            }
        }

        private static void BuildLaunchScene()
        {
            var launch = Engine.CreateRoot("Launch", typeof(LaunchSceneScript), typeof(GoogleAnalyticsV4));
            launch.GetComponent<LaunchSceneScript>().googleAnalytics = launch.GetComponent<GoogleAnalyticsV4>();
            // The popup that asks for feedback on quitting; it hides itself and outlives the scene.
            Engine.CreateRoot<QuitFeedbackPopup>("QuitFeedbackPopup");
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
            var playerMech = Resources.Load<PlayerCharacterScript>("Prefabs/Units/PlayerMech");
            // Its two weapon arms, melee (hand 0) and ranged (hand 1), and its interaction detector: a trigger
            // reaching one and a half units around it, short of the distance that closes a building's window.
            if (playerMech.weaponScripts.Length == 0)
            {
                playerMech.weaponScripts = new[] { NewWeaponArm(playerMech, "MeleeArm"), NewWeaponArm(playerMech, "RangedArm") };
                AddTrigger(playerMech.interactionDetector, Vector3.zero, new Vector3(3f, 2f, 3f));
            }
            // The enemy raider's prefab carries its unit and attack scripts, and the turret's its attack
            // script, as the editor's prefabs did.
            Resources.Load<UnitScript>("Prefabs/Units/Raider");
            Resources.Load<AttackerScript>("Prefabs/Units/Raider");
            Resources.Load<AttackerScript>("Prefabs/MapObjects/Turret");
            // The harvest transporter's prefab carries its unit script.
            Resources.Load<UnitScript>("Prefabs/Units/Transporter");

            // The game menu prefab's quit label carries a text-from-key, which ironman relabels.
            var quitText = Resources.Load<GameMenuWindowScript>("Prefabs/UI/Panels/GameMenuWindowPrefab").transform.Find("quitText").gameObject;
            if (quitText.GetComponent<Infrastructure.TextFromKey>() == null)
            {
                quitText.AddComponent<Infrastructure.TextFromKey>();
            }

            // The tutorial window prefab's image is sized through its layout element.
            var tutorialImage = Resources.Load<TutorialWindowScript>("Prefabs/UI/Panels/TutorialWindowPrefab").transform.Find("image").gameObject;
            if (tutorialImage.GetComponent<UnityEngine.UI.LayoutElement>() == null)
            {
                tutorialImage.AddComponent<UnityEngine.UI.LayoutElement>();
            }

            // The HUD's warnings list shows each warning on the warning slab prefab.
            Engine.CreateRoot<AfterFillSceneData>("HudWarningsListData").apply = () =>
                SetField(systemsManager.transform.Find("hudScript/warningPanel/warningsList").GetComponent<IconTextAutoListScript>(), "slabPrefab",
                    Resources.Load<Infrastructure.WarningSlabScript>("Prefabs/UI/Slabs/WarningSlabPrefab"));

            // The crafting window lists its recipes on selectable slabs.
            var craftingWindow = Resources.Load<CraftingWindowScript>("Prefabs/UI/Panels/CraftingWindowPrefab");
            SetField(GetField(craftingWindow, "recipesList"), "slabPrefab",
                Resources.Load<SelectableIconTextSlabScript>("Prefabs/UI/Slabs/SelectableIconTextSlabPrefab"));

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
            var hoverParent = CreateRefSetter("hover-parent");
            CreateRefSetter("music-player", typeof(AudioSource));
            Engine.CreateRoot<EventSystem>("EventSystem");
            SetAttackMarkerAndPanelContents(systemsManager, windowsParent, hoverParent);
        }

        /// <summary>
        /// The prefab contents of the ranged attack (its aim arc and its bullet) and of the strategic
        /// view badge, and the panels' entries (quickbar slots, score lines, minimap image, the UI
        /// that F3 hides).
        /// </summary>
        private static void SetAttackMarkerAndPanelContents(SystemsManager systemsManager, GameObject windowsParent, GameObject hoverParent)
        {
            // The ranged aim marker's two edge lines.
            var accuracyMarker = Resources.Load<RangedAccuracyMarkerScript>("Prefabs/Markers/RangedAccuracyMarkerPrefab");
            var lines = (GameObject[])GetField(accuracyMarker, "lines");
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i] == null)
                {
                    lines[i] = new GameObject("line" + i);
                    lines[i].transform.SetParent(accuracyMarker.transform);
                }
            }

            // The mech's attacks are triggers: the melee swing reaches two units ahead of the arm, the
            // charged swing's shockwave two units around it, and the ranged weapon fires the projectile prefab.
            AddTrigger(Resources.Load<PlayerAttackScriptBase>("Prefabs/PlayerAttacks/MeleeSwing"), new Vector3(0f, 0f, 1f), new Vector3(2f, 2f, 2f));
            AddTrigger(Resources.Load<PlayerAttackScriptBase>("Prefabs/PlayerAttacks/Shockwave"), Vector3.zero, new Vector3(4f, 2f, 4f));
            AddTrigger(Resources.Load<PlayerAttackScriptProjectile>("Prefabs/PlayerAttacks/MechBullet"), Vector3.zero, new Vector3(0.5f, 1f, 0.5f));

            // No renderer draws what the vision cameras see into the fog mask: it reads as seen everywhere.
            var fogMask = Resources.Load<RenderTexture>("Textures/FogOfWarMask");
            fogMask.width = 1;
            fogMask.height = 1;
            Graphics.Blit(Texture2D.whiteTexture, fogMask);
            RenderTexture.active = null;

            // The strategic view badge carries its slab script.
            Resources.Load<StrategicModeSlabScript>("Prefabs/Markers/MapObjStrategicViewInfoPrefab");

            // The character panel's quickbar and the HUD's hold one slot per quickbar entry, each
            // an instance of the quickbar slab prefab.
            var quickbarSlab = Resources.Load<QuickbarSlabScript>("Prefabs/UI/Slabs/QuickbarSlabPrefab");
            var characterPanel = Resources.Load<CharacterPanelScript>("Prefabs/UI/Panels/CharacterPanelPrefab");
            SetQuickbarSlabs((QuickbarPanelScript)GetField(characterPanel, "quickbarPanel"), quickbarSlab);

            Engine.CreateRoot<AfterFillSceneData>("PanelsContentsData").apply = () =>
            {
                var hud = systemsManager.Hud;
                SetQuickbarSlabs((QuickbarPanelScript)GetField(GetField(hud, "bottomCenterScript"), "quickbar"), quickbarSlab);

                // The score panel has a line for each of the score's six categories.
                var scoreElements = new TMPro.TextMeshProUGUI[6];
                for (int i = 0; i < scoreElements.Length; i++)
                {
                    scoreElements[i] = new GameObject("scoreElement" + i).AddComponent<TMPro.TextMeshProUGUI>();
                    scoreElements[i].transform.SetParent(systemsManager.scorePanel.transform);
                }
                SetField(systemsManager.scorePanel, "scoreElements", scoreElements);

                // The minimap image fills its panel.
                var minimapImage = ((Component)GetField(GetField(hud, "minimapScript"), "minimapImage")).GetComponent<RectTransform>();
                minimapImage.anchorMin = Vector2.zero;
                minimapImage.anchorMax = Vector2.one;
                minimapImage.sizeDelta = Vector2.zero;

                // F3 hides the HUD, the windows, the hovers and the messages.
                SetField(systemsManager, "uiObjects", new UnityEngine.Object[] { hud.gameObject, windowsParent, hoverParent, ((Transform)GetField(systemsManager, "messagesParent")).gameObject });
            };
        }

        private static void SetQuickbarSlabs(QuickbarPanelScript quickbar, QuickbarSlabScript slabPrefab)
        {
            var slabs = (QuickbarSlabScript[])GetField(quickbar, "quickbarSlabs");
            if (slabs.Length == 0)
            {
                slabs = new QuickbarSlabScript[PlayerQuickbar.QuickSlotCount];
                for (int i = 0; i < slabs.Length; i++)
                {
                    slabs[i] = UnityEngine.Object.Instantiate(slabPrefab, quickbar.transform);
                }
                SetField(quickbar, "quickbarSlabs", slabs);
            }
        }

        /// <summary>
        /// Scene data for objects the scene's placeholder references create: applied in Awake,
        /// once every root's references are filled.
        /// </summary>
        private class AfterFillSceneData : MonoBehaviour
        {
            public Action apply;

            private void Awake()
            {
                apply();
            }
        }

        /// <summary>
        /// Adds a weapon arm to the mech prefab, under the transform that turns to the attack's facing:
        /// its weapon script, the animator it drives and the point its attacks start from.
        /// </summary>
        private static MechWeaponScript NewWeaponArm(PlayerCharacterScript mech, string name)
        {
            var arm = new GameObject(name);
            arm.transform.SetParent(mech.attackFacingTransform);
            var weapon = arm.AddComponent<MechWeaponScript>();
            weapon.projectileSpawnPos = arm.transform;
            SetField(weapon, "unitAnimator", arm.AddComponent<Animator>());
            return weapon;
        }

        /// <summary>Gives a prefab's object a box trigger of the given centre and size (in its own space), once.</summary>
        private static void AddTrigger(Component prefab, Vector3 center, Vector3 size)
        {
            if (prefab.GetComponent<Collider>() == null)
            {
                var trigger = prefab.gameObject.AddComponent<BoxCollider>();
                trigger.isTrigger = true;
                trigger.center = center;
                trigger.size = size;
            }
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

        private static object GetField(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }
    }
}
