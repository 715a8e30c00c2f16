/*
 * Holds one serialized blackout record with its day, name and time range, plus three string flags
 * that are read as booleans.
 */
using System;
using System.Runtime.Serialization;
namespace WorkOrder.Model
{
    [DataContract]
    public class BlackoutDate
    {
        [DataMember(Name = "id")]
        public string? ID { get; set; }
        [DataMember(Name = "date")]
        public DateTime Date { get; set; }
        [DataMember(Name = "name")]
        public string? EventName { get; set; }
        [DataMember(Name = "start_time")]
        public DateTime StartTime { get; set; }
        [DataMember(Name = "end_time")]
        public DateTime EndTime { get; set; }
        [DataMember(Name = "allow_bookings")]
        string? AllowBookings { get; set; }
        /// <summary>
        /// The private AllowBookings string is still serialized through its DataMember attribute.
        /// IsAllowBookings is true only for the exact text "1", so "0", "true" or null all read as
        /// false. IsAllDay and IsEveryYear follow the same rule.
        /// </summary>
        public bool IsAllowBookings => AllowBookings == "1";
        [DataMember(Name = "all_day")]
        string? AllDay { get; set; }
        public bool IsAllDay => AllDay == "1";
        [DataMember(Name = "every_year")]
        string? EveryYear { get; set; }
        public bool IsEveryYear => EveryYear == "1";
    }
}
