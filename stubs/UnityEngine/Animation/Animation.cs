// Stand-in for the legacy UnityEngine.Animation component and AnimationState (Unity 6 engine API):
// named placeholder clips play in scaled time; a Once clip stops at its length and rewinds; clip
// events are sent by name to the object's components when their time is crossed. Nothing is animated.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        /// <summary>One entry of the inspector's clip list: a clip under a state name.</summary>
        [Serializable]
        internal sealed class ClipSlot
        {
            public string name;
            public AnimationClip clip;
        }

        /// <summary>The clips this component can play (the inspector's list; hosts fill it with AddClip).</summary>
        List<ClipSlot> _clips = new List<ClipSlot>();

        [NonSerialized]
        List<AnimationState> _states;

        List<AnimationState> States
        {
            get
            {
                if (_states == null)
                {
                    _states = new List<AnimationState>();
                    foreach (ClipSlot slot in _clips)
                    {
                        if (slot != null && slot.clip != null)
                            _states.Add(new AnimationState(slot.name, slot.clip));
                    }
                }
                return _states;
            }
        }

        /// <summary>The state of the clip named <paramref name="name"/>, or null.</summary>
        public AnimationState this[string name] => States.FirstOrDefault(s => s.name == name);

        /// <summary>Adds <paramref name="clip"/> under <paramref name="newName"/>, replacing a clip of that name.</summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
                throw new ArgumentNullException(nameof(clip));
            _clips.RemoveAll(s => s.name == newName);
            _clips.Add(new ClipSlot { name = newName, clip = clip });
            States.RemoveAll(s => s.name == newName);
            States.Add(new AnimationState(newName, clip));
        }

        /// <summary>Plays the named clip and stops the others; a clip already playing goes on from where it is.</summary>
        public bool Play(string animation)
        {
            AnimationState target = this[animation];
            if (target == null)
            {
                Debug.LogWarning($"The animation state {animation} could not be played because it couldn't be found!");
                return false;
            }
            if (!enabled || !gameObject.activeInHierarchy)
                return false;
            foreach (AnimationState state in States)
            {
                if (state != target)
                    state.Halt();
            }
            if (!target.Playing)
                target.Begin();
            return true;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.Playing;
        }

        /// <summary>Stops every clip and rewinds it.</summary>
        public void Stop()
        {
            foreach (AnimationState state in States)
                state.Halt();
        }

        /// <summary>Advances the playing clips by the scaled frame time; the frame of Play() does not count.</summary>
        void Update()
        {
            if (_states == null)
                return;
            foreach (AnimationState state in _states.ToArray())
            {
                if (state.Playing && state.StartFrame != Time.frameCount)
                    state.Advance(Time.deltaTime, this);
            }
        }

        void OnDisable() => Stop();

        /// <summary>Sends an event of a clip to the components of this object, as the engine does.</summary>
        internal void SendClipEvent(string method) => Engine.SendMessage(gameObject, method, null);
    }

    public sealed class AnimationState
    {
        internal readonly string name;
        internal readonly AnimationClip clip;
        readonly List<AnimationClip.ClipEvent> _events;
        WrapMode _wrapMode;
        float _time;
        bool _fresh;

        internal bool Playing;
        internal int StartFrame = -1;
        /// <summary>Counts starts and stops, so an event handler that restarts or stops the clip ends the current step.</summary>
        int _generation;

        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
            _wrapMode = clip.wrapMode;
            _events = clip.SortedEvents();
        }

        public WrapMode wrapMode
        {
            get => _wrapMode;
            set => _wrapMode = value;
        }

        /// <summary>Seconds since the clip started (not wrapped for looping clips).</summary>
        public float time
        {
            get => _time;
            set
            {
                _time = value;
                _fresh = true;
            }
        }

        WrapMode Effective => _wrapMode == WrapMode.Default ? WrapMode.Once : _wrapMode;

        internal void Begin()
        {
            Playing = true;
            StartFrame = Time.frameCount;
            _fresh = true;
            _generation++;
        }

        internal void Halt()
        {
            if (Playing)
                _generation++;
            Playing = false;
            _time = 0f;
        }

        internal void Advance(float deltaTime, Animation owner)
        {
            WrapMode mode = Effective;
            bool loop = mode == WrapMode.Loop || mode == WrapMode.PingPong;
            float from = _time;
            float to = _time + deltaTime;
            bool first = _fresh;
            _time = to;
            _fresh = false;
            int generation = _generation;
            float[] times = _events.Select(e => e.time).ToArray();
            Playback.Walk(from, to, first, clip.length, loop, times,
                i =>
                {
                    owner.SendClipEvent(_events[i].name);
                    return generation == _generation;
                },
                () => true);
            if (generation == _generation && mode == WrapMode.Once && _time >= clip.length)
                Halt();
        }
    }
}
