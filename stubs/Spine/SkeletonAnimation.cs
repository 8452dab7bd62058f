// Stand-in for Spine.Unity.SkeletonAnimation and SkeletonDataAsset (spine-unity 4.x): the data asset
// is a placeholder list of animations (name, duration, events) loaded by Resources.Load from JSON;
// the component's own Update advances its AnimationState by scaled Time.deltaTime × timeScale.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>
    /// Placeholder skeleton data. JSON:
    /// {"animations": [{"name": "walk", "duration": 0.8, "events": [{"name": "Footstep", "time": 0.2}]}]}
    /// </summary>
    public class SkeletonDataAsset : ScriptableObject
    {
#pragma warning disable CS0649 // filled from JSON by the Resources stand-in
        [Serializable]
        internal sealed class AnimationEntry
        {
            public string name;
            public float duration;
            public List<EventEntry> events = new List<EventEntry>();
        }

        [Serializable]
        internal sealed class EventEntry
        {
            public string name;
            public float time;
        }
#pragma warning restore CS0649

        List<AnimationEntry> animations = new List<AnimationEntry>();

        [NonSerialized]
        SkeletonData _skeletonData;

        /// <summary>The runtime data built from the placeholder list (once; <paramref name="quiet"/> is accepted for the real signature).</summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (_skeletonData != null)
                return _skeletonData;
            var eventData = new Dictionary<string, EventData>();
            var list = new List<Animation>();
            foreach (AnimationEntry entry in animations ?? new List<AnimationEntry>())
            {
                if (entry == null || string.IsNullOrEmpty(entry.name))
                    continue;
                var events = new List<Event>();
                foreach (EventEntry e in entry.events ?? new List<EventEntry>())
                {
                    if (e == null || string.IsNullOrEmpty(e.name))
                        continue;
                    if (!eventData.TryGetValue(e.name, out EventData data))
                        eventData[e.name] = data = new EventData(e.name);
                    events.Add(new Event(e.time, data));
                }
                list.Add(new Animation(entry.name, entry.duration, events));
            }
            _skeletonData = new SkeletonData(list);
            return _skeletonData;
        }
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;

        /// <summary>Multiplies the speed of every track.</summary>
        public float timeScale = 1f;

        /// <summary>True once Initialize built the skeleton and its animation state.</summary>
        [NonSerialized]
        public bool valid;

        [NonSerialized]
        Skeleton _skeleton;
        [NonSerialized]
        AnimationState _state;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return _skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return _state;
            }
        }

        /// <summary>Builds the skeleton and a fresh animation state from the data asset, unless already valid and not <paramref name="overwrite"/>.</summary>
        public void Initialize(bool overwrite, bool quiet = false)
        {
            if (valid && !overwrite)
                return;
            valid = false;
            _skeleton = null;
            _state = null;
            if (skeletonDataAsset == null)
            {
                if (!quiet)
                    Debug.LogError("Missing SkeletonData asset.", this);
                return;
            }
            SkeletonData data = skeletonDataAsset.GetSkeletonData(quiet);
            _skeleton = new Skeleton(data);
            _state = new AnimationState(data);
            valid = true;
        }

        void Awake() => Initialize(false);

        void Update()
        {
            if (!valid || _state == null)
                return;
            _state.Update(Time.deltaTime * timeScale);
        }
    }
}
