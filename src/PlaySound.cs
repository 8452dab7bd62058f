/*
 * Component that plays its configured sound at its configured volume through the SoundManager
 * singleton when Play is called.
 */
using UnityEngine;
using Core.Infrastructure.Foundation;

public class PlaySound : MonoBehaviour
{
    [SerializeField] private SoundID soundId;
    [SerializeField] private float volume = 1f;

    public void Play()
    {
        Singleton<SoundManager>.I.PlaySound(soundId, volume);
    }
}
