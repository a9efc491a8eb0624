// Stand-in for the Unity engine: resources read from the Resources folder beside the build output, JSON and the log.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        // path + ".json" as a TextAsset; path + ".prefab" as a GameObject outside the scene, a blank placeholder
        // named and tagged by its m_Name and m_TagString lines; null when the file is missing.
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (typeof(T) == typeof(TextAsset))
                return File.Exists(file + ".json") ? new TextAsset { text = File.ReadAllText(file + ".json") } as T : null;
            if (!File.Exists(file + ".prefab")) return null;
            var prefab = new GameObject();
            SceneManager.objects.Remove(prefab);
            foreach (string line in File.ReadLines(file + ".prefab").Select(line => line.Trim()))
            {
                if (line.StartsWith("m_Name: ")) prefab.name = line.Substring("m_Name: ".Length);
                if (line.StartsWith("m_TagString: ")) prefab.tag = line.Substring("m_TagString: ".Length);
            }
            return prefab as T;
        }
    }

    public static class JsonUtility
    {
        // Public fields, as Unity serializes them; [NonSerialized] ones are left alone.
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        if (info.Kind != JsonTypeInfoKind.Object) return;
                        foreach (var property in info.Properties.Where(p => p.AttributeProvider is FieldInfo field && field.IsDefined(typeof(NonSerializedAttribute))).ToList())
                            info.Properties.Remove(property);
                    }
                }
            }
        };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }
}
