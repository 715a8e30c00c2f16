/*
 * The view model behind the work order detail page. It keeps two orders: WorkOrder, the unedited
 * order last passed to SetData, and CurrentWO, a clone that every edit writes into.
 * UpdateItemsBinding rebuilds the grouped rows in DataItems from CurrentWO and gives each row a
 * command that opens a picker or sub-page and writes the choice back into the clone. Edits set
 * dirty flags, namely IsUpdated and one flag per section. DoEdit switches edit mode and, on Save,
 * checks the required fields and runs UpdateWOApi, which sends each dirty section to DataService,
 * reloads the order and calls SetData again. Status actions such as approve and reject go to the
 * server straight away and are applied to both orders; most members read CurrentWO, so SetData has
 * to run first.
 */
using Acr.UserDialogs;
using Plugin.FilePicker.Abstractions;
using Plugin.GoogleClient;
using ReactiveUI.Fody.Helpers;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using jalneRo;
using jalneRo.Delegates;
using jalneRo.Forms;
using jalneRo.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using WorkOrder.Components;
using WorkOrder.Delegates;
using WorkOrder.Model;
using WorkOrder.Services;
using WorkOrder.Utils;
using WorkOrder.Views;
using WorkOrder.Views.EditWorkOrder;
using Xamarin.Forms;
using AddWOPage = WorkOrder.Views.AddOrder.WOAddDetail;
using AddWOInventory = WorkOrder.Views.EditWorkOrder.WOInventoryPage;
using AddWOStaff = WorkOrder.Views.AddOrder.WOStaffDetailPage;
using AddWOMaterial = WorkOrder.Views.AddOrder.WOMaterialDetailPage;
using Rg.Plugins.Popup.Pages;
using System.Windows.Input;

namespace WorkOrder.ViewModel
{

    public partial class WODetailPageVM : WOViewModel, IFileTrait, IWOUpdateTrait
    {
        #region DataItems
        /// <summary>
        /// The rows of the page, one group per section, cleared and refilled by each
        /// UpdateItemsBinding. The groups are added in this order: ID, INFO, DATA, NOTIF, NOTES,
        /// WORKER, MATERIAL, then INVENTORY or SUPPLY_PARTs when AddCost includes them, then
        /// BUTTONS when there are action titles, and FOOT last. LoadPermitCommand relies on INFO
        /// being at index 1.
        /// </summary>
        public BindList<DetailPageGroup> DataItems { get; }
        /// <summary>
        /// Group keys. DeleteLocation and SetSelectedEquipment find a group by comparing its
        /// GroupTitle with these values, so renaming one here also changes which group those
        /// lookups hit.
        /// </summary>
        string GroupStaff => "WORKER";
        string GroupMaterial => "MATERIAL";
        string GroupInventory => "INVENTORY";
        string GroupNotif => "NOTIF";
        string GroupData => "DATA";
        string GroupSupply => "SUPPLY_PARTs";

        #endregion


        #region Interface protocols     

        public void Popped()
        {
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The constructor only prepares empty state. CurrentWO stays null until SetData is called,
        /// so nothing that reads the order may run before that.
        /// </summary>
        public WODetailPageVM()
        {
            DataItems = new BindList<DetailPageGroup>();
            // Registers a lock object and the CollectionSync callback with Xamarin.Forms. This
            // lets bound views read DataItems while it is being changed from callbacks that run
            // off the UI thread, for example the permit and supply-part loaders.
            BindingBase.EnableCollectionSynchronization(DataItems, new object(), CollectionSync);

            // Built here while CurrentWO is still null. SetData rebuilds it once an order exists.
            // The lambda lets the permission object read the current edit mode at any time instead
            // of a copied value.
            Permission = new WOPermission(Session, () => IsEdit, CurrentWO);

            Title = "Edit Work Order";
            // Permit loading starts only when something raises IsLoadingPage, and not during
            // construction.
            IsLoadingPage = false;
            // Starts as true, so the supply/parts group can be shown until a failed fetch in
            // LoadPermitCommand or UpdateWOApi sets it to false.
            HasSupplyPart = true;
        }

        /// <summary>
        /// Rebuilds the permission from the current Session and rebinds the rows when an order is
        /// loaded. A failure during rebinding is only logged, so the page keeps its previous rows.
        /// </summary>
        void SessionUpdated()
        {
            Permission = new WOPermission(Session, () => IsEdit, CurrentWO);

            if (CurrentWO != null)
            {
                try
                {
                    UpdateItemsBinding();
                }
                catch
                {
                    "UpdateItemBinding WODetailPageVM".DebugPrint();
                }
            }
        }

        /// <summary>
        /// Resets the state that belongs to one load of the page. The status-notes popup is hidden;
        /// outside edit mode the button goes back to "Edit" and the core dirty flag is cleared. In
        /// edit mode both are left alone.
        /// </summary>
        void Start()
        {
            Init = true;
            ShowStatusNotes = false;

            if (!IsEdit)
            {
                SaveButtonTitle = "Edit";
                // IsEdit is already false in this branch, so only the IsUpdated part of this
                // chained assignment has an effect.
                IsEdit = IsUpdated = false;
            }
        }
        #endregion

        #region Properties

        private bool _isEdit;

        /// <summary>
        /// The setter returns early on an unchanged value, so the notifications below fire only on
        /// a real switch between view mode and edit mode.
        /// </summary>
        [Reactive]
        public bool IsEdit
        {
            get => _isEdit;
            set
            {
                if (_isEdit == value)
                    return;
                _isEdit = value;
                // Getters such as DeleteMaterialCommand and GetNotifinationItem build a new object
                // on every read. Raising their names makes bindings read them again, so values
                // that depend on IsEdit, such as the notification row's Allow, are refreshed.
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(GetNotifinationItem));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                // The button title is updated before IsEdit itself is announced, so a binding that
                // reacts to IsEdit already sees "Done" or "Edit".
                OnIsEditChanged();
                OnPropertyChanged();
            }
        }

        void OnIsEditChanged()
        {
            SaveButtonTitle = IsEdit ? "Done" : "Edit";
        }

        private bool _isLoadingPage;
        /// <summary>
        /// When this is true, the next UpdateItemsBinding runs LoadPermitCommand, and that command
        /// sets it back to false. Each raise therefore causes one permit load.
        /// </summary>
        public bool IsLoadingPage
        {
            get => _isLoadingPage;
            set
            {
                if (_isLoadingPage == value)
                    return;
                _isLoadingPage = value;
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                OnPropertyChanged();
            }
        }

        private bool _isUpdated;
        /// <summary>
        /// The core dirty flag. It is set by the building, location, category, priority,
        /// description, completion, notes, worker and material edits, and checked by DoEdit and
        /// UpdateWOApi. Only this class writes it directly; other code goes through the explicit
        /// interface property.
        /// </summary>
        public bool IsUpdated
        {
            get => _isUpdated;
            private set
            {
                if (_isUpdated == value)
                    return;
                _isUpdated = value;
                // Both the interface-qualified name and the plain name are raised, so bindings to
                // either form of the property see the change.
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.IsUpdated");
                OnPropertyChanged();
            }
        }

        private bool _isUpdating;
        /// <summary>
        /// True from the moment Save starts the upload until UpdateWOApi has its reply. DoEdit
        /// refuses to switch modes while it is set.
        /// </summary>
        bool IsUpdating
        {
            get => _isUpdating;
            set
            {
                if (_isUpdating == value)
                    return;
                _isUpdating = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.IsUpdating");
                OnPropertyChanged();
            }
        }

