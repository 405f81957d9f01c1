/**
 * Stand-in for the Unity engine's player loop. The host calls RunFrame once a frame: Start, Update,
 * coroutines, then the end of the frame, where destroyed objects go. Application.Quit() sets QuitRequested.
**/
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// RunFrame advances Time.time by the host's fixed step rather than by real elapsed time. It
    /// calls Start and then Update on every live MonoBehaviour found at the start of the frame,
    /// resumes coroutines twice (plain yields first, then WaitForEndOfFrame), and destroys queued
    /// objects last.
    /// </summary>
    public static class Engine
    {
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static int _frameCount = 0;
        private static bool _inEndOfFrame = false;

        #region properties
        public static bool QuitRequested { get; set; }

        internal static List<GameObject> SceneObjects { get; } = new List<GameObject>();
        #endregion

        public static void RunFrame(float deltaTime)
        {
            _frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in SceneObjects.ToArray())
            {
                foreach (Component component in go.Components.ToArray())
                {
                    if (component is MonoBehaviour)
                    {
                        behaviours.Add((MonoBehaviour)component);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.Started && IsLive(behaviour))
                {
                    behaviour.Started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (IsLive(behaviour))
                {
                    Call(behaviour, "Update");
                }
            }

            ResumeCoroutines();
            _inEndOfFrame = true;
            ResumeCoroutines();
            _inEndOfFrame = false;

            foreach (Object obj in _destroyQueue.ToArray())
            {
                DestroyNow(obj);
            }
            _destroyQueue.Clear();
        }

        // the host starts anew: every object is gone.
        public static void Restart()
        {
            foreach (GameObject go in SceneObjects.ToArray())
            {
                DestroyNow(go);
            }
            _coroutines.Clear();
            _destroyQueue.Clear();
            QuitRequested = false;
        }

        internal static void DestroyAtEndOfFrame(Object obj)
        {
            _destroyQueue.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (go != null)
            {
                foreach (Transform child in go.transform.Children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component goComponent in go.Components)
                {
                    goComponent.IsDestroyed = true;
                }
                go.transform.parent = null;
                SceneObjects.Remove(go);
            }
            else if (component != null)
            {
                component.gameObject.Components.Remove(component);
            }
            obj.IsDestroyed = true;
        }

        private static bool IsLive(MonoBehaviour behaviour)
        {
            return !behaviour.IsDestroyed && behaviour.gameObject.activeInHierarchy;
        }

        // calls a message such as Awake or Update; an exception ends only that call.
        internal static void Call(Component component, string methodName)
        {
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public
                                                   | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(component, null);
                    }
                    catch (TargetInvocationException ex)
                    {
                        Debug.LogError(ex.InnerException);
                    }
                    return;
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static void ResumeCoroutines()
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (coroutine.Owner.IsDestroyed)
                {
                    coroutine.IsDone = true;
                }
                // Unity stops an object's coroutines when it is deactivated; here they only pause
                // until the object is active again.
                if (!coroutine.IsDone && coroutine.AtEndOfFrame == _inEndOfFrame && coroutine.ResumeFrame <= _frameCount
                    && coroutine.ResumeTime <= Time.time && coroutine.Owner.gameObject.activeInHierarchy)
                {
                    Step(coroutine);
                }
            }
            _coroutines.RemoveAll(coroutine => coroutine.IsDone);
        }

        private static void Step(Coroutine coroutine)
        {
            try
            {
                coroutine.IsDone = coroutine.IsDone || !coroutine.Routine.MoveNext();
            }
            catch (Exception ex)
            {
                coroutine.IsDone = true;
                Debug.LogError(ex);
            }
            if (coroutine.IsDone)
            {
                return;
            }

            object current = coroutine.Routine.Current;
            WaitForSeconds wait = current as WaitForSeconds;
            coroutine.AtEndOfFrame = current is WaitForEndOfFrame;
            // Any yield other than WaitForEndOfFrame or WaitForSeconds, such as a nested Coroutine
            // or a WWW, waits just one frame here, whereas Unity waits for that coroutine or
            // download to finish.
            coroutine.ResumeFrame = (coroutine.AtEndOfFrame && !_inEndOfFrame) ? _frameCount : _frameCount + 1;
            coroutine.ResumeTime = Time.time + (wait != null ? wait.Seconds : 0f);
        }
    }

    public static class Time
    {
        private static readonly Stopwatch _realTime = Stopwatch.StartNew();

        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }

        public static float realtimeSinceStartup
        {
            get { return (float)_realTime.Elapsed.TotalSeconds; }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
        }

        internal MonoBehaviour Owner { get; }
        internal IEnumerator Routine { get; }
        internal bool IsDone { get; set; }
        internal bool AtEndOfFrame { get; set; }
        internal int ResumeFrame { get; set; }
        internal float ResumeTime { get; set; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }

        internal float Seconds { get; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
