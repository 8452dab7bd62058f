/*
 * Runs a timed lantern light that burns down only while the player is in the Mine. The remaining
 * time is refilled to the level's duration when entering the mine, at Start if already there, and
 * on receiving or upgrading the lantern. ApplyState is where all state is turned into visuals. It
 * shrinks the Light2D radii and intensity toward emergency values as time runs out. It sends the
 * rounded-up seconds to the HUD only when that number changes.
 */
using System;
using Core.Foundation;
using Core.Infrastructure.Foundation;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace GamePlay
{
    public class PlayerLantern : MonoBehaviour
    {
        public const int MaxLanternLevel = 3;
        private const float EmergencyOuterRadius = 1.2f;
        private const float EmergencyInnerRadius = 0.25f;

        public event Action Received;
        public event Action<int, int> Upgraded;

        [SerializeField] private Light2D playerLight;
        [SerializeField] private bool hasLantern;
        [SerializeField, Range(1, MaxLanternLevel)] private int lanternLevel = 1;

        [Header("Intensity")]
        [SerializeField] private float minIntensity = 0.15f;
        [SerializeField] private float maxIntensity = 1f;

        public bool HasLantern => hasLantern;
        /// <summary>
        /// This is false once the timer runs out, even though the light stays on at emergency size
        /// while in the mine.
        /// </summary>
        public bool HasLight => hasLantern && remainingSeconds > 0f;
        public int LanternLevel => lanternLevel;
        public float RemainingSeconds => remainingSeconds;
        public int DurationSeconds => hasLantern ? GetDurationSecondsForLevel(lanternLevel) : 0;

        private float remainingSeconds;
        private float fullOuterRadius;
        private float fullInnerRadius;
        /// <summary>
        /// -1 never equals a ceiled second count, so it forces the next ApplyState to update the
        /// HUD.
        /// </summary>
        private int displayedSeconds = -1;

        private void Awake()
        {
            if (playerLight == null)
                playerLight = GetComponentInChildren<Light2D>(true);

            if (playerLight != null)
            {
                // The radii set on the light at load become the full-charge size that ApplyState
                // lerps toward.
                fullOuterRadius = playerLight.pointLightOuterRadius;
                fullInnerRadius = playerLight.pointLightInnerRadius;
            }

            remainingSeconds = hasLantern ? DurationSeconds : 0f;
        }

        private void Start()
        {
            if (SingletonMono<GameModeController>.I != null)
                SingletonMono<GameModeController>.I.Area.Changed += OnAreaChanged;

            if (IsInMine())
                Refill();
            else
                ApplyState();
        }

        private void Update()
        {
            // Outside the mine the timer is paused, not reset. Once it reaches zero, updates stop
            // and the light stays at emergency size.
            if (!IsInMine() || remainingSeconds <= 0f)
                return;

            remainingSeconds = Mathf.Max(0f, remainingSeconds - Time.deltaTime);
            ApplyState();
        }

        private void OnDestroy()
        {
            if (SingletonMono<GameModeController>.I != null && SingletonMono<GameModeController>.I.Area != null)
                SingletonMono<GameModeController>.I.Area.Changed -= OnAreaChanged;
        }

        public bool UpgradeLantern()
        {
            return UpgradeLanternBy(1);
        }

        public bool UpgradeLantern(int targetLevel)
        {
            // Only a strict upgrade within range succeeds. Success refills to the new level's full
            // duration before Upgraded reports the old and new levels.
            if (!hasLantern || targetLevel <= lanternLevel || targetLevel > MaxLanternLevel)
                return false;

            int previousLevel = lanternLevel;
            lanternLevel = targetLevel;
            Refill();
            Upgraded?.Invoke(previousLevel, lanternLevel);
            return true;
        }

        public bool UpgradeLanternBy(int additionalLevels)
        {
            if (additionalLevels <= 0 || lanternLevel >= MaxLanternLevel)
                return false;

            // Requests past the cap are clamped to it, so at level 2 adding 5 gives 3. Comparing
            // against the remaining headroom keeps a huge additionalLevels from overflowing the
            // sum.
            int targetLevel = additionalLevels >= MaxLanternLevel - lanternLevel
                ? MaxLanternLevel
                : lanternLevel + additionalLevels;
            return UpgradeLantern(targetLevel);
        }

        public bool GiveLantern()
        {
            if (hasLantern)
                return false;

            hasLantern = true;
            lanternLevel = Mathf.Clamp(lanternLevel, 1, MaxLanternLevel);
            Refill();
            Received?.Invoke();
            return true;
        }

        public void Refill()
        {
            if (!hasLantern)
            {
                remainingSeconds = 0f;
                ApplyState();
                return;
            }

            // Resetting displayedSeconds makes the HUD redraw even if the second count happens to
            // match the old one.
            remainingSeconds = DurationSeconds;
            displayedSeconds = -1;
            ApplyState();
        }

        public void RefreshHUD()
        {
            displayedSeconds = -1;
            ApplyState();
        }

        private void OnAreaChanged(AreaMode previous, AreaMode current)
        {
            if (hasLantern && current == AreaMode.Mine)
                Refill();
            else
                ApplyState();
        }

        private void ApplyState()
        {
            bool lightVisible = hasLantern && IsInMine();

            if (playerLight != null)
            {
                playerLight.enabled = lightVisible;
                if (lightVisible)
                {
                    // At level 2 (60 s) with 15 s left, normalized is 0.25. The outer radius is
                    // then 1.2 plus a quarter of the gap to full, and intensity is 0.15 + 0.25 ×
                    // 0.85 ≈ 0.36.
                    float normalized = DurationSeconds > 0 ? Mathf.Clamp01(remainingSeconds / DurationSeconds) : 0f;
                    playerLight.pointLightOuterRadius = Mathf.Lerp(
                        EmergencyOuterRadius,
                        fullOuterRadius,
                        normalized);
                    playerLight.pointLightInnerRadius = Mathf.Lerp(
                        EmergencyInnerRadius,
                        fullInnerRadius,
                        normalized);
                    playerLight.intensity = Mathf.Lerp(minIntensity, maxIntensity, normalized);
                }
            }

            if (Singleton<HUD>.I == null)
                return;

            if (!lightVisible)
            {
                Singleton<HUD>.I.HideLantern();
                return;
            }

            // Rounding up shows 1 until the timer reaches exactly zero, so 0.2 s left shows 1. The
            // HUD is called about once per whole second.
            int seconds = Mathf.CeilToInt(remainingSeconds);
            if (seconds == displayedSeconds)
                return;

            displayedSeconds = seconds;
            float ratio = DurationSeconds > 0 ? remainingSeconds / DurationSeconds : 0f;
            Singleton<HUD>.I.ShowLantern(ratio, seconds, lanternLevel);
        }

        private bool IsInMine()
        {
            return SingletonMono<GameModeController>.I != null
                   && SingletonMono<GameModeController>.I.Area != null
                   && SingletonMono<GameModeController>.I.Area.State == AreaMode.Mine;
        }

        public static int GetDurationSecondsForLevel(int level)
        {
            // Levels 1 to 3 give 30, 60 and 90 seconds. Any other level, including 0 or one above
            // the maximum, gets 150.
            return level switch
            {
                1 => 30,
                2 => 60,
                3 => 90,
                _ => 150,
            };
        }
    }
}
