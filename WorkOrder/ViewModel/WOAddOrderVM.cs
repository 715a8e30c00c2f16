/*
 * SetData builds the rows of the first create step from the session's form options. Each row's
 * callback runs a private command, which picks a value, writes it into the PostWorkOrder draft and
 * hands the display text back to the row. NextCommand checks the draft and pushes the assign page,
 * which reports staff, materials and notes back through callbacks. SetData must run before any
 * command, since it creates the draft they read. The list pickers share Pick, which maps a
 * SearchPage selection back to a model by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using jalneRo;
using jalneRo.Forms;
using jalneRo.Model;
using WorkOrder.Delegates;
using WorkOrder.Model;
using WorkOrder.Views.AddOrder;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    /// <summary>
    /// Step one of creating a work order: building, location, category, priority, description and
    /// completion (the schedule, for a recurring one). Next checks the required fields and goes on
    /// to assigning staff and materials.
    /// </summary>
    public class WOAddOrderVM : WOViewModel
    {
        private PostWorkOrder WorkOrder { get; set; }
        private Action<Model.WorkOrder> OnAddWO { get; set; }
        // What the assign step reported last, put back into the work order on the next Next.
        private List<WorkerDetailModel> _staffs;
        private List<MaterialModel> _materials;

        public BindList<AddWoItemGrouping> AddItems { get; }

        /// <summary>
        /// The page hides the navigation bar in the legacy flow and then shows its own title bar.
        /// </summary>
        public bool ShowLegacyNavbar => Constants.UseLegacyCreateNavigation;

        public WOAddOrderVM()
        {
            AddItems = new BindList<AddWoItemGrouping>();
            // Registers AddItems so bindings call CollectionSync with its own lock object whenever
            // they touch it, which lets it change off the UI thread.
            BindingBase.EnableCollectionSynchronization(AddItems, new object(), CollectionSync);
        }

        public void SetData(Action<Model.WorkOrder> onAddWO)
        {
            OnAddWO = onAddWO;
            var recurring = Constants.CreateMode == CreateWorkOrderMode.RecurringWO;
            Title = recurring ? "Create Recurring Work Order" : "Create Work Order";
            // Schedule type 3 (regular recurrence) until the schedule page says otherwise.
            WorkOrder = new PostWorkOrder { ScheduleMaintenance = recurring ? "3" : null };

            var data = new BindList<AddWoItem>();
            // Rows appear only for fields the form options show, in this fixed order.
            // BuildingCommand finds the Location row again by its title, so the titles must stay
            // as written.
            if (Session.OptsFieldShown(FormOption.OptsBuilding))
                data.Add(new AddWoItem { Title = "Building", Callback = cb => BuildingCommand.Execute(cb) });
            if (Session.OptsFieldShown(FormOption.OptsLocation))
                data.Add(new AddWoItem { Title = "Location", Callback = cb => LocationCommand.Execute(cb) });
            if (Session.OptsFieldShown(FormOption.OptsCategoryOfRequest))
                data.Add(new AddWoItem { Title = "Category", Callback = cb => CategoryCommand.Execute(cb) });
            if (Session.OptsFieldShown(FormOption.OptsPriority))
                data.Add(new AddWoItem { Title = "Priority", Callback = cb => PriorityCommand.Execute(cb) });
            if (recurring || Session.IsShowCompletion())
                data.Add(new AddWoItem { Title = "Completion", Callback = cb => CompletionCommand.Execute(cb) });
            // Description is always shown, and its input writes into the draft on every change.
            data.Add(new AddWoItemInput { Title = "Description", ValueChanged = txt => WorkOrder.Description = txt });

            // Clearing first makes a second SetData replace the rows rather than add a second set.
            // AddItems[0] must stay the data group, because BuildingCommand looks for the Location
            // row there.
            AddItems.Clear();
            AddItems.Add(new AddWoItemGrouping("data", data));
            AddItems.Add(new AddWoItemGrouping("button", new BindList<AddWoItem> { new AddWoItemButton() }));
        }

        /// <summary>
        /// Nothing to undo: the draft lives only in this view model.
        /// </summary>
        public void Popped()
        {
        }

        public ICommand CancelCommand => new Command(() =>
            ShowConfirm("Discard this work order?", "Cancel", async () =>
            {
                if (Constants.UseLegacyCreateNavigation)
                    await PageService.PopAsync(false);
                else
                    PageService.ChangeMainPage(new Views.Main.WOMasterPage());
            }));

        /// <summary>
        /// The same rules, messages and order as the submit check of the last step, for the fields
        /// of this step. Only the first failing rule is reported.
        /// </summary>
        public ICommand NextCommand => new Command(async () =>
        {
            string error = null;
            // Description is checked whatever the form options say. The completion rules apply
            // only to a one-off order whose form shows completion.
            if (Session.OptsRequired(FormOption.OptsBuilding) && WorkOrder.Building == null)
                error = "Building is required";
            else if (Session.OptsRequired(FormOption.OptsLocation) && WorkOrder.Location == null)
                error = "Location is required";
            else if (Session.OptsRequired(FormOption.OptsCategoryOfRequest) && WorkOrder.CategoryRequester == null)
                error = "Category is required";
            else if (Session.OptsRequired(FormOption.OptsPriority) && WorkOrder.Priority == null)
                error = "Priority is required";
            else if (WorkOrder.Description.IsEmpty())
                error = "Description is required";
            else if (!WorkOrder.IsRecurring && Session.IsShowCompletion() && Session.OptsRequired(FormOption.OptsDesiredCompletionDate) && WorkOrder.Completion == null)
                error = "Please choose Completion date";
            else if (!WorkOrder.IsRecurring && Session.IsShowCompletion() && Session.OptsRequired(FormOption.OptsDesiredStartDate) && WorkOrder.Completion?.StartDate == null)
                error = "Please choose Start date";
            if (error != null)
            {
                // Messages beginning with "Please" get a Warning title; the others get the default
                // one.
                ShowMessage(error, error.StartsWith("Please") ? "Warning" : null);
                return;
            }

            // These stay null until the assign page has reported. After that, each Next replaces
            // the draft's lists with the last report, so a second trip to the assign page starts
            // from what it returned.
            if (_staffs != null)
            {
                WorkOrder.Workers.Clear();
                WorkOrder.Workers.AddRange(_staffs);
            }
            if (_materials != null)
            {
                WorkOrder.Materials.Clear();
                WorkOrder.Materials.AddRange(_materials);
            }
            // The assign page gets the same draft object, so values set there and here are shared.
            // ToList stores a separate list, so later changes to the reported collections do not
            // reach these fields.
            await PageService.PushAsync(new WOAssignPage(WorkOrder, OnAddWO,
                staffs => _staffs = staffs.ToList(),
                materials => _materials = materials.ToList(),
                (notes, path) =>
                {
                    WorkOrder.PostNotes = notes;
                    WorkOrder.TmpFilePath = path;
                }));
        });

        /// <summary>
        /// Opens a list of the items load gives; the tapped one goes to picked, or null when the
        /// tap cleared the choice.
        /// </summary>
        private async Task Pick<T>(string title, Func<bool, Task<IEnumerable<T>>> load, Func<T, string> id,
            Func<T, string> text, T current, Action<T> picked) where T : class
        {
            // items is replaced on every load and read by the selection callback, so a selection
            // is always matched against the latest list.
            var items = new List<T>();
            var page = new SearchPage(true, true);
            // A null selection compares every id with null, so picked gets null unless some item
            // has a null id.
            page.SetData(title, selected => picked(items.FirstOrDefault(item => id(item) == selected?.ID)),
                async reload =>
                {
                    // A null from load becomes an empty list, so the page shows no rows.
                    items = (await load(reload) ?? new List<T>()).ToList();
                    return new BindList<SelectionModel>(items.Select(item => new SelectionModel
                    {
                        ID = id(item),
                        Text = text(item),
                        IsSelected = current != null && id(item) == id(current)
                    }));
                });
            await PageService.PushAsync(page);
        }

        /// <summary>
        /// Runs a lookup that answers through a callback and hands back its list, or an empty one
        /// when it fails.
        /// </summary>
        private static Task<IEnumerable<T>> Lookup<T>(Func<ApiDelegate<BindList<T>>, Task> call)
        {
            var done = new TaskCompletionSource<IEnumerable<T>>();
            // A false ok or null data both give an empty sequence. TrySetResult ignores any later
            // answer, so a second callback does not throw. If call never answers, the task never
            // completes.
            call((ok, data, message) => done.TrySetResult(ok && data != null ? data : Enumerable.Empty<T>()));
            return done.Task;
        }

        private ICommand BuildingCommand => new Command<Action<string>>(async callback =>
            await Pick("Choose Building", async reload =>
            {
                // Buildings is refetched only when it is empty or the page asks to reload;
                // otherwise the earlier list is shown again.
                if (Buildings.IsEmpty || reload)
                {
                    Buildings.Clear();
                    Buildings.AddRange(await DataService.GetBuildings(Session), false);
                }
                return Buildings;
            }, b => b.ID, b => b.Name, WorkOrder.Building, building =>
            {
                // Locations belong to a building, so a new building clears the location.
                if (WorkOrder.Building?.ID != building?.ID)
                {
                    WorkOrder.Location = null;
                    // The row is found by its title, so the text it shows is cleared together with
                    // the value. When the form hides Location, there is no row to clear.
                    var location = AddItems[0].FirstOrDefault(item => item.Title == "Location");
                    if (location != null)
                        location.TextValue = null;
                }
                WorkOrder.Building = building;
                callback?.Invoke(building?.Name);
            }));

        private ICommand LocationCommand => new Command<Action<string>>(async callback =>
        {
            if (WorkOrder.Building == null)
            {
                await PageService.DisplayedPage.DisplayAlert("Warning", "Please choose building", "OK");
                return;
            }
            // Nothing is fetched: with or without reload, the list is the building's own
            // Locations.
            await Pick("Choose Location", reload => Task.FromResult<IEnumerable<LocationModel>>(WorkOrder.Building.Locations),
                l => l.ID, l => l.Name, WorkOrder.Location, location =>
                {
                    WorkOrder.Location = location;
                    callback?.Invoke(location?.Name);
                });
        });

        private ICommand CategoryCommand => new Command<Action<string>>(async callback =>
            await Pick("Choose Category", async reload =>
            {
                // This follows the same rule as buildings. A failed lookup leaves Categories
                // empty, so the next open tries again.
                if (Categories.IsEmpty || reload)
                {
                    Categories.Clear();
                    Categories.AddRange(await Lookup<CategoryRequesterModel>(cb => DataService.GetCategoryRequest(cb, Session)), false);
                }
                return Categories;
            }, c => c.ID, c => c.RC_Name, WorkOrder.CategoryRequester, category =>
            {
                WorkOrder.CategoryRequester = category;
                callback?.Invoke(category?.RC_Name);
            }));

        private ICommand PriorityCommand => new Command<Action<string>>(async callback =>
            await Pick("Priority", async reload =>
            {
                if (Priorities.IsEmpty || reload)
                {
                    Priorities.Clear();
                    Priorities.AddRange(await Lookup<PriorityModel>(cb => DataService.GetPriority(Session, cb)), false);
                }
                return Priorities;
            }, p => p.ID, p => p.Name, WorkOrder.Priority, priority =>
            {
                WorkOrder.Priority = priority;
                callback?.Invoke(priority?.Name);
            }));

        private ICommand CompletionCommand => new Command<Action<string>>(async callback =>
        {
            // A recurring order opens the schedule page instead. On return, the row shows either
            // the start of a regular recurrence or how many irregular dates were set, e.g. "3
            // date(s)".
            if (WorkOrder.IsRecurring)
            {
                await PageService.PushAsync(WODetailPageVM.OccurringPage(WorkOrder, () => callback?.Invoke(WorkOrder.IsRegularRecurrence
                    ? $"Starts on {WorkOrder.RepeatStartOn}" : $"{WorkOrder.IrregularDates.Count} date(s)")));
                return;
            }
            // The page starts from the current completion, so reopening it edits what was picked
            // before.
            var page = new WOAddDetail(WorkOrder.Completion);
            page.SetCallback(completion =>
            {
                WorkOrder.Completion = completion;
                // An ASAP completion shows "ASAP"; otherwise the row shows the start date as
                // day/month/year, or nothing when there is none.
                callback?.Invoke(completion.ASAP ? "ASAP" : completion.StartDate?.ToString("dd/MM/yyyy"));
            });
            await PageService.PushAsync(page);
        });
    }
}
