// Stand-in for PrimeTween.Tween (PrimeTween plug-in): tweens advanced on the frame loop, scaled or
// unscaled time as asked, stoppable per target.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PrimeTween
{
    /// <summary>A handle to a running tween; the default value is a tween that is not alive.</summary>
    public readonly struct Tween
    {
        /// <summary>Every tween still running, for StopAll.</summary>
        static readonly List<TweenRunner> s_Running = new List<TweenRunner>();

        readonly TweenRunner _runner;

        Tween(TweenRunner runner)
        {
            _runner = runner;
        }

        /// <summary>
        /// Animates a float from <paramref name="startValue"/> to <paramref name="endValue"/> over
        /// <paramref name="duration"/> seconds. From the next frame on, each frame after Update calls
        /// <paramref name="onValueChange"/> with the eased value; the last call passes exactly the end
        /// value, then the OnComplete callback runs. The tween dies with its target if that is a
        /// destroyed UnityEngine.Object.
        /// </summary>
        public static Tween Custom<T>(T target, float startValue, float endValue, float duration,
                                      Action<T, float> onValueChange, Ease ease, bool useUnscaledTime = false)
            where T : class
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (onValueChange == null)
                throw new ArgumentNullException(nameof(onValueChange));

            var runner = new TweenRunner(target, duration, useUnscaledTime,
                                         value => onValueChange(target, value), startValue, endValue, ease);
            s_Running.Add(runner);
            int startFrame = Time.frameCount;
            Engine.AddTicker(() => Time.frameCount == startFrame ? runner.IsAlive : runner.Tick());
            return new Tween(runner);
        }

        /// <summary>
        /// Stops every running tween of <paramref name="onTarget"/> (of all targets when null) where it
        /// is, without setting the end value or calling OnComplete. Returns how many were stopped.
        /// </summary>
        public static int StopAll(object onTarget)
        {
            int count = 0;
            foreach (TweenRunner runner in s_Running.ToArray())
            {
                if (onTarget == null || ReferenceEquals(runner.Target, onTarget))
                {
                    runner.Stop();
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Calls <paramref name="onComplete"/> with <paramref name="target"/> when the tween reaches its
        /// end (not when stopped, and not if that target is a destroyed UnityEngine.Object).
        /// </summary>
        public Tween OnComplete<T>(T target, Action<T> onComplete) where T : class
        {
            if (_runner == null || !_runner.IsAlive)
            {
                Debug.LogError("Tween is not alive: OnComplete is ignored.");
                return this;
            }
            _runner.OnComplete = () =>
            {
                if (target is Object unityObject && unityObject == null)
                    return;
                onComplete(target);
            };
            return this;
        }

        internal static void Unregister(TweenRunner runner) => s_Running.Remove(runner);
    }

    /// <summary>The state of one running tween.</summary>
    internal sealed class TweenRunner
    {
        readonly float _duration;
        readonly bool _useUnscaledTime;
        readonly Action<float> _apply;
        readonly float _startValue;
        readonly float _endValue;
        readonly Ease _ease;
        float _elapsed;

        public readonly object Target;
        public Action OnComplete;

        public bool IsAlive { get; private set; } = true;

        public TweenRunner(object target, float duration, bool useUnscaledTime, Action<float> apply,
                           float startValue, float endValue, Ease ease)
        {
            Target = target;
            _duration = duration;
            _useUnscaledTime = useUnscaledTime;
            _apply = apply;
            _startValue = startValue;
            _endValue = endValue;
            _ease = ease;
        }

        public void Stop()
        {
            IsAlive = false;
            Tween.Unregister(this);
        }

        /// <summary>Advances one frame; false once the tween is over.</summary>
        public bool Tick()
        {
            if (!IsAlive)
                return false;
            if (Target is Object unityObject && unityObject == null)
            {
                Stop();
                return false;
            }

            _elapsed += _useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            bool done = _duration <= 0f || _elapsed >= _duration;
            try
            {
                if (!done)
                {
                    float eased = Evaluate(_ease, _elapsed / _duration);
                    _apply(_startValue + (_endValue - _startValue) * eased);
                    return true;
                }
                _apply(_endValue);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Stop();
                return false;
            }

            // Dead before OnComplete runs, so a StopAll or a new tween of the target inside the
            // callback does not touch this one.
            Stop();
            OnComplete?.Invoke();
            return false;
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InOutSine:
                    return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                default:
                    throw new ArgumentOutOfRangeException(nameof(ease));
            }
        }
    }
}
