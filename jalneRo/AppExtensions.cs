/*
 * Static helpers used across the app: printing diagnostics only while a debugger is attached,
 * lenient string and JSON-token parsing that returns defaults instead of throwing, emptiness and
 * coalescing checks, conversion to observable lists, JSON and email validation, and colour-to-hex
 * formatting. Most string helpers treat null, empty and whitespace-only text alike through
 * IsEmpty. The parsers build on one another: the JToken overloads turn the token into text and
 * reuse the string parsers. The sealed Extensions class picks a value or an action per platform.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Xamarin.Forms;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace jalneRo
{
	public static class AppExtensions
	{
        /// <summary>
        /// Writes the message and stack trace only when a debugger is attached; a null or
        /// whitespace tag prints under "Error".
        /// </summary>
        public static void PrintStackTrace(this Exception source, string tag = null)
        {
            if (!Debugger.IsAttached)
                return;
            $"{source.Message}\n{source.StackTrace}".DebugPrint(tag.Coalesce("Error"));
        }

        /// <summary>
        /// Output is framed by start and end banners labelled with the category, or the type name
        /// when none is given, and nothing runs without an attached debugger.
        /// </summary>
        public static void DebugPrint<T>(this T source, string category = null)
        {
            if (!Debugger.IsAttached)
                return;
            try
            {
                Debug.WriteLine($"\n-------*START DEBUG PRINT: {category ?? $"TYPE [{typeof(T)}]"}*-------");
                string text;
                // Numeric types print via ToString and strings print as they are. A default value
                // of any other type prints as null, because the cast to string fails. Everything
                // else is serialized to JSON, and any exception goes to PrintStackTrace instead of
                // being thrown.
                if (typeof(T).IsNumericType())
                    text = source?.ToString();
                else if (EqualityComparer<T>.Default.Equals(source, default(T)) || source is string)
                    text = source as string;
                else
                    text = JsonConvert.SerializeObject(source);
                Debug.WriteLine(text);
                Debug.WriteLine($"-------*END DEBUG PRINT: {category ?? $"TYPE [{typeof(T)}]"}*-------\n");
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }
        }

        public static bool IsNotEmpty(this string source) => !source.IsEmpty();
        /// <summary>
        /// Whitespace-only text counts as empty, so "  " is empty and IsNotEmpty returns false for
        /// it.
        /// </summary>
        public static bool IsEmpty(this string source) => string.IsNullOrEmpty(source) || string.IsNullOrWhiteSpace(source);
        /// <summary>
        /// Null counts as empty; non-null sources are counted by enumerating them with Count().
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source) => source == null || source.Count() <= 0;
        /// <summary>
        /// Returns defaultValue, which is null unless given, for a null or empty source, so callers
        /// may get null rather than an empty list.
        /// </summary>
        public static BindList<T> ToBindList<T>(this IEnumerable<T> source, BindList<T> defaultValue = null)
        {
            if (!source.IsEmpty())
                return new BindList<T>(source);
            return defaultValue;
        }

        public static ObservableCollection<T> ToObservable<T>(this IEnumerable<T> source)
        {
            if (!source.IsEmpty())
                return new ObservableCollection<T>(source);
            return null;
        }
        /// <summary>
        /// Returns null rather than source when source is null or data is empty. With
        /// invokeMainThread each Add is queued on the UI thread, so the returned collection may not
        /// hold the items yet.
        /// </summary>
        public static ObservableCollection<T> AddRange<T>(this ObservableCollection<T> source, IEnumerable<T> data, bool invokeMainThread = false)
        {
            if (source != null && !data.IsEmpty())
            {
                foreach (var item in data)
                {
                    if (invokeMainThread)
                        Device.BeginInvokeOnMainThread(() => source.Add(item));
                    else
                        source.Add(item);
                }
                return source;
            }

            return null;
        }
        /// <summary>
        /// Throws if defaultValue is itself the type's default, such as 0 for an int. Otherwise a
        /// default source is replaced: 0.Coalesce(5) gives 5 and 3.Coalesce(5) gives 3.
        /// </summary>
        public static T Coalesce<T>(this T source, T defaultValue)
        {
            if (EqualityComparer<T>.Default.Equals(defaultValue, default(T)))
                throw new ArgumentNullException(nameof(defaultValue));
            if (EqualityComparer<T>.Default.Equals(source, default(T)))
                return defaultValue;
            return source;
        }
        /// <summary>
        /// Empty includes null and whitespace, so null and "  " compare equal; in all other cases
        /// an ordinal string comparison decides.
        /// </summary>
        public static bool EqualTo(this string source, string compareTo)
        {
            if (source.IsEmpty() && compareTo.IsEmpty())
                return true;
            if (source.IsEmpty() && compareTo.IsNotEmpty())
                return false;
            return source == compareTo;
        }
        /// <summary>
        /// String callers bind to this overload rather than the generic one. An empty or whitespace
        /// source yields defaultValue, and a null defaultValue throws.
        /// </summary>
        public static string Coalesce(this string source, string defaultValue = "")
        {
            if (defaultValue == null)
                throw new ArgumentNullException(nameof(defaultValue));
            if (!source.IsEmpty())
                return source;
            return defaultValue;
        }
        /// <summary>
        /// The separator is added only once the result is non-empty, so leading empty items drop
        /// out: ["", "a", "b"] joined by "," gives "a,b". A whitespace-only first item is likewise
        /// replaced by the next one.
        /// </summary>
        public static string Joined(this IEnumerable<string> source, string seperateBy)
        {
            if (source == null)
                return null;
            if (source.ToList().Count <= 0)
                return "";

            string joined = "";
            foreach (var item in source)
                joined += joined.IsEmpty() ? item : seperateBy + item;
            return joined;
        }

        /// <summary>
        /// Any text containing "null", even inside a word, yields defValue. So does anything
        /// int.TryParse rejects, such as "12.5" or a value that overflows.
        /// </summary>
        public static int ParseInt(this string source, int defValue = 0)
        {
            if (source == null)//already handle empty check
                return defValue;
			if (source.IsEmpty() || source.Contains("null"))
				return defValue;
			if (!int.TryParse(source, out int result))
				return defValue;
			return result;
		}

        /// <summary>
        /// Follows the same rules as ParseInt with a fixed fallback of 0.0; TryParse uses the
        /// current culture's number format.
        /// </summary>
        public static double ParseDouble(this string source)
        {
            if (source == null)//already handle empty check
                return 0.0d;
            if (source.IsEmpty() || source.Contains("null"))
                return 0.0d;
            if (!double.TryParse(source, out double result))
                return 0.0d;
            return result;
        }

        /// <summary>
        /// Null, blank or "null"-containing text becomes defValue, or "" when defValue is null; any
        /// other text is returned unchanged.
        /// </summary>
        public static string ParseString(string source, string defValue = null)
        {
            if (source == null)
                return defValue ?? "";
            if (source.IsEmpty() || source.Contains("null"))
                return defValue ?? "";
            else
				return source;
		}

        /// <summary>
        /// A parsed 0 cannot be told apart from a failure, so token "0" with defaultValue 5 returns
        /// 5; a null token also gives defaultValue.
        /// </summary>
        public static int ParseInt(this JToken source, int defaultValue = 0)
        {
            int res = source?.ToString().ParseInt() ?? 0;
            if (res != 0)
                return res;
            return defaultValue;
        }

        public static double ParseDouble(this JToken source) => source?.ToString().ParseDouble() ?? 0.0d;

        public static string ParseString(this JToken source, string defValue = null) => ParseString(source?.ToString(), defValue);

        /// <summary>
        /// A missing or blank token becomes "false", which the string overload then maps to
        /// defValue.
        /// </summary>
        public static bool ParseBoolean(this JToken source, bool defValue = false) => ParseString(source?.ToString(), "false").ParseBoolean(defValue);

		/// <summary>
		/// Empty input is false whatever defValue is. "1", "y", "yes" and "true", in any letter
		/// case, are true. Anything else, "false" included, returns defValue, so "no" with defValue
		/// true gives true.
		/// </summary>
		public static bool ParseBoolean(this string source, bool defValue = false)
		{
			if (source.IsEmpty())
				return false;
			switch (source.ToLower())
			{
				case "1":
				case "y":
				case "yes":
				case "true":
                    return true;
				default:
					return defValue;
			}
		}

		/// <summary>
		/// Matching ignores case; Enum.Parse throws for text it cannot parse instead of returning a
		/// default.
		/// </summary>
		public static T ParseEnum<T>(this string source) => (T)Enum.Parse(typeof(T), source, true);
		/// <summary>
		/// Prefix, Suffix and Afix return "" for an empty or whitespace source, so a bare affix is
		/// never produced.
		/// </summary>
		public static string Prefix(this string source, string with)
        {
            if (source.IsEmpty())
                return "";
            return with + source;
        }

        public static string Suffix(this string source, string with)
        {
            if (source.IsEmpty())
                return "";
            return source + with;
        }

        public static string Afix(this string source, string with)
        {
            if (source.IsEmpty())
                return "";
            return with + source + with;
        }

        public static bool IsValidEmail(this string email)
        {
            if (email.IsEmpty())
                return false;
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only an object or array root counts; scalars such as "123" parse but return false.
        /// </summary>
        public static bool IsValidJSON(this string source)
        {
            if (source.IsEmpty())
                return false;

            try
            {
                var o = JsonConvert.DeserializeObject<Object>(source);
                return o is JArray || o is JObject;
            }
            catch //catch json error
            {
                return false;
            }
        }
        /// <summary>
        /// The text is parsed twice, once to validate it and once to check the root kind.
        /// </summary>
        public static bool IsJsonArray(this string source)
        {
            if (!source.IsValidJSON())
                return false;
            return JsonConvert.DeserializeObject(source) is JArray;
        }

        public static bool IsJsonObject(this string source)
        {
            if (!source.IsValidJSON())
                return false;
            return JsonConvert.DeserializeObject(source) is JObject;
        }
        /// <summary>
        /// Return if type is Numeric, include double,float,int,..
        /// </summary>
        public static bool IsNumericType(this Type o)
        {
            // Nullable numeric types report TypeCode.Object and so return false; char and bool are
            // not counted as numeric.
            switch (Type.GetTypeCode(o))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;
                default:
                    return false;
            }


        }

        /// <summary>
        /// Gets the hexadecimal string representation from a color.
        /// </summary>
        /// <returns>The hexadecimal string.</returns>
        public static string GetHexString(this Color color)
        {
            // Each component in the 0–1 range is scaled and truncated; 0.5 gives 127, written as
            // "7F".
            int red = (int)(color.R * 255);
            int green = (int)(color.G * 255);
            int blue = (int)(color.B * 255);
            int alpha = (int)(color.A * 255);

            // Alpha comes first, so opaque red is "#FFFF0000".
            return $"#{alpha:X2}{red:X2}{green:X2}{blue:X2}";
        }

    }
    public sealed class Extensions
    {
        /// <summary>
        /// Device.OnPlatform's third argument covers other platforms, so elsewhere this returns
        /// default(T) and the Action overload does nothing.
        /// </summary>
        public static T OnPlatform<T>(T iOS, T Android)
        {
            return Xamarin.Forms.Device.OnPlatform<T>(iOS, Android, default(T));
        }

        public static void OnPlatform(Action iOS, Action Android)
        {
            Xamarin.Forms.Device.OnPlatform<Action>(iOS, Android, null)?.Invoke();
        }
    }
}
