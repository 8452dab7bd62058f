// Stand-in for Unity 6 coroutines: Coroutine, the yield instructions and AsyncOperation, resumed by
// the player loop stand-in (yield null and WaitForSeconds after Update, as in the engine).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using StandIn;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        internal object Waiting;
        internal int WaitFrame;
        internal float WaitUntilTime;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            Owner = owner;
            Root = root;
            Stack.Push(root);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSecondsRealtime(float time)
        {
            Seconds = time;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => _predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        /// <summary>
        /// Progress jumps from 0 to 1 with no values between in this stub, whereas Unity reports
        /// progress as the load goes and holds it at 0.9 while allowSceneActivation is false.
        /// </summary>
        public float progress => isDone ? 1f : 0f;

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// A handler added after Complete has run is never called in this stub, whereas Unity calls
        /// a handler added to an operation that has already completed at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }
}

namespace StandIn
{
    internal enum CoroutinePhase
    {
        FixedUpdate,
        Update,
        EndOfFrame
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        public static void Clear() => s_Running.Clear();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            s_Running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        public static void Stop(Coroutine coroutine)
        {
            coroutine.Done = true;
            s_Running.Remove(coroutine);
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.Owner == owner && c.Root == routine)
                    Stop(c);
            }
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (ReferenceEquals(c.Owner, owner))
                    Stop(c);
            }
        }

        public static void Resume(CoroutinePhase phase)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (!c.Done && IsReady(c, phase))
                    Step(c);
            }
        }

        static bool IsReady(Coroutine c, CoroutinePhase phase)
        {
            switch (c.Waiting)
            {
                case WaitForFixedUpdate _:
                    return phase == CoroutinePhase.FixedUpdate;
                case WaitForEndOfFrame _:
                    return phase == CoroutinePhase.EndOfFrame;
                case Coroutine other:
                    return phase == CoroutinePhase.Update && other.Done;
                case AsyncOperation operation:
                    return phase == CoroutinePhase.Update && operation.isDone;
                case WaitForSeconds _:
                    return phase == CoroutinePhase.Update && Time.time >= c.WaitUntilTime;
                case WaitForSecondsRealtime _:
                    return phase == CoroutinePhase.Update && Time.realtimeSinceStartup >= c.WaitUntilTime;
                default:
                    return phase == CoroutinePhase.Update && Time.frameCount > c.WaitFrame;
            }
        }

        /// <summary>Runs the coroutine to its next yield, descending into nested enumerators at once.</summary>
        static void Step(Coroutine c)
        {
            c.Waiting = null;
            while (c.Stack.Count > 0)
            {
                if (c.Done || c.Owner == null)
                {
                    Stop(c);
                    return;
                }
                IEnumerator top = c.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    return;
                }
                if (!moved)
                {
                    c.Stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.Stack.Push(nested);
                    continue;
                }
                c.Waiting = yielded;
                c.WaitFrame = Time.frameCount;
                if (yielded is WaitForSeconds seconds)
                    c.WaitUntilTime = Time.time + seconds.Seconds;
                else if (yielded is WaitForSecondsRealtime realtime)
                    c.WaitUntilTime = Time.realtimeSinceStartup + realtime.Seconds;
                return;
            }
            c.Done = true;
            s_Running.Remove(c);
        }
    }
}
