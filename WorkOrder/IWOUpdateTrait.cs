/*
 * Contract shared by work-order editing screens. It exposes loading and updating state and one
 * changed-flag per section: equipment, occurrence, supply parts, notifications, inventory and
 * files. It also gives access to the current work order, the data service, a saved permit and a
 * callback. The callback takes a work order and a flag of the same shape as SetData's arguments.
 */
using ReactiveUI;
using System;
using WorkOrder.Model;
using WorkOrder.Services;

namespace WorkOrder
{
    public interface IWOUpdateTrait
    {
        bool IsLoading { get; set; }
        bool IsUpdated { get; set; }
        bool AllowAdminSpvUpdate { get; }
        bool EquipmentUpdated { get; set; }
        bool OccurrenceUpdated { get; set; }
        bool SupplyPartUpdated { get; set; }
        bool NotificationUpdated { get; set; }
        bool InventoryUpdated { get; set; }
        bool FileUpdated { get; set; }
        bool HasSupplyPart { get; set; }
        bool IsUpdating { get; set; }
        Model.WorkOrder CurrentWO { get; }
        IDataService DataService { get; }
        void ShowMessage(string message, string title = null);
        string FilePath { get; set; }
        System.Threading.Tasks.Task<bool> UpdateWOFile(string woID);
        PermitModel SavedFSPermit { get; }
        Action<Model.WorkOrder, bool> Callback { get; }
        void SetData(Model.WorkOrder wo, bool invokeMain);
    }
}
