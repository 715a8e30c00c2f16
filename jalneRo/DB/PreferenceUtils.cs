using Newtonsoft.Json;
using Xamarin.Essentials;

namespace jalneRo.DB
{
    /// <summary>
    /// Typed values in a named preference store: strings as they are, anything else as JSON text.
    /// </summary>
    public static class PreferenceUtils
    {
        public static T GetPreferences<T>(string key, T defaultValue, string sharedName)
        {
            var text = Preferences.Get(key, null, sharedName);
            if (text == null)
                return defaultValue;
            return typeof(T) == typeof(string) ? (T)(object)text : JsonConvert.DeserializeObject<T>(text);
        }

        public static void SetPreferences<T>(string key, T value, string sharedName) =>
            Preferences.Set(key, value is string text ? text : JsonConvert.SerializeObject(value), sharedName);
    }
}
