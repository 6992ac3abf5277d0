/*
 * Settings row for rebinding one input action. Clicking its button opens a key prompt, and the
 * prompt's callback looks for a key pressed this frame. That key is stored as the action's new
 * binding and the shown key name is updated.
 */
using System;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RalsaNo;

public class SettingsKeyBindControl : MonoBehaviour
{
    [SerializeField]
    protected TextMeshProUGUI titleText;
    
    [SerializeField] 
    private Button button;

    [SerializeField]
    protected TextMeshProUGUI assignedText;
    
    private KeyId keyId;
    
    public void Initialize(KeyId keyId)
    {
        this.keyId = keyId;

        // Falls back to the raw enum name when no localized label exists.
        titleText.text = TextUtils.GetTextOrDefault("keymapping.action." + keyId.ToString(), keyId.ToString());
        
        button.SetOnClick(ChangeClicked);

        RefreshDisplay();
    }

    private void ChangeClicked()
    {
        PanelManagerScript.OpenKeyPrompt(TextUtils.GetText("windows.keybind.selectnew.title"),
            TextUtils.GetText("windows.keybind.selectnew.text"), NewKeyPressed);
    }

    private void NewKeyPressed()
    {
        // A Cancel press assigns nothing.
        if (InputManager.Instance.IsKeyDown(KeyId.Cancel, true))
            return;
        
        // Scans every Unity KeyCode and binds the first one that both Unity and InputManager
        // report as down this frame. If none qualifies, the binding stays as it was.
        foreach (KeyCode keycode in Enum.GetValues(typeof(KeyCode)))
        {
            if (Input.GetKeyDown(keycode) && InputManager.Instance.IsUnityKeyDown(keycode, true))
            {
                KeyBindingUtils.SetKeycode(keyId, keycode);
                RefreshDisplay();
                return;
            }
        }
    }
    
    private void RefreshDisplay()
    {
        assignedText.text = KeyBindingUtils.GetKeyDisplayStr(keyId);
    }

}
