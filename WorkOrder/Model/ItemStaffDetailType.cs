/*
 * Choices offered for a staff detail row of an item.
 */
namespace WorkOrder.Model
{
    public enum ItemStaffDetailType
    {
        Choose,
        Cost,
        Notes,
        Staff,
        Remove
    }
}
