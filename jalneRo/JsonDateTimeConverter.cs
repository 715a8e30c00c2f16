using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace jalneRo
{
    public class JsonDateTimeConverter : IsoDateTimeConverter
    {
        public List<string> DateTimeFormats { get; }

        public JsonDateTimeConverter() => DateTimeFormats = new List<string>();

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // A date the reader has already parsed is taken as it is.
            if (reader.TokenType == JsonToken.Date)
                return base.ReadJson(reader, objectType, existingValue, serializer);

            string text = reader.Value as string;

			// All-zero dates map to null rather than failing.
			if (text == "0000-00-00" || text == "0000-00-00 00:00:00")
				return null;
				
            // Formats are tried in list order and the first match wins. DateTimeFormat is swapped
            // so the base parser reads with the matched format, then restored.
            foreach (string dateFormat in DateTimeFormats)
            {
                if (DateTime.TryParseExact(text, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    string prevDateFormat = DateTimeFormat;
                    DateTimeFormat = dateFormat;

                    object returnValue = base.ReadJson(reader, objectType, existingValue, serializer);
                    DateTimeFormat = prevDateFormat;

                    return returnValue;
                }
            }

            // Reached only after no format matched. Other non-string token values leave text null
            // and also end here as null.
            if (text.IsEmpty())
                return null;
            throw new JsonException("Unable to parse \"" + text + "\" as a date.");
        }

		/// <summary>
		/// Writes use whatever DateTimeFormat is set, not the list of read formats.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
		{
			//by default, return object Date time to init format.
			//if object need extend other format, please entend custom serializer
            base.WriteJson(writer, value, serializer);
		}
    }
}
