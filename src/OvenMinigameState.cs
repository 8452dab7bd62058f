using UnityEngine;

/// <summary>
/// One smelt's bellows minigame. Holding the bellows spends air and builds up the heat's rise,
/// which carries on for a moment after release while the fire keeps cooling; released bellows
/// refill. Time with the heat in the working zone smelts the metal. Each slip is a mistake that
/// lowers the quality: overheating, cooling out of the zone once reached, running out of air, and
/// letting the fire go out.
/// </summary>
public sealed class OvenMinigameState
{
    private bool pumpRequested;

    public OvenMinigameState(OvenMinigameSettings settings)
    {
        Settings = settings;
        Heat = settings.StartHeat;
        Air = 1f;
    }

    public OvenMinigameSettings Settings { get; }
    public float Heat { get; private set; }
    public float Air { get; private set; }
    /// <summary>
    /// How fast the heat is still being driven up, per second, before cooling.
    /// </summary>
    public float HeatInertia { get; private set; }
    /// <summary>
    /// Seconds spent in the working zone, up to the settings' duration.
    /// </summary>
    public float Progress { get; private set; }
    public float ProgressNormalized => Mathf.Clamp01(Progress / Settings.Duration);
    public float WorkingHeatMinimum => Settings.WorkingHeatMinimum;
    public float WorkingHeatMaximum => Settings.WorkingHeatMaximum;
    public int MistakeCount { get; private set; }
    public int OverheatCount { get; private set; }
    public int ExhaustionCount { get; private set; }
    public int ExtinguishCount { get; private set; }
    /// <summary>
    /// Emptied bellows give no air until refilled to the settings' unlock level.
    /// </summary>
    public bool IsAirLocked { get; private set; }
    public bool IsExtinguished { get; private set; }
    public bool HasReachedWorkingZone { get; private set; }
    public bool IsComplete => Progress >= Settings.Duration;
    /// <summary>
    /// Held bellows only pump while they have air and the smelt is not done.
    /// </summary>
    public bool IsPumping => pumpRequested && !IsAirLocked && !IsComplete;

    public OvenHeatZone Zone => Heat < WorkingHeatMinimum
        ? OvenHeatZone.Cold
        : Heat > WorkingHeatMaximum ? OvenHeatZone.Hot : OvenHeatZone.Safe;

    public float QualityScore => Mathf.Max(Settings.MinimumQuality, 1f - MistakeCount * Settings.MistakePenalty);

    public void SetPumping(bool pumping)
    {
        pumpRequested = pumping;
    }

    public void Advance(float deltaTime)
    {
        if (IsComplete || deltaTime <= 0f)
            return;

        OvenHeatZone previousZone = Zone;
        bool pumping = IsPumping;

        if (pumping)
        {
            // Pumping relights a fire that went out.
            IsExtinguished = false;
            Air = Mathf.Max(0f, Air - Settings.AirDrainRate * deltaTime);
            HeatInertia = Mathf.Min(Settings.MaxHeatInertia, HeatInertia + Settings.PumpAcceleration * deltaTime);

            if (Air <= 0f)
            {
                IsAirLocked = true;
                ExhaustionCount++;
                MistakeCount++;
            }
        }
        else
        {
            Air = Mathf.Min(1f, Air + Settings.AirRecoveryRate * deltaTime);
            HeatInertia = Mathf.Max(0f, HeatInertia - Settings.InertiaDamping * deltaTime);

            if (IsAirLocked && Air >= Settings.AirUnlockLevel)
                IsAirLocked = false;
        }

        Heat = Mathf.Clamp01(Heat + (HeatInertia - Settings.CoolingRate) * deltaTime);
        OvenHeatZone zone = Zone;

        if (zone != previousZone && zone == OvenHeatZone.Hot)
        {
            OverheatCount++;
            MistakeCount++;
        }
        else if (zone != previousZone && zone == OvenHeatZone.Cold && HasReachedWorkingZone)
        {
            MistakeCount++;
        }

        // Bellows in use keep the fire alive even at zero heat.
        if (!pumping && Heat <= 0f && !IsExtinguished)
        {
            IsExtinguished = true;
            ExtinguishCount++;
            MistakeCount++;
        }

        if (zone == OvenHeatZone.Safe)
        {
            HasReachedWorkingZone = true;
            Progress = Mathf.Min(Settings.Duration, Progress + deltaTime);
        }
    }
}
