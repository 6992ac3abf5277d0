/*
 * In-game menu window with save, load, settings, quit and feedback buttons and an info field. In
 * Ironman mode, save and load are disabled and quitting saves before returning to the title scene.
 * The load and settings windows opened from the menu, and the save window when it opens, get
 * OnCloseSubWindow as a close handler, which reopens the game menu. The info text shows real play
 * time and the game seed. It is set in Initiaze and again on every Open, so it stays current.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RalsaNo
{
    public class GameMenuWindowScript : WindowPanelBaseScript
    {
        [SerializeField] protected Button feedbackButton;

        [SerializeField] protected Button saveButton;
        [SerializeField] protected Button loadButton;
        [SerializeField] protected Button settingsButton;
        [SerializeField] protected Button quitButton;
        [SerializeField] protected TextMeshProUGUI quitText;
        [SerializeField] protected TMP_InputField infoText;
        
        public void Initiaze()
        {
            Initialize(TextUtils.GetText("windows.gamemenu.title"));

            bool isIronMan = GameUtils.IsIronmanMode;
        

            saveButton.SetOnClick(OpenSaveWindow);
            loadButton.SetOnClick(() =>
            {
                var window = SystemsManager.Instance.PanelManager.OpenLoadWindow();
                window.onClose += OnCloseSubWindow;
            });
            settingsButton.SetOnClick(() =>
            {
                var window = SystemsManager.Instance.PanelManager.OpenSettingsWindow();
                window.onClose += OnCloseSubWindow;
            });
            quitButton.SetOnClick(BackToTitleScreen);

            // In Ironman mode, load and save are disabled, dimmed to half alpha and get a hover
            // explanation. The quit label changes because BackToTitleScreen saves in this mode.
            if (isIronMan)
            {
                loadButton.interactable = false;
                loadButton.gameObject.SetHover(null, TextUtils.GetText("general.not-available-ironman"));
                loadButton.gameObject.SetAlpha(0.5f);
                saveButton.interactable = false;
                saveButton.gameObject.SetHover(null, TextUtils.GetText("general.not-available-ironman"));
                saveButton.gameObject.SetAlpha(0.5f);
                quitText.GetComponent<TextFromKey>().SetText(TextUtils.GetText("windows.gamemenu.savequit"));
                
            }

            feedbackButton.SetOnClick(() =>
            {
                UnityEngine.Application.OpenURL(GameConfig.FeedbackUrl);
            });

            infoText.text = TextUtils.GetText("windows.gamemenu.info", SystemsManager.Instance.TimeManager.RealTimeInGameStr, SystemsManager.Instance.GameState.seed);
        }

        public static void BackToTitleScreenNoSave()
        {
            
            // Loads TitleScene directly without saving.
            SceneManager.LoadScene("TitleScene");
        }

        public static void BackToTitleScreen()
        {
            if (GameUtils.IsIronmanMode)
            {
                // The scene changes only in the save's callback. The return keeps the title scene
                // from loading before the save finishes.
                SystemsManager.Instance.SaveSystem.IronmanSave(() => { BackToTitleScreenNoSave(); });
                return;
            }

            BackToTitleScreenNoSave();
        }

        public override void Open()
        {
            infoText.text = TextUtils.GetText("windows.gamemenu.info", SystemsManager.Instance.TimeManager.RealTimeInGameStr, SystemsManager.Instance.GameState.seed);
            base.Open();
        }

        protected void OpenSaveWindow()
        {
            var window = SystemsManager.Instance.PanelManager.OpenSaveWindow();
            // OpenSaveWindow may return null, and the close handler is attached only when a window
            // exists.
            if (window != null)
                window.onClose += OnCloseSubWindow;
        }

        protected void OnCloseSubWindow()
        {
            // Removes the handler from the panel manager's SaveLoadWindow, then reopens the game
            // menu.
            SystemsManager.Instance.PanelManager.SaveLoadWindow.onClose -= OnCloseSubWindow;
            SystemsManager.Instance.PanelManager.OpenGameMenu();
        }
    }
}
