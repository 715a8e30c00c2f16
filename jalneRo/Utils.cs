/*
 * Date helpers: a fixed list of accepted date-time formats, a parser that tries them in order
 * under en-US culture, and a factory for a JSON date converter configured with that list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using ModernHttpClient;
using Newtonsoft.Json;
using Refit;
using Xamarin.Forms;
using System.Globalization;

namespace jalneRo
{
    public static class Utils
    {
        /// <summary>
        /// Each of these properties builds a new instance on every access, so changing a returned
        /// list does not affect later callers.
        /// </summary>
        public static CultureInfo CultureName => new CultureInfo("en-US");
        public static BindList<String> AllowedDateTimeFormat => new BindList<String>() { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy", "HH:mm:ss" };

        public static DateTime? ParseDateTime(String strDateTime) {
            DateTime? dtm = null;
            // Formats are tried in list order and the first that parses wins. Mismatches and null
            // input throw inside ParseExact, are caught, and the method returns null when nothing
            // matches. For example, "12:30:00" parses only with HH:mm:ss.
            foreach (String s in Utils.AllowedDateTimeFormat) {
                try {
                    dtm = DateTime.ParseExact(strDateTime, s, Utils.CultureName);
                    if (dtm.HasValue) break; else continue ;
                }
                catch { dtm = null; }
            }
            return dtm;
        }

        public static JsonDateTimeConverter Converter {
            get {
                // Writes with the first format, in the invariant culture the formats are matched
                // with.
                JsonDateTimeConverter converter = new JsonDateTimeConverter() { DateTimeFormat = Utils.AllowedDateTimeFormat[0], Culture = CultureInfo.InvariantCulture };
                // Adds every allowed format, in the same order, to the converter's
                // DateTimeFormats.
                converter.DateTimeFormats.AddRange(Utils.AllowedDateTimeFormat);
                return converter;
            }
        }
    }
}
