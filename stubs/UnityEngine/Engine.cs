// Stand-in for the Unity engine (not Unity's code): the player loop. The engine runs its frames by
// itself; here the host calls RunFrame, the stand-in's own call, once a frame.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Simulated seconds that each frame advances.</summary>
        public const double FrameSeconds = 0.1;

        private static int frameCount;
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();

        public static double Time => frameCount * FrameSeconds;

        /// <summary>Drops every object of the last scene, as loading a new scene does.</summary>
        public static void NewScene()
        {
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            frameCount = 0;
        }

        /// <summary>
        /// One frame: Start before a component's first Update, Update on every live component in
        /// the order they were added, then the coroutines, then the pending Destroys.
        /// </summary>
        public static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
                behaviour.Call("Update");
            frameCount++;
            foreach (Coroutine coroutine in coroutines.ToArray())
                if (!coroutine.Step())
                    coroutines.Remove(coroutine);
            foreach (Object obj in pendingDestroys)
            {
                if (obj is GameObject gameObject)
                {
                    gameObject.transform.SetParent(null);
                    Stop(gameObject);
                }
            }
            pendingDestroys.Clear();
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            behaviour.started = false;
            behaviour.Call("Awake");
            behaviour.Call("OnEnable");
        }

        private static void Stop(GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform.children)
                Stop(child.gameObject);
            foreach (Component component in gameObject.components)
            {
                behaviours.Remove(component as MonoBehaviour);
                coroutines.RemoveAll(coroutine => coroutine.owner == component);
            }
        }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>Runs the body up to its next yield once its wait is over; false when it has ended.</summary>
        internal bool Step()
        {
            if (Engine.Time + 1e-6 < resumeAt)
                return true;
            if (!routine.MoveNext())
                return false;
            if (routine.Current is WaitForSeconds wait)
                resumeAt = Engine.Time + wait.seconds;
            return true;
        }
    }
}
