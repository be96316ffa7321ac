// Engine stand-in: coroutine handles, yield instructions and AsyncOperation, run by PlayerLoop on simulated time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal int waitFrame;
        internal float resumeAt;
        internal bool done;

        internal void Stop() { done = true; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool isDoneFlag;
        internal Action work;

        public bool isDone { get { return isDoneFlag; } }
        /// <summary>
        /// Progress is 0 until the operation is done and then 1 in this stub. Unity reports values
        /// in between, and for scene loads with allowSceneActivation false it holds at 0.9.
        /// </summary>
        public virtual float progress { get { return isDoneFlag ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed;

        internal AsyncOperation() { }

        internal AsyncOperation(Action work)
        {
            this.work = work;
            PlayerLoop.AddOperation(this);
        }

        // Called by the player loop at the start of a frame: finishes the work (blocking on real I/O where needed).
        internal virtual bool TryComplete()
        {
            if (!allowSceneActivation) return false;
            if (work != null) work();
            return true;
        }

        internal void MarkDone()
        {
            if (isDoneFlag) return;
            isDoneFlag = true;
            completed?.Invoke(this);
        }
    }
}
