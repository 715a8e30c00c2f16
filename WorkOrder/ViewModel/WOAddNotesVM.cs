/*
 * Backs the notes, costs and attachment step of creating a work order, then validates and submits
 * the order. SetData must be called first: it stores the order and callbacks, raises IsInit so
 * that loading the notes and file path doesn't fire the notes-update callback, builds the cost
 * strings and the grouped list items, and UpdateItemBinding then clears IsInit. After that, each
 * change to PostNotes or FilePath reports both values through the NotesUpdateDelegate, and a new
 * file path also rebuilds the groups. SubmitCommand refreshes form options and user information
 * into the session, checks required fields, posts the order, uploads any attachment, and ends with
 * a message that navigates home.
 */
using jalneRo;
using ReactiveUI.Fody.Helpers;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using WorkOrder.Delegates;
using WorkOrder.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    public class WOAddNotesVM : WOViewModel, IFileTrait
    {
        private PostWorkOrder _workOrder;
        private Action<Model.WorkOrder> _onAddWO;
        /// <summary>
        /// True only from SetData's start to the end of the next UpdateItemBinding; while true,
        /// PostNotes and FilePath changes don't invoke OnNotesUpdate.
        /// </summary>
        private bool _isInit;
        private NotesUpdateDelegate _onNotesUpdate;
        private string _postNotes;
        private string _staffCost;
        private string _materialCost;
        private string _totalCost;
        /// <summary>
        /// When null at submit, the attachment is uploaded by path alone; otherwise these bytes are
        /// sent along with the path.
        /// </summary>
        private byte[] _fileObject;
        private bool _reachedMax;
        private string _file;

        private PostWorkOrder WorkOrder { get => _workOrder; set { if (Equals(_workOrder, value)) return; _workOrder = value; OnPropertyChanged(nameof(WorkOrder)); } }
        private Action<Model.WorkOrder> OnAddWO { get => _onAddWO; set { if (Equals(OnAddWO, value)) return; _onAddWO = value; OnPropertyChanged(nameof(OnAddWO)); } }

        public BindList<AddWoNotesGrouping> AddNotesItems{ get; }

        public WOAddNotesVM()
        {
            AddNotesItems = new BindList<AddWoNotesGrouping>();
            // Registers a lock object and the CollectionSync callback so Xamarin.Forms can safely
            // read AddNotesItems when it is changed off the UI thread.
            BindingBase.EnableCollectionSynchronization(AddNotesItems, new object(), CollectionSync);
        }

        public void SetData(PostWorkOrder wo, Action<Model.WorkOrder> onAddWO, NotesUpdateDelegate onNotesUpdate)
        {
            OnAddWO = onAddWO;
            // Uses Role as it already stands when SetData runs; a Completed role gets "Add
            // Attachment".
            Title = Role == WORole.Completed ? "Add Attachment" : "Add Notes";
            OnNotesUpdate = onNotesUpdate;
            WorkOrder = wo;
            // Set before PostNotes and FilePath are loaded so those assignments don't echo back to
            // the caller through OnNotesUpdate.
            IsInit = true;
            PostNotes = WorkOrder.PostNotes;
            FilePath = WorkOrder.TmpFilePath;
            UpdateCostAndHours();
            UpdateItemBinding();
        }

        /// <summary>
        /// Rebuilds every group from scratch. The notes row shows only when the form options show
        /// Notes. The cost rows and total show only for Requester and Admin. The attachment row
        /// shows for every role except Worker.
        /// </summary>
        private void UpdateItemBinding()
        {
            AddNotesItems.Clear();
            var data = new BindList<AddWoNotes>();
            if (Session.OptsFieldShown(FormOption.OptsNotes))
            {
                // Typed text goes back into PostNotes, which reports through OnNotesUpdate but
                // doesn't rebuild the groups, so the row isn't recreated on each keystroke.
                data.Add(new AddWoNotesValue{ Notes = PostNotes, NotesChanged = txt => PostNotes = txt});
            }

            if (Role == WORole.WORoleRequester || Role == WORole.WORoleAdmin)
            {
                // Cost text is copied from the strings UpdateCostAndHours built during SetData.
                data.Add(new AddWoNotesCost{Title = "Staff Cost", Cost = StaffCost});
                data.Add(new AddWoNotesCost{Title = "Material Cost", Cost = MaterialCost});
            }

            // An empty "data" group is never added, for example for a Worker when Notes is
            // hidden.
            if (data.IsNotEmpty)
                AddNotesItems.Add(new AddWoNotesGrouping("data", data));
            
            if (Role == WORole.WORoleRequester || Role == WORole.WORoleAdmin)
            {
                AddNotesItems.Add(new AddWoNotesGrouping("total", new BindList<AddWoNotes>
                {
                    new AddWoNotesCost{Title = "Total", Cost = TotalCost}
                }));
            }

            if (Role != WORole.WORoleWorker)
            {
                // The callback ignores the path it is given and opens the picker through
                // AttachCommand.
                AddNotesItems.Add(new AddWoNotesGrouping("attachment", new BindList<AddWoNotes>
                {
                    new AddWoNotesAttachment{FilePath = FilePath, Callback = path => AttachCommand.Execute(null)}
                }));
            }
            
            // Ends initialization; later calls come from the FilePath setter only when IsInit is
            // already false.
            IsInit = false;
        }

        private bool IsInit
        {
            get => _isInit;
            set { if(_isInit == value) return; _isInit = value; OnPropertyChanged(nameof(IsInit));}
        }

        private NotesUpdateDelegate OnNotesUpdate { get => _onNotesUpdate; set { if (Equals(_onNotesUpdate, value)) return; _onNotesUpdate = value; OnPropertyChanged(nameof(OnNotesUpdate)); } }

        /// <summary>
        /// Sums can come out negative and are shown as zero. The "#,0.00" format turns 1234.5 into
        /// "$ 1,234.50" and zero into "$ 0.00".
        /// </summary>
        private void UpdateCostAndHours()
        {
            // Before SetData supplies an order, the cost strings stay null.
            if (WorkOrder == null)
                return;
            var staffCost = 0.0;
            foreach (var worker in WorkOrder.Workers)
            {
                staffCost += worker.TotalCost;
            }
            // Workers costing 50 and 75.25 give "$ 125.25"; a sum of -10 shows "$ 0.00".
            StaffCost = $"$ {(staffCost <= 0 ? 0 : staffCost):#,0.00}";

            var materialCost = 0.0;
            foreach (var material in WorkOrder.Materials)
            {
                materialCost += material.Cost;
            }
            MaterialCost = $"$ {(materialCost <= 0 ? 0 : materialCost):#,0.00}";
            // The total adds the raw sums, not the clamped ones: staff -10 and material 30 give "$
            // 20.00" while staff shows "$ 0.00".
            var totalCost = materialCost + staffCost;
            TotalCost = $"$ {(totalCost <= 0 ? 0 : totalCost):#,0.00}";
        }

        /// <summary>
        /// An equal value returns early, so neither the callback nor PropertyChanged fires.
        /// </summary>
        [Reactive] public string PostNotes { get => _postNotes; set { if(Equals(_postNotes, value)) return; _postNotes = value; OnPostNotesChanged(); OnPropertyChanged(nameof(PostNotes)); } }
        
        private void OnPostNotesChanged()
        {
            if(!IsInit)
                OnNotesUpdate?.Invoke(PostNotes, FilePath);
        }

        [Reactive] public string StaffCost { get => _staffCost; set { if(Equals(_staffCost, value)) return; _staffCost = value; OnPropertyChanged(nameof(StaffCost)); } }
        [Reactive] public string MaterialCost { get => _materialCost; set { if(Equals(_materialCost, value)) return; _materialCost = value; OnPropertyChanged(nameof(MaterialCost)); } }
        [Reactive] public string TotalCost { get => _totalCost; set { if(Equals(_totalCost, value)) return; _totalCost = value; OnPropertyChanged(nameof(TotalCost)); } }

        public ICommand SubmitCommand => new Command(async () => {
            // Copied into the order before validation because CheckRequiredFeild tests
            // WorkOrder.PostNotes, not this property.
            WorkOrder.PostNotes = PostNotes;
            IsLoading = true;

            // The check shows its own message, or none when form options or user info couldn't be
            // loaded, so only the loading flag is reset here.
            if (!await CheckRequiredFeild())
            {
                IsLoading = false;
                return;
            }

            try
            {
                // The third argument marks the post as recurring when the create mode is
                // RecurringWO. A "workorder_id" key in the result means the order was created;
                // otherwise "message" holds the server's error text.
                var result = await DataService.PostWorkOrder(WorkOrder, Session, Constants.CreateMode == CreateWorkOrderMode.RecurringWO);
                if (result != null)
                {
                    // With no FilePath, no upload is attempted; with one, FileObject decides
                    // whether bytes go along with the path.
                    if (FilePath != null && result.ContainsKey("workorder_id"))
                    {
                        var resultFile = FileObject == null ? await DataService.PostWoFile(result["workorder_id"], FilePath, Session) : await DataService.PostWoFile(result["workorder_id"], FileObject, FilePath, Session);
                        if(resultFile != null)
                            await BackToHome(result["workorder_id"]);
                        else
                        {
                            IsLoading = false;
                            // The order already exists, so dismissing the upload error still leads
                            // to the success message and navigation.
                            ShowMessage("Failed while uploading file.", "Error", async () => { await BackToHome(result["workorder_id"]); });
                        }
                    }
                    else if (result.ContainsKey("workorder_id"))
                    {
                        await BackToHome(result["workorder_id"]);
                    }
                    else
                    {
                        ShowMessage(result["message"], "Error");
                    }
                }
                else
                {
                    ShowMessage("Failed while submitting work order.", "Error");
                }
                // Runs after any post that didn't throw, whether it succeeded or not.
                InventoryCategories?.Clear();
            }
            catch (Exception e)
            {
                e.PrintStackTrace();
                ShowMessage("Failed while submitting work order.", "Error");
            }

            // Reached on every path but the early validation return, which resets the flag itself.
            IsLoading = false;
        });
        
        private async Task BackToHome(string woID)
        {
            // The order is fetched before the message so the legacy path can hand the full
            // WorkOrder to OnAddWO. An empty woID drops the suffix: "…with ID 42" becomes "…with
            // ID".
            var wo = await DataService.GetWorkOrderByID(woID, Session);
            ShowMessage($"You have successfully create new Work Order with ID{(woID.IsEmpty() ? "" : $" {woID}")}", "Info", () =>
            {
                // The default path swaps in a fresh WOMasterPage; the legacy path pops to the root
                // on the main thread and then passes the fetched order to OnAddWO.
                if (!Constants.UseLegacyCreateNavigation)
                {
                    PageService.ChangeMainPage(new Views.Main.WOMasterPage());
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PageService.PopToRootAsync(false);
                        OnAddWO?.Invoke(wo);
                    });
                }
            });
        }

        public ICommand AttachCommand => new Command(()
            =>
        {
            // PickFile receives this view model and returns a command that runs at once.
            WOFileTrait.PickFile(this).Execute(null);
        });

        /// <summary>
        /// Alert and Confirm forward their arguments unchanged to the base class dialogs.
        /// </summary>
        public void Alert(string message, string title, Action onAction = null, bool useYes = false)
        {
            ShowMessage(message, title, onAction, useYes);
        }

        public void Confirm(string message, string title, string okButton, Action onOk, string cancelButton, Action onCancel)
        {
            ShowConfirm(message, title, okButton, onOk, cancelButton, onCancel);
        }

        public byte[] FileObject
        {
            get => _fileObject;
            set
            {
                if(Equals(FileObject, value))
                    return;
                _fileObject = value;
                OnPropertyChanged(nameof(FileObject));
            }
        }

        public bool ReachedMaxSize
        {
            get => _reachedMax;
            set
            {
                if (_reachedMax == value)
                    return;
                // The callback checks _reachedMax; when it is true it shows the 4MB alert and sets
                // the flag back to false, so each overflow raises one alert. That reset re-enters
                // this setter, whose callback then does nothing.
                SetValue(ref _reachedMax, value, nameof(ReachedMaxSize),async () =>
                {
                    if (_reachedMax)
                    {
                        await PageService.ShowAlert("", "File size must lower than 4MB.", "OK");
                        ReachedMaxSize = false;
                    }
                });
                OnPropertyChanged(nameof(ReachedMaxSize));
            }
        }

        public string FilePath
        {
            get => _file;
            set
            {
                // Ordinal comparison, so a path differing only in letter case counts as a change.
                if(string.Equals(_file, value, StringComparison.Ordinal))
                    return;
                // After initialization, a new path is reported with the current notes, and the
                // groups are rebuilt so the attachment row shows it.
                SetValue(ref _file, value, nameof(FilePath), () =>
                {
                    if (!IsInit)
                    {
                        OnNotesUpdate?.Invoke(PostNotes, FilePath);
                        UpdateItemBinding();
                    }
                });
                OnPropertyChanged(nameof(FilePath));
            }
        }

        private async Task<bool> CheckRequiredFeild()
        {
            // Options and user info are fetched fresh on each submit and stored in the session
            // before the checks, so the required-field rules follow current server settings. A
            // null from either fetch fails with no message.
            var optsModel = await DataService.GetFormOptions(Session);
            if (optsModel == null)
                return false;
            var result = await DataService.GetUserInformation(Session);
            if (result == null)
                return false;
            Session.UserInfo = result;
            Session.FormOptions = optsModel.Opts;
            Session.ShowCompletion = optsModel.ShowCompletion;
            await Session.UpdateSession(Session);
            UpdateSession(Session);
            
            // Checks run in a fixed order and stop at the first failure, so only one message
            // shows. Description is required whatever the form options say.
            if (Session.OptsRequired(FormOption.OptsBuilding) && WorkOrder.Building == null)
            {
                ShowMessage("Building is required");
                return false;
            }

            if (Session.OptsRequired(FormOption.OptsLocation) && WorkOrder.Location == null)
            {
                ShowMessage("Location is required");
                return false;
            }

            if (Session.OptsRequired(FormOption.OptsCategoryOfRequest) && WorkOrder.CategoryRequester == null)
            {
                ShowMessage("Category is required");
                return false;
            }

            if (Session.OptsRequired(FormOption.OptsPriority) && WorkOrder.Priority == null)
            {
                ShowMessage("Priority is required");
                return false;
            }

            if (WorkOrder.Description.IsEmpty())
            {
                ShowMessage("Description is required");
                return false;
            }

            // Empty notes fail only when the form options mark Notes as required.
            if (WorkOrder.PostNotes.IsEmpty())
            {
                if (Session.OptsRequired(FormOption.OptsNotes))
                {
                    ShowMessage("Notes is required");
                    return false;
                }
            }

            // Completion rules apply only when completion is shown, and not to a recurring order,
            // whose schedule stands in for it (as the detail page checks). A required start date
            // also needs a Completion object to exist.
            if (Session.IsShowCompletion() && !WorkOrder.IsRecurring)
            {
                if (Session.OptsRequired(FormOption.OptsDesiredCompletionDate) && WorkOrder.Completion == null)
                {
                    ShowMessage("Please choose Completion date", "Warning");
                    return false;
                }

                if (Session.OptsRequired(FormOption.OptsDesiredStartDate))
                {
                    if (WorkOrder.Completion == null || !WorkOrder.Completion.StartDate.HasValue)
                    {
                        ShowMessage("Please choose Start date", "Warning");
                        return false;
                    }
                }
            }
            
            return true;
        }
    }
}
