/*
 * Signature reporting a list index, update flag and new order.
 */
namespace WorkOrder.Views.EditWorkOrder
{
    public delegate void WOCallback(int index, bool isUpdate, WorkOrder.Model.WorkOrder newWo);
}
