/*
 * Data contracts for the lookup lists a work order is built from: buildings with their locations,
 * request categories and priorities. Each DataMember name maps a JSON key to a property, so
 * renaming a property keeps its key. Locations has no DataMember, so serialization leaves it
 * alone; it starts as an empty list and is filled separately.
 */
using System.Runtime.Serialization;
using jalneRo;

namespace WorkOrder.Model
{
    /// <summary>
    /// The reply's "locations" (an object keyed by id) is read by hand into Locations.
    /// </summary>
    [DataContract]
    public class BuildingModel
    {
        [DataMember(Name = "id")]
        public string ID { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        public BindList<LocationModel> Locations { get; set; } = new BindList<LocationModel>();
    }

    [DataContract]
    public class LocationModel
    {
        [DataMember(Name = "id")]
        public string ID { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    [DataContract]
    public class CategoryRequesterModel
    {
        [DataMember(Name = "id")]
        public string ID { get; set; }
        [DataMember(Name = "rc_name")]
        public string RC_Name { get; set; }
    }

    [DataContract]
    public class PriorityModel
    {
        [DataMember(Name = "id")]
        public string ID { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "order_id")]
        public int OrderId { get; set; }
    }
}
