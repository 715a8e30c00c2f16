/*
 * Turns a list of post models into a name-to-string dictionary, and picks one value per running
 * platform from an ordered argument list. For the dictionary, an entry with UseJObject set is
 * serialized with Json.NET (or null when Obj is null); otherwise it stores Value.
 */
using WorkOrder.Model;
using Newtonsoft.Json;
using jalneRo;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace WorkOrder
{
    public static class WOExtensions
    {
        public static Dictionary<string, string> ToDictionary(this IList<PostModel> source)
        {
            if (source.IsEmpty()) return null;

            // LINQ ToDictionary throws when two models share a Name.
            return source.ToDictionary(key => key.Name, val =>
            {
                return val.UseJObject ? val.Obj != null ? JsonConvert.SerializeObject(val.Obj) : null : val.Value;
            });
        }

        public static T OnPlatform<T>(params T[] arr)
        {
            if (arr == null || !arr.Any()) return default;

            // The arguments are positional: iOS, Android, WPF, then Tizen. Any other platform gets
            // default.
            return Device.RuntimePlatform switch
            {
                Device.iOS => arr[0],
                Device.Android => arr[1],
                Device.WPF => arr[2],
                Device.Tizen => arr[3],
                _ => default
            };
        }
    }
}
