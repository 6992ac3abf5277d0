// Stand-in of the Unity engine (not the engine): coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the objects a coroutine can yield to wait.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yielding it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            NextFrame,
            GameSeconds,
            EndOfFrame,
            OtherCoroutine,
        }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal WaitKind waitKind;
        internal int waitFrame;
        internal float waitUntilTime;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }
    }

    /// <summary>Waits the given seconds of game time (scaled by Time.timeScale).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>A yield instruction that keeps the coroutine waiting while keepWaiting is true (checked once per frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    /// <summary>Waits the given seconds of unscaled time.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float waitUntilTime = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntilTime < 0f)
                {
                    waitUntilTime = Time.realtimeSinceStartup + waitTime;
                }
                bool waiting = Time.realtimeSinceStartup < waitUntilTime;
                if (!waiting)
                {
                    waitUntilTime = -1f;
                }
                return waiting;
            }
        }

        public override void Reset()
        {
            waitUntilTime = -1f;
        }
    }

    /// <summary>Waits until the end of the current frame, after every LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Runs the coroutines: each is a stack of enumerators (a yielded IEnumerator runs nested); it is stepped when
    /// what it waits for has come: the next frame (yield null and anything else), game seconds, the end of the frame,
    /// or the end of another coroutine.
    /// </summary>
    internal static class Coroutines
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        /// <summary>True while the end-of-frame pass runs.</summary>
        private static bool inEndOfFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void Stop(Coroutine coroutine)
        {
            coroutine.finished = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in running)
            {
                if (ReferenceEquals(coroutine.owner, owner))
                {
                    coroutine.finished = true;
                }
            }
        }

        internal static void StopAll()
        {
            foreach (Coroutine coroutine in running)
            {
                coroutine.finished = true;
            }
            running.Clear();
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        private static void Step(Coroutine coroutine)
        {
            while (!coroutine.finished)
            {
                IEnumerator top = coroutine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    coroutine.finished = true;
                    return;
                }
                if (coroutine.finished)
                {
                    return;
                }
                if (!moved)
                {
                    coroutine.stack.Pop();
                    if (coroutine.stack.Count == 0)
                    {
                        coroutine.finished = true;
                        return;
                    }
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        coroutine.waitKind = Coroutine.WaitKind.GameSeconds;
                        coroutine.waitFrame = Engine.FrameCount + 1;
                        coroutine.waitUntilTime = Time.time + wait.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        coroutine.waitKind = Coroutine.WaitKind.EndOfFrame;
                        coroutine.waitFrame = Engine.InFrame && !inEndOfFrame ? Engine.FrameCount : Engine.FrameCount + 1;
                        return;
                    case Coroutine other:
                        if (other.finished)
                        {
                            continue;
                        }
                        coroutine.waitKind = Coroutine.WaitKind.OtherCoroutine;
                        coroutine.waitFor = other;
                        return;
                    case IEnumerator nested:
                        coroutine.stack.Push(nested);
                        continue;
                    default:
                        coroutine.waitKind = Coroutine.WaitKind.NextFrame;
                        coroutine.waitFrame = Engine.FrameCount + 1;
                        return;
                }
            }
        }

        /// <summary>Resumes every coroutine whose wait is over (after Update).</summary>
        internal static void RunPass()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (coroutine.finished || !IsDue(coroutine))
                {
                    continue;
                }
                Step(coroutine);
            }
            running.RemoveAll(c => c.finished);
        }

        /// <summary>Resumes the coroutines waiting for the end of this frame.</summary>
        internal static void RunEndOfFramePass()
        {
            inEndOfFrame = true;
            try
            {
                foreach (Coroutine coroutine in running.ToArray())
                {
                    if (!coroutine.finished && coroutine.waitKind == Coroutine.WaitKind.EndOfFrame && Engine.FrameCount >= coroutine.waitFrame)
                    {
                        Step(coroutine);
                    }
                }
            }
            finally
            {
                inEndOfFrame = false;
            }
            running.RemoveAll(c => c.finished);
        }

        private static bool IsDue(Coroutine coroutine)
        {
            switch (coroutine.waitKind)
            {
                case Coroutine.WaitKind.NextFrame:
                    return Engine.FrameCount >= coroutine.waitFrame;
                case Coroutine.WaitKind.GameSeconds:
                    return Engine.FrameCount >= coroutine.waitFrame && Time.time >= coroutine.waitUntilTime;
                case Coroutine.WaitKind.OtherCoroutine:
                    return coroutine.waitFor.finished;
                default:
                    return false;
            }
        }
    }
}
