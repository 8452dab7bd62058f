/*
 * Singleton that owns the game's audio sources and mixer. Awake builds an id-to-Sound map from the
 * inspector list and applies the saved volumes to the mixer. One-shot effects pick a random clip
 * per Sound, avoiding the last one used, while the dialogue and looping sources hold a single clip
 * each. Music and ambience share one background path that switches clips directly or through
 * PrimeTween volume fades. Volume settings are stored in PlayerPrefs as 0–1 values and sent to the
 * mixer in decibels.
 */
using System;
using System.Collections.Generic;
using PrimeTween;
using Core.Infrastructure.Foundation;
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : Singleton<SoundManager>
{
    /// <summary>
    /// These keys name both the PlayerPrefs entries and the exposed mixer parameters, so the mixer
    /// must expose parameters with exactly these names.
    /// </summary>
    const string MasterVolumeKey = "audio_master";
    const string MusicVolumeKey = "audio_music";
    const string AmbienceVolumeKey = "audio_ambience";
    const string SfxVolumeKey = "audio_sfx";
    const float DefaultMasterVolume = 0.8f;
    const float DefaultMusicVolume = 0.3f;
    const float DefaultAmbienceVolume = 0.3f;
    const float DefaultSfxVolume = 0.8f;
    /// <summary>
    /// This is used for a volume of 0, where log10 would give negative infinity.
    /// </summary>
    const float MinVolumeDb = -80f;

    [Header("Mixer")]
    [SerializeField] private AudioMixer audioMixer;

    [Header("Sources")]
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource ambienceSource;
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private AudioSource loopingSfxSource;
    [SerializeField] private AudioSource dialogueSource;

    [Header("Sounds")]
    [SerializeField] private List<Sound> sounds = new List<Sound>();

    /// <summary>
    /// Filled only by BuildSoundMap from Awake, so edits to sounds made afterwards are not seen by
    /// lookups.
    /// </summary>
    private readonly Dictionary<SoundID, Sound> soundMap = new Dictionary<SoundID, Sound>();

    protected override void Awake()
    {
        base.Awake();

        BuildSoundMap();
        LoadVolume();
    }

    void BuildSoundMap()
    {
        soundMap.Clear();

        foreach (Sound sound in sounds)
        {
            if (sound == null) continue;

            // The first entry with an id wins, and later duplicates are logged and ignored.
            if (!soundMap.TryAdd(sound.id, sound))
                Debug.LogWarning($"Duplicate SoundID: {sound.id}", this);
        }
    }

    public void PlaySound(SoundID id)
    {
        if (!TryGetClip(id, out AudioClip clip)) return;

        // PlayOneShot lets overlapping effects share one source. It plays at the source's current
        // pitch, which may have been left by the pitch overload.
        sfxSource.PlayOneShot(clip);
    }

    public void PlaySound(SoundID id, float volume)
    {
        if (!TryGetClip(id, out AudioClip clip)) return;

        sfxSource.PlayOneShot(clip, volume);
    }

    public void PlaySound(SoundID id, float volume, float pitch)
    {
        if (!TryGetClip(id, out AudioClip clip)) return;

        // The clamped pitch stays on the shared source, so later calls to the other overloads and
        // GetSoundDuration also use it.
        sfxSource.pitch = Mathf.Clamp(pitch, 0.01f, 3f);
        sfxSource.PlayOneShot(clip, Mathf.Clamp01(volume));
    }

    public bool HasSound(SoundID id)
    {
        // True when at least one non-null clip exists. Unlike TryGetClip, it logs nothing.
        return soundMap.TryGetValue(id, out Sound sound)
               && sound.clips != null
               && sound.clips.Exists(clip => clip != null);
    }

    public float GetSoundDuration(SoundID id)
    {
        // An unknown id or a null clip list gives 0 without a warning.
        if (!soundMap.TryGetValue(id, out Sound sound) || sound.clips == null)
            return 0f;

        float longestClip = 0f;
        foreach (AudioClip clip in sound.clips)
        {
            if (clip == null) continue;
            longestClip = Mathf.Max(longestClip, clip.length);
        }

        // The longest clip is scaled by the sfx pitch: a 2 s clip at pitch 0.5 lasts 4 s. The 0.01
        // floor avoids dividing by zero.
        return longestClip / Mathf.Max(0.01f, Mathf.Abs(sfxSource.pitch));
    }

    public bool StartLoopingSound(SoundID id, float volume, float pitch)
    {
        // HasSound runs first so that a missing sound fails silently. TryGetClip can still fail,
        // with a warning, if its random pick lands on a null clip.
        if (loopingSfxSource == null || !HasSound(id) || !TryGetClip(id, out AudioClip clip))
            return false;

        // Stopping before swapping makes the new clip start from its beginning with the new
        // settings.
        loopingSfxSource.Stop();
        loopingSfxSource.clip = clip;
        loopingSfxSource.loop = true;
        loopingSfxSource.volume = Mathf.Clamp01(volume);
        loopingSfxSource.pitch = Mathf.Clamp(pitch, 0.01f, 3f);
        loopingSfxSource.Play();
        return true;
    }

    public void SetLoopingSoundParameters(float volume, float pitch)
    {
        // Calls while nothing is playing are ignored, not stored for the next start.
        if (loopingSfxSource == null || !loopingSfxSource.isPlaying) return;

        loopingSfxSource.volume = Mathf.Clamp01(volume);
        loopingSfxSource.pitch = Mathf.Clamp(pitch, 0.01f, 3f);
    }

    public void StopLoopingSound()
    {
        if (loopingSfxSource == null) return;

        loopingSfxSource.Stop();
        loopingSfxSource.clip = null;
        loopingSfxSource.loop = false;
        loopingSfxSource.volume = 1f;
        loopingSfxSource.pitch = 1f;
    }

    public void PlayDialogueSound(SoundID id, float volume = 1f)
    {
        if (!TryGetClip(id, out AudioClip clip)) return;

        // Play, unlike PlayOneShot, replaces whatever this source was playing, so a new dialogue
        // sound cuts off the previous one.
        dialogueSource.clip = clip;
        dialogueSource.volume = volume;
        dialogueSource.Play();
    }

    public void PlayMusic(SoundID id, float fadeDuration = 0f, bool loop = true)
    {
        PlayBackgroundSound(musicSource, id, fadeDuration, loop);
    }

    public void PlayAmbience(SoundID id, float fadeDuration = 0f, bool loop = true)
    {
        PlayBackgroundSound(ambienceSource, id, fadeDuration, loop);
    }

    /// <summary>
    /// A null source warns and returns. Otherwise there are three cases: a fadeDuration of zero or
    /// less switches at once, a stopped source fades in from 0, and a playing source fades out and
    /// then back in.
    /// </summary>
    void PlayBackgroundSound(AudioSource source, SoundID id, float fadeDuration, bool loop)
    {
        if (source == null)
        {
            Debug.LogWarning($"Audio source is missing for {id}.", this);
            return;
        }

        if (!TryGetClip(id, out AudioClip clip))
            return;

        // Requesting the clip that is already playing doesn't restart it on scene reloads. It only
        // fades back in over a pending fade-out, whose callback would stop or swap the clip.
        if (source.clip == clip && source.isPlaying)
        {
            FadeBackgroundSound(source, targetVolume: 1f, fadeDuration);
            return;
        }

        // Stopping the source's tweens first keeps the completion callback of an earlier fade-out
        // from later stopping or swapping the clip chosen here.
        Tween.StopAll(source);

        if (fadeDuration <= 0f)
        {
            PlayBackgroundSoundImmediate(source, clip, loop);
            return;
        }

        if (!source.isPlaying)
        {
            PlayBackgroundSoundFadeIn(source, clip, fadeDuration, loop);
            return;
        }

        ChangeBackgroundSoundWithFade(source, clip, fadeDuration, loop);
    }

    static void PlayBackgroundSoundImmediate(AudioSource source, AudioClip clip, bool loop)
    {
        source.Stop();
        source.clip = clip;
        source.loop = loop;
        source.volume = 1f;
        source.Play();
    }

    void PlayBackgroundSoundFadeIn(AudioSource source, AudioClip clip, float duration, bool loop)
    {
        source.Stop();
        source.clip = clip;
        source.loop = loop;
        source.volume = 0f;
        source.Play();

        FadeBackgroundSound(source, targetVolume: 1f, duration);
    }

    void ChangeBackgroundSoundWithFade(AudioSource source, AudioClip clip, float duration, bool loop)
    {
        // Each half of the switch takes the full duration, so a fadeDuration of 1 changes clips
        // over about 2 s. The fade-out starts from the current volume.
        Tween fadeOut = FadeBackgroundSound(source, targetVolume: 0f, duration);

        // The swap runs only if the fade-out finishes; a later Tween.StopAll on this source
        // cancels it, and the clip is then not changed.
        fadeOut.OnComplete(this, target =>
        {
            source.Stop();
            source.clip = clip;
            source.loop = loop;
            source.volume = 0f;
            source.Play();

            target.FadeBackgroundSound(source, targetVolume: 1f, duration);
        });
    }

    public void StopMusic(float fadeDuration = 0f)
    {
        StopBackgroundSound(musicSource, fadeDuration);
    }

    public void StopAmbience(float fadeDuration = 0f)
    {
        StopBackgroundSound(ambienceSource, fadeDuration);
    }

    void StopBackgroundSound(AudioSource source, float fadeDuration)
    {
        if (source == null) return;

        // Pending fades are cancelled before the isPlaying check, so a pending crossfade cannot
        // restart a sound that was asked to stop.
        Tween.StopAll(source);

        if (!source.isPlaying) return;

        if (fadeDuration <= 0f)
        {
            StopBackgroundSoundImmediate(source);
            return;
        }

        Tween fadeOut = FadeBackgroundSound(source, targetVolume: 0f, fadeDuration);

        fadeOut.OnComplete(this, target =>
        {
            target.StopBackgroundSoundImmediate(source);
        });
    }

    void StopBackgroundSoundImmediate(AudioSource source)
    {
        source.Stop();
        source.clip = null;
        // The volume is reset to 1 so the source is not left silent after a fade-out.
        source.volume = 1f;
    }

    public void PauseMusic()
    {
        // Pausing leaves running fades alone. They use unscaled time and keep changing the volume,
        // and a fade-out's completion still stops the source.
        musicSource.Pause();
    }

    public void ResumeMusic()
    {
        musicSource.UnPause();
    }

    public void PauseAmbience()
    {
        ambienceSource.Pause();
    }

    public void ResumeAmbience()
    {
        ambienceSource.UnPause();
    }

    /// <summary>
    /// Any running tween on the source is replaced, and the fade starts from the current volume.
    /// Unscaled time keeps fades running while Time.timeScale is 0. The static lambda gets the
    /// source as an argument instead of capturing it.
    /// </summary>
    Tween FadeBackgroundSound(AudioSource source, float targetVolume, float duration)
    {
        Tween.StopAll(source);

        return Tween.Custom(
            source,
            startValue: source.volume,
            endValue: targetVolume,
            duration: duration,
            onValueChange: static (audioSource, volume) => audioSource.volume = volume,
            ease: Ease.InOutSine,
            useUnscaledTime: true
        );
    }

    public void SetMasterVolume(float volume)
    {
        // The value is clamped before saving so the stored value and the mixer value stay in 0–1.
        volume = Mathf.Clamp01(volume);
        PlayerPrefs.SetFloat(MasterVolumeKey, volume);
        SetMixerVolume(MasterVolumeKey, volume);
    }

    public void SetMusicVolume(float volume)
    {
        volume = Mathf.Clamp01(volume);
        PlayerPrefs.SetFloat(MusicVolumeKey, volume);
        SetMixerVolume(MusicVolumeKey, volume);
    }

    public void SetAmbienceVolume(float volume)
    {
        volume = Mathf.Clamp01(volume);
        PlayerPrefs.SetFloat(AmbienceVolumeKey, volume);
        SetMixerVolume(AmbienceVolumeKey, volume);
    }

    public void SetSfxVolume(float volume)
    {
        volume = Mathf.Clamp01(volume);
        PlayerPrefs.SetFloat(SfxVolumeKey, volume);
        SetMixerVolume(SfxVolumeKey, volume);
    }

    public float GetMasterVolume()
    {
        // These getters read PlayerPrefs, not the mixer, and return the defaults until a value has
        // been saved.
        return PlayerPrefs.GetFloat(MasterVolumeKey, DefaultMasterVolume);
    }

    public float GetMusicVolume()
    {
        return PlayerPrefs.GetFloat(MusicVolumeKey, DefaultMusicVolume);
    }

    public float GetAmbienceVolume()
    {
        return PlayerPrefs.GetFloat(AmbienceVolumeKey, DefaultAmbienceVolume);
    }

    public float GetSfxVolume()
    {
        return PlayerPrefs.GetFloat(SfxVolumeKey, DefaultSfxVolume);
    }

    void LoadVolume()
    {
        // This runs in Awake so saved levels take effect before anything plays.
        SetMixerVolume(MasterVolumeKey, GetMasterVolume());
        SetMixerVolume(MusicVolumeKey, GetMusicVolume());
        SetMixerVolume(AmbienceVolumeKey, GetAmbienceVolume());
        SetMixerVolume(SfxVolumeKey, GetSfxVolume());
    }

    void SetMixerVolume(string parameter, float volume)
    {
        // Linear volume becomes decibels as 20·log10(v): 1 gives 0 dB, 0.5 about −6 dB, 0.1 gives
        // −20 dB and 0 gives −80 dB.
        float decibels = volume <= 0f ? MinVolumeDb : Mathf.Log10(volume) * 20f;
        audioMixer.SetFloat(parameter, decibels);
    }

    public bool TryGetClip(SoundID id, out AudioClip clip)
    {
        clip = null;

        if (!soundMap.TryGetValue(id, out Sound sound))
        {
            Debug.LogWarning($"Sound not found: {id}", this);
            return false;
        }

        if (sound.clips == null || sound.clips.Count == 0)
        {
            Debug.LogWarning($"Sound {id} has no clips.", this);
            return false;
        }

        // A single clip always gives index 0. With several, the last pick is excluded: with 3
        // clips and last index 1, Range(0, 2) gives 0 or 1, and 1 is bumped to 2, so the result is
        // 0 or 2.
        int index = 0;
        if (sound.clips.Count > 1)
        {
            index = RandomX.RandomExcept(0, sound.clips.Count, sound.lastClipIndex);
            // The last index is stored on the Sound itself, so the no-repeat rule holds per sound
            // across all callers.
            sound.lastClipIndex = index;
        }

        clip = sound.clips[index];

        // A null clip at the chosen index fails only this call, because the next call excludes
        // that index.
        if (clip != null)
            return true;

        Debug.LogWarning($"Sound {id} contains null clip at index {index}.", this);
        return false;
    }

    [Serializable]
    public class Sound
    {
        public SoundID id;
        public List<AudioClip> clips = new List<AudioClip>();

        /// <summary>
        /// −1 means nothing has been picked yet. It lies outside every index range, so RandomExcept
        /// chooses from all clips on the first call.
        /// </summary>
        [HideInInspector] public int lastClipIndex = -1;
    }
}
