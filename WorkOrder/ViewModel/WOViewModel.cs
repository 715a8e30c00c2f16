/*
 * Shared base for the work-order view models. It keeps lookup lists (buildings, categories,
 * priorities, workers, expenses, inventory categories) in static properties, so every derived view
 * model sees the same cached data, and ClearCache empties them. It also supplies the
 * collection-sync callback used when registering lists with Xamarin.Forms, a Google sign-out hook,
 * and overloads of ShowConfirm and ShowMessage that choose button labels from a flag.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using jalneRo;
using WorkOrder.Model;

namespace WorkOrder.ViewModel
{
    public abstract class WOViewModel : WOBaseViewModel
    {
        protected static BindList<BuildingModel> Buildings { get; }

        protected static BindList<CategoryRequesterModel> Categories { get; }

        protected static BindList<PriorityModel> Priorities { get; }

        protected static BindList<WorkerModel> Workers { get; }

        protected static BindList<ExpenseModel> Expenses { get; }

        protected static BindList<InventoryCategory> InventoryCategories { get; }
        
        WOEquipment equipments;
        protected WOEquipment Equipments
        {
            get => equipments;
            set
            {
                // Setting an equal value returns early, so no change notification is raised.
                if(Equals(equipments, value))
                    return;

                equipments = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The static constructor creates each list once, before any instance exists. The
        /// properties are get-only, so the lists are never replaced; ClearCache empties them
        /// instead.
        /// </summary>
        static WOViewModel()
        {
            Buildings = new BindList<BuildingModel>();
            Categories = new BindList<CategoryRequesterModel>();
            Priorities = new BindList<PriorityModel>();
            Workers = new BindList<WorkerModel>();
            Expenses = new BindList<ExpenseModel>();
            InventoryCategories = new BindList<InventoryCategory>();
        }

        /// <summary>
        /// True for the Admin role; every other role is excluded.
        /// </summary>
        public bool IsTopUser => Role == WORole.WORoleAdmin;

        protected override void ClearCache()
        {
            Buildings?.Clear();
            Categories?.Clear();
            Priorities?.Clear();
            Workers?.Clear();
            Expenses?.Clear();
            InventoryCategories?.Clear();
        }

        protected override void ClearGoogleAccount()
        {
            GoogleSignIn.SignOut(true);
        }

        /// <summary>
        /// Runs the requested access directly on the calling thread and takes no lock; context and
        /// writeAccess are not used.
        /// </summary>
        protected static void CollectionSync(IEnumerable collection, object context, Action accessMethod, bool writeAccess) => accessMethod?.Invoke();

        /// <summary>
        /// useYesNo true gives Yes/No buttons and false gives OK/Cancel; cancel has no action. Note
        /// that this overload takes title before onOk, while the base overload takes them the other
        /// way round.
        /// </summary>
        public void ShowConfirm(string message, string title, Action onOk, bool useYesNo = true) => ShowConfirm(message, onOk, title, useYesNo ? "Yes" : "OK", null, useYesNo ? "No" : "Cancel");

        public void ShowConfirm(string message, string title, string okButton, Action onOk, string cancelButton, Action onCancel) => ShowConfirm(message, onOk, title, okButton, onCancel, cancelButton);

        /// <summary>
        /// useYes chooses "Yes" or "OK" as the button label; the trailing true and false are passed
        /// unchanged to the base overload.
        /// </summary>
        public void ShowMessage(string message, string title, Action onAction, bool useYes) => ShowMessage(message, title, onAction, useYes ? "Yes" : "OK", true, false);
    }
}
