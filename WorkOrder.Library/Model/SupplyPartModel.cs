/*
 * Serialized supply part with ids, serial, name, size text, cost, expense code, quantity and
 * notes.
 */
using System.Runtime.Serialization;
using jalneRo;

namespace WorkOrder.Model
{
    [DataContract]
    public class SupplyPartModel
    {
        [DataMember(Name = "id")]
        public int ID { get; set; }
        [DataMember(Name = "esp_subitem_id")]
        public int SubID { get; set; }
        [DataMember(Name = "esp_subitem_serial")]
        public string? Serial { get; set; }
        [DataMember(Name = "esp_name")]
        public string? Name { get; set; }
        [DataMember(Name = "esp_size")]
        public string? EspSize { get; set; }
        /// <summary>
        /// Parses EspSize as an integer and returns -1 when parsing fails. For example, "12" gives
        /// 12, while "12.5", "abc" or an absent size give -1, so a failed parse looks the same as a
        /// real -1.
        /// </summary>
        public int Size
        {
            get
            {
                if (!int.TryParse(EspSize.Coalesce(""), out int s))
                    return -1;
                else
                    return s;
            }
        }
        [DataMember(Name = "esp_cost")]
        public double Cost { get; set; }
        [DataMember(Name = "esp_expense_code")]
        public string? ExpenseCode { get; set; }
        [DataMember(Name = "esp_qty")]
        public int QTY { get; set; }
        [DataMember(Name = "esp_notes")]
        public string? Notes { get; set; }
    }
}
