/*
 * Gathers one inventory entry for a work order: target ids, the chosen category, subcategory and
 * item, an expense, cost figures and a new-entry flag. Name is null when there is no Item.
 * TotalCost is stored as given and is not computed here.
 */
namespace WorkOrder.Model
{
    public class InventoryModel
    {
        public string? WoID { get; set; }
        public string? BuildingID { get; set; }
        public string? LocationID { get; set; }
        public InventoryCategory? Category { get; set; }
        public string? Name => Item?.Name;
        public InventorySubCategory? SubCategory { get; set; }
        public InventoryItem? Item { get; set; }
        public ExpenseModel? Expense { get; set; }
        public double Cost { get; set; }
        public double QTY { get; set; }
        public double TotalCost { get; set; }
        public bool IsNew { get; set; }
    }
}
