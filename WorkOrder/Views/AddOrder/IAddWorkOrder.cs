/*
 * Contract for a view that raises an event when adding.
 */
using System;

namespace WorkOrder.Views.AddOrder
{
    public interface IAddWorkOrder
    {
        event Action OnAddWorkOrder;
    }
}
