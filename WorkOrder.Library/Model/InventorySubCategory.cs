/*
 * Named subcategory whose item list is created empty at construction.
 */
using jalneRo;

namespace WorkOrder.Model
{
	public class InventorySubCategory
	{
		public string? Name { get; set; }
		public string? ID { get; set; }
		public BindList<InventoryItem> Items { get; }
		public InventorySubCategory()
		{
			Items = new BindList<InventoryItem>();
		}
	}	
}
