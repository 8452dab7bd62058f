using UnityEngine;

/// <summary>
/// Tuning of the oven's bellows minigame. Heat and air run from 0 to 1; rates are per second.
/// </summary>
[CreateAssetMenu(fileName = "OvenMinigame", menuName = "Game/Oven Minigame Settings")]
public class OvenMinigameSettings : ScriptableObject
{
    /// <summary>
    /// Seconds the heat has to stay in the working zone.
    /// </summary>
    [Header("Smelting")]
    [SerializeField, Min(0.1f)] private float duration = 8f;
    [SerializeField, Range(0f, 1f)] private float workingHeatMinimum = 0.45f;
    [SerializeField, Range(0f, 1f)] private float workingHeatMaximum = 0.75f;
    [SerializeField, Range(0f, 1f)] private float startHeat = 0.2f;

    /// <summary>
    /// Pumping builds up the heat's rise (its inertia) at this rate, up to maxHeatInertia; once the
    /// bellows are released the rise dies down at inertiaDamping, while the fire always cools.
    /// </summary>
    [Header("Heat")]
    [SerializeField, Min(0f)] private float pumpAcceleration = 1.2f;
    [SerializeField, Min(0f)] private float maxHeatInertia = 0.45f;
    [SerializeField, Min(0f)] private float inertiaDamping = 1.5f;
    [SerializeField, Min(0f)] private float coolingRate = 0.15f;

    [Header("Air")]
    [SerializeField, Min(0f)] private float airDrainRate = 0.3f;
    [SerializeField, Min(0f)] private float airRecoveryRate = 0.35f;
    /// <summary>
    /// Emptied bellows work again once refilled to this level.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float airUnlockLevel = 0.35f;

    [Header("Quality")]
    [SerializeField, Range(0f, 1f)] private float mistakePenalty = 0.15f;
    [SerializeField, Range(0f, 1f)] private float minimumQuality = 0.1f;

    public float Duration => duration;
    public float WorkingHeatMinimum => workingHeatMinimum;
    public float WorkingHeatMaximum => workingHeatMaximum;
    public float StartHeat => startHeat;
    public float PumpAcceleration => pumpAcceleration;
    public float MaxHeatInertia => maxHeatInertia;
    public float InertiaDamping => inertiaDamping;
    public float CoolingRate => coolingRate;
    public float AirDrainRate => airDrainRate;
    public float AirRecoveryRate => airRecoveryRate;
    public float AirUnlockLevel => airUnlockLevel;
    public float MistakePenalty => mistakePenalty;
    public float MinimumQuality => minimumQuality;
}
