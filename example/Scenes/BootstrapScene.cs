/*
 * Builds the boot scene's objects in code: a scene-flow object, a sound manager whose mixer and
 * sound list are loaded from resources, and an event system. The sound list gets one entry per
 * SoundID value, each holding the clip loaded from "Audio/" plus that value's name.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using static Example.Build;

namespace Example
{
    /// <summary>The boot scene: SceneFlow, the SoundManager with a placeholder clip per SoundID, the EventSystem.</summary>
    public static class BootstrapScene
    {
        public static void Build(Scene scene)
        {
            Add<SceneFlow>(Go("SceneFlow"));

            // Filled runs first, so the two fields set by name just after replace whatever it
            // filled.
            SoundManager sound = Filled<SoundManager>(Go("SoundManager"));
            Set(sound, "audioMixer", Resources.Load<AudioMixer>("Audio/MainMixer"));
            var sounds = new System.Collections.Generic.List<SoundManager.Sound>();
            foreach (SoundID id in Enum.GetValues(typeof(SoundID)))
            {
                var entry = new SoundManager.Sound { id = id };
                entry.clips.Add(Resources.Load<AudioClip>("Audio/" + id));
                sounds.Add(entry);
            }
            Set(sound, "sounds", sounds);

            Add<EventSystem>(Go("EventSystem"));
        }
    }
}
