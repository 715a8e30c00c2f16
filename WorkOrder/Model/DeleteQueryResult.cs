/*
 * Holds a delete request's reply as a data contract, mapping the serialized names message, status
 * and status_flag onto properties.
 */
using System.Runtime.Serialization;

namespace WorkOrder.Model
{
    [DataContract]
    public class DeleteQueryResult
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "status_flag")]
        public bool Flag { get; set; }
    }
}
