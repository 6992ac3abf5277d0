/*
 * Settings row for one audio mixer channel. The slider volume and the on/off toggle are stored in
 * PlayerPrefs under keys derived from the setting id. Every change saves its value and then calls
 * RefreshDisplay, which rereads both values, updates the controls and writes the mixer parameter.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using RalsaNo;

public class SettingsVolumeScript : SettingsControlBaseScript
{
    public const string PlayerPrefFormat = "~VOL~{0}~{1}";

    [SerializeField] private Slider slider;

    [SerializeField] private WidgetToggleScript toggle;

    [SerializeField] private TextMeshProUGUI valueText;
        
    private AudioMixer audioMixer;

    private string volumePrefId;

    private string onPrefId;

    private string mixerId;

    private RangeValue minMaxMixerSettings;

    public void Initialize(AudioMixer audioMixer, string mixerId, string settingId)
    {
        Initialize(settingId);
        this.audioMixer = audioMixer;
        this.mixerId = mixerId;
        // For a settingId of "sfx" the keys become ~VOL~sfx~ON and ~VOL~sfx~VOL.
        onPrefId = string.Format(PlayerPrefFormat, settingId, "ON");
        volumePrefId = string.Format(PlayerPrefFormat, settingId, "VOL");

        minMaxMixerSettings = GameConfig.Config.GetValue<RangeValue>("audio.settings.mixer-vol-range");

        slider.SetOnValueChanged(SetVolume);
        
        toggle.Initialize("", true, SetOn);

        RefreshDisplay();
    }

    public void RefreshDisplay()
    {
        var isOn = PlayerPrefs.GetInt(onPrefId, 1) > 0;
        // When muted, the display shows 0 but the saved volume is kept, so turning the channel
        // back on restores it; with no saved volume the default is 0.7.
        var volume = isOn ? PlayerPrefs.GetFloat(volumePrefId, 0.7f) : 0f;

        toggle.SetIsOn(isOn);

        // Setting the slider without notification keeps it from calling SetVolume and looping back
        // into this method.
        slider.SetValueWithoutNotify(volume);
        slider.interactable = isOn;

        var intVol = Mathf.RoundToInt(volume * 100);
        valueText.text = intVol + "%";

        // A volume that rounds to 0%, such as 0.004, sets the mixer to -99. Any other volume in
        // the 0–1 range is mapped through the configured range's Lerp.
        if (intVol == 0)
        {
            audioMixer.SetFloat(mixerId, -99);
        }
        else
        {
            audioMixer.SetFloat(mixerId, minMaxMixerSettings.Lerp(volume));
        }
    }

    public void SetVolume(float val)
    {
        PlayerPrefs.SetFloat(volumePrefId,val);
        RefreshDisplay();
    }

    public void SetOn(bool isOn)
    {
        PlayerPrefs.SetInt(onPrefId, isOn ? 1 : 0);
        RefreshDisplay();
    }
}
