/*
 * Builds a separate copy of a work order so it can be changed without touching the original
 * object. Plain properties are assigned as they stand, and the two note values are set through
 * methods. Each child collection is cleared and refilled. Materials, workers with their work
 * dates, inventory and supply parts are rebuilt item by item. Approval routes, irregular dates and
 * notification ids are re-added as the same items. A null work order gives null.
 */
using System.Linq;
using WorkOrder.Model;

namespace WorkOrder
{
    public static class WOExtension
    {
        public static Model.WorkOrder CloneWO(this Model.WorkOrder wo)
        {
            if (wo == null) return null;

            // Requester, Building, Location, Equipment, WOFile and the other initializer values
            // are assigned as they stand, with no deep copy.
            var WO = new Model.WorkOrder
            {
                ID = wo.ID,
                OrderCode = wo.OrderCode,
                CreatedDate = wo.CreatedDate,
                WorkOrderDate = wo.WorkOrderDate,
                Description = wo.Description,
                PostNotes = wo.PostNotes,
                Requester = wo.Requester,
                IsEdited = wo.IsEdited,
                Priority = wo.Priority,
                CategoryRequester = wo.CategoryRequester,
                Building = wo.Building,
                Location = wo.Location,
                Completion = wo.Completion,
                WOFile = wo.WOFile,
                TmpFilePath = wo.TmpFilePath,
                Status = wo.Status,
                JSON = wo.JSON,
                ScheduleMaintenance = wo.ScheduleMaintenance,
                ItemType = wo.ItemType,
                RepeatAfter = wo.RepeatAfter,
                RepeatEndOn = wo.RepeatEndOn,
                RepeatEndType = wo.RepeatEndType,
                RepeatEvery = wo.RepeatEvery,
                RepeatMonthlyOn = wo.RepeatMonthlyOn,
                RepeatStartOn = wo.RepeatStartOn,
                RepeatType = wo.RepeatType,
                RepeatWeeklyOn = wo.RepeatWeeklyOn,
                AssignedNotifDays = wo.AssignedNotifDays,
                Equipment = wo.Equipment,
                InventoryNotifDayBefore = wo.InventoryNotifDayBefore,
                IsEnableNotification = wo.IsEnableNotification,
                NotificationOther = wo.NotificationOther,
                SupplyPartUpdated = wo.SupplyPartUpdated,
                FSPermit = wo.FSPermit,
                IsBuildingHasInventory = wo.IsBuildingHasInventory,
            };
            WO.SetOldNotes(wo.OldNotes);
            WO.SetHtmlNotes(wo.HtmlNotes);
            // Each collection is cleared before it is filled, so the copy holds only the source's
            // items, whatever the new WorkOrder started with.
            WO.ApprovalRoutes.Clear();
            // Select(item => item) passes the same route objects. A route changed through the copy
            // is also changed in the original.
            WO.ApprovalRoutes.AddRange(wo.ApprovalRoutes.Select(item => item), false);

            WO.Materials.Clear();
            // Only Cost, Expense and MaterialName carry over. Any other MaterialModel property
            // keeps its default in the copy.
            WO.Materials.AddRange(wo.Materials.Select(item => item.CopyMaterial()), false);
            WO.Workers.Clear();
            // Workers are copied one level deeper: each work date inside a worker is also a new
            // object.
            WO.Workers.AddRange(wo.Workers.Select(item => item.CopyWorkerDetail()), false);
            WO.Inventory.Clear();
            WO.Inventory.AddRange(wo.Inventory.Select(item => item.CopyInventory()), false);
            WO.IrregularDates.Clear();
            // ToArray takes the current items into an array before they are added to the copy.
            WO.IrregularDates.AddRange(wo.IrregularDates.ToArray(), false);
            WO.NotificationIds.Clear();
            // Notification ids are re-added as the same values; only the list itself is new.
            WO.NotificationIds.AddRange(wo.NotificationIds.ToArray(), false);
            WO.SupplyAndParts.Clear();
            WO.SupplyAndParts.AddRange(wo.SupplyAndParts.Select(item => item.CopySupplyPart()), false);

            return WO;
        }

        /// <summary>
        /// Returns a new material holding just the three fields below.
        /// </summary>
        private static MaterialModel CopyMaterial(this MaterialModel material)
        {
            return new MaterialModel
            {
                Cost = material.Cost,
                Expense = material.Expense,
                MaterialName = material.MaterialName,
            };
        }

        /// <summary>
        /// Worker and WorkType are assigned as they stand. WorkingDetail gets a fresh copy of each
        /// date, so editing hours in the copy leaves the source's dates unchanged.
        /// </summary>
        private static WorkerDetailModel CopyWorkerDetail(this WorkerDetailModel detail)
        {
            var workerDetail = new WorkerDetailModel
            {
                PostNotes = detail.PostNotes,
                Worker = detail.Worker,
                WorkType = detail.WorkType,
            };
            workerDetail.WorkingDetail.AddRange(detail.WorkingDetail.Select(item => item.CopyWorkerDate()), false);
            return workerDetail;
        }

        /// <summary>
        /// Both the text fields (HoursText, MinutesText) and the numeric Hours and Minutes are
        /// carried over, together with the flags CanDelete and Editable.
        /// </summary>
        private static WorkDateModel CopyWorkerDate(this WorkDateModel dateModel)
        {
            return new WorkDateModel
            {
                CanDelete = dateModel.CanDelete,
                Date = dateModel.Date,
                Editable = dateModel.Editable,
                HoursText = dateModel.HoursText,
                ID = dateModel.ID,
                MinutesText = dateModel.MinutesText,
                Expense = dateModel.Expense,
                Hours = dateModel.Hours,
                Minutes = dateModel.Minutes,
            };
        }

        /// <summary>
        /// Copies identity, location and cost fields, including TotalCost as a stored value;
        /// nothing here recomputes it from QTY and Cost.
        /// </summary>
        private static InventoryModel CopyInventory(this InventoryModel inventory)
        {
            return new InventoryModel
            {
                Category = inventory.Category,
                SubCategory = inventory.SubCategory,
                Item = inventory.Item,
                IsNew = inventory.IsNew,
                Expense = inventory.Expense,
                Cost = inventory.Cost,
                QTY = inventory.QTY,
                BuildingID = inventory.BuildingID,
                LocationID = inventory.LocationID,
                TotalCost = inventory.TotalCost,
                WoID = inventory.WoID,
            };
        }

        /// <summary>
        /// Public, unlike the other copy helpers, so a single supply part can be copied outside a
        /// whole-order clone.
        /// </summary>
        public static SupplyPartModel CopySupplyPart(this SupplyPartModel supplyPart)
        {
            return new SupplyPartModel
            {
                Cost = supplyPart.Cost,
                EspSize = supplyPart.EspSize,
                ExpenseCode = supplyPart.ExpenseCode,
                ID = supplyPart.ID,
                Name = supplyPart.Name,
                Notes = supplyPart.Notes,
                QTY = supplyPart.QTY,
                Serial = supplyPart.Serial,
                SubID = supplyPart.SubID,
            };
        }
    }
}
