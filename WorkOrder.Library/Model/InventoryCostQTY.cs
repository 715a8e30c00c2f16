/*
 * Data-contract model for an inventory item's category, subcategory, last paid price and quantity
 * on hand, plus the parameters for requesting it. Price and quantity arrive as text in private
 * serialized members. They are exposed through read-only parsed properties that return 0 when the
 * text does not parse.
 */
using System.Runtime.Serialization;

namespace WorkOrder.Model {
    [DataContract]
    public class InventoryCostQTY {
        [DataMember(Name = "inventory_category_id")]
        public string CategoryID { get; set; }

        [DataMember(Name = "inventory_category_name")]
        public string CategoryName { get; set; }

        [DataMember(Name = "inventory_subcategory_id")]
        public string SubCategoryID { get; set; }

        [DataMember(Name = "inventory_subcategory_name")]
        public string SubCategoryName { get; set; }

        [DataMember(Name = "inventory_item_id")]
        public string ItemID { get; set; }

        [DataMember(Name = "inventory_item_name")]
        public string ItemName { get; set; }

        [DataMember(Name = "inventory_item_last_paid_price")]
        string ItemPaidPrice { get; set; }
        /// <summary>
        /// Parses with the current culture's number rules. Null, empty or non-numeric text such as
        /// "abc" yields 0 instead of throwing.
        /// </summary>
        public double ItemPrice {
            get {
                if (!double.TryParse(ItemPaidPrice, out var d)) {
                    return 0;
                }
                return d;
            }
        }

        [DataMember(Name = "inventory_item_quantity_on_hand")]
        string ItemQTY { get; set; }
        /// <summary>
        /// Has no DataMember attribute, so contract-based serialization of this class leaves it
        /// out.
        /// </summary>
        public string AddItemID { get; set; }
        /// <summary>
        /// Text such as "2.5" fails integer parsing and gives 0, as do null and empty text.
        /// </summary>
        public int QTY {
            get {
                if (!int.TryParse(ItemQTY, out var d)) {
                    return 0;
                }
                return d;
            }
        }
    }

    /// <summary>
    /// Input for IDataService.InventoryCostandQTY: building, location, category, subcategory and
    /// item IDs for the lookup, plus the IsAddItem flag.
    /// </summary>
    public class InventoryParameter {
        public string BuildingID { get; set; }
        public string LocationID { get; set; }
        public string CategoryID { get; set; }
        public string SubCategoryID { get; set; }
        public string ItemID { get; set; }
        public bool IsAddItem { get; set; }
    }
}
