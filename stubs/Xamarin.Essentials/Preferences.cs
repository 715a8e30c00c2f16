// Stand-in for Xamarin.Essentials.Preferences (the served package throws here): the values are kept in
// rwo-preferences.json, beside rwo.db in the app's data folder ($WORKORDER_DATA if set, else the user's
// local application data folder), grouped by sharedName, so they survive a restart.
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object Gate = new object();
        static JsonObject store;
        static string loadedFrom;

        static string FilePath => Path.Combine(Environment.GetEnvironmentVariable("WORKORDER_DATA") is { Length: > 0 } folder
            ? folder : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "rwo-preferences.json");

        /// <summary>Reads the file, as a newly started app does before its first call (and again when the data folder changes).</summary>
        internal static void Load()
        {
            lock (Gate)
            {
                loadedFrom = FilePath;
                store = File.Exists(loadedFrom) ? JsonNode.Parse(File.ReadAllText(loadedFrom)).AsObject() : new JsonObject();
            }
        }

        public static string Get(string key, string defaultValue, string sharedName = null) => Read(key, defaultValue, sharedName);
        public static bool Get(string key, bool defaultValue, string sharedName = null) => Read(key, defaultValue, sharedName);
        public static void Set(string key, string value, string sharedName = null) => Write(key, value is null ? null : JsonValue.Create(value), sharedName);
        public static void Set(string key, bool value, string sharedName = null) => Write(key, JsonValue.Create(value), sharedName);

        static T Read<T>(string key, T defaultValue, string sharedName)
        {
            lock (Gate)
            {
                if (loadedFrom != FilePath) Load();
                return store[sharedName ?? ""]?[key] is JsonNode value ? value.GetValue<T>() : defaultValue;
            }
        }

        /// <summary>A null value removes the key.</summary>
        static void Write(string key, JsonNode value, string sharedName)
        {
            lock (Gate)
            {
                if (loadedFrom != FilePath) Load();
                var group = store[sharedName ?? ""] as JsonObject ?? (JsonObject)(store[sharedName ?? ""] = new JsonObject());
                if (value is null) group.Remove(key); else group[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath + ".tmp", store.ToJsonString());
                File.Move(FilePath + ".tmp", FilePath, true);
            }
        }
    }
}
