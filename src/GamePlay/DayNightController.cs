/*
 * Keeps a game clock made of a day counter and an hour in [0, 24), and drives the lighting and a
 * once-per-day rooster sound from it. Update collects real time into batches of at least
 * TimeUpdateInterval seconds and feeds each batch to AdvanceHours, scaled so that fullDayDuration
 * real seconds make 24 hours. SetHour, SetTime, AdvanceHours and StartNextDay all work the same
 * way: they wrap the hour, re-evaluate the light curves at hour/24, check whether the rooster hour
 * was crossed, and raise TimeChanged, with DayChanged added in some cases. lastRoosterDay is the
 * state these calls share, and it stops the rooster from playing twice on one day.
 */
using System;
using Core.Foundation;
using Core.Infrastructure.Foundation;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace GamePlay
{
    public class DayNightController : MonoBehaviour
    {
        /// <summary>
        /// The rooster can play once per day, when the clock reaches or passes this hour.
        /// </summary>
        private const float RoosterHour = 7f;
        /// <summary>
        /// Real seconds collected before the clock moves, so the time logic and TimeChanged run
        /// once per batch rather than on every frame.
        /// </summary>
        private const float TimeUpdateInterval = 0.05f;

        [Header("Time")]
        [SerializeField, Min(1)] private int currentDay = 1;
        [SerializeField, Range(0f, 24f)] private float hour = 12f;
        /// <summary>
        /// These are real seconds for 24 game hours at normal speed. At 300, one real second is
        /// 24/300 = 0.08 hours.
        /// </summary>
        [SerializeField, Min(1f)] private float fullDayDuration = 300f;
        [SerializeField, Min(1f)] private float timeAccelerationMultiplier = 10f;
        [SerializeField] private bool playTime = true;

        [Header("Night Lights")]
        [SerializeField] private AnimationCurve nightLightsIntensity;
        [SerializeField] private DayNightLight[] nightLights;

        [Header("Surface Light")]
        [SerializeField] private Light2D surfaceLight;
        [SerializeField] private Gradient surfaceColor;
        [SerializeField] private AnimationCurve surfaceIntensity;

        /// <summary>
        /// Starts at -1 because currentDay is never below 1, so no day counts as having had its
        /// rooster yet.
        /// </summary>
        private int lastRoosterDay = -1;
        private float timeUpdateAccumulator;

        public event Action<int> DayChanged;
        public event Action<float> TimeChanged;

        public int CurrentDay => currentDay;
        public float Hour => hour;
        public float NormalizedTime => hour / 24f;
        public bool IsTimeRunning => playTime;


        private void Update()
        {
            if (!playTime)
            {
                return;
            }

            timeUpdateAccumulator += Time.deltaTime;
            if (timeUpdateAccumulator < TimeUpdateInterval)
            {
                return;
            }

            // The whole accumulated batch is used, including any amount over the threshold, so no
            // real time is dropped.
            var elapsedRealSeconds = timeUpdateAccumulator;
            timeUpdateAccumulator = 0f;

            var speedMultiplier = InputS.IsTimeAccelerationHeld() ? timeAccelerationMultiplier : 1f;
            // For example, 0.05 s × 1 × 24 / 300 = 0.004 hours. With the acceleration input held
            // at 10×, the same batch gives 0.04 hours.
            AdvanceHours(elapsedRealSeconds * speedMultiplier * 24f / fullDayDuration);
        }

        private void OnValidate()
        {
            currentDay = Mathf.Max(1, currentDay);
            // Wraps the value edited in the Inspector, so 24 becomes 0.
            hour = Mathf.Repeat(hour, 24f);
            fullDayDuration = Mathf.Max(1f, fullDayDuration);
            timeAccelerationMultiplier = Mathf.Max(1f, timeAccelerationMultiplier);
            UpdateLighting();
        }

        /// <summary>
        /// Moves only the hour. The day never changes, so going from 23 to 1 stays on the same day
        /// and raises no DayChanged.
        /// </summary>
        public void SetHour(float value)
        {
            var previousHour = hour;
            hour = Mathf.Repeat(value, 24f);
            UpdateLighting();
            TryPlayRooster(previousHour, currentDay);
            TimeChanged?.Invoke(hour);
        }

        public void SetTime(int day, float value)
        {
            var previousDay = currentDay;
            var previousHour = hour;

            // Days below 1 are clamped to 1. DayChanged fires only when the stored day actually
            // differs afterwards.
            currentDay = Mathf.Max(1, day);
            hour = Mathf.Repeat(value, 24f);

            UpdateLighting();
            TryPlayRooster(previousHour, previousDay);

            if (previousDay != currentDay)
            {
                DayChanged?.Invoke(currentDay);
            }

            TimeChanged?.Invoke(hour);
        }

        /// <param name="hours">Произвольное смещение: 0.1 ч = 6 мин, 12 ч = пол-суток, 24 ч = сутки.</param>
        public void AdvanceHours(float hours)
        {
            // NaN, infinity and near-zero offsets do nothing and raise no events. Negative offsets
            // move time backwards.
            if (!float.IsFinite(hours) || Mathf.Approximately(hours, 0f))
            {
                return;
            }

            var previousDay = currentDay;
            var previousHour = hour;
            var absoluteHour = hour + hours;
            // With hour 22 and +5, absoluteHour is 27, dayOffset is 1 and hour becomes 3. With
            // hour 2 and -5, absoluteHour is -3, floor(-0.125) gives -1 and hour becomes 21.
            var dayOffset = Mathf.FloorToInt(absoluteHour / 24f);
            hour = Mathf.Repeat(absoluteHour, 24f);

            if (dayOffset != 0)
            {
                // Going backwards from day 1 clamps to 1 and leaves the day unchanged, so the
                // check below suppresses DayChanged.
                currentDay = Mathf.Max(1, currentDay + dayOffset);
                if (previousDay != currentDay)
                {
                    DayChanged?.Invoke(currentDay);
                }
            }

            UpdateLighting();
            TryPlayRooster(previousHour, previousDay);
            TimeChanged?.Invoke(hour);
        }



        /// <param name="shouldRun">True — время течёт, Update двигает hour; 
        /// False — время заморожено.</param>
        public void SetTimeRunning(bool shouldRun)
        {
            playTime = shouldRun;
            // Drops any partial batch, so time restarts from an empty accumulator.
            timeUpdateAccumulator = 0f;
        }

        /// <summary>
        /// The day always goes up by one. The default start of 6 is before RoosterHour, so no
        /// rooster plays here; it plays later when the clock passes 7 on the same day.
        /// </summary>
        public void StartNextDay(float startHour = 6f)
        {
            var previousDay = currentDay;
            var previousHour = hour;

            currentDay++;
            hour = Mathf.Repeat(startHour, 24f);

            UpdateLighting();
            TryPlayRooster(previousHour, previousDay);
            DayChanged?.Invoke(currentDay);
            TimeChanged?.Invoke(hour);
        }

        private void UpdateLighting()
        {
            // A missing surface light skips the night lights as well.
            if (surfaceLight == null)
            {
                return;
            }

            surfaceLight.color = surfaceColor.Evaluate(NormalizedTime);
            surfaceLight.intensity = surfaceIntensity.Evaluate(NormalizedTime);

            var nightFactor = nightLightsIntensity.Evaluate(NormalizedTime);
            foreach (var nightLight in nightLights)
            {
                if (nightLight != null)
                {
                    nightLight.SetFactor(nightFactor);
                }
            }
        }

        private void TryPlayRooster(float previousHour, int previousDay)
        {
            if (lastRoosterDay == currentDay)
            {
                return;
            }

            // On the same day, the clock must go from below 7 to 7 or later. On a later day,
            // reaching 7 or later is enough: day 3 at 22h plus 10 hours lands on day 4 at 8h and
            // plays. Moving to an earlier day never plays.
            var roosterCrossedThisDay = previousDay == currentDay
                ? previousHour < RoosterHour && hour >= RoosterHour
                : currentDay > previousDay && hour >= RoosterHour;

            if (!roosterCrossedThisDay)
            {
                return;
            }

            if (SingletonMono<GameModeController>.I.Area.State == AreaMode.Surface)
            {
                Singleton<SoundManager>.I.PlaySound(SoundID.Rooster, 0.5f);   
            }
            
            // This is set even when the area is not Surface, so being underground at the crossing
            // uses up that day's rooster silently.
            lastRoosterDay = currentDay;
        }
    }
}
