/*
 * Lists one save game with its title, details and screenshot, plus a delete button that asks for
 * confirmation. Initialize wires the button and calls Refresh. OnSetEnabled dims the slab and
 * calls Refresh again, so the details and hover are rebuilt after the base call.
 */
using UnityEngine;
using Infrastructure;
using TMPro;
using UnityEngine.UI;
namespace RalsaNo
{
    public class SaveGameSlabScript : SlabBaseScript<SaveGameMetadata>
    {
        [SerializeField]
        protected TextMeshProUGUI title = default;
        [SerializeField]
        protected TextMeshProUGUI info = default;
        [SerializeField]
        protected RawImage screenshot = default;
        [SerializeField]
        protected Button delButton = default;
        protected string hoverText;

        protected override string HoverText => hoverText;


        public void Initialize(SaveGameMetadata obj, UnityActions actions, object[] properties = null)
        {
            base.Initialize(actions, obj);
            delButton.SetOnClick(() =>
            {
                PanelManagerScript.OpenYesNoWindow(
                TextUtils.GetText("windows.yesno.delete-save.title"),
                    TextUtils.GetText("windows.yesno.delete-save.text"),
                    null, (val) =>
                    {
                        // Only a yes answer deletes the file and, when a save/load window instance
                        // exists, removes this entry from it.
                        if (val)
                        {
                            SaveGameSystem.DeleteGame(obj.fileName);
                            SaveLoadWindowScript.Instance?.RemoveSave(obj);
                        }
                    });
            });

            Refresh();
        }
        public override void Refresh()
        {
            title.text = obj.ironman ? string.Format("{0} - {1}",GameUtils.GetTextWithColor(TextUtils.GetText("general.ironman"), "#E27D7F"), obj.name) : obj.name;

            // Counts whole cycles played, rounded down: 2500 seconds with a 1000-second cycle
            // gives 2.
            var numDays = Mathf.FloorToInt(obj.playTime / GameConfig.CycleTimeInSeconds);
            info.text = TextUtils.GetText("windows.saveload.save-info-format",obj.desc, numDays, obj.date.ToString("dd/MM/yyyy HH:mm"),obj.buildNum);
            if (!_enabled)
            {
                info.text += GameUtils.GetTextWithColor(TextUtils.GetText("windows.saveload.notsupported-postfix"), "#E27D7F");
                // hoverText is assigned only on this disabled path.
                hoverText = TextUtils.GetText("windows.saveload.notsupported-hover");
            }
            screenshot.enabled = obj.screenshot != null;
            if (screenshot.enabled)
            {
                // LoadImage replaces the 2x2 placeholder with the decoded image size; each Refresh
                // with a screenshot builds a new texture.
                var tex = new Texture2D(2, 2);
                tex.LoadImage(obj.screenshot);
                screenshot.texture = tex;
            }
        }

        protected override void OnSetEnabled(bool value)
        {
            base.OnSetEnabled(value);
            gameObject.SetAlpha(value ? 1f : 0.5f);
            Refresh();
        }

    }
}
