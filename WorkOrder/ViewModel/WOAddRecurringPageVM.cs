/*
 * Recurring-order step between creation and notes. It edits the PostWorkOrder given to SetData in
 * place, so every change here is seen by the steps that hold the same object. LoadCommand rebuilds
 * the shown inventory list and recipient count from the draft, and both the notification and
 * inventory callbacks run it again after writing. SetData must run before any command.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using WorkOrder.Model;
using WorkOrder.Views.AddOrder;
using WorkOrder.Views.EditWorkOrder;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    /// <summary>
    /// Create step for a recurring work order: who is notified, and the inventory it uses. Next
    /// goes on to the notes step.
    /// </summary>
    public class WOAddRecurringPageVM : WOViewModel
    {
        private PostWorkOrder WorkOrder { get; set; }
        private Action<Model.WorkOrder> OnAddWO { get; set; }
        private Action<PostWorkOrder> OnUpdateWO { get; set; }

        public BindList<InventoryModel> Inventories { get; }

        [Reactive] public string NotificationRecipients { get; set; }

        public WOAddRecurringPageVM()
        {
            Inventories = new BindList<InventoryModel>();
            BindingBase.EnableCollectionSynchronization(Inventories, new object(), CollectionSync);
        }

        public void SetData(PostWorkOrder wo, Action<Model.WorkOrder> onAddWO, Action<PostWorkOrder> onUpdateWO)
        {
            Title = "Recurring Work Order";
            WorkOrder = wo;
            OnAddWO = onAddWO;
            OnUpdateWO = onUpdateWO;
        }

        public ICommand LoadCommand => new Command(() =>
        {
            Inventories.Clear();
            Inventories.AddRange(WorkOrder.Inventory);
            // Each ID and each comma-separated other address counts as one recipient.
            var count = WorkOrder.NotificationIds.Count + (WorkOrder.NotificationOther.IsNotEmpty() ? WorkOrder.NotificationOther.Split(',').Length : 0);
            // For example, two IDs plus other text "a,b" give "4 recipient(s)".
            NotificationRecipients = $"{count} recipient(s)";
        });

        public ICommand NotificationCommnad => new Command(async () =>
        {
            var page = new WONotificationPage(WorkOrder);
            page.SetCallback(notif =>
            {
                // A null result leaves the draft unchanged.
                if (notif == null)
                    return;
                WorkOrder.IsEnableNotification = notif.NotifyMe;
                WorkOrder.InventoryNotifDayBefore = notif.BeforeNextOccurrence;
                WorkOrder.AssignedNotifDays = notif.AssignedNotifDays;
                WorkOrder.NotificationOther = notif.OtherRecipient;
                // IDs are replaced, not merged, so the draft holds exactly the set just picked.
                WorkOrder.NotificationIds.Clear();
                WorkOrder.NotificationIds.AddRange(notif.SendToIDs, false);
                LoadCommand.Execute(null);
            });
            await PageService.PushAsync(page);
        });

        /// <summary>
        /// With an item, edits it; with null (the add icon), adds a new one. Inventory is kept per
        /// building and location, so both must be chosen first.
        /// </summary>
        public ICommand InventoryCommand => new Command<InventoryModel>(async inv =>
        {
            if (WorkOrder.Building == null || WorkOrder.Location == null)
            {
                ShowMessage($"Please fill {(WorkOrder.Building == null ? "building" : "location")}");
                return;
            }

            // The position is taken before the page opens, so the callback can put the edited item
            // back in the same slot; -1 marks a new item, which is appended.
            var index = inv == null ? -1 : WorkOrder.Inventory.IndexOf(inv);
            var page = new WOInventoryPage();
            page.SetData(inv ?? new InventoryModel { IsNew = true, BuildingID = WorkOrder.Building.ID, LocationID = WorkOrder.Location.ID })
                .SetReservedQTY(item => WorkOrder.Inventory.Where(other => other != inv && other.Item?.ID == item.Item?.ID).Sum(other => other.QTY))
                .SetCallback(item =>
                {
                    if (index < 0)
                        WorkOrder.Inventory.Add(item);
                    else
                        WorkOrder.Inventory[index] = item;
                    LoadCommand.Execute(null);
                })
                .SetHasInventoryFlag(hasInventory => WorkOrder.IsBuildingHasInventory = hasInventory);
            await PageService.PushAsync(page);
        });

        public ICommand DeleteInventoryCommand => new Command<InventoryModel>(inv =>
        {
            // The item is removed from both the draft and the shown list, so no reload is needed.
            WorkOrder.Inventory.Remove(inv);
            Inventories.Remove(inv);
        });

        public ICommand NextCommand => new Command(async () =>
            await PageService.PushAsync(new WOAddNotesPage(WorkOrder, OnAddWO, OnUpdateWO)));
    }
}
