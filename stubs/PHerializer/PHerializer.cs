// Stands in for the PHP-unserialize helper (class PHerializer) that WOUtils.cs uses to read
// workorder_admin_ids; that library is not served. Decodes PHP serialize() text: N, b, i, d, s
// and arrays (nested too).
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace jalneRo.Helpers
{
    public class PHerializer
    {
        byte[] text;
        int pos;

        /// <summary>
        /// An array whose keys are 0..n-1 in order becomes an ArrayList, any other array a
        /// Hashtable; scalars become string, int/long, double, bool or null.
        /// </summary>
        public object Deserialize(string str)
        {
            text = Encoding.UTF8.GetBytes(str);
            pos = 0;
            return Read();
        }

        object Read()
        {
            var type = (char)text[pos];
            pos += 2; // type letter and ':' (or ';' after N)
            switch (type)
            {
                case 'N':
                    return null;
                case 'b':
                    return Until(';') == "1";
                case 'i':
                    var number = long.Parse(Until(';'), CultureInfo.InvariantCulture);
                    return number is >= int.MinValue and <= int.MaxValue ? (object)(int)number : number;
                case 'd':
                    return double.Parse(Until(';'), CultureInfo.InvariantCulture);
                case 's':
                    // The length counts bytes, and the value is quoted: s:3:"abc";
                    var length = int.Parse(Until(':'), CultureInfo.InvariantCulture);
                    var value = Encoding.UTF8.GetString(text, pos + 1, length);
                    pos += length + 3;
                    return value;
                case 'a':
                    var count = int.Parse(Until(':'), CultureInfo.InvariantCulture);
                    pos++; // '{'
                    var table = new Hashtable();
                    var list = new ArrayList();
                    var sequential = true;
                    for (var i = 0; i < count; i++)
                    {
                        var key = Read();
                        var item = Read();
                        sequential &= key is int index && index == i;
                        table[key] = item;
                        list.Add(item);
                    }
                    pos++; // '}'
                    return sequential ? list : table;
                default:
                    throw new FormatException($"Unknown PHP serialized type '{type}' at {pos - 2}.");
            }
        }

        string Until(char end)
        {
            var start = pos;
            pos = Array.IndexOf(text, (byte)end, start);
            if (pos < 0)
                throw new FormatException($"Missing '{end}' after {start}.");
            return Encoding.ASCII.GetString(text, start, pos++ - start);
        }
    }
}
