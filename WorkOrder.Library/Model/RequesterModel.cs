/*
 * Serialized requester with an id, first and last names, and a combined display name.
 */
using System.Runtime.Serialization;
using jalneRo;

namespace WorkOrder.Model
{
    [DataContract]
    public class RequesterModel
    {
        [DataMember(Name = "id")]
        public string? ID { get; set; }
        [DataMember(Name = "first_name")]
        public string? FirstName { get; set; }
        [DataMember(Name = "last_name")]
        public string? LastName { get; set; }

        /// <summary>
        /// Returns an empty string when IsEmpty holds for both names. Otherwise it returns
        /// FirstName, or an empty string, followed by LastName passed through Prefix with a space.
        /// </summary>
        public string? FullName
        {
            get
            {
                if (FirstName.IsEmpty() && LastName.IsEmpty())
                    return "";
                return $"{FirstName.Coalesce("")}{LastName.Prefix(" ")}";
            }
        }


    }

}
