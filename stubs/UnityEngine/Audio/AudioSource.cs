// Stand-in for UnityEngine.AudioSource (Unity 6 engine API): records what it plays and at what
// volume (a "[sound] <clip>" line for the host, and the Played list); isPlaying follows the clip's
// length at the source's pitch in scaled time. No sound is made.
using System;
using System.Collections.Generic;
using System.Globalization;
using StandIn;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        AudioClip _clip;
        bool _loop;
        float _volume = 1f;
        float _pitch = 1f;

        /// <summary>Every sound started, oldest first: the clip name, then " x0.50" when the volume is not 1.</summary>
        [NonSerialized]
        public List<string> Played = new List<string>();

        [NonSerialized]
        bool _playing;
        [NonSerialized]
        bool _paused;
        [NonSerialized]
        float _position;
        [NonSerialized]
        int _playFrame = -1;

        public AudioClip clip
        {
            get => _clip;
            set => _clip = value;
        }

        public bool loop
        {
            get => _loop;
            set => _loop = value;
        }

        /// <summary>0..1, as in the engine.</summary>
        public float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        /// <summary>-3..3, as in the engine; playback runs |pitch| times as fast.</summary>
        public float pitch
        {
            get => _pitch;
            set => _pitch = Mathf.Clamp(value, -3f, 3f);
        }

        /// <summary>True from Play() until the clip has run its length (never, when looping) or Stop(); false while paused.</summary>
        public bool isPlaying => _playing && !_paused;

        /// <summary>Starts <see cref="clip"/> from its beginning.</summary>
        public void Play()
        {
            if (!CanPlay())
                return;
            if (_clip == null)
                return;
            _playing = true;
            _paused = false;
            _position = 0f;
            _playFrame = Time.frameCount;
            Record(_clip, _volume);
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _position = 0f;
        }

        public void Pause()
        {
            if (_playing)
                _paused = true;
        }

        public void UnPause()
        {
            if (!_paused)
                return;
            _paused = false;
            _playFrame = Time.frameCount;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>Plays <paramref name="clip"/> over whatever plays, at volume × <paramref name="volumeScale"/>.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!CanPlay())
                return;
            Record(clip, _volume * volumeScale);
        }

        bool CanPlay()
        {
            if (enabled && gameObject != null && gameObject.activeInHierarchy)
                return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        void Record(AudioClip played, float effectiveVolume)
        {
            string line = played.name;
            if (Math.Abs(effectiveVolume - 1f) > 1e-6f)
                line += " x" + effectiveVolume.ToString("0.00", CultureInfo.InvariantCulture);
            Played.Add(line);
            Engine.Print("[sound] " + line);
        }

        /// <summary>Advances the playing clip; the frame of Play() itself does not count.</summary>
        void Update()
        {
            if (!_playing || _paused || Time.frameCount == _playFrame)
                return;
            if (_clip == null)
            {
                Stop();
                return;
            }
            _position += Time.unscaledDeltaTime * Math.Abs(_pitch);
            if (_position < _clip.length)
                return;
            if (_loop && _clip.length > 0f)
                _position %= _clip.length;
            else
                Stop();
        }

        /// <summary>A disabled or deactivated source stops, as in the engine.</summary>
        void OnDisable() => Stop();
    }
}