        private WorkOrder.Model.WorkOrder _currentWO;
        /// <summary>
        /// The working copy shown on the page. Every display property below is derived from it, so
        /// the setter raises a change notification for each of them and for the commands that
        /// bindings read again.
        /// </summary>
        public WorkOrder.Model.WorkOrder CurrentWO
        {
            get => _currentWO;
            private set
            {
                if (Equals(_currentWO, value))
                    return;
                _currentWO = value;
                OnPropertyChanged(nameof(WoID));
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                OnPropertyChanged(nameof(Requester));
                OnPropertyChanged(nameof(StatusColor));
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(Approvals));
                OnPropertyChanged(nameof(Building));
                OnPropertyChanged(nameof(Location));
                OnPropertyChanged(nameof(Category));
                OnPropertyChanged(nameof(Priority));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Completion));
                OnPropertyChanged(nameof(Recipients));
                OnPropertyChanged(nameof(GetNotifinationItem));
                OnPropertyChanged(nameof(PermitLoaded));
                OnPropertyChanged(nameof(CurrentWO));
            }
        }

        private WorkOrder.Model.WorkOrder _workOrder;
        /// <summary>
        /// The order as last passed to SetData, kept apart from the edited clone. Revert clones it,
        /// status changes write into it, and the notification save takes its ID.
        /// </summary>
        private WorkOrder.Model.WorkOrder WorkOrder
        {
            get => _workOrder;
            set
            {
                if (Equals(_workOrder, value))
                    return;
                _workOrder = value;
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(WorkOrder));
            }
        }

        /// <summary>
        /// Replaces both orders and rebuilds the page. With invokeMain set, the rows are rebuilt
        /// later on the main thread, which UpdateWOApi and UpdateLocalWoFile use because they run
        /// from background callbacks.
        /// </summary>
        public void SetData(WorkOrder.Model.WorkOrder wo, bool invokeMain = false)
        {
            // Start runs first, so when the page is not in edit mode the button title and
            // IsUpdated are reset before the new data is bound.
            Start();
            // WorkOrder keeps the unedited order and CurrentWO is the working copy; Revert and the
            // dirty checks rely on these being separate objects.
            WorkOrder = wo ?? throw new NullReferenceException(nameof(wo));
            CurrentWO = wo.CloneWO();

            // The permission is rebuilt because it captures CurrentWO, which was just replaced.
            Permission = new WOPermission(Session, () => IsEdit, CurrentWO);

            if (CurrentWO?.WOFile != null)
            {
                // The file name is preferred, then the file link, then "---". "---" is the marker
                // other code checks for "no attachment".
                ImgPath = CurrentWO?.WOFile.FileName.Coalesce(CurrentWO?.WOFile.FileLink.Coalesce("---"));
            }
            else
            {
                ImgPath = "---";
            }

            // Without invokeMain the rebuild happens on the calling thread before SetData returns.
            if (invokeMain)
                Device.BeginInvokeOnMainThread(UpdateItemsBinding);
            else
                UpdateItemsBinding();
        }

        /// <summary>
        /// Handles a tap on a row. Only option rows and action rows react, and only when their
        /// Allow is true. Because ItemAction is virtual, a DeletableDetailPageItemAction row passes
        /// its bound Value to its command, while plain action rows pass null. Rows of other types,
        /// such as the button row, are ignored here.
        /// </summary>
        public void ItemSelected(object item)
        {
            if (item is DetailPageItemOption popup)
            {
                if (popup.Allow)
                    popup.ItemAction();
            }
            else if (item is DetailPageItemAction actionPage)
            {
                if (actionPage.Allow)
                    actionPage.ItemAction();
            }
        }

        #region Commmands

        /// <summary>
        /// Opens the description popup seeded with the decoded Description, so the user edits plain
        /// text with line breaks rather than HTML. The command is built anew on every read, so each
        /// Description row gets a fresh instance.
        /// </summary>
        ICommand EditDescriptionCommand => new Command<Action<string>>(async callback =>
        {
            var description = new EditDescriptionPopup
            {
                Text = Description
            };

            // The handler is added every time the command runs, and removes itself when its own
            // popup is popped.
            EventHandler<PopupNavigationEventArgs> popped = null;
            popped = (sender, e) =>
            {
                if (e.Page != description)
                    return;
                PopupNavigation.Instance.Popped -= popped;
                // Empty text is ignored, so the description cannot be cleared through this popup.
                if (e.Page is EditDescriptionPopup popup && popup.IsTextChanged && popup.Text.IsNotEmpty())
                {
                    IsUpdated = true;
                    // The popup text is stored unchanged in the working copy, so the edited
                    // description is saved as plain text.
                    CurrentWO.Description = popup.Text;
                    callback?.Invoke(popup.Text);
                    // The row text was already updated through the callback. The full rebuild also
                    // refreshes everything else derived from the order.
                    UpdateItemsBinding();
                }
            };
            PopupNavigation.Instance.Popped += popped;

            // The popup is pushed on the navigation of the page shown at that moment. The await
            // returns when the push finishes, not when the popup closes; the result arrives later
            // through the Popped handler.
            await PageService.DisplayedPage.Navigation.PushPopupAsync(description);
        });
        #endregion
        private EditWODelegate _callback;
        /// <summary>
        /// The owner's hook. This class calls it with (newOrder, false) after a save, a status
        /// change or a file change, and with (null, true) after the order is deleted.
        /// </summary>
        public EditWODelegate Callback
        {
            get => _callback;
            private set
            {
                if (Equals(_callback, value))
                    return;
                _callback = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.Callback");
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged();
            }
        }

        public void SetActionCallback(EditWODelegate callback)
        {
            Callback = callback;
        }

        /// <summary>
        /// Admin and Supervisor may save the recurring, notification and inventory sections.
        /// UpdateWOApi, AddCost and the supply-part loader all check this.
        /// </summary>
        public bool AllowAdminSpvUpdate => Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor;

        /// <summary>
        /// Selects between the save in WOUpdateTrait and the inline save below.
        /// </summary>
        bool UseNewUpdate => false;

        /// <summary>
        /// Saves the given order section by section. Each dirty area has its own server call. Any
        /// success makes the method reload the order by ID; without one it keeps a clone of the
        /// local copy. Either way the result is passed to Callback and SetData.
        /// </summary>
        ICommand UpdateWOApi => new Command<WorkOrder.Model.WorkOrder>(async (wo) =>
        {
            if (UseNewUpdate)
            {
                // This branch is never taken because UseNewUpdate is always false; the legacy path
                // below is the one that runs.
                var update = await WOUpdateTrait.UpdateWOApi(this, wo, Session);

                if (update.Status)
                {
                    Callback?.Invoke(update.WO, false);
                    SetData(update.WO, true);
                }
                else
                {
                    ShowMessage(update.Message);
                }
            }
            else
            {
                // Shows the loading state for the whole save. It is cleared at the end of this
                // branch.
                IsLoading = true;
                // The ID is taken from the order passed in; DoEdit passes CurrentWO. The inventory
                // save, the file upload and the reload all use this ID.
                string woID = wo?.ID;
                // Becomes true when at least one section saves successfully, and decides whether
                // the order is fetched again from the server.
                bool needLoadWo = false;
                // Recurring data is saved only for Admin or Supervisor roles; for other roles the
                // equipment, occurrence and supply-part flags never cause a server call here.
                bool updateRecurring = AllowAdminSpvUpdate && (EquipmentUpdated || OccurrenceUpdated || SupplyPartUpdated);

                // The non-short-circuit | evaluates both sides, but neither side has side effects,
                // so it behaves like ||. The update is sent when the core fields changed, the file
                // was deleted, or an Admin/Supervisor changed equipment, occurrence or supply
                // parts.
                if ((IsUpdated || wo.WOFileDeleted) | updateRecurring)
                {
                    "Updating WO...".DebugPrint();
                    // When only the file was deleted, the update is sent without a remark, so
                    // removing an attachment does not add a note.
                    var updateResult = await DataService.UpdateWorkOrder(wo, Session,
                                                            isDeleteAttachment: wo.WOFileDeleted,
                                                            recurringUpdate: updateRecurring);
                    // The server reply counts as a success only if it contains "workorder_id"; any
                    // other dictionary is treated as a failure and only logged.
                    if (updateResult.ContainsKey("workorder_id"))
                    {
                        needLoadWo = true;
                        "Updating WO Success".DebugPrint();
                    }
                    else
                    {
                        $"Updating WO failed: {updateResult}".DebugPrint();
                    }
                }

                if (updateRecurring)
                {
                    "Updating Reccurring...".DebugPrint();
                    var res = await DataService.SaveOccurrence(wo, isComplete: false, woReactivate: false, session: Session);

                    // A success needs both a successful call and the literal status string
                    // "sucess" as spelled here; any other spelling counts as a failure.
                    if (res.IsSuccess && res.Data["status"] as string == "sucess")
                    {
                        "Updating Reccurring Success".DebugPrint();
                        needLoadWo = true;
                    }
                    else
                    {
                        ("Updating Reccurring failed: " + res.Message).DebugPrint();
                    }
                    // These flags are cleared whether or not the save succeeded, so a failed
                    // recurring save is not retried on the next save.
                    EquipmentUpdated = OccurrenceUpdated = SupplyPartUpdated = false;
                }

                if (NotificationUpdated && AllowAdminSpvUpdate)
                {
                    "Updating Notification".DebugPrint();
                    // The order's Notifications are sent together with the ID of the stored
                    // unedited order rather than woID.
                    var res = await DataService.SaveWorkOrderNotification(wo: wo.Notifications, woID: this.WorkOrder.ID, session: Session);

                    if (res.IsSuccess)
                    {
                        needLoadWo = true;
                        "Updating Notification Success".DebugPrint();
                    }
                    else
                    {
                        $"Updating Notification failed: {res.Message}".DebugPrint();
                    }

                    // Cleared even after a failure, like the recurring flags above.
                    NotificationUpdated = false;
                }

                if (InventoryUpdated && AllowAdminSpvUpdate)
                {
                    "Updating Inventory...".DebugPrint();
                    // The inventory lines of the order being saved, both new and existing, are
                    // sent in one call.
                    var res = await DataService.SaveWorkOrderInventories(woID, wo.Inventory, Session);

                    if (!res.IsSuccess)
                    {
                        ShowMessage(res.Message);

                        $"Updating Inventory Failed: {res.Message}".DebugPrint();
                    }
                    else
                    {
                        "Updating Inventory Success".DebugPrint();
                        needLoadWo = true;
                    }

                    // Inventory is the only section that shows its failure message to the user;
                    // the flag is still cleared either way.
                    InventoryUpdated = false;
                }


                // FileUpdated is not cleared here. Setting FilePath to null below clears it
                // through the FilePath change handler.
                if (FileUpdated)
                {
                    "Updating File...".DebugPrint();
                    // By the time this runs, DoEdit has already turned edit mode off. The
                    // edit-mode shortcut in UpdateWOFile therefore does not apply, and the file is
                    // posted.
                    if (await UpdateWOFile(woID) != null)
                    {
                        // Clearing FilePath runs its change handler, which resets FileUpdated and
                        // sets ImgPath to "---". SetData later sets ImgPath again from the
                        // reloaded order.
                        FilePath = null;

                        needLoadWo = true;
                        "Updating File Success".DebugPrint();
                    }
                    else
                    {
                        ShowMessage("Failed while uploading image.", "Error");
                        "Updating File failed".DebugPrint();
                    }
                }

                // Holds the order that replaces the page data: either the server's fresh copy or a
                // clone of the local edits.
                WorkOrder.Model.WorkOrder newWo;
                // The work order is fetched again only if at least one save succeeded; otherwise
                // the local edited copy is kept, so a failed save still shows the user's edits.
                if (needLoadWo)
                    newWo = await DataService.GetWorkOrderByID(woID, Session);
                else
                    newWo = CurrentWO.CloneWO();

                // A freshly loaded order has no permit attached, so the permit loaded earlier is
                // put back on it to avoid fetching it again.
                if (needLoadWo)
                    newWo.FSPermit = SavedFSPermit;
                // A local that is not read again after this point.
                needLoadWo = false;

                // The core dirty flag is cleared whatever the outcome of the individual saves, so
                // a failed core save is not offered again on the next Done.
                IsUpdated = false;
                if (AllowAdminSpvUpdate)
                {
                    // Supply parts are fetched again after every save for Admin and Supervisor.
                    // The list is replaced only if this call succeeds and supply parts are still
                    // available.
                    var response = await DataService.GetSupplyAndParts(woID, Session);
                    // A failed fetch leaves the supply parts on newWo as they were. For a reloaded
                    // order that is whatever the server returned with it.
                    if (response.IsSuccess && HasSupplyPart)
                    {
                        newWo.SupplyAndParts.Clear();
                        if (!response.Data.IsEmpty)
                        {
                            newWo.SupplyAndParts.AddRange(response.Data, false);
                        }
                        newWo.SupplyPartUpdated = true;
                    }
                }
                else
                {
                    // Other roles never fetch supply parts, so the list is marked as loaded to
                    // stop LoadPermitCommand from requesting it.
                    newWo.SupplyPartUpdated = true;
                }

                // Cleared before the owner is told and the page is rebuilt, so DoEdit accepts taps
                // again as soon as the new data is shown.
                IsUpdating = false;
                {
                    try
                    {
                        Callback?.Invoke(newWo, false);
                        // The caller is told about the new order first, then the screen is rebuilt
                        // on the main thread. An exception here is logged, and the loading state
                        // is still cleared.
                        SetData(newWo, true);
                    }
                    catch (Exception ex) { ex.PrintStackTrace(); }
                }
                // Runs even when the callback or SetData throws, because that exception is caught
                // above.
                IsLoading = false;
            }
        });
        #region  Interface Protocols
        /// <summary>
        /// Explicit interface members let WOUpdateTrait read and write the private flags through
        /// IWOUpdateTrait. Each setter forwards to the private property, which raises its own
        /// notifications too.
        /// </summary>
        bool IWOUpdateTrait.IsUpdated
        {
            get => IsUpdated;
            set
            {
                if (IsUpdated == value)
                    return;
                IsUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.IsUpdated");
            }
        }
        bool IWOUpdateTrait.AllowAdminSpvUpdate => AllowAdminSpvUpdate;
        bool IWOUpdateTrait.EquipmentUpdated
        {
            get => EquipmentUpdated;
            set
            {
                if (EquipmentUpdated == value)
                    return;
                EquipmentUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.EquipmentUpdated");
            }
        }
        bool IWOUpdateTrait.OccurrenceUpdated
        {
            get => OccurrenceUpdated;
            set
            {
                if (OccurrenceUpdated == value)
                    return;
                OccurrenceUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.OccurrenceUpdated");
            }
        }

        bool IWOUpdateTrait.SupplyPartUpdated
        {
            get => SupplyPartUpdated;
            set
            {
                if (SupplyPartUpdated == value)
                    return;
                SupplyPartUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.SupplyPartUpdated");
            }
        }

        bool IWOUpdateTrait.NotificationUpdated
        {
            get => NotificationUpdated;
            set
            {
                if (NotificationUpdated == value)
                    return;
                NotificationUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.NotificationUpdated");
            }
        }

        bool IWOUpdateTrait.InventoryUpdated
        {
            get => InventoryUpdated;
            set
            {
                if (InventoryUpdated == value)
                    return;
                InventoryUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.InventoryUpdated");
            }
        }

        bool IWOUpdateTrait.FileUpdated
        {
            get => FileUpdated;
            set
            {
                if (FileUpdated == value)
                    return;
                FileUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.FileUpdated");
            }
        }

        bool IWOUpdateTrait.HasSupplyPart
        {
            get => HasSupplyPart;
            set
            {
                if (HasSupplyPart == value)
                    return;
                HasSupplyPart = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.HasSupplyPart");
            }
        }

        bool IWOUpdateTrait.IsUpdating
        {
            get => IsUpdating;
            set
            {
                if (IsUpdating == value)
                    return;
                IsUpdating = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.IsUpdating");
            }
        }

        /// <summary>
        /// Exposes the base DataService to the trait under the interface.
        /// </summary>
        IDataService IWOUpdateTrait.DataService => DataService;

        /// <summary>
        /// Wraps the delegate-typed Callback in a plain Action for the trait. When no callback is
        /// set, invoking the action does nothing.
        /// </summary>
        Action<WorkOrder.Model.WorkOrder, bool> IWOUpdateTrait.Callback => (wo, isDelete) => Callback?.Invoke(wo, isDelete);

        /// <summary>
        /// Short form of the base ShowMessage with no action, with the yes flag set and the second
        /// flag cleared; title defaults to null.
        /// </summary>
        public void ShowMessage(string message, string title = default)
        {
            ShowMessage(message, title, null, null, true, false);
        }

        /// <summary>
        /// Reduces the server reply to success or failure for the trait: any non-null reply counts
        /// as success.
        /// </summary>
        async Task<bool> IWOUpdateTrait.UpdateWOFile(string woID)
        {
            return await UpdateWOFile(woID) != null;
        }

        /// <summary>
        /// Uploads the picked file and returns the server's reply. In edit mode with no new file
        /// marked it returns null without a call. Outside edit mode it always posts. If FileObject
        /// holds bytes, those are sent with FilePath as the name; otherwise the file at FilePath is
        /// sent.
        /// </summary>
        async Task<Dictionary<string, object>> UpdateWOFile(string woid)
        {
            if (!FileUpdated && IsEdit)
                return null;
            return FileObject != null ?
                await DataService.PostWoFile(woid, FileObject, FilePath, Session) :
                await DataService.PostWoFile(woid, FilePath, Session);
        }

        #region Start edit & save
        /// <summary>
        /// Called with the new IsEdit value after each mode switch in DoEdit, so the owner can
        /// react, for example by changing the toolbar.
        /// </summary>
        public Action<bool> OnEditStarted
        {
            get => _editStarted;
            set
            {
                if (Equals(_editStarted, value))
                    return;
                _editStarted = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runs DoEdit and ignores whether the mode actually changed.
        /// </summary>
        public ICommand EditCommand => new Command(async () => await DoEdit());

        /// <summary>
        /// This is the toggle between view mode and edit mode. It returns true only when the mode
        /// actually changed, and callers such as AddWorkerCommand use that to decide whether to
        /// continue.
        /// </summary>
        async Task<bool> DoEdit()
        {
            // The toggle is ignored while a save is in progress or the permit loading view is
            // shown, so a second tap cannot start a second save.
            if (IsUpdating || ShowLoadingView)
                return false;

            #region  Forbidden users to save changes
            // Admins can still be blocked from editing recurring or equipment orders when their
            // user info lacks the matching create right. Other roles skip this check.
            if (Role == WORole.WORoleAdmin)
            {
                // For an Admin, the create rights in the session's user info also decide whether
                // existing recurring or equipment orders may be opened for editing.
                if(!Session.UserInfo.AllowCreateRecurringWO && CurrentWO.IsRecurring)
                {
                    ShowMessage("You are not allowed to edit Recurring WO.");
                    return false;
                }

                if (!Session.UserInfo.AllowCreateEquipmentWO && CurrentWO.IsEquipment)
                {
                    ShowMessage("You are not allowed to edit Recurring Equipment.");
                    return false;
                }
            }
            
            #endregion

            if (IsEdit)
            {
                // Any dirty flag, or a deleted attachment, makes the user choose between Save and
                // Revert. Choosing Cancel falls through and returns false, and edit mode stays on.
                if (IsUpdated || EquipmentUpdated || FileUpdated || InventoryUpdated || NotificationUpdated
                                                  || OccurrenceUpdated || SupplyPartUpdated || CurrentWO.WOFileDeleted)
                {

                    var result = await PageService.DisplayActionSheet("Work order edited, you can save or revert the changes", "Cancel", null, new[] { "Save", "Revert" });
                    if (result == "Save")
                    {
                        // Loading stays on after a successful check. UpdateWOApi turns it off when
                        // the save ends.
                        IsLoading = true;
                        // The form options and user info are fetched from the server before
                        // saving, so a change in required fields is applied right away. If the
                        // fetch fails, the save is blocked.
                        if (!await CheckRequiredFeild())
                        {
                            IsLoading = false;
                            return false;
                        }
                        // Edit mode is turned off before the save runs. UpdateWOApi is started
                        // without waiting for it, so true here only means the save was started,
                        // not that it succeeded.
                        IsEdit = !IsEdit;
                        OnEditStarted?.Invoke(IsEdit);
                        IsUpdating = true;
                        // The working copy is handed to the save; UpdateWOApi later replaces it
                        // through SetData.
                        UpdateWOApi.Execute(CurrentWO);
                        return true;
                    }
                    else if (result == "Revert")
                    {
                        IsEdit = !IsEdit;
                        OnEditStarted?.Invoke(IsEdit);
                        // SetData is given a fresh clone of the unedited WorkOrder, so CurrentWO
                        // loses all edits. The dirty flags are then cleared on the new CurrentWO.
                        SetData(WorkOrder.CloneWO());
                        IsUpdated = EquipmentUpdated = FileUpdated = InventoryUpdated = NotificationUpdated
                                         = OccurrenceUpdated = SupplyPartUpdated = CurrentWO.WOFileDeleted = false;
                        return true;
                    }
                }
                else
                {
                    IsEdit = !IsEdit;
                    OnEditStarted?.Invoke(IsEdit);
                    // There are no changes, but a clone is still reloaded so any half-finished
                    // picker state is discarded.
                    SetData(WorkOrder.CloneWO());
                    return true;
                }
            }
            else
            {
                IsEdit = !IsEdit;
                OnEditStarted?.Invoke(IsEdit);
                // Entering edit mode keeps the current working copy and only rebuilds the rows, so
                // each row's Allow is taken again with edit mode on.
                UpdateItemsBinding();
                return true;
            }

            // Reached when the user dismisses the Save/Revert sheet with Cancel or without a
            // choice; edit mode stays on.
            return false;
        }

        private string _saveButton;
        /// <summary>
        /// "Edit" outside edit mode and "Done" inside it, set by OnIsEditChanged and Start.
        /// </summary>
        [Reactive]
        public string SaveButtonTitle
        {
            get => _saveButton;
            set
            {
                if (string.Equals(_saveButton, value))
                    return;
                _saveButton = value;
                OnPropertyChanged(nameof(SaveButtonTitle));
            }
        }

        /// <summary>
        /// These display properties read CurrentWO without a null check, so they may only be read
        /// after SetData.
        /// </summary>
        private string WoID => CurrentWO.ID;

        private StaffModel Requester => CurrentWO.Requester;

        /// <summary>
        /// White is used when there is no order or the order has no status colour, so Color.FromHex
        /// in the status row always gets a value.
        /// </summary>
        private string StatusColor => CurrentWO?.ColorStatus ?? Color.White.ToHex();

        private string Status => CurrentWO.TextStatus;

        /// <summary>
        /// Route staff names are joined with commas, highest Sequence first. Example: sequences 1,
        /// 2, 3 give "C,B,A".
        /// </summary>
        private string Approvals
        {
            get
            {
                var approvals = CurrentWO.ApprovalRoutes;
                // Returns null when the order has no route list. The INFO row for approvals is
                // added only when the list is not empty.
                return approvals?
                        .OrderByDescending(arg => arg.Sequence)?
                        .Select((arg) => arg.Staff.FullName)
                        .Joined(",");
            }
        }
        private string Building => CurrentWO.Building?.Name;
        private string Location => CurrentWO.Location?.Name;

        private string Category => CurrentWO.CategoryRequester?.RC_Name;

        private string Priority => CurrentWO.Priority?.Name;

        /// <summary>
        /// "&lt;br/&gt;" is turned into a newline before decoding, because DecodeHtml removes every
        /// tag and would otherwise drop the line breaks.
        /// </summary>
        private string Description => DecodeHtml(CurrentWO.Description.Coalesce("").Replace("<br/>", "\n"));

        private string _imgPath;
        private Action<bool> _editStarted;
        /// <summary>
        /// The attachment name shown in the File row, or "---" for none. The download command also
        /// uses it as the file name in the server URL and in the local cache path.
        /// </summary>
        private string ImgPath
        {
            get => _imgPath;
            set
            {
                if (string.Equals(_imgPath, value))
                    return;
                _imgPath = value;
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                OnPropertyChanged();
            }
        }

        private string DecodeHtml(string input)
        {
            // HTML entities are decoded first and tags removed after, so an encoded tag such as
            // "&lt;b&gt;" also ends up removed. The pattern is non-greedy, so each tag is removed
            // on its own.
            return Regex.Replace(HttpUtility.HtmlDecode(input.Coalesce("")), "<.*?>", string.Empty);
        }

        private string Completion
        {
            get
            {
                // Recurring and equipment orders show a multi-line schedule summary. Other orders
                // show "ASAP" or the completion start date as dd/MM/yyyy.
                if (CurrentWO.IsEquipment || CurrentWO.IsRecurring)
                {
                    // Lines of the schedule summary, joined with newlines at the end.
                    var storage = new BindList<string>();
                    if (CurrentWO.IsRegularRecurrence || CurrentWO.IsEquipment)
                    {
                        storage.Add($"Start On: {CurrentWO.RepeatStartOn.Coalesce("-")}");
                        // Example: RepeatEndType "after" with RepeatAfter "5" gives "after 5
                        // occurrence". "on" shows RepeatEndOn as stored. Any other value,
                        // including null, shows "Never".
                        string ends = CurrentWO.RepeatEndType.Coalesce("") switch
                        {
                            "after" => $"after {CurrentWO.RepeatAfter} occurrence",
                            "on" => CurrentWO.RepeatEndOn,
                            _ => "Never"
                        };
                        storage.Add($"Ends On: {ends}");
                        // The repeat type is stored as text and compared here as a number against
                        // the Occurring values.
                        int repeat = CurrentWO.RepeatType.ParseInt();

                        // Any RepeatType not listed here, including text that is not a number, is
                        // shown as "Daily".
                        string repeatString = repeat switch
                        {
                            (int)Occurring.EVERY_3_DAY => "Every Mon, Wed and Fri",
                            (int)Occurring.EVERY_2_DAY => "Every Tue and Thu",
                            (int)Occurring.WEEKDAY => "Every Weekday",
                            (int)Occurring.MONTHLY => "Monthly",
                            (int)Occurring.WEEKLY => "Weekly",
                            (int)Occurring.YEARLY => "Yearly",
                            (int)Occurring.QUARTERLY => "Quarterly",
                            (int)Occurring.SEMI_ANNUALLY => "Semi Annually",
                            _ => "Daily",
                        };
                        storage.Add($"Repeat Type: {repeatString}");

                        // Only these four types have an "Every N unit" line. For example,
                        // RepeatEvery "2" with WEEKLY gives "Every: 2 Week".
                        if (repeat == (int)Occurring.DAILY || repeat == (int)Occurring.MONTHLY || repeat == (int)Occurring.WEEKLY || repeat == (int)Occurring.YEARLY)
                        {
                            repeatString = repeat switch
                            {
                                (int)Occurring.DAILY => "Day",
                                (int)Occurring.MONTHLY => "Month",
                                (int)Occurring.WEEKLY => "Week",
                                (int)Occurring.YEARLY => "Year",
                                _ => ""
                            };
                            storage.Add($"Every: {CurrentWO.RepeatEvery ?? ""} {repeatString}");

                            if (repeat == (int)Occurring.MONTHLY)
                            {
                                // Only the literal "month" means day of month; any other value is
                                // shown as day of week.
                                repeatString = CurrentWO.RepeatMonthlyOn == "month" ? "Day of Month" : "Day of Week";
                                storage.Add($"At: {repeatString}");
                            }
                            else if (repeat == (int)Occurring.WEEKLY)
                            {
                                storage.Add($"At: {CurrentWO.RepeatWeeklyOn}");
                            }
                        }

                    }
                    else
                    {
                        // The heading reads "Irregular Yearly Dates:" when RecurringType is the
                        // irregular-yearly code and "Irregular Dates:" otherwise. Each stored date
                        // then follows on its own line.
                        storage.Add($"Irregular{(CurrentWO.RecurringType == (int)Occurring.IRREGULARLY_YEARLY ? " Yearly" : "")} Dates:");
                        storage.AddRange(CurrentWO.IrregularDates, false);

                        string.Join("\n", storage.ToArray()).DebugPrint("Irregular");
                    }

                    return string.Join("\n", storage.ToArray());

                }
                else
                {
                    // ?? binds tighter than ?:, so a missing Completion counts as not ASAP and
                    // then gives a null start date.
                    return CurrentWO.Completion?.ASAP ?? false ? "ASAP" : CurrentWO.Completion?.StartDate?.ToString("dd/MM/yyyy");
                }
            }
        }

        private bool _hasCost;
        /// <summary>
        /// Set to true on every rebuild. LoadPermitCommand fetches supply parts only when this is
        /// true.
        /// </summary>
        private bool HasCost
        {
            get => _hasCost;
            set
            {
                if (_hasCost == value)
                    return;
                _hasCost = value;
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                OnPropertyChanged();
            }
        }

        private PermitModel _savedFSPermit;
        /// <summary>
        /// The permit kept across reloads. UpdateWOApi puts it back on a freshly loaded order so
        /// the permit is not fetched twice. Setting it derives the Permits text.
        /// </summary>
        [Reactive]
        public PermitModel SavedFSPermit
        {
            get => _savedFSPermit;
            set
            {
                if (Equals(_savedFSPermit, value))
                    return;
                _savedFSPermit = value;
                OnSavedFSPermitChanged();
                OnPropertyChanged();
            }
        }

        void OnSavedFSPermitChanged()
        {
            // An error permit shows its message, or "" if it has none. Because the INFO row needs
            // non-empty text, an error with no message gives no permit row.
            Permits = SavedFSPermit.IsError ? SavedFSPermit.Message.Coalesce("") : SavedFSPermit.EventName;
        }

        private string _permit;
        /// <summary>
        /// The text of the FS Permit row. When it is empty, UpdateItemsBinding leaves the row out
        /// and LoadPermitCommand removes it.
        /// </summary>
        public string Permits
        {
            get => _permit;
            set
            {
                if (string.Equals(_permit, value))
                    return;
                _permit = value;
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                OnPropertyChanged();
            }
        }

        #endregion
        #endregion

        #region Commands  
        #region Requester detail
        /// <summary>
        /// Builds a read-only list page for the requester. The permit client name and number are
        /// included only when a permit has loaded without error, since the comparison with false is
        /// also false for a null permit.
        /// </summary>
        ICommand RequesterDetailCommand => new Command(async () =>
        {
            var listPage = new WOListPage("Requester");
            var items = new BindList<WOListItem>
            {
                new WOListItem("Name", Requester?.FullName)
            };

            if (SavedFSPermit?.IsError == false)
            {
                items.Add(new WOListItem("FS Client Name", SavedFSPermit.ClientName));
                items.Add(new WOListItem("Permit#", SavedFSPermit.PermitNumber));
            }

            // Email is always listed, even when empty. Phone and mobile rows appear only when they
            // have text.
            items.Add(new WOListItem("Email", Requester?.Email));
            if ((Requester?.OfficePhone ?? "").IsNotEmpty())
                items.Add(new WOListItem("Phone", Requester?.OfficePhone));
            if ((Requester?.MobilePhone ?? "").IsNotEmpty())
                items.Add(new WOListItem("Mobile", Requester?.MobilePhone));

            listPage.SetData(items);

            await PageService.PushAsync(listPage);
        });
        #endregion

        #region Approval detail
        /// <summary>
        /// Lists each approval step, highest Sequence first, with its approval date, a status icon
        /// and the decoded comment.
        /// </summary>
        public ICommand ApprovalDetailCommand => new Command(async () =>
        {
            var wOListPage = new WOListPage("");
            var list = new BindList<WOListItem>();

            var approvals = CurrentWO.ApprovalRoutes.OrderByDescending(arg => arg.Sequence);
            foreach (var appr in approvals)
            {
                // A date is shown only for steps that are no longer active and have ApprovedOn.
                // Example: an inactive step approved on a set date shows it as yyyy-MM-dd with the
                // "yes_24" icon; an active step shows no date and the "wait" icon.
                var text = !appr.IsActive ? (appr.ApprovedOn.HasValue ? appr.ApprovedOn.Value.ToString("yyyy-MM-dd") : null) : null;
                list.Add(new WOListItem(appr.Staff.FullName, text, !appr.IsActive && text.IsNotEmpty() ? "yes_24" : "wait", DecodeHtml(appr.Comment))
                {
                    IconColor = "#fca937",
                    Sequence = appr.Sequence
                });
            }

            // A placeholder row keeps the page from opening empty.
            if (list.IsEmpty)
                list.Add(new WOListItem("No approval route", null));

            wOListPage.SetData(list);
            await PageService.PushAsync(wOListPage);
        });

        #endregion
        #region Choose Building Command
        /// <summary>
        /// Opens the building picker. Its data comes from the shared Buildings cache, refilled from
        /// the server when the cache is empty or the user pulls to reload. The chosen building is
        /// written into the working copy.
        /// </summary>
        ICommand BuildingCommand => new Command<Action<string>>(async (callback) =>
        {
            var searchPage = new SearchPage(true, true);
            searchPage.SetTitle("Choose Building").SetData(async (reload, load) =>
            {

                try
                {
                    if (Buildings.IsEmpty || reload)
                    {
                        Buildings.Clear();
                        var buildings = await DataService.GetBuildings(Session);
                        Buildings.AddRange(buildings, false);
                    }

                    var storage = new BindList<SelectionModel>();
                    foreach (var building in Buildings)
                    {
                        bool selected = false;
                        // The order's current building is shown as already selected in the list.
                        if (CurrentWO.Building != null)
                            selected = building.ID.Equals(CurrentWO.Building.ID);

                        storage.Add(new SelectionModel
                        {
                            ID = building.ID,
                            Text = building.Name,
                            IsSelected = selected
                        });
                    }

                    load?.Invoke(storage);
                }
                catch (Exception ex)
                {
                    ex.PrintStackTrace();
                    // On any failure the picker gets an empty list instead of waiting forever.
                    load?.Invoke(new BindList<SelectionModel>());
                }
            }).SetCallback((obj) =>
            {
                BuildingModel selected = null;
                // The loop has no break, so with duplicate IDs the last match wins. With no match,
                // or no selection, the building is set to null and the row text becomes null.
                foreach (var building in Buildings)
                {
                    if (building.ID.Equals(obj?.ID))
                    {
                        selected = building;
                    }
                }

                // The location belongs to the old building, so it is cleared along with any
                // inventory categories.
                CurrentWO.Building = selected;
                CurrentWO.Location = null;
                callback?.Invoke(selected?.Name);
                DeleteLocation();

                IsUpdated = true;
            });

            await PageService.PushAsync(searchPage);
        });

        /// <summary>
        /// Clears the location after a building change. It blanks the Location row text in place
        /// instead of rebuilding the page, so other rows keep their state.
        /// </summary>
        private void DeleteLocation()
        {
            // Inventory categories depend on the location, so they are cleared together with it.
            InventoryCategories?.Clear();
            foreach (DetailPageGroup item in DataItems)
            {
                if (item.GroupTitle == GroupData)
                {
                    // This assumes the DATA group's second row is Location; that row's text is
                    // cleared because the building changed.
                    item[1].Text = null;
                    break;
                }
            }
            CurrentWO.Location = null;
        }

        #endregion
        #region Choose Location
        /// <summary>
        /// Opens the location picker for the chosen building. The list comes from the building's
        /// own Locations; when that is empty, it is filled from the building of the same ID in the
        /// Buildings cache.
        /// </summary>
        ICommand LocationCommand => new Command<Action<string>>(async (callback) =>
        {

            if (CurrentWO.Building == null)
            {
                await PageService.DisplayedPage.DisplayAlert("Warning", "Please choose building", "OK");
                return;
            }

            // Gives the building an empty list, so the IsEmpty check below can decide whether
            // locations still have to be loaded.
            if (CurrentWO.Building.Locations == null)
                CurrentWO.Building.Locations = new BindList<LocationModel>();

            var searchPage = new SearchPage(true, true);
            searchPage.SetTitle("Choose Location")
                      .SetData(async (reload, load) =>
            {
                try
                {
                    // An empty location list is filled from the matching building in the cached
                    // Buildings list.
                    if (CurrentWO.Building.Locations.IsEmpty)
                    {
                        if (Buildings.IsEmpty)
                        {
                            var res = await DataService.GetBuildings(Session);

                            Buildings.Clear();
                            Buildings.AddRange(res, false);
                        }

                        BuildingModel selected = null;
                        foreach (var building in Buildings)
                        {
                            if (building.ID.Equals(CurrentWO.Building.ID))
                            {
                                selected = building;
                                break;
                            }
                        }

                        if (CurrentWO.Building != null)
                            CurrentWO.Building.Locations = selected.Locations;
                    }

                    var storage = new BindList<SelectionModel>();

                    // Builds one selectable entry per location and marks the order's current
                    // location as selected.
                    foreach (var location in CurrentWO.Building.Locations)
                    {
                        bool selected = false;
                        if (CurrentWO.Location != null)
                            selected = location.ID.Equals(CurrentWO.Location.ID);

                        storage.Add(new SelectionModel
                        {
                            ID = location.ID,
                            Text = location.Name,
                            IsSelected = selected
                        });
                    }

                    load?.Invoke(storage);
                }
                catch (Exception ex)
                {
                    ex.PrintStackTrace();
                    load?.Invoke(new BindList<SelectionModel>());
                }
            }).SetCallback((obj) =>
            {
                // As with buildings, the last ID match wins, and no match sets the location to
                // null.
                LocationModel selected = null;
                foreach (var location in CurrentWO.Building.Locations)
                {
                    if (location.ID.Equals(obj?.ID))
                    {
                        selected = location;
                    }
                }
                InventoryCategories?.Clear();
                CurrentWO.Location = selected;
                // The flag is set back to true on every location change so inventory can be tried
                // again; the inventory page sets it to false if there is none.
                CurrentWO.IsBuildingHasInventory = true;
                callback?.Invoke(selected?.Name);

                IsUpdated = true;
            });

            await PageService.PushAsync(searchPage);
        });
        #endregion
        #region Category
        /// <summary>
        /// Opens the category picker. The selection callback is registered before the data loader;
        /// both read and write the shared Categories cache and the working copy.
        /// </summary>
        private ICommand CategoryCommand => new Command<Action<string>>(async (callback) =>
        {
            var searchPage = new SearchPage(true, true);
            searchPage.SetTitle("Choose Category")
                      .SetCallback((obj) =>
                      {
                          CategoryRequesterModel selected = null;
                          foreach (var category in Categories)
                          {
                              if (category.ID.Equals(obj?.ID))
                              {
                                  selected = category;
                              }
                          }
                          CurrentWO.CategoryRequester = selected;
                          callback?.Invoke(selected?.RC_Name);

                          IsUpdated = true;
                      })
                      .SetData(async (reload, result) =>
            {
                // Builds the selection list from the cached categories and marks the order's
                // current category.
                void Result()
                {
                    var storage = new BindList<SelectionModel>();
                    foreach (var cat in Categories)
                    {
                        bool selected = false;
                        if (CurrentWO.CategoryRequester != null)
                            selected = cat.ID.Equals(CurrentWO.CategoryRequester.ID);

                        storage.Add(new SelectionModel
                        {
                            ID = cat.ID,
                            Text = cat.RC_Name,
                            IsSelected = selected
                        });
                    }

                    result?.Invoke(storage);
                }

                // Categories are cached and fetched again only when the list is empty or the user
                // pulls to reload. On failure the picker gets null.
                if (Categories.IsEmpty || reload)
                {
                    Categories.Clear();
                    // The loader callback gets a success flag, the data and a message. Only a
                    // success fills the cache and shows the list.
                    await DataService.GetCategoryRequest((s, d, m) =>
                    {
                        if (s)
                        {
                            Categories.AddRange(d, false);
                            Result();
                        }
                        else
                        {
                            result?.Invoke(null);
                        }
                    }, Session);
                }
                else
                {
                    Result();
                }

            });

            await PageService.PushAsync(searchPage);
        });

        #endregion
        #region Priority
        /// <summary>
        /// Opens the priority picker. Priorities come from the shared cache, which is refilled on
        /// reload or when it is empty.
        /// </summary>
        ICommand PriorityCommand => new Command<Action<string>>(async (callback) =>
        {
            var searchPage = new SearchPage(false, false, false);
            searchPage.SetTitle("Priority")
                      .SetCallback((selected) =>
                      {
                          // Looks up the chosen priority by ID. With no selection or no match, the
                          // order's priority becomes null and the row text is cleared.
                          var p = Priorities.Find((item) => item.ID == selected?.ID);

                          CurrentWO.Priority = p;
                          callback?.Invoke(p?.Name);

                          IsUpdated = true;
                      })
                      .SetData(async (reload, get) =>
            {
                void Result()
                {
                    var storage = new BindList<SelectionModel>();
                    foreach (var priority in Priorities)
                    {
                        storage.Add(new SelectionModel
                        {
                            ID = priority.ID,
                            Text = priority.Name,
                            IsSelected = priority.ID == CurrentWO.Priority?.ID
                        });
                    }

                    get?.Invoke(storage);
                }

                if (reload || Priorities.IsEmpty)
                {
                    Priorities.Clear();
                    await DataService.GetPriority(Session, (s, d, m) =>
                     {
                         // On failure the picker's callback is never called, so the list stays
                         // empty.
                         if (!s) return;
                         Priorities.AddRange(d, false);
                         Result();
                     });
                }
                else
                {
                    Result();
                }

            });

            await PageService.PushAsync(searchPage);
        });

        #endregion
        #region Detail Permit
        /// <summary>
        /// Shows the loaded permit's details in a list page. Nothing opens for an error permit.
        /// </summary>
        ICommand DetailPermit => new Command(async () =>
        {
            if (SavedFSPermit.IsError)
                return;

            var listPage = new WOListPage("FS Permits");

            var items = new BindList<WOListItem>
            {
                new WOListItem("Activity Name", SavedFSPermit?.EventName),
                new WOListItem("Permit#", SavedFSPermit?.PermitNumber)
            };

            // DateTime.MinValue marks a time that was not set. The setup/teardown row is shown
            // only when both times are set.
            if (SavedFSPermit.EventStart != DateTime.MinValue && SavedFSPermit.EventEnd != DateTime.MinValue)
                items.Add(new WOListItem("Setup/Teardown Time", $"{SavedFSPermit.EventStart:HH:mm:ss} - {SavedFSPermit.EventEnd:HH:mm:ss}"));

            if (SavedFSPermit.Equipments != null)
            {
                var e = "";
                foreach (FSEquipment eq in SavedFSPermit.Equipments)
                {
                    // Builds a comma-separated list. Example: names A, B give "A, B".
                    e += (e.IsEmpty() ? eq.Name : $", {eq.Name}");
                }
                items.Add(new WOListItem("Equipment Used", e));
            }

            listPage.SetData(items);
            await PageService.PushAsync(listPage);
        });

        #endregion

        #region Add Worker
        /// <summary>
        /// Adds a worker when obj is null (from the Staff head or the Assign button) or edits the
        /// given worker's entry (from a staff row). Edit mode is switched on first; if DoEdit
        /// refuses, nothing opens.
        /// </summary>
        public ICommand AddWorkerCommand => new Command<WorkerDetailModel>(async obj =>
        {
            if (!IsEdit)
            {
                if (!await DoEdit())
                    return;
            }

            // The page gets the order's post notes and HTML notes. Notes edited there come back on
            // the returned entry and replace the order's PostNotes.
            var addWOPage = new AddWOStaff(obj, CurrentWO.PostNotes, CurrentWO.HtmlNotes);

            // The index is taken when the page opens. If the Workers list changes while the page
            // is open, a later update or delete uses this old position.
            var index = CurrentWO.Workers.FindIndex((item) => item.Worker.ID == obj?.Worker.ID);
            // Save callback: update is false for a new worker and true for an edited one.
            // Returning true lets the page close.
            addWOPage.SetCallback((o, update) =>
            {
                if (!update)
                {
                    // Adding a worker who is already in the list is refused, and the page is told
                    // to stay open by returning false.
                    if (CurrentWO.Workers.FindIndex((item) => item.Worker.ID == o?.Worker.ID) >= 0)
                    {
                        ShowMessage($"Worker '{o.Worker.FullName}' has been added before.");
                        return false;
                    }

                    CurrentWO.Workers.Add(o);
                    CurrentWO.PostNotes = o.PostNotes;
                }
                else if (index >= 0)
                {
                    // Replaces the entry at the position found when the page opened.
                    CurrentWO.Workers[index] = o;
                    CurrentWO.PostNotes = o.PostNotes;
                }

                // Adding the first worker moves an ASSIGNED order to IN_PROGRESS, and removing the
                // last one moves it back. No other status is changed here.
                if (CurrentWO.Workers.IsNotEmpty && CurrentWO.Status == WOStatus.WOStatusAssigned)
                {
                    CurrentWO.Status = WOStatus.WOStatusInProgress;
                }
                // Rebuilding the page recalculates the staff cost and total.
                UpdateItemsBinding();
                IsUpdated = true;
                return true;
            }, (o) =>
            {
                // Delete callback: runs only when the page was opened for a worker already in the
                // list.
                if (index > -1)
                {
                    CurrentWO.Workers.RemoveAt(index);

                    IsUpdated = true;

                    if (CurrentWO.Workers.IsEmpty && CurrentWO.Status == WOStatus.WOStatusInProgress)
                    {
                        CurrentWO.Status = WOStatus.WOStatusAssigned;
                    }

                    UpdateItemsBinding();
                }
            });

            await PageService.PushAsync(addWOPage);
        });
        #endregion

        #region Add Material
        /// <summary>
        /// Adds a material (o null) or edits one. Users in the Worker role get no reaction. Edit
        /// mode is switched on first, as for workers.
        /// </summary>
        public ICommand AddMaterialCommand => new Command<MaterialModel>(async (o) =>
        {
            if (Role == WORole.WORoleWorker)
                return;

            if (!IsEdit)
            {
                if (!await DoEdit())
                    return;
            }
            // Materials are matched by name, so two materials with the same name always resolve to
            // the first one.
            var index = o == null ? -1 : CurrentWO.Materials.FindIndex((item) => item.MaterialName == o.MaterialName);
            // The callback's update flag tells a new material from an edited one. Either way the
            // page is rebuilt and the core dirty flag set.
            var addMaterialDetailPage = new AddWOMaterial((obj, update) =>
            {
                if (!update)
                {
                    CurrentWO.Materials.Add(obj);
                    UpdateItemsBinding();
                }
                else if (index >= 0)
                {
                    CurrentWO.Materials[index] = obj;
                    UpdateItemsBinding();
                }
                IsUpdated = true;

            }, o);

            await PageService.PushAsync(addMaterialDetailPage);
        });
        #endregion

        #region Delete Material
        /// <summary>
        /// Removes the first material with the same name as the one given, but only in edit mode.
        /// It marks the order dirty so the removal is sent on the next save.
        /// </summary>
        public ICommand DeleteMaterialCommand => new Command<MaterialModel>((WorkOrder.Model.MaterialModel o) =>
        {
            if (!IsEdit)
                return;

            var index = CurrentWO.Materials.FindIndex(item => item.MaterialName == o.MaterialName);
            if (index >= 0)
            {
                CurrentWO.Materials.RemoveAt(index);

                UpdateItemsBinding();
                IsUpdated = true;
            }
        });
        #endregion
        #region Remove Work Order
        /// <summary>
        /// Deletes the order on the server. The callback reacts to each state the call reports: a
        /// final result, an error, or progress in between.
        /// </summary>
        private async Task RemoveWO()
        {
            // The ID is kept for the success message, which is shown from inside the callback.
            var id = CurrentWO.ID;
            await DataService.DeleteWorkOrder(CurrentWO.ID, Session, (obj) =>
            {
                if (!obj.IsError && obj.State == ApiState.Result)
                {
                    IsLoading = false;
                    // After the user closes the success message, the owner is told that the order
                    // is gone with (null, true).
                    ShowMessage($"Delete WorkOrder #{id} successfully.", null, () =>
                    {
                        Callback?.Invoke(null, true);
                    });
                }
                else if (obj.IsError || obj.State == ApiState.Error)
                {
                    IsLoading = false;
                    ShowMessage(obj.ErrorMessage, "Error");
                }
                else
                {
                    // A response that is neither an error nor a final state counts as still in
                    // progress, so the loading view stays on.
                    IsLoading = true;
                }
            });
        }
        #endregion
        #endregion
        #region Update Status
        private string[] _actionList;
        private KeyValuePair<string, string> _currentStatus;
        /// <summary>
        /// Holds the status change waiting for the notes popup. Key is the status string later sent
        /// by StatusNotesCommand, and Value is the notes, which ChangeStatusCommand leaves as null.
        /// </summary>
        KeyValuePair<string, string> CurrentStatus
        {
            get => _currentStatus;
            set
            {
                // The comparison uses the getter, which returns the same field, so it behaves like
                // a direct field compare.
                if (EqualityComparer<KeyValuePair<string, string>>.Default.Equals(CurrentStatus, value))
                    return;
                _currentStatus = value;
                OnPropertyChanged();
            }
        }

        private double _totalCost;
        /// <summary>
        /// Sum of the cost groups shown, written by AddCost on every rebuild.
        /// </summary>
        public double TotalCost
        {
            get => _totalCost;
            set
            {
                if (_totalCost == value)
                    return;
                _totalCost = value;
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds the cost groups and their total. The order of the calls fixes the order of the
        /// groups in DataItems: staff, materials, then inventory or supply parts.
        /// </summary>
        void AddCost()
        {
            var staffTotal = UpdateStaffCost();
            var materialTotal = UpdateMaterialCost();
            // Inventory cost counts only for Admin or Supervisor on non-equipment orders, and
            // supply/part cost only on equipment orders. Each helper also adds its group to
            // DataItems, so a group is shown only when its cost is counted.
            var inventoryTotal = (Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor) && !CurrentWO.IsEquipment ? UpdateInventoryCost() : 0;
            var supplyPartTotal = HasSupplyPart && ((Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor) && CurrentWO.IsEquipment) ? UpdateSupplyPartCost() : 0;
            // Example: staff 100, materials 20.50 and no inventory or supply parts give a total of
            // 120.50.
            TotalCost = inventoryTotal + materialTotal + staffTotal + supplyPartTotal;
        }

        /// <summary>
        /// The message shown when a staff row is tapped without edit permission: requesters are
        /// refused outright, other roles are limited to their own entry.
        /// </summary>
        string EditWorkerMessage => Role != WORole.WORoleRequester ?
                       "You are only allowed to edit your working detail." : "You are not allowed to edit worker.";

        /// <summary>
        /// Adds the staff group and returns the sum of the workers' TotalCost.
        /// </summary>
        double UpdateStaffCost()
        {
            double total = 0;

            var items = new BindList<DetailPageItem>();

            foreach (var worker in CurrentWO.Workers)
            {
                total += worker.TotalCost;

                // Staff rows never show a delete icon; a worker is removed through the worker
                // page's delete action. Tapping a row passes its worker to AddWorkerCommand when
                // the user may edit that worker, and otherwise shows EditWorkerMessage.
                items.Add(new DetailPageCostItem<WorkerDetailModel>()
                {
                    Text = worker.Worker.FullName,
                    ShowDelete = false,
                    Value = worker,
                    Allow = IsEdit,
                    ItemCommand = Permission.CanEditWorkerCostItem(worker.Worker.ID) ? AddWorkerCommand : new Command(() =>
                    {
                        ShowMessage(EditWorkerMessage);
                    })
                });
            }

            var group = new BindList<DetailPageItem>();
            // The head's text is the group total. Example: 1234.5 gives "$ 1,234.50" (separators
            // follow the current culture). Only Admin and Supervisor see the amount. Tapping the
            // head runs AddWorkerCommand with null, which adds a worker.
            group.Add(new DetailPageCostHead<WorkerDetailModel>()
            {
                Title = "Staff",
                Allow = Permission.CanEditWorkerCostHead,
                Text = total != 0 ? $"$ {total:#,0.00}" : "$ 0.00",
                ShowAmount = Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor,
                ItemCommand = AddWorkerCommand
            });

            if(!items.IsEmpty)
                group.AddRange(items, false);

            DataItems.Add(new DetailPageGroup(GroupStaff, group));
            
            return total;
        }

        /// <summary>
        /// Adds the materials group and returns the sum of each material's Cost. Rows show a delete
        /// icon only when material cost items may be edited.
        /// </summary>
        double UpdateMaterialCost()
        {
            double total = 0;

            var items = new BindList<DetailPageItem>();

            foreach (var material in CurrentWO.Materials)
            {
                total += material.Cost;

                items.Add(new DetailPageCostItem<MaterialModel>()
                {
                    Text = material.MaterialName,
                    ShowDelete = Permission.CanEditMaterialCostItem,
                    Value = material,
                    Allow = IsEdit,
                    ItemCommand = Permission.CanEditMaterialCostItem ? AddMaterialCommand : new Command(() =>
                    {
                        ShowMessage("You are not allowed to edit this data.");
                    })
                });
            }

            var group = new BindList<DetailPageItem>();
            group.Add(new DetailPageCostHead<MaterialModel>()
            {
                Title = "Materials",
                Allow = Permission.CanEditMaterialCostHead,
                Text = total != 0 ? $"$ {total:#,0.00}" : "$ 0.00",
                ShowAmount = Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor,
                ItemCommand = AddMaterialCommand
            });

            if (!items.IsEmpty)
                group.AddRange(items, false);
            DataItems.Add(new DetailPageGroup(GroupMaterial, group));
            
            return total;
        }

        /// <summary>
        /// Adds the inventory group and returns the sum of the lines' TotalCost. Rows are tappable
        /// according to the inventory permission, and show a delete icon only in edit mode.
        /// </summary>
        double UpdateInventoryCost()
        {
            double total = 0;

            var items = new BindList<DetailPageItem>();

            if (!CurrentWO.Inventory.IsEmpty)
            {
                foreach (var inventory in CurrentWO.Inventory)
                {
                    total += inventory.TotalCost;

                    items.Add(new DetailPageCostItem<InventoryModel>()
                    {
                        Text = inventory.Name,
                        Allow = Permission.CanEditInventory,
                        ShowDelete = IsEdit,
                        ItemCommand = AddInventoryCommand,
                        Value = inventory,
                        DeleteCommand = DeleteInventoryCommand
                    });
                }
            }

            var group = new BindList<DetailPageItem>();
            group.Add(new DetailPageCostHead<InventoryModel>()
            {
                Title = "Inventory",
                Allow = true,
                Text = Role != WORole.WORoleWorker ? (total != 0 ? $"$ {total:#,0.00}" : "$ 0.00") : null,
                ShowAmount = Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor,
                ItemCommand = AddInventoryCommand
            });

            if (!items.IsEmpty)
                group.AddRange(items, false);
            DataItems.Add(new DetailPageGroup(GroupInventory, group));
            
            return total;
        }

        /// <summary>
        /// The negative button's Delete action. The user picks between removing the order (after a
        /// confirm) and cancelling it, which is sent as the "cancel" status without notes.
        /// </summary>
        ICommand DeleteCommand => new Command(async () =>
        {
            var res = await PageService.DisplayActionSheet(null, "Back", null, "Remove WO", "Cancel WO");
            if (res == "Remove WO")
            {
                ShowConfirm("Are you sure want to delete this WorkOrder?", null, async () => await RemoveWO());
            }
            else if (res == "Cancel WO")
            {
                await ChangeStatusCommand("cancel");
            }
        });

        BindList<DetailPageGroup> AddButtons()
        {
            // Which buttons are shown depends on the user's approval permission for this order. A
            // group with no titles is left out, and FOOT is always added last.
            var actionlist = Session.UserInfo.ApprovalPermission(CurrentWO);

            // The button titles come from the permitted actions. An action that is not listed in
            // the switches below gets a null command.
            var item = new DetailPageItemButton
            {
                NegativeTitle = actionlist.NegativeAction.GetActionTitle(),
                PositiveTitle = actionlist.PositiveAction.GetActionTitle(),

                NegativeCommand = actionlist.NegativeAction switch
                {
                    Model.WOActionEnum.Delete => DeleteCommand,
                    Model.WOActionEnum.Reject => RejectCommand,
                    _ => null,
                },
                PositiveCommand = actionlist.PositiveAction switch
                {
                    Model.WOActionEnum.Activate => ActivateCommand,
                    Model.WOActionEnum.Approve => ApproveCommand,
                    Model.WOActionEnum.Assign => AssignCommand,
                    Model.WOActionEnum.Update => UpdateCommand,
                    _ => null
                }
            };

            if (!item.NegativeTitle.IsEmpty() || !item.PositiveTitle.IsEmpty())
                return new BindList<DetailPageGroup>
                {
                    new DetailPageGroup("BUTTONS", new BindList<DetailPageItem>{ item }),
                    new DetailPageGroup("FOOT", new BindList<DetailPageItem>())
                };

            return new BindList<DetailPageGroup>
            {
                new DetailPageGroup("FOOT", new BindList<DetailPageItem>())
            };
        }

        /// <summary>
        /// Rebuilds every row from CurrentWO and attaches the row commands. Group titles are the
        /// keys other members look rows up by: the permit row follows status, requester and, when
        /// there is a route, the approvals in group 1; Location is the second DATA row; Equipment
        /// the third NOTIF row.
        /// </summary>
        void UpdateItemsBinding()
        {
            // The list is emptied first, and each group below is appended in order, so bound views
            // are reset on every rebuild.
            DataItems.Clear();
            // When the order carries a different loaded permit than the one kept, the kept one is
            // replaced first. That also updates Permits before the permit row is built.
            if (PermitLoaded && SavedFSPermit != CurrentWO.FSPermit)
                SavedFSPermit = CurrentWO.FSPermit;

            DataItems.Add(new DetailPageGroup("ID", new BindList<DetailPageItem>
            {
                new DetailPageItem(WODetailPageItemType.ID) { Title = "Work Order", Text = WoID }
            }));

            // Also read by LoadPermitCommand to find where the permit row sits in INFO.
            HasApproval = !CurrentWO.ApprovalRoutes.IsEmpty;
            var info = new BindList<DetailPageItem>
            {
                new DetailPageItem(WODetailPageItemType.Status) { Title = "Status", Text = Status, CellColor = Color.FromHex(StatusColor) },
                new DetailPageItemAction { Title = "Requester", Text = Requester?.FullName, Allow = true, ItemCommand = RequesterDetailCommand }
            };
            if (HasApproval)
                info.Add(new DetailPageItemAction { Title = "Approval Route", Text = Approvals, Allow = true, ItemCommand = ApprovalDetailCommand });
            // Until LoadPermitCommand has run the permit row waits; it then replaces or removes it.
            if (!PermitLoaded)
                info.Add(new DetailPageItemInfo(WODetailPageItemType.Permit) { Title = "FS Permit", Text = "Loading..." });
            else if (!CurrentWO.FSPermit.IsError && Permits.IsNotEmpty())
                info.Add(new DetailPageItemInfo(WODetailPageItemType.Permit) { Title = "FS Permit", Text = Permits, Allow = true, ItemCommand = DetailPermit });
            DataItems.Add(new DetailPageGroup("INFO", info));

            var recurring = CurrentWO.IsRecurring || CurrentWO.IsEquipment;
            // The DATA rows keep this order; DeleteLocation relies on Location being the second
            // one. Each option row gets the command's Execute as its callback, so the command
            // receives the action that updates that row's text.
            DataItems.Add(new DetailPageGroup(GroupData, new BindList<DetailPageItem>
            {
                OptionItem("Building", Building, Permission.CanEditBuilding, BuildingCommand),
                OptionItem("Location", Location, Permission.CanEditLocation, LocationCommand),
                OptionItem("Category", Category, Permission.CanEditCategory, CategoryCommand),
                OptionItem("Priority", Priority, Permission.CanEditPriority, PriorityCommand),
                new DetailPageItemOption(WODetailPageItemType.Popup) { Title = "Description", Text = Description, Allow = Permission.CanEditDescription, Callback = EditDescriptionCommand.Execute },
                new DetailPageItemOption(recurring ? WODetailPageItemType.CompletionRecurring : WODetailPageItemType.Completion)
                {
                    Title = recurring ? "Schedule" : "Completion", Text = Completion, Allow = Permission.CanEditCompletion, Callback = CompletionCommand.Execute
                }
            }));

            // The notification row comes first. The Equip Type and Equipment rows follow unless
            // the permission hides them; SetSelectedEquipment relies on that order.
            var notif = new BindList<DetailPageItem> { GetNotifinationItem };
            if (!Permission.IsHideEquipment)
                notif.AddRange(GetEquipmentItems(), false);
            DataItems.Add(new DetailPageGroup(GroupNotif, notif));

            // The first NOTES row shows the order's HTML notes. An editable Notes row is added
            // only for users who may edit notes.
            var notes = new BindList<DetailPageItem> { new DetailPageItem(WODetailPageItemType.HtmlNotes) { HtmlNotes = CurrentWO.HtmlNotes } };
            if (Permission.CanEditNotes)
            {
                var input = new DetailPageItem(WODetailPageItemType.Input) { Title = "Notes", Text = CurrentWO.PostNotes, Allow = true };
                // Any property change on this row, including its Text edited by the view, copies
                // the text into the order's PostNotes and marks the order dirty.
                input.PropertyChanged += (s, e) =>
                {
                    CurrentWO.PostNotes = input.Text;
                    IsUpdated = true;
                };
                notes.Add(input);
            }
            // Who may change the file (FileCommand) may also delete it.
            var isRequester = Role != WORole.WORoleWorker && (Role == WORole.WORoleRequester || Permission.IsTheRequester);
            notes.Add(new DeletableDetailPageItemAction(WODetailPageItemType.File)
            {
                Title = "File", Text = ImgPath, Allow = true, ItemCommand = FileCommand, DownloadCommand = DownloadCommand,
                DeleteCommand = DeleteFileCommand, CanDeleteFile = CurrentWO.WOFile != null && isRequester
            });
            DataItems.Add(new DetailPageGroup("NOTES", notes));

            HasCost = true;
            // The cost groups are added after NOTES and before the buttons.
            AddCost();
            // The button groups go last, with FOOT as the final group.
            DataItems.AddRange(AddButtons(), false);

            // The carousel raises the loading flag for the page it shows; the permit and the
            // supply parts load once its data is bound.
            if (IsLoadingPage)
                LoadPermitCommand.Execute(null);
        }

        /// <summary>
        /// Builds a picker row whose tap runs the command with an action that sets the row's Text.
        /// </summary>
        DetailPageItemOption OptionItem(string title, string text, bool allow, ICommand command) =>
            new DetailPageItemOption(WODetailPageItemType.Option) { Title = title, Text = text, Allow = allow, Callback = command.Execute };

        private bool _showStatusNotes;
        /// <summary>
        /// Shows or hides the status-notes popup. ChangeStatusCommand opens it; StatusNotesCommand
        /// and Start close it.
        /// </summary>
        [Reactive]
        public bool ShowStatusNotes
        {
            get => _showStatusNotes;
            set
            {
                if (_showStatusNotes == value)
                    return;
                _showStatusNotes = value;
                OnPropertyChanged();
            }
        }
        private string _notesTitle;
        /// <summary>
        /// Heading of the status-notes popup, such as "Reject Notes" or "Aproval Notes".
        /// </summary>
        [Reactive]
        public string NotesTitle
        {
            get => _notesTitle;
            set
            {
                if (string.Equals(_notesTitle, value))
                    return;
                _notesTitle = value;
                OnPropertyChanged();
            }
        }
        private bool _enable;
        /// <summary>
        /// The popup's confirm button is enabled only while the notes contain text.
        /// </summary>
        [Reactive]
        public bool EnableSaveNotes
        {
            get => _enable;
            set
            {
                if (_enable == value)
                    return;
                _enable = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The notes typed in the popup. Each change updates EnableSaveNotes through the SetValue
        /// callback.
        /// </summary>
        public string StatusNotes
        {
            get => _statusNotes;
            set
            {
                if (string.Equals(_statusNotes, value))
                    return;
                SetValue(ref _statusNotes, value, nameof(StatusNotes), () =>
                {
                    EnableSaveNotes = _statusNotes.IsNotEmpty();
                });
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// true means the notes popup was confirmed and empty notes are refused. false only closes
        /// the popup and clears the notes.
        /// </summary>
        public ICommand StatusNotesCommand => new Command<bool>(async (notesRequired) =>
        {
            if (StatusNotes.IsEmpty() && notesRequired)
                return;

            ShowStatusNotes = false;
            if (notesRequired)
            {
                IsLoading = true;
                // Sends the status saved by ChangeStatusCommand, taken from the key of
                // CurrentStatus, together with the typed notes.
                var res = await DataService.ChangeStatus(CurrentWO.ID, CurrentStatus.Key, Session, StatusNotes);
                IsLoading = false;
                if (res == null)
                {
                    ShowMessage("Update status failed.", "Error");
                }
                else
                {
                    // The server reply is applied to both the working copy and the original, so a
                    // later Revert does not bring back the old status.
                    CurrentWO.Status = res.Status;
                    CurrentWO.PostNotes = res.PostNotes;
                    CurrentWO.ApprovalRoutes.Clear();
                    CurrentWO.ApprovalRoutes.AddRange(res.ApprovalRoutes.Select((item) => item), false);
                    WorkOrder.Status = res.Status;
                    WorkOrder.PostNotes = res.PostNotes;
                    WorkOrder.ApprovalRoutes.Clear();
                    WorkOrder.ApprovalRoutes.AddRange(res.ApprovalRoutes.Select((item) => item), false);
                    Callback?.Invoke(WorkOrder, false);
                    Device.BeginInvokeOnMainThread(UpdateItemsBinding);
                }
            }

            // The notes are cleared after a send attempt and after a dismissal. Only the early
            // return for empty required notes keeps them.
            StatusNotes = null;
        });

        /// <summary>
        /// Status actions are blocked in edit mode, so unsaved edits are not mixed with a
        /// server-side status change.
        /// </summary>
        void ShowEditMesssage(string action)
        {
            ShowMessage($"Please finish and save your editing before {action} this WorkOrder.");
        }

        /// <summary>
        /// Asks for confirmation, then opens the notes popup for the "reject" status. The change is
        /// sent only when the notes are confirmed.
        /// </summary>
        ICommand RejectCommand => new Command(async () =>
        {
            if (IsEdit)
            {
                ShowEditMesssage("reject");
                return;
            }

            // On Android a confirm dialog is used; other platforms use an action sheet.
            if (Device.RuntimePlatform == Device.Android)
            {
                ShowConfirm("You're about to reject this Work Order.", null, async () => await ChangeStatusCommand("reject", true, "Reject Notes"));
            }
            else
            {
                var res = await PageService.DisplayActionSheet("You're about to reject this Work Order.", "Cancel", null, "Reject WO");
                if (res == "Reject WO")
                {
                    await ChangeStatusCommand("reject", true, "Reject Notes");
                }
            }
        });

        /// <summary>
        /// Sends "approve", first asking for notes when the order has an approval route.
        /// </summary>
        ICommand ApproveCommand => new Command(async () =>
        {
            if (IsEdit)
            {
                ShowEditMesssage("approve");
                return;
            }

            // An order with no approval route is approved right away; otherwise approval notes are
            // asked for first.
            if (CurrentWO.ApprovalRoutes.IsEmpty)
            {
                await ChangeStatusCommand("approve");
            }
            else
            {
                await ChangeStatusCommand("approve", true, "Aproval Notes");
            }
        });

        /// <summary>
        /// Sends "reactivate" straight away, without notes.
        /// </summary>
        ICommand ActivateCommand => new Command(async () =>
        {
            if (IsEdit)
            {
                ShowEditMesssage("reactivate");
                return;
            }

            await ChangeStatusCommand("reactivate");
        });

        /// <summary>
        /// The Assign button forwards its parameter to AddWorkerCommand. With null, that opens the
        /// page for adding a worker and switches on edit mode first if needed.
        /// </summary>
        ICommand AssignCommand => new Command(AddWorkerCommand.Execute);

        /// <summary>
        /// Lets users other than requesters choose Complete, Follow Up Needed or On Hold, which are
        /// sent as "complete", "followup" or "onhold". Any other choice, such as Cancel, maps to
        /// null and sends nothing.
        /// </summary>
        ICommand UpdateCommand => new Command(async () =>
        {
            if (IsEdit)
            {
                ShowEditMesssage("update");
                return;
            }

            if (Role != WORole.WORoleRequester)
            {
                var res = await PageService.DisplayActionSheet("Choose status update", "Cancel", null, "Complete", "Follow Up Needed", "On Hold");
                var statusUpdate = res switch
                {
                    "Complete" => "complete",
                    "Follow Up Needed" => "followup",
                    "On Hold" => "onhold",
                    _ => null,
                };
                if (!statusUpdate.IsEmpty())
                {
                    await ChangeStatusCommand(statusUpdate);
                }
            }
        });

        /// <summary>
        /// With addNotes set, this only records the pending status and opens the notes popup;
        /// StatusNotesCommand sends it later. The status itself is kept as the key of
        /// CurrentStatus.
        /// </summary>
        async Task ChangeStatusCommand(string status, bool addNotes = false, string notesTitle = null)
        {
            // Notes are always null in this method. Notes typed in the popup are sent by
            // StatusNotesCommand instead.
            string notes = null;
            CurrentStatus = new KeyValuePair<string, string>(status, notes);

            if (addNotes)
            {
                NotesTitle = notesTitle.Coalesce("Notes");
                // The popup is shown on the main thread, because this method can be reached from
                // dialog callbacks.
                Device.BeginInvokeOnMainThread(() => ShowStatusNotes = true);
            }
            else
            {
                IsLoading = true;
                var id = CurrentWO.ID;
                var res = await DataService.ChangeStatus(id, status, Session, notes);
                IsLoading = false;
                if (res == null)
                {
                    ShowMessage("Update status failed.", "Error");
                }
                else
                {
                    // As in StatusNotesCommand, the reply is written into both orders before the
                    // owner is told and the rows are rebuilt.
                    CurrentWO.Status = res.Status;
                    CurrentWO.PostNotes = res.PostNotes;
                    CurrentWO.ApprovalRoutes.Clear();
                    CurrentWO.ApprovalRoutes.AddRange(res.ApprovalRoutes.Select((item) => item), false);
                    WorkOrder.Status = res.Status;
                    WorkOrder.PostNotes = res.PostNotes;
                    WorkOrder.ApprovalRoutes.Clear();
                    WorkOrder.ApprovalRoutes.AddRange(res.ApprovalRoutes.Select((item) => item), false);
                    Callback?.Invoke(WorkOrder, false);
                    Device.BeginInvokeOnMainThread(UpdateItemsBinding);
                }
            }
        }
        #endregion
        #region Choose File Command
        /// <summary>
        /// Handles a tap on the File row. A requester with no attachment goes straight to the
        /// picker. Otherwise the order's file can be replaced (requesters only) or displayed.
        /// </summary>
        private ICommand FileCommand => new Command(async () =>
        {
            // Workers are never treated as the requester here, even if they created the order.
            var isRequester = Role != WORole.WORoleWorker && (Role == WORole.WORoleRequester || Permission.IsTheRequester);

            if (ImgPath == "---" && isRequester)
            {
                // Opens the file picker of the file trait this class implements.
                this.PickFile().Execute(null);
            }
            else
            {
                // With no file attached the result is "", so nothing happens. Non-requesters can
                // only display the file.
                var result = CurrentWO.WOFile != null ? isRequester ?
                                        await PageService.DisplayActionSheet(null, "Cancel", null, "Change", "Display") :
                                        await PageService.DisplayActionSheet(null, "Cancel", null, "Display") : "";

                if (result == "Change")
                {
                    this.PickFile().Execute(null);
                }
                else if (result == "Display")
                {
                    DownloadCommand.Execute(null);
                }
            }
        });
        #endregion
        #region Delete File Command
        /// <summary>
        /// Deletes the attachment, either at once on the server or as a pending edit marked for the
        /// next save.
        /// </summary>
        ICommand DeleteFileCommand => new Command(async () =>
        {
            // Outside edit mode the file is removed on the server right away. In edit mode the
            // change is only marked and is sent on the next save.
            if (!IsEdit)
            {
                IsLoading = true;
                CurrentWO.WOFileDeleted = true;
                CurrentWO.WOFile = null;
                "Updating WO...".DebugPrint();
                // The recurringUpdate argument gets WOFileDeleted, which was set to true just
                // above.
                var res = await DataService.UpdateWorkOrder(CurrentWO, Session, isDeleteAttachment: true, recurringUpdate: CurrentWO.WOFileDeleted);

                if (res.ContainsKey("workorder_id"))
                {
                    "Updating WO Success".DebugPrint();
                    // The page is rebuilt from a clone of the working copy without the file. That
                    // clone also becomes the stored WorkOrder, which is then passed to the owner.
                    SetData(CurrentWO.CloneWO(), true);
                    Callback?.Invoke(WorkOrder, false);
                }
                else
                {
                    var message = $"Updating WO failed: {res}";
                    message.DebugPrint();
                    ShowMessage(message);
                }

                IsLoading = false;
            }
            else
            {
                CurrentWO.WOFileDeleted = true;
                CurrentWO.WOFile = null;
                // Drops any picked file that had not been uploaded. The FilePath handler also
                // clears FileUpdated.
                FilePath = null;
                // WOFile was just set to null, so this always takes the "---" branch.
                if (CurrentWO?.WOFile != null)
                {
                    ImgPath = CurrentWO?.WOFile.FileName.Coalesce(CurrentWO?.WOFile.FileLink.Coalesce("---"));
                }
                else
                {
                    ImgPath = "---";
                }

                UpdateItemsBinding();
            }
        });
        #endregion

        #region  Downaload command
        /// <summary>
        /// Opens the attachment. It uses the cached download if there is one, otherwise the locally
        /// picked file, and otherwise downloads the file into the cache first.
        /// </summary>
        ICommand DownloadCommand => new Command(async () =>
        {
            var uri = ImgPath;
            // The local cache path is built from the order ID and the attachment name, so the file
            // is downloaded once and then reused, and another order's file of the same name is
            // not shown instead.
            var filePath = AppService.PathCombine($"{WoID}/{uri}");

            if (File.Exists(filePath))
            {
                await DeclareViewingPage(filePath, Uri.UriSchemeFile);
            }
            else if (File.Exists(FilePath))
            {
                await DeclareViewingPage(FilePath, Uri.UriSchemeFile);
            }
            else
            {
                IsLoading = true;
                // Creates the order's cache folder, so the download has a place to write to.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                // int.Parse throws if the order ID is not numeric.
                var api = $"{DataService.API.GetFileURL(int.Parse(WoID))}/{uri}";
                ImgPath.DebugPrint("Download");
                using (var client = new WebClient())
                {
                    // The download is authorised with the session's access token as a Bearer
                    // header.
                    client.Headers.Add(HttpRequestHeader.Authorization, $"Bearer {Session.AccessToken}");
                    client.DownloadProgressChanged += (sender, e) =>
                    {
                        $"{e.ProgressPercentage} %".DebugPrint("Download");
                    };
                    // The page opens from the completion event, and not after the await, so the
                    // viewer opens only once.
                    client.DownloadFileCompleted += async (sender, e) =>
                    {
                        IsLoading = false;
                        "Download complete.".DebugPrint();
                        await DeclareViewingPage(filePath, Uri.UriSchemeFile);
                    };

                    // The await finishes with the download. The viewer is opened by the completion
                    // handler above.
                    await client.DownloadFileTaskAsync($"{api}", filePath);
                }
            }
        });

        /// <summary>
        /// Opens the image viewer for a local file. The page title is the part of the path after
        /// the last '/'.
        /// </summary>
        async Task DeclareViewingPage(string filePath, string uriScheme)
        {
            // Example: "/cache/12/Photo.JPG" gives the extension "jpg"; a path without an
            // extension gives "".
            var fileExt = Path.HasExtension(filePath) ? Path.GetExtension(filePath).Replace(".", "").ToLower() : "";
            // Only png, jpg and jpeg open a viewer; any other file type downloads without a
            // visible result.
            if(fileExt == "png" || fileExt == "jpg" || fileExt == "jpeg")
            {
                await PageService.PushAsync(new WOViewImagePage(filePath, filePath.Substring(filePath.LastIndexOf('/') + 1)));
            }

        }
    #endregion
        /// <summary>
        /// Alert and Confirm let the file and update traits show dialogs through this view model's
        /// ShowMessage and ShowConfirm.
        /// </summary>
        public void Alert(string message, string title, Action onAction = null, bool useYes = false) => ShowMessage(message, title, onAction, useYes);

        public void Confirm(string message, string title, string okButton, Action onOk, string cancelButton, Action onCancel)
            => ShowConfirm(message, title, okButton, onOk, cancelButton, onCancel);

        private bool _fileUpdated;
        private byte[] _fileObj;
        private string _file;

        /// <summary>
        /// True while a picked file waits to be uploaded on the next save. Only the FilePath
        /// handler sets it; DoEdit and UpdateWOApi read it.
        /// </summary>
        bool FileUpdated
        {
            get => _fileUpdated;
            set
            {
                if (_fileUpdated == value)
                    return;
                _fileUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.FileUpdated");
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Raw bytes of the picked file. When set, UpdateWOFile uploads these bytes instead of
        /// reading FilePath. They are cleared after a successful immediate upload, or after a file
        /// that was too large.
        /// </summary>
        public byte[] FileObject
        {
            get => _fileObj;
            set
            {
                if (Equals(_fileObj, value))
                    return;
                _fileObj = value;
                OnPropertyChanged();
            }
        }
        private bool _reachedMax;
        /// <summary>
        /// Raised when the picked file is too large. The SetValue callback warns the user and
        /// resets the flag.
        /// </summary>
        public bool ReachedMaxSize
        {
            get => _reachedMax; set
            {
                if (_reachedMax == value)
                    return;
                // The callback resets the flag after warning the user, so the next oversized file
                // raises the warning again.
                SetValue(ref _reachedMax, value, nameof(ReachedMaxSize), async () =>
                {
                    if (_reachedMax)
                    {
                        await PageService.ShowAlert("", "File size must lower than 4MB.", "OK");
                        ReachedMaxSize = false;
                    }
                });
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Puts the uploaded file's details on the working copy and reloads the page from a clone.
        /// That makes the stored WorkOrder carry the new file as well, and the owner is then given
        /// that order on the main thread.
        /// </summary>
        private ICommand UpdateLocalWoFile => new Command<WOFileModel>((@file) =>
        {
            CurrentWO.WOFile = file;
            SetData(CurrentWO.CloneWO(), true);
            Device.BeginInvokeOnMainThread(() =>
            {
                Callback?.Invoke(WorkOrder, false);
            });
        });
        /// <summary>
        /// Path of the file picked on this device. Assigning it starts an immediate upload outside
        /// edit mode, or marks the file for the next save in edit mode.
        /// </summary>
        public string FilePath
        {
            get => _file; set
            {
                if (string.Equals(_file, value))
                    return;

                SetValue(ref _file, value, nameof(FilePath), async () =>
                {
                    // Any new path first clears FileUpdated. Outside edit mode the file is
                    // uploaded immediately; in edit mode it is marked for the next save.
                    FileUpdated = false;
                    // The displayed name is the part after the last '/'. Example: "/a/b/x.png"
                    // gives "x.png".
                    ImgPath = _file.IsEmpty() ? "---" : _file.Substring(_file.LastIndexOf('/') + 1);
                    if (_file.IsNotEmpty())
                    {
                        if (!IsEdit)
                        {
                            IsLoading = true;
                            // Outside edit mode, UpdateWOFile always posts the file.
                            var updated = await UpdateWOFile(CurrentWO.ID);
                            if (updated != null)
                            {
                                ReachedMaxSize = false;
                                FileObject = null;

                                // The server reply keys are copied to the local file model: the
                                // upload ID, a description used as the name, and the stored file
                                // name used as the link.
                                var file = new WOFileModel
                                {
                                    ID = $"{updated["upload_id"]}",
                                    FileName = $"{updated["description"]}",
                                    FileLink = $"{updated["file_name"]}",
                                };

                                // Writes the new attachment into both orders and tells the owner.
                                UpdateLocalWoFile.Execute(file);
                            }
                            IsLoading = false;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The result message is shown whether the upload succeeded or
                                // failed.
                                ShowMessage(updated != null ? "WO File updated." : "Failed update WO File.");
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(UpdateItemsBinding);
                            // Set after the rebuild has been scheduled. DoEdit and UpdateWOApi
                            // then treat the file as a pending change.
                            FileUpdated = true;
                        }
                    }
                    else if (ReachedMaxSize)
                    {
                        ReachedMaxSize = false;
                        FileObject = null;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(UpdateItemsBinding);
                    }
                });
                OnPropertyChanged();
            }
        }
        #endregion

        #region Mutators  
        #region UIDesign  State      
        private bool _init;
        /// <summary>
        /// Set to true by Start whenever an order is loaded.
        /// </summary>
        bool Init
        {
            get => _init;
            set
            {
                if (_init == value)
                    return;
                _init = value;
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                OnPropertyChanged();
            }
        }

        private bool _hasApproval;
        /// <summary>
        /// Whether the order has an approval route. It decides whether the Approval Route row
        /// exists, and so where the permit row sits.
        /// </summary>
        bool HasApproval
        {
            get => _hasApproval;
            set
            {
                if (_hasApproval == value)
                    return;
                _hasApproval = value;
                OnPropertyChanged();
            }
        }

        private bool _canShowRequester = true;

        private bool CanShowRequester
        {
            get => _canShowRequester;
            set
            {
                if (_canShowRequester == value)
                    return;
                _canShowRequester = value;
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                OnPropertyChanged();
            }
        }

        private bool _canShowApproval = true;
        private bool CanShowApproval
        {
            get => _canShowApproval;
            set
            {
                if (_canShowApproval == value)
                    return;
                _canShowApproval = value;
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                OnPropertyChanged();
            }
        }

        #endregion
        #region User information
        private WOPermission _permission;
        /// <summary>
        /// Answers the can-edit questions for rows and actions, using the session, the live edit
        /// mode and the current working copy. It is rebuilt whenever the session or the order is
        /// replaced.
        /// </summary>
        WOPermission Permission
        {
            get => _permission;
            set
            {
                if (Equals(_permission, value))
                    return;
                _permission = value;
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Checks the order before a save. It first fetches the form options and user info and
        /// stores them in the session; if either fetch fails it returns false without a message.
        /// </summary>
        private async Task<bool> CheckRequiredFeild()
        {
            var opt = await DataService.GetFormOptions(Session);
            if (opt == null)
                return false;

            var userInfo = await DataService.GetUserInformation(Session);
            if (userInfo == null)
                return false;

            // The fetched user info and form options are saved into the session and passed to
            // WOBaseViewModel. That way the checks below, and the rest of the app, use the latest
            // required-field settings.
            Session.UserInfo = userInfo;
            Session.FormOptions = opt.Opts;
            Session.ShowCompletion = opt.ShowCompletion;
            await Session.UpdateSession(Session);
            WOBaseViewModel.UpdateSession(Session);

            // The checks run in this order, and the first one that fails shows its message and
            // stops the save. Description is required in every case; the other fields only when
            // the form options make them required.
            if (Session.OptsRequired(FormOption.OptsBuilding) && CurrentWO.Building == null)
            {
                ShowMessage("Building is required");
                return false;
            }
            if (Session.OptsRequired(FormOption.OptsLocation) && CurrentWO.Location == null)
            {
                ShowMessage("Location is required");
                return false;
            }
            if (Session.OptsRequired(FormOption.OptsCategoryOfRequest) && CurrentWO.CategoryRequester == null)
            {
                ShowMessage("Category is required");
                return false;
            }
            if (Session.OptsRequired(FormOption.OptsPriority) && CurrentWO.Priority == null)
            {
                ShowMessage("Priority is required");
                return false;
            }
            if (CurrentWO.Description.IsEmpty())
            {
                ShowMessage("Description is required");
                return false;
            }
            if (CurrentWO.PostNotes.IsEmpty() && (Session.OptsRequired(FormOption.OptsNotes)))
            {
                ShowMessage("Notes is required");
                return false;
            }

            // Completion dates are checked only when the session shows completion and the order is
            // neither recurring nor equipment. Both checks below look at the completion's
            // StartDate and differ only in the option and the message.
            if (Session.IsShowCompletion() && !CurrentWO.IsRecurring && !CurrentWO.IsEquipment)
            {
                if (Session.OptsRequired(FormOption.OptsDesiredCompletionDate) && (CurrentWO.Completion == null || CurrentWO.Completion?.StartDate == null))
                {
                    ShowMessage("Please choose Completion date", "Warning");
                    return false;
                }

                if (Session.OptsRequired(FormOption.OptsDesiredStartDate) && (CurrentWO.Completion == null || CurrentWO.Completion?.StartDate == null))
                {
                    ShowMessage("Please choose Start date", "Warning");
                    return false;
                }
            }

            return true;
        }


        #endregion

        /// <summary>
        /// A new item is built on every read, and IsEdit notifies this name so the binding fetches
        /// a fresh Allow value.
        /// </summary>
        WorkOrder.Model.DetailPageItemOption GetNotifinationItem => new DetailPageItemOption(WODetailPageItemType.Notif)
        {
            Title = "Notifications",
            Allow = IsEdit,
            Text = $"{(Recipients < 0 ? 0 : Recipients)} recipient(s)",
            Callback = (load) =>
            {
                // Passes on the row's text updater so NotifCommand can show the new recipient
                // count.
                NotifCommand.Execute(load);
            }
        };

        int Recipients
        {
            get
            {
                var send = CurrentWO.Notifications.SendToIDs.Count;
                // Other recipients are stored as one comma-separated string. Example: "a,b" with 3
                // IDs gives 5 recipients.
                var oths = CurrentWO.Notifications.OtherRecipient.IsEmpty() ? new string[0]
                                                      : CurrentWO.Notifications.OtherRecipient.Coalesce("")
                                                            .Split(',');
                return send + oths.Length;
            }
        }

        private bool _notifUpdated;

        /// <summary>
        /// Set when the notification settings were edited. UpdateWOApi saves them for Admin or
        /// Supervisor, and clears the flag after trying.
        /// </summary>
        private bool NotificationUpdated
        {
            get => _notifUpdated;
            set
            {
                if (_notifUpdated == value)
                    return;
                _notifUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.NotificationUpdated");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opens the notification settings for the working copy, switching on edit mode first if
        /// needed.
        /// </summary>
        ICommand NotifCommand => new Command<Action<string>>(async (load) =>
        {
            if (!IsEdit)
            {
                if (!await DoEdit())
                    return;
            }

            var notifPage = new WONotificationPage(CurrentWO);
            notifPage.SetCallback((notif) =>
            {
                // A null result means the page was closed without changes, so nothing is written.
                if (notif != null)
                {
                    CurrentWO.IsEnableNotification = notif.NotifyMe;
                    CurrentWO.InventoryNotifDayBefore = notif.BeforeNextOccurrence;
                    CurrentWO.AssignedNotifDays = notif.AssignedNotifDays;
                    CurrentWO.NotificationOther = notif.OtherRecipient;
                    // The recipient IDs are replaced, not merged. The row text counts the IDs plus
                    // the comma-separated other recipients. Example: 2 IDs and "x,y" give "4
                    // recipient(s)".
                    CurrentWO.NotificationIds.Clear();
                    CurrentWO.NotificationIds.AddRange(notif.SendToIDs, false);
                    int send = notif.SendToIDs.Count;

                    if (notif.OtherRecipient.IsNotEmpty())
                        send += notif.OtherRecipient.Split(',').Length;

                    load.Invoke($"{(send < 0 ? 0 : send)} recipient(s)");
                    NotificationUpdated = true;
                }
            });

            await PageService.PushAsync(notifPage);
        });
        #region Completion

        /// <summary>
        /// Recurring and equipment orders open the recurrence page; other orders open the
        /// completion page.
        /// </summary>
        ICommand CompletionCommand => new Command<Action<string>>(async (callback) =>
        {
            Page popup;
            if (CurrentWO.IsRecurring || CurrentWO.IsEquipment)
            {
                popup = ShowOccurring(callback);
            }
            else
            {
                popup = ShowCompletion(callback);
            }
            await PageService.PushAsync(popup);
        });

        private bool _occuUpdated;

        /// <summary>
        /// Set when the recurrence was edited. UpdateWOApi saves it, with the equipment and
        /// supply-part changes, for Admin or Supervisor only.
        /// </summary>
        private bool OccurrenceUpdated
        {
            get => _occuUpdated;
            set
            {
                if (_occuUpdated == value)
                    return;
                _occuUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.OccurrenceUpdated");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// After a recurrence change, the flag is set and the Schedule row gets the newly built
        /// summary.
        /// </summary>
        Page ShowOccurring(Action<string> callback) => OccurringPage(CurrentWO, () =>
        {
            OccurrenceUpdated = true;
            callback?.Invoke(Completion);
        });

        /// <summary>
        /// The recurrence page for a work order: what it hands back is written into the order,
        /// then onChanged runs. The create flow uses it too.
        /// </summary>
        internal static Page OccurringPage(WorkOrder.Model.WorkOrder CurrentWO, Action onChanged)
        {
            // The page is seeded with the order; each callback below writes the page's choice into
            // that same order object.
            var eventPage = new WORecurringPage();
            eventPage.SetWorkOrder(CurrentWO)
                .SetRegularOccurringCallback(recurring =>
                {
                    // Codes: 2 means equipment, 3 means recurring, 0 means neither.
                    CurrentWO.ScheduleMaintenance = $"{(CurrentWO.IsEquipment ? 2 : CurrentWO.IsRecurring ? 3 : 0)}";
                    if (recurring.ContainsKey((int)WOSaveFields.RepeatType))
                    {
                        // The repeat type is kept as the string form of an Occurring value, which
                        // Completion reads back as a number.
                        CurrentWO.RepeatType = recurring[(int)WOSaveFields.RepeatType] as string;

                        if (CurrentWO.RepeatType == $"{(int)Occurring.WEEKLY}")
                        {
                            // The weekday keys run 0 = Monday to 5 = Saturday; any other key is
                            // Sunday.
                            var weekList = recurring[(int)WOSaveFields.RepeatWeeklyOn] as Dictionary<int /*Day*/, bool>;
                            var toList = "";
                            foreach (var i in weekList.Keys)
                            {
                                if (weekList[i])
                                {
                                    // Builds the chosen days in key order. Example: keys 0 and 2
                                    // set to true give "Monday,Wednesday".
                                    toList += $"{(toList.IsEmpty() ? "" : ",")}{(i switch { 0 => "Monday", 1 => "Tuesday", 2 => "Wednesday", 3 => "Thursday", 4 => "Friday", 5 => "Saturday", _ => "Sunday" })}";
                                }
                            }
                            CurrentWO.RepeatWeeklyOn = toList;
                        }
                        else if (CurrentWO.RepeatType == $"{(int)Occurring.MONTHLY}")
                        {
                            // A positive value at key 4 means a weekday within the month;
                            // otherwise a fixed day of month.
                            CurrentWO.RepeatMonthlyOn = (int)recurring[(int)WOSaveFields.RepeatOn] > 0 ? "week" : "month";
                        }
                    }

                    // RepeatEvery is replaced only when the page sends it. Otherwise the previous
                    // value stays.
                    if (recurring.ContainsKey((int)WOSaveFields.RepeatEvery))
                    {
                        CurrentWO.RepeatEvery = recurring[(int)WOSaveFields.RepeatEvery] as string;
                    }

                    if (recurring.ContainsKey((int)RecurringOption.RepeatOnMonth))
                    {
                        // The start date is stored as text in the app's default date format.
                        CurrentWO.RepeatStartOn = ((DateTime)recurring[(int)RecurringOption.RepeatOnMonth]).ToString(WOUtils.DefaultDateFormat);
                    }

                    // End type 0 means never, 1 means after Count occurrences, 2 means on the
                    // EndOn date. Unused fields are reset so stale values are not sent.
                    switch ((int)recurring[(int)RecurringOption.EndType])
                    {
                        case (int)WORecurringEnd.Never:
                            CurrentWO.RepeatEndType = "never";
                            CurrentWO.RepeatEndOn = null;
                            CurrentWO.RepeatAfter = "0";
                            break;
                        // If the page sends no Count, RepeatAfter keeps its previous value.
                        case 1:
                            CurrentWO.RepeatEndType = "after";
                            CurrentWO.RepeatEndOn = null;
                            if (recurring.ContainsKey((int)RecurringOption.Count))
                            {
                                CurrentWO.RepeatAfter = recurring[(int)RecurringOption.Count] as string;
                            }
                            break;
                        case 2:
                            CurrentWO.RepeatEndType = "on";
                            CurrentWO.RepeatAfter = "0";
                            if (recurring.ContainsKey((int)RecurringOption.EndOn))
                            {
                                CurrentWO.RepeatEndOn = ((DateTime)recurring[(int)RecurringOption.EndOn]).ToString(WOUtils.DefaultDateFormat);
                            }
                            break;
                    }

                    // Runs after all fields are written, so the Schedule text built by the caller
                    // reflects the new values.
                    onChanged();
                })
                .SetIrregularOccurringCallback((irregularDates, yearly) =>
                {
                    // Choosing irregular dates clears every regular repeat field, and only the
                    // selected dates are kept.
                    CurrentWO.ScheduleMaintenance = (yearly ? $"{(int)Occurring.IRREGULARLY_YEARLY}" : $"{(int)Occurring.IRREGULARLY}") ?? "";
                    CurrentWO.RepeatType = null;
                    CurrentWO.RepeatWeeklyOn = null;
                    CurrentWO.RepeatMonthlyOn = null;
                    CurrentWO.RepeatEvery = null;
                    CurrentWO.RepeatStartOn = null;
                    CurrentWO.RepeatEndType = null;
                    CurrentWO.RepeatEndOn = null;
                    CurrentWO.RepeatAfter = null;
                    CurrentWO.IrregularDates.Clear();
                    // Only the dictionary's keys, the chosen dates, are kept; its values are not
                    // used.
                    foreach (var item in irregularDates.Keys)
                    {
                        CurrentWO.IrregularDates.Add(item);
                    }

                    onChanged();

                });

            return eventPage;
        }
        /// <summary>
        /// Opens the completion page seeded with the order's current completion. A result replaces
        /// it, updates the Completion row text and marks the core fields dirty.
        /// </summary>
        Page ShowCompletion(Action<string> callback)
        {
            var selectedCompletion = CurrentWO.Completion;

            var eventPage = new AddWOPage(selectedCompletion);
            eventPage.SetCallback((obj) =>
            {
                selectedCompletion = obj;
                CurrentWO.Completion = selectedCompletion;
                callback?.Invoke(Completion);
                IsUpdated = true;
            });

            return eventPage;
        }
        #endregion

        #region Inventory 
        private bool _inventoryUpdated;

        /// <summary>
        /// Set when inventory lines were added, edited or removed. UpdateWOApi saves them for Admin
        /// or Supervisor and clears the flag after trying.
        /// </summary>
        private bool InventoryUpdated
        {
            get => _inventoryUpdated;
            set
            {
                if (_inventoryUpdated == value)
                    return;
                _inventoryUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.InventoryUpdated");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Adds an inventory line (inv null) or edits one. It stops early when the chosen building
        /// and location are known to have no inventory.
        /// </summary>
        ICommand AddInventoryCommand => new Command<InventoryModel>(async (inv) =>
        {
            if (!CurrentWO.IsBuildingHasInventory)
            {
                ShowMessage("Selected Building and Location has no Inventories.");
                return;
            }

            if (!IsEdit)
            {
                if (!await DoEdit())
                    return;
            }

            if (inv != null)
            {
                // The building and location check applies only when an existing line is opened. A
                // new line takes whatever building and location IDs the order has.
                var noBuilding = CurrentWO.Building == null || CurrentWO.Building.ID.IsEmpty();
                if (noBuilding || CurrentWO.Location == null || CurrentWO.Location.ID.IsEmpty())
                {
                    ShowMessage($"Please fill {(noBuilding ? "building" : "location")}");
                    return;
                }
            }

            var addInvPage = new AddWOInventory();

            // An existing item is matched by ID or by name; the same rule stops duplicates when
            // adding below.
            int index = inv == null ? -1 : CurrentWO.Inventory.FindIndex((item) => item.Item.ID == inv.Item.ID || item.Item.Name == inv.Item.Name);

            InventoryModel newInv = inv;

            if (newInv == null)
            {
                // A new line is marked IsNew and carries the order, building and location IDs, so
                // the inventory page can load the stock for that place.
                newInv = new InventoryModel
                {
                    IsNew = true,
                    WoID = CurrentWO.ID,
                    BuildingID = CurrentWO.Building?.ID,
                    LocationID = CurrentWO.Location?.ID
                };

            }
            addInvPage.SetData(newInv)
                      .SetReservedQTY((newInventory) =>
                      {
                          if (CurrentWO == null)
                              return 0;
                          // The reserved quantity sums only unsaved (new) lines for the same item,
                          // so the page can limit how many more can be taken.
                          return CurrentWO.Inventory.Where((item) => item.IsNew && item.Item?.ID == newInventory.Item?.ID)
                                                    .Sum((item) => item.QTY);
                      })
                      .SetCallback((obj) =>
                      {
                          if (obj.IsNew)
                          {
                              // A new line for an item already in the list, matched by ID or name,
                              // is not added again. The inventory flag and the rebuild still
                              // happen.
                              if (!CurrentWO.Inventory.HasItem((item) => item.Item?.ID == obj.Item?.ID || item.Item?.Name == obj.Item?.Name, false))
                              {
                                  CurrentWO.Inventory.Add(obj);
                              }
                          }
                          else
                          {
                              // Uses the index taken when the page opened; if the list shrank in
                              // the meantime, this position may be out of range.
                              CurrentWO.Inventory[index] = obj;
                          }

                          InventoryUpdated = true;
                          UpdateItemsBinding();
                      })
                      .SetHasInventoryFlag(hasInventory => CurrentWO.IsBuildingHasInventory = hasInventory);

            await PageService.PushAsync(addInvPage);
        });
        /// <summary>
        /// Removes the first line with the same item ID, but only in edit mode, and marks inventory
        /// for saving.
        /// </summary>
        public ICommand DeleteInventoryCommand => new Command<InventoryModel>((o) =>
        {
            if (!IsEdit)
                return;

            var index = CurrentWO.Inventory.FindIndex(item => item.Item?.ID == o.Item?.ID);
            if (index >= 0)
            {
                CurrentWO.Inventory.RemoveAt(index);

                InventoryUpdated = true;
                UpdateItemsBinding();
            }
        });
        #endregion

        #region  Equipment 
        /// <summary>
        /// The two equipment rows. Both open pickers that need edit permission for equipment; their
        /// row text starts from the order's saved equipment.
        /// </summary>
        BindList<DetailPageItemOption> GetEquipmentItems()
        {
            return new BindList<DetailPageItemOption>
            {
                new DetailPageItemOption(WODetailPageItemType.Option){Title = "Equip Type", Text = CurrentWO.Equipment?.Category.Value,
                                    Allow = Permission.CanEditEquipment,
                                    Callback = (callback) =>
                                    {
                                        EquipmentTypeCommand.Execute(callback);
                                    }},
                new DetailPageItemOption(WODetailPageItemType.Option)
                {
                    Title = "Equipment",
                    Text = CurrentWO.Equipment?.Name,
                    Allow = Permission.CanEditEquipment,
                    Callback = (callback) =>
                    {
                        EquipmentDetailCommand.Execute(callback);
                    }
                }
            };
        }

        /// <summary>
        /// The category chosen in this session. It does not change the order until an equipment
        /// item is picked.
        /// </summary>
        SelectionModel _selectedEquipmentType;
        /// <summary>
        /// The equipment chosen in this session. The equipment picker marks it as selected in place
        /// of the order's saved equipment.
        /// </summary>
        SelectionModel SelectedEquipment;
        SelectionModel SelectedEquipmentCategory
        {
            get => _selectedEquipmentType;
            set
            {
                if (Equals(_selectedEquipmentType, value))
                    return;
                _selectedEquipmentType = value;
                OnPropertyChanged();
            }
        }
        bool CompareEquipmentCategory(string id, string name, bool withSelectedCategory = false)
        {
            var opt = CurrentWO.Equipment?.Category ?? new KeyValuePair<string, string>();

            // With no category chosen in this session, the order's saved category is used. Either
            // a matching ID or a case-insensitive name match counts.
            var idCheck = SelectedEquipmentCategory == null ? (id == opt.Key) :
                                 withSelectedCategory ? (id == SelectedEquipmentCategory?.ID) : (id == opt.Key);

            // Example: a chosen category "Pumps" matches an item whose category name is "PUMPS",
            // even when the IDs differ.
            var optNameCheck = SelectedEquipmentCategory == null ? (name?.ToLower() == opt.Value?.ToLower()) :
                                 withSelectedCategory ? (name?.ToLower() == SelectedEquipmentCategory?.Text.ToLower()) : (name?.ToLower() == opt.Value?.ToLower());

            if (idCheck || optNameCheck)
                return true;

            return false;
        }
        /// <summary>
        /// Opens the equipment category picker, loading the shared Equipments list when it is empty
        /// or on reload. A failed load gives an empty list.
        /// </summary>
        ICommand EquipmentTypeCommand => new Command<Action<string>>(async (callback) =>
        {

            var searchPage = new SearchPage(true, true);
            searchPage.SetTitle("Equipment Category")
                      .SetData(async (reload, get) =>
                       {
                           if (Equipments == null || reload)
                           {
                               var res = await DataService.GetEquipments(Session);

                               if (res.IsSuccess)
                               {
                                   Equipments = res.Data;
                                   Result();
                               }
                               else
                               {
                                   get?.Invoke(new BindList<SelectionModel>());
                               }
                           }
                           else
                           {
                               Result();
                           }

                           void Result()
                           {
                               var categories = Equipments.Categories;
                               var storage = new BindList<SelectionModel>();

                               foreach (var cat in categories)
                               {
                                   storage.Add(new SelectionModel
                                   {
                                       ID = cat.Key,
                                       Text = cat.Value,
                                       IsSelected = CompareEquipmentCategory(cat.Key, cat.Value, true)
                                   });
                               }

                               get?.Invoke(storage);
                           }
                       })
                       .SetCallback((selected) =>
                       {
                           // Choosing a category clears the chosen equipment and blanks the
                           // Equipment row. The order's saved equipment is not changed, and
                           // EquipmentUpdated is not set.
                           SelectedEquipmentCategory = selected;
                           callback?.Invoke(SelectedEquipmentCategory?.Text);
                           SetSelectedEquipment(null);
                       });

            await PageService.PushAsync(searchPage);
        });

        /// <summary>
        /// Records the chosen equipment and writes its name into the Equipment row in place,
        /// without rebuilding the page.
        /// </summary>
        void SetSelectedEquipment(SelectionModel selected)
        {
            SelectedEquipment = selected;

            foreach (DetailPageGroup item in DataItems)
            {
                if (item.GroupTitle == GroupNotif)
                {
                    // This assumes the equipment name is the third row of the NOTIF group.
                    item[2].Text = SelectedEquipment?.Text;
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the equipment picker, listing only items that match the chosen category, or the
        /// order's saved category when none was chosen.
        /// </summary>
        ICommand EquipmentDetailCommand => new Command<Action<string>>(async (callback) =>
        {
            var searchPage = new SearchPage(true, true);
            searchPage.SetTitle("Equipment")
                      .SetData(async (reload, get) =>
                       {
                           if (Equipments == null || reload)
                           {
                               var res = await DataService.GetEquipments(Session);

                               if (res.IsSuccess)
                               {
                                   Equipments = res.Data;
                                   Result();
                               }
                               else
                               {
                                   get?.Invoke(new BindList<SelectionModel>());
                               }
                           }
                           else
                           {
                               Result();
                           }

                           void Result()
                           {
                               var filter = Equipments.Equipments.Where((item) => CompareEquipmentCategory(item.Category.Key, item.Category.Value, true));
                               // No matching equipment means no type was chosen; the message is
                               // shown and the picker gets no data.
                               if (filter.Count() <= 0) { ShowMessage("Plaese choose Equip Type"); return; }
                               var storage = new BindList<SelectionModel>();

                               foreach (var eq in filter)
                               {
                                   storage.Add(new SelectionModel
                                   {
                                       ID = eq.ID,
                                       Text = eq.Name,
                                       IsSelected = SelectedEquipment == null ? eq.ID == CurrentWO.Equipment?.ID : eq.ID == SelectedEquipment?.ID
                                   });
                               }

                               get?.Invoke(storage);
                           }
                       })
                       .SetCallback((selected) =>
                       {
                           SelectedEquipment = selected;
                           callback?.Invoke(SelectedEquipment?.Text);

                           if (selected != null)
                           {
                               // The full equipment record is taken from the cached list by ID. It
                               // replaces the order's equipment and marks it for the recurring
                               // save.
                               CurrentWO.Equipment = Equipments.Equipments.Find(item => item.ID == selected?.ID);

                               EquipmentUpdated = true;
                           }
                       });

            await PageService.PushAsync(searchPage);
        });

        private bool _equipUpdated;

        /// <summary>
        /// Set when a new equipment item is picked. UpdateWOApi saves it with the recurrence for
        /// Admin or Supervisor.
        /// </summary>
        private bool EquipmentUpdated
        {
            get => _equipUpdated;
            set
            {
                if (_equipUpdated == value)
                    return;
                _equipUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.EquipmentUpdated");
                OnPropertyChanged();
            }
        }
        #endregion 
        #region Permit      

        /// <summary>
        /// True once the order has a permit result, either a real permit or an error placeholder,
        /// so the permit is loaded once per order copy.
        /// </summary>
        bool PermitLoaded => CurrentWO?.FSPermit != null;

        private bool _showLoadingView;
        [Reactive]
        public bool ShowLoadingView
        {
            get => _showLoadingView;
            set
            {
                if (_showLoadingView == value)
                    return;
                _showLoadingView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loads the FS permit and, where allowed, the supply parts for the current order. It then
        /// patches or rebuilds the rows.
        /// </summary>
        public ICommand LoadPermitCommand => new Command(async () =>
        {
            // Cleared first, so the rebuilds triggered below do not start this command again.
            IsLoadingPage = false;

            // The order ID must be numeric, because it is parsed for the permit request.
            if (!PermitLoaded)
                await DataService.GetPermit(Session, int.Parse(CurrentWO.ID), (s, permit, m) =>
                {
                    // A failed request stores an error permit, so it is not requested again for
                    // this order copy. The permit row is handled only by later rebuilds, which
                    // leave it out for an error permit.
                    if (!s)
                    {
                        CurrentWO.FSPermit = PermitModel.InitWithError(m);
                        SavedFSPermit = CurrentWO.FSPermit;
                        OnPermitUpdated?.Invoke(SavedFSPermit);
                        return;
                    }
                    // s is always true at this point, so the permit is always set from the result.
                    CurrentWO.FSPermit = !s ? PermitModel.InitWithError(m) : permit;
                    SavedFSPermit = CurrentWO.FSPermit;
                    OnPermitUpdated?.Invoke(SavedFSPermit);

                    // Worker and Requester never fetch supply parts, so the list is marked loaded
                    // and the screen is rebuilt here.
                    if (Role == WORole.WORoleWorker || Role == WORole.WORoleRequester)
                    {
                        WorkOrder.SupplyPartUpdated = true;
                        CurrentWO.SupplyPartUpdated = true;
                        // The working copy's list is passed to the owner as it is, not copied.
                        OnSupplyPartUpdated?.Invoke(CurrentWO.SupplyAndParts);
                        UpdateItemsBinding();
                    }
                    else if (Permits.IsEmpty() || CurrentWO.FSPermit.IsError)
                    {
                        // This assumes the permit row sits at index 2 of the second group, or
                        // index 3 when an approval row is shown. The row is removed when there is
                        // no usable permit.
                        if (DataItems[1].Count > (HasApproval ? 3 : 2))
                        {
                            DataItems[1].RemoveAt(HasApproval ? 3 : 2);
                        }
                    }
                    else
                    {
                        if (DataItems[1].Count > (HasApproval ? 3 : 2))
                        {
                            // The "Loading..." row is replaced in place by the real permit row,
                            // without rebuilding the whole page.
                            DataItems[1][HasApproval ? 3 : 2] = new DetailPageItemInfo(WODetailPageItemType.Permit)
                            {
                                Title = "FS Permit",
                                Text = Permits,
                                Allow = !CurrentWO.FSPermit.IsError,
                                ItemCommand = DetailPermit

                            };
                        }
                    }

                });

            // Supply parts are fetched only once per order copy, and only for Admin or Supervisor
            // on pages that show costs.
            if (HasCost)
            {
                if (Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor)
                {
                    if (!CurrentWO.SupplyPartUpdated)
                    {
                        await DataService.GetSupplyAndParts((s, data, m) =>
                        {
                            // A failed fetch hides the supply/parts group in later rebuilds,
                            // because AddCost includes it only while this is true.
                            HasSupplyPart = s;
                            CurrentWO.SupplyAndParts.Clear();
                            if (s && !data.IsEmpty)
                            {
                                CurrentWO.SupplyAndParts.AddRange(data, false);
                            }
                            CurrentWO.SupplyPartUpdated = true;

                            // Copies are passed on and stored, so edits to the working list do not
                            // change the caller's list or the original order.
                            OnSupplyPartUpdated?.Invoke(new BindList<SupplyPartModel>(CurrentWO.SupplyAndParts.Select(item => item.CopySupplyPart())));
                            WorkOrder.SupplyAndParts.Clear();
                            WorkOrder.SupplyAndParts.AddRange(CurrentWO.SupplyAndParts.Select(item => item.CopySupplyPart()), false);
                            WorkOrder.SupplyPartUpdated = true;
                            // The rebuild adds the supply/parts group with the new lines and
                            // total.
                            UpdateItemsBinding();
                        }, CurrentWO.ID, Session);
                    }
                }
            }
        });

        /// <summary>
        /// Hook for the owner, called with the permit result each time LoadPermitCommand stores
        /// one.
        /// </summary>
        public Action<PermitModel> OnPermitUpdated
        {
            get => _onPermitUpdated;
            set
            {
                if (Equals(_onPermitUpdated, value))
                    return;
                _onPermitUpdated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hook for the owner, called with the supply/part list after it is marked loaded.
        /// </summary>
        public Action<BindList<SupplyPartModel>> OnSupplyPartUpdated
        {
            get => _onSupplyUpdated;
            set
            {
                if (Equals(_onSupplyUpdated, value))
                    return;
                _onSupplyUpdated = value;
                OnPropertyChanged();
            }
        }
        #endregion    

        #region Supply Part
        private bool _hasSupplyPart;
        /// <summary>
        /// Whether supply parts could be loaded. AddCost and UpdateWOApi read it, and the
        /// supply-part fetch in LoadPermitCommand sets it.
        /// </summary>
        private bool HasSupplyPart
        {
            get => _hasSupplyPart;
            set
            {
                if (_hasSupplyPart == value)
                    return;
                _hasSupplyPart = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.HasSupplyPart");
                OnPropertyChanged(nameof(DeleteMaterialCommand));
                OnPropertyChanged(nameof(UpdateLocalWoFile));
                OnPropertyChanged(nameof(DeleteInventoryCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Adds the supply/parts group and returns its total. The head and its empty list are
        /// always added, so users can add the first part.
        /// </summary>
        double UpdateSupplyPartCost()
        {
            double total = 0;
            var items = new BindList<DetailPageItem>();

            foreach (var supply in CurrentWO.SupplyAndParts)
            {
                // Line cost is quantity × unit cost. Example: 3 × 12.50 = 37.50.
                total += supply.QTY * supply.Cost;
                items.Add(new DetailPageCostItem<SupplyPartModel>()
                {
                    Text = supply.Name,
                    ShowDelete = Permission.CanEditSuypplyPart,
                    Value = supply,
                    Allow = Permission.CanEditSuypplyPart,
                    ItemCommand = EditSupplayPart,
                    DeleteCommand = new Command<SupplyPartModel>((value) =>
                    {
                        var i = CurrentWO.SupplyAndParts.FindIndex(item => item.ID == value.ID);
                        // The dirty flag is set from Delete's result, so deleting something that
                        // is not in the list can clear an earlier change flag.
                        SupplyPartUpdated = CurrentWO.SupplyAndParts.Delete(i);
                        UpdateItemsBinding();
                    }),
                });
            }

            var group = new BindList<DetailPageItem>();
            group.Add(new DetailPageCostHead<SupplyPartModel>()
            {
                Title = "Supply/Parts",
                Allow = true,
                Text = total != 0 ? $"$ {total:#,0.00}" : "$ 0.00",
                ShowAmount = Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor,
                ItemCommand = AddSupplayPart
            });

            group.AddRange(items, false);

            DataItems.Add(new DetailPageGroup(GroupSupply, group));
            
            return total;
        }

        /// <summary>
        /// Ignores its parameter and opens the supply page for a new part.
        /// </summary>
        ICommand AddSupplayPart => new Command<SupplyPartModel>(async sup =>
        {
            await SupplyPartDetail(null);
        });

        ICommand EditSupplayPart => new Command<SupplyPartModel>(async sup =>
        {
            await SupplyPartDetail(sup);
        });

        private bool _supplyUpdated;
        private Action<PermitModel> _onPermitUpdated;
        private Action<BindList<SupplyPartModel>> _onSupplyUpdated;
        private string _statusNotes;

        /// <summary>
        /// Set when supply parts were added, edited or removed. UpdateWOApi saves them with the
        /// recurrence for Admin or Supervisor.
        /// </summary>
        private bool SupplyPartUpdated
        {
            get => _supplyUpdated;
            set
            {
                if (_supplyUpdated == value)
                    return;
                _supplyUpdated = value;
                OnPropertyChanged("WorkOrder.IWOUpdateTrait.SupplyPartUpdated");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opens the supply page for a new part (null) or an existing one, switching on edit mode
        /// first if needed. The callback's isEdit tells a replacement from an addition.
        /// </summary>
        async Task SupplyPartDetail(SupplyPartModel supply)
        {
            if (!IsEdit)
            {
                if (!await DoEdit())
                    return;
            }

            var popup = new WOSupplyPage();
            popup.SetData(supply).SetCallback((newSupply, isEdit) =>
            {
                if (isEdit)
                {
                    // If newSupply's ID is not found, FindIndex gives -1 and the indexer is called
                    // with -1.
                    CurrentWO.SupplyAndParts[CurrentWO.SupplyAndParts.FindIndex(item => item.ID == newSupply.ID)] = newSupply;
                }
                else
                {
                    CurrentWO.SupplyAndParts.Add(newSupply);
                }

                SupplyPartUpdated = true;
                UpdateItemsBinding();
            });

            await PageService.PushAsync(popup);
        }

        #endregion


        /// <summary>
        /// Lets the update trait turn the base loading indicator on and off.
        /// </summary>
        bool IWOUpdateTrait.IsLoading 
        { 
            get => IsLoading; 
            set => IsLoading = value;
        }
        #endregion       
    }
}
