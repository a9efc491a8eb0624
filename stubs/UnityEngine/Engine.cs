// Stand-in for the Unity engine: the player loop, time, input, scenes and the application, driven by the start
// through Engine.RunFrame, Input.ReleaseButton and SceneManager.AddScene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        // One frame of that many seconds: Start on the new active behaviours, Update on each, then the coroutines.
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.timeAsDouble += deltaTime;
            Time.frameCount++;
            Input.NextFrame();
            var behaviours = SceneManager.objects.Where(obj => obj.activeSelf)
                .SelectMany(obj => obj.components).OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                if (behaviour != null) Call(behaviour, "Start");
            }
            foreach (var behaviour in behaviours.Where(behaviour => behaviour != null)) Call(behaviour, "Update");
            foreach (var coroutine in coroutines.ToList())
            {
                if (!coroutine.done && coroutine.frame != Time.frameCount && Time.timeAsDouble >= coroutine.resumeTime) coroutine.Step();
            }
            coroutines.RemoveAll(coroutine => coroutine.done);
        }

        static void Call(MonoBehaviour behaviour, string method) =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static double timeAsDouble { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        static HashSet<string> released = new HashSet<string>(), up = new HashSet<string>();

        // The player lets go of that button: GetButtonUp is true for it during the next frame.
        public static void ReleaseButton(string buttonName) => released.Add(buttonName);
        public static bool GetButtonUp(string buttonName) => up.Contains(buttonName);

        internal static void NextFrame()
        {
            up = released;
            released = new HashSet<string>();
        }
    }

    public static class Application
    {
        // Set by Quit: the start ends the program.
        public static bool quitRequested;
        public static void Quit() => quitRequested = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static Scene activeScene;

        // The start registers how each scene is built, in place of the editor's scene files.
        public static void AddScene(string sceneName, Action build) => builders[sceneName] = build;

        public static Scene GetActiveScene() => activeScene;

        // Destroys the loaded scene's objects and builds the named scene; a frame in progress skips what is destroyed.
        public static void LoadScene(string sceneName)
        {
            objects.ToList().ForEach(Object.Destroy);
            activeScene = new Scene { name = sceneName };
            builders[sceneName]();
        }
    }
}
