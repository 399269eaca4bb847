// Stand-in for Unity coroutines, yield instructions and Time: resumed once a frame by the stand-in player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true here, so a coroutine that yields any operation resumes on the next frame.
        /// Unity's operations finish only when their work is done.
        /// </summary>
        public virtual bool isDone { get { return true; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal bool done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private Func<bool> waiting;
        private int yieldFrame;

        private Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            this.owner = owner; this.root = root; this.methodName = methodName;
            stack.Push(root);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine, methodName);
            owner.coroutines.Add(c);
            c.Step();
            return c;
        }

        internal void Stop() { done = true; owner.coroutines.Remove(this); }

        internal void Resume()
        {
            if (done) return;
            if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
            if (Time.frameCount <= yieldFrame || (waiting != null && waiting())) return;
            Step();
        }

        private void Step()
        {
            waiting = null;
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                yieldFrame = Time.frameCount;
                if (current is WaitForSeconds w) { float until = Time.time + w.seconds; waiting = () => Time.time < until; }
                else if (current is Coroutine other) waiting = () => !other.done;
                else if (current is AsyncOperation op) waiting = () => !op.isDone;
                return;
            }
            if (stack.Count == 0) Stop();
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;
        internal static void Advance(float dt) { frameCount++; deltaTime = dt * timeScale; time += deltaTime; }
        internal static void Reset() { time = 0; deltaTime = 0; frameCount = 0; timeScale = 1f; }
    }
}
