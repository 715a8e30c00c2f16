/*
 * Two serialized records: a saved query with an id and name, and a client site with a URL, name
 * and numeric test-site flag.
 */
using System.Runtime.Serialization;

namespace WorkOrder.Model
{
    [DataContract]
    public class QueryModel
    {
        [DataMember(Name = "id")]
        public int ID { get; set; }
        [DataMember(Name = "prof_name")]
        public string? QueryName { get; set; }
    }

    [DataContract]
    public class ServerModel
    {
        [DataMember(Name = "client_site_url")]
        public string ClientSiteURL { get; set; } = default!;
        [DataMember(Name = "client_site_name")]
        public string? ClientSiteName { get; set; } = default!;
        [DataMember(Name = "is_test_site")]
        public int IsTestSite { get; set; } = default!;
        /// <summary>
        /// Has no DataMember, so data-contract serialization leaves it out and never fills it from
        /// serialized data.
        /// </summary>
        public bool IsEmpty { get; set; }

    }
}
