// Stand-in for the Unity engine's player loop and services: Engine.Frame plays one frame as Unity would
// (Awake and Start once on new components, FixedUpdate, Rigidbody motion, Update, coroutines), and Time, Input,
// Cursor, Display, Debug, Application, Random and SceneManager do their work on this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void Run(float seconds)
        {
            for (int i = Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i > 0; i--) Frame();
        }

        public static void Frame()
        {
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.awoken))
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started && b.enabled))
            {
                b.started = true;
                if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.started && b.enabled)) Send(b, "FixedUpdate");
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) rb.position += rb.velocity * Time.fixedDeltaTime;
            foreach (MonoBehaviour b in behaviours.Where(b => b.started && b.enabled)) Send(b, "Update");
            foreach (Coroutine c in coroutines.ToArray()) c.Resume();
            Time.frameCount++;
        }

        // the engine's messages, private or public, as Unity sends them; none to what a scene change has dropped
        static object Send(MonoBehaviour b, string message)
        {
            if (b.gameObject.destroyed) return null;
            if (!messages.TryGetValue((b.GetType(), message), out MethodInfo method))
                messages[(b.GetType(), message)] = method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            return method?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        int resumeFrame;

        // runs the routine to its next yield; a null yield waits a frame, WaitForSeconds its time
        internal void Resume()
        {
            if (Time.frameCount < resumeFrame) return;
            Engine.coroutines.Remove(this);
            if (owner.gameObject.destroyed || !routine.MoveNext()) return;
            float wait = routine.Current is WaitForSeconds w ? w.seconds : 0f;
            resumeFrame = Time.frameCount + Math.Max(1, Mathf.RoundToInt(wait / Time.fixedDeltaTime));
            Engine.coroutines.Add(this);
        }
    }

    public static class Time
    {
        public static int frameCount;
        internal static int levelLoadFrame;
        public static float fixedDeltaTime => 0.02f;
        public static float deltaTime => fixedDeltaTime;
        public static float timeSinceLevelLoad => (frameCount - levelLoadFrame) * fixedDeltaTime;
    }

    public enum KeyCode { A, D, S, W }

    public static class Input
    {
        // what the keyboard and mouse hold now, set by whoever plays the user
        public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        public static float mouseX;

        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);
        public static float GetAxis(string axisName) => axisName == "Mouse X" ? mouseX : 0f;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public class Display
    {
        public static Display[] displays = { new Display() };
        public void Activate() { }
    }

    public static class Debug
    {
        // the player's log: standard error, apart from what the program prints
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        // the project's Assets folder; whoever starts the program points it there
        public static string dataPath;
    }

    public static class Random
    {
        static System.Random generator = new System.Random(0);

        public static int seed { set => generator = new System.Random(value); }
        public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float r = Mathf.Sqrt((float)generator.NextDouble()), theta = Range(-Mathf.PI, Mathf.PI);
                return new Vector2(r * Mathf.Cos(theta), r * Mathf.Sin(theta));
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        static Scene active;

        // whoever builds the scenes' objects listens here
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        // drops every object not kept by DontDestroyOnLoad, then has the scene built
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in GameObject.all.Where(go => !go.transform.root.gameObject.keptOnLoad).ToArray())
            {
                go.destroyed = true;
                GameObject.all.Remove(go);
            }
            active = new Scene { name = sceneName };
            Time.levelLoadFrame = Time.frameCount;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
