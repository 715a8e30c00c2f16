/*
 * Signature used to report an edited or deleted work order.
 */
using WorkOrder.Model;

namespace WorkOrder.ViewModel
{
    public delegate void EditWODelegate(WorkOrder.Model.WorkOrder workOrder, bool isDelete);
}
