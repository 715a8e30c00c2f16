/*
 * Serialized inventory item with an id, code, name and item detail id, all held as optional
 * strings.
 */
using System.Runtime.Serialization;

namespace WorkOrder.Model
{
	[DataContract]
	public class InventoryItem
	{
		[DataMember(Name = "id")]
		public string? ID { get; set; }
		[DataMember(Name = "code")]
		public string? Code { get; set; }
		[DataMember(Name = "name")]
		public string? Name { get; set; }
		[DataMember(Name = "item_setitemdetail_id")]
		public string? ItemDetailID { get; set; }
	}
}
