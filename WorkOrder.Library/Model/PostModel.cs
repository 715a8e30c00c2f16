/*
 * One named value for an outgoing post. The constructor picks one of three forms: a string, an
 * arbitrary object (UseJObject), or file bytes with an optional file name (IsFile). The
 * parameterless constructor leaves every value null and both flags false.
 */
namespace WorkOrder.Model
{
    public class PostModel
    {
        public string? Name { get; set; }
        public string? Value { get; set; }
        public byte[]? File { get; }
        public string? FileName { get; set; }

        public PostModel(string name, string value)
        {
            this.Name = name;
            this.Value = value;
            IsFile = false;
            UseJObject = false;
        }

        public bool UseJObject { get; }
        public PostModel(string name, object value)
        {
            UseJObject = true;
            this.Name = name;
            this.Obj = value;
            IsFile = false;
        }
        public object Obj { get; }

        public bool IsFile { get; }
        public PostModel(string name, byte[] value,
            string? fileName = default)
        {
            this.Name = name;
            this.File = value;
            this.FileName = fileName;
            IsFile = true;

        }

        public PostModel()
        {
            IsFile = false;
        }


        /// <summary>
        /// Builds a name/value fragment in JSON style. File parts show FileName instead of the
        /// bytes, and object parts show Obj's ToString text. For example, name a with value b gives
        /// "name":"a","value":"b".
        /// </summary>
        public override string ToString()
        {
            return !UseJObject ? $"\"name\":\"{Name}\",\"value\":\"{(IsFile ? FileName : Value)}\"" :
                $"\"name\":\"{Name}\",\"value\":\"{Obj}\"";

        }


    }
}
