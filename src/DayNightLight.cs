using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// A light that burns at night: the day-night controller sets how strongly (0 by day, 1 at
/// night).
/// </summary>
public class DayNightLight : MonoBehaviour
{
    [SerializeField] private Light2D nightLight;
    [SerializeField, Min(0f)] private float maxIntensity = 1f;

    public void SetFactor(float factor)
    {
        if (nightLight == null)
            nightLight = GetComponent<Light2D>();

        nightLight.intensity = maxIntensity * Mathf.Clamp01(factor);
        nightLight.enabled = factor > 0f;
    }
}
