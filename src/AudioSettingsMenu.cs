/*
 * Drives a settings panel with four volume sliders, an optional gamepad vibration toggle and a
 * back button. Each slider change goes to the SoundManager singleton when one exists; otherwise
 * the value is clamped, stored in PlayerPrefs and, if a mixer is assigned, written to it in
 * decibels. Show records the back callback, refreshes the controls from PlayerPrefs without firing
 * their listeners, and selects the master slider for navigation. PlayerPrefs is saved on Hide and
 * on destroy.
 */
using Core.Infrastructure.Foundation;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public sealed class AudioSettingsMenu : MonoBehaviour
{
    /// <summary>
    /// Each key is both the PlayerPrefs key and the mixer parameter name in SetStoredMixerVolume,
    /// so renaming one renames both.
    /// </summary>
    private const string MasterVolumeKey = "audio_master";
    private const string MusicVolumeKey = "audio_music";
    private const string AmbienceVolumeKey = "audio_ambience";
    private const string SfxVolumeKey = "audio_sfx";
    private const float DefaultMasterVolume = 0.8f;
    private const float DefaultMusicVolume = 0.3f;
    private const float DefaultAmbienceVolume = 0.3f;
    private const float DefaultSfxVolume = 0.8f;
    /// <summary>
    /// Written to the mixer for a volume of zero, because log10(0) has no finite value.
    /// </summary>
    private const float MinVolumeDb = -80f;

    [Header("Audio")]
    [SerializeField] private AudioMixer audioMixer;

    [Header("Sliders")]
    [SerializeField] private Slider masterSlider;
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider ambienceSlider;
    [SerializeField] private Slider sfxSlider;

    [Header("Gamepad")]
    [SerializeField] private Toggle vibrationToggle;

    [Header("Values")]
    [SerializeField] private TMP_Text masterValue;
    [SerializeField] private TMP_Text musicValue;
    [SerializeField] private TMP_Text ambienceValue;
    [SerializeField] private TMP_Text sfxValue;

    [Header("Navigation")]
    [SerializeField] private Button backButton;

    /// <summary>
    /// Set only by Show, so the back button and cancel do nothing until Show has been called.
    /// </summary>
    private Action backRequested;
    /// <summary>
    /// Guards RegisterListeners and UnregisterListeners so that calling them from both Awake and
    /// Show never adds a second copy of any listener.
    /// </summary>
    private bool listenersRegistered;

    private void Awake()
    {
        RegisterListeners();
    }

    private void OnDestroy()
    {
        UnregisterListeners();
        PlayerPrefs.Save();
    }

    private void Update()
    {
        // Polled every frame while the panel is active; the cancel press is consumed here, so
        // other readers of InputS do not also see it.
        if (InputS.ConsumeCancelPressed()) Back();
    }

    public void Show(Action onBack)
    {
        backRequested = onBack;
        gameObject.SetActive(true);
        // Harmless after Awake because of the registration flag; the call only has an effect after
        // UnregisterListeners has run.
        RegisterListeners();
        RefreshValues();
        UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(masterSlider.gameObject);
    }

    public void Hide()
    {
        PlayerPrefs.Save();
        gameObject.SetActive(false);
    }

    private void Back()
    {
        backRequested?.Invoke();
    }

    private void RegisterListeners()
    {
        if (listenersRegistered)
        {
            return;
        }

        masterSlider.onValueChanged.AddListener(SetMasterVolume);
        musicSlider.onValueChanged.AddListener(SetMusicVolume);
        ambienceSlider.onValueChanged.AddListener(SetAmbienceVolume);
        sfxSlider.onValueChanged.AddListener(SetSfxVolume);
        if (vibrationToggle != null)
        {
            vibrationToggle.onValueChanged.AddListener(SetGamepadVibration);
        }

        backButton.onClick.AddListener(Back);
        listenersRegistered = true;
    }

    private void UnregisterListeners()
    {
        if (!listenersRegistered)
        {
            return;
        }

        masterSlider.onValueChanged.RemoveListener(SetMasterVolume);
        musicSlider.onValueChanged.RemoveListener(SetMusicVolume);
        ambienceSlider.onValueChanged.RemoveListener(SetAmbienceVolume);
        sfxSlider.onValueChanged.RemoveListener(SetSfxVolume);
        if (vibrationToggle != null)
        {
            vibrationToggle.onValueChanged.RemoveListener(SetGamepadVibration);
        }

        backButton.onClick.RemoveListener(Back);
        listenersRegistered = false;
    }

    /// <summary>
    /// Uses SetValueWithoutNotify so that loading the stored values does not call the Set*Volume
    /// handlers and write them straight back.
    /// </summary>
    private void RefreshValues()
    {
        SetWithoutNotify(masterSlider, masterValue, PlayerPrefs.GetFloat(MasterVolumeKey, DefaultMasterVolume));
        SetWithoutNotify(musicSlider, musicValue, PlayerPrefs.GetFloat(MusicVolumeKey, DefaultMusicVolume));
        SetWithoutNotify(ambienceSlider, ambienceValue, PlayerPrefs.GetFloat(AmbienceVolumeKey, DefaultAmbienceVolume));
        SetWithoutNotify(sfxSlider, sfxValue, PlayerPrefs.GetFloat(SfxVolumeKey, DefaultSfxVolume));
        // GamepadVibration.Enabled is read at show time; if no toggle is assigned, the line does
        // nothing.
        vibrationToggle?.SetIsOnWithoutNotify(GamepadVibration.Enabled);
    }

    /// <summary>
    /// The other three volume handlers follow the same pattern, differing only in the SoundManager
    /// method, the key and the label.
    /// </summary>
    private void SetMasterVolume(float volume)
    {
        if (SoundManager.I != null)
        {
            SoundManager.I.SetMasterVolume(volume);
        }
        else
        {
            SetStoredMixerVolume(MasterVolumeKey, volume);
        }
        UpdateValue(masterValue, volume);
    }

    private void SetMusicVolume(float volume)
    {
        if (SoundManager.I != null)
        {
            SoundManager.I.SetMusicVolume(volume);
        }
        else
        {
            SetStoredMixerVolume(MusicVolumeKey, volume);
        }
        UpdateValue(musicValue, volume);
    }

    private void SetAmbienceVolume(float volume)
    {
        if (SoundManager.I != null)
        {
            SoundManager.I.SetAmbienceVolume(volume);
        }
        else
        {
            SetStoredMixerVolume(AmbienceVolumeKey, volume);
        }
        UpdateValue(ambienceValue, volume);
    }

    private void SetSfxVolume(float volume)
    {
        if (SoundManager.I != null)
        {
            SoundManager.I.SetSfxVolume(volume);
        }
        else
        {
            SetStoredMixerVolume(SfxVolumeKey, volume);
        }
        UpdateValue(sfxValue, volume);
    }

    private void SetGamepadVibration(bool enabled)
    {
        GamepadVibration.SetEnabled(enabled);
    }

    /// <summary>
    /// Clamps to 0..1 and stores the linear value. The mixer gets 20·log10(volume): 0.5 becomes
    /// about -6.02 dB, 1 becomes 0 dB, and 0 becomes MinVolumeDb.
    /// </summary>
    private void SetStoredMixerVolume(string parameter, float volume)
    {
        volume = Mathf.Clamp01(volume);
        PlayerPrefs.SetFloat(parameter, volume);

        // The stored preference is kept even when no mixer is assigned.
        if (audioMixer == null)
        {
            return;
        }

        float db = volume <= 0f ? MinVolumeDb : Mathf.Log10(volume) * 20f;
        audioMixer.SetFloat(parameter, db);
    }

    private static void SetWithoutNotify(Slider slider, TMP_Text valueLabel, float value)
    {
        slider.SetValueWithoutNotify(value);
        UpdateValue(valueLabel, value);
    }

    /// <summary>
    /// Shows the 0..1 value as a whole percentage; for example, 0.3 gives "30%".
    /// </summary>
    private static void UpdateValue(TMP_Text valueLabel, float value)
    {
        valueLabel.text = $"{Mathf.RoundToInt(value * 100f)}%";
    }
}
