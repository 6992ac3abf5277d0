/*
 * Shared setup for settings rows. It sets the title from a localized key built as prefix, setting
 * id and ".title", and it manages an optional hover tooltip on the title.
 */
using Infrastructure;
using TMPro;
using UnityEngine;

public class SettingsControlBaseScript : MonoBehaviour
{
    [SerializeField]
    protected TextMeshProUGUI titleText;

    protected string settingId;

    protected HoverFromKey hoverWidget;

    protected void Initialize(string settingId, string textPrefix = "windows.settings")
    {
        this.settingId = settingId;

        var title = TextUtils.GetText(textPrefix + "." + settingId + ".title");
        var hoverKey = textPrefix + "." + settingId + ".hover";
        titleText.text = title;
        // The hover widget is added once and reused by later Initialize calls. When the new
        // setting has no hover text, the widget's body is cleared rather than the component being
        // removed.
        if (TextUtils.HasKey(hoverKey))
        {
            if (hoverWidget == null)
            {
                hoverWidget = titleText.gameObject.AddComponent<HoverFromKey>();
            }
            hoverWidget.textBody = TextUtils.GetText(hoverKey);
        }
        else if (hoverWidget != null)
        {
            hoverWidget.textBody = null;
        }
    }
}
