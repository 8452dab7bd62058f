// Stand-in for UnityEngine.Audio.AudioMixer (Unity 6 engine API): an asset that keeps the values
// of its exposed float parameters; nothing is mixed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [NonSerialized]
        Dictionary<string, float> _floats;

        /// <summary>Blank placeholder, as Resources.Load makes for a mixer with no data.</summary>
        public AudioMixer()
        {
        }

        Dictionary<string, float> Floats => _floats ??= new Dictionary<string, float>();

        /// <summary>Keeps <paramref name="value"/> under <paramref name="name"/>; false for an empty name.</summary>
        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            Floats[name] = value;
            return true;
        }

        /// <summary>The value last set under <paramref name="name"/>; false if none was set.</summary>
        public bool GetFloat(string name, out float value)
        {
            if (name != null && Floats.TryGetValue(name, out value))
                return true;
            value = 0f;
            return false;
        }
    }
}
