/*
 * A view model for a page that adds or edits one staff entry on a work order. SetData takes an
 * existing WorkerDetailModel, or none for a new entry, seeds WorkTimes and builds the grouped rows
 * in DetailSource that the page binds to. The staff and work-type pickers push a SearchPage that
 * loads its options through DataService, and each choice is written back into the first group's
 * rows. TimeChangedCommand recomputes hours and cost from WorkTimes and SelectedWorkType and
 * copies them into the "cost" row. AddCommand copies the choices and dates into Worker and passes
 * it to OnAddStaff, while RemoveCommand raises OnRemoveStaff after a confirmation; WorkTimes stays
 * null until SetData runs.
 */
using Flex.Controls.Input;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using jalneRo.Forms;
using jalneRo.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using WorkOrder.Delegates;
using WorkOrder.Enums;
using WorkOrder.Model;
using WorkOrder.Views.AddOrder;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    /// <summary>
    /// Role, Session, Title, Workers, PageService, DataService, ShowMessage and ShowConfirm are not
    /// declared in this class, so they come from WOViewModel or a type above it.
    /// </summary>
    public class WOStaffDetailVM : WOViewModel
    {
        public WOStaffDetailVM()
        {
            DetailSource = new BindList<ItemStaffDetailGroup>();
            // Registers DetailSource with Xamarin.Forms so the binding engine routes its access
            // through CollectionSync with this lock object when the collection changes off the UI
            // thread.
            BindingBase.EnableCollectionSynchronization(DetailSource, new object(), CollectionSync);
        }

        [Reactive]
        public bool Editable { get; set; }

        /// <summary>
        /// Editable is always set to true here, so BtnTitle is "Add" when no model is passed and
        /// "Save" when one is, and IsEdit records which case applies.
        /// </summary>
        public void SetData(WorkerDetailModel model = null, string postNotes = null, BindList<WONotesModel> htmlNotes = null)
        {
            Title = "Staff Detail";
            Worker = model;
            Editable = true;
            IsEdit = Worker != null;

            PostNotes = postNotes;
            if (Worker != null)
            {
                // The notes passed in replace whatever the model held, and they are read back from
                // the model further down.
                Worker.PostNotes = PostNotes;
            }
            BtnTitle = Editable ? (Worker == null ? "Add" : "Save") : null;

            // A null model or an empty WorkingDetail gives a single placeholder date with ID 1.
            // Otherwise the list wraps the model's own WorkDateModel objects, which the lambda
            // returns after setting each one to non-editable.
            WorkTimes = model == null ? new jalneRo.BindList<WorkDateModel> { new WorkDateModel() { CanDelete = false, ID = 1 } }
                            : !model.WorkingDetail.IsEmpty ? new jalneRo.BindList<WorkDateModel>(model.WorkingDetail.Select(item =>
                            {
                                item.Editable = false;
                                return item;
                            })) : new jalneRo.BindList<WorkDateModel> { new WorkDateModel() { CanDelete = false, ID = 1 } };

            // Only the first date is protected from deletion, so three dates get CanDelete false,
            // true and true.
            var index = 0;
            foreach (var item in WorkTimes)
            {
                item.CanDelete = index > 0;
                item.Editable = false;
                index++;
            }
            CanEditNotes = Editable && Role != WORole.No_Role;
            // Seeds the ID counter that AddOtherDateCommand increments before use, so with two
            // loaded dates the next added date gets ID 3.
            WorkItemIndex = WorkTimes.Count;

            if (Worker != null)
            {
                // Rebuilds the picker selection from the model. A missing worker or empty worker
                // ID becomes -1, and an empty work-type ID becomes a null WorkTypeID. int.Parse
                // throws if either ID is not numeric.
                SelectedWorker = new WorkerModel()
                {
                    ID = Worker.Worker != null ? int.Parse(Worker.Worker.ID.Coalesce("-1")) : -1,
                    FirstName = Worker.Worker?.FirstName,
                    MiddleName = Worker.Worker?.MiddleName,
                    LastName = Worker.Worker?.LastName,
                    WorkType = Worker.WorkType?.Name,
                    WorkTypeID = Worker.WorkType?.ID.IsNotEmpty() ?? false ? int.Parse(Worker.WorkType.ID.Coalesce("-1")) : (int?)null,
                    WorkTypeHourlyRate = Worker.WorkType?.HourlyRate ?? 0
                };
                SelectedWorkType = Worker.WorkType;
                // When notes cannot be edited, for example with WORole.No_Role, the notes field is
                // cleared.
                PostNotes = CanEditNotes ? Worker.PostNotes : null;
            }
            // Passing false computes the totals without marking the entry as edited. This has to
            // run before the cost row is built, because that row copies TotalCost and TotalHours
            // by value.
            TimeChangedCommand.Execute(false);
            // Every branch above assigns a list, so this always sets ScrollToLast to true.
            ScrollToLast = WorkTimes != null;
            DetailSource.Clear();
            // The "head" group must stay first with the staff row before the work-type row,
            // because the SelectedWorker and SelectedWorkType setters write to DetailSource[0][0]
            // and DetailSource[0][1]. Both picker rows are disabled for vendors.
            DetailSource.AddRange(new BindList<ItemStaffDetailGroup>
            {
                new ItemStaffDetailGroup("head", new BindList<ItemStaffDetail>{
                    new ItemStaffDetail{ Title="Staff Person", Detail = WorkerName, ItemType = ItemStaffDetailType.Choose, ItemCommand = ChooseStaffCommand, IsEnable=  Role != WORole.Vendor ? Editable : false},
                    new ItemStaffDetail{ Title="Worker Type", Detail = WorkingType, ItemType = ItemStaffDetailType.Choose, ItemCommand = WorkTypeCommand, IsEnable = Role != WORole.Vendor ? Editable : false}
                }),
                new ItemStaffDetailGroup("staff", new BindList<ItemStaffDetail>
                {
                    new ItemStaffDetailWorkTimes{ WorkTimes = WorkTimes, ItemType = ItemStaffDetailType.Staff, IsEnable = Editable }
                }),
                new ItemStaffDetailGroup("cost", new BindList<ItemStaffDetail>{
                    new ItemStaffDetailCost{ TotalCost = TotalCost, ShowCost = !IsEdit || Role != WORole.Vendor, TotalHours = TotalHours, ItemType = ItemStaffDetailType.Cost, AddOtherDateCommand = AddOtherDateCommand, IsEnable = Editable }
                }),
                new ItemStaffDetailGroup("notes", new BindList<ItemStaffDetail>{
                    new NotesStaffDetail{ Detail = PostNotes, HtmlNotes = GetHtmlNotes(htmlNotes), IsEnable = CanEditNotes && Editable, DetailChanged = notes =>
                    {
                        // Flags the entry as edited so that AddCommand calls OnAddStaff in edit
                        // mode after the notes change.
                        PostNotes = notes;
                        Edited = true;
                    } },
                })
            });
            // The remove group is added only when an existing entry is open and the role is
            // supervisor or admin.
            if (IsEdit && Editable && (Role == WORole.WORoleSupervisor || Role == WORole.WORoleAdmin))
            {
                DetailSource.Add(new ItemStaffDetailGroup("remove", new BindList<ItemStaffDetail>{
                    new ItemStaffDetail{ ItemCommand = new Command(() => { }), ItemType = ItemStaffDetailType.Remove }
                }));
            }
            if (Device.RuntimePlatform == Device.iOS)
            {
                DetailSource.Add(new ItemStaffDetailGroup("end", new BindList<ItemStaffDetail>()));
            }
        }

        /// <summary>
        /// A null source yields an empty list, and entries whose DisplayedNotes is empty are
        /// dropped.
        /// </summary>
        private BindList<WONotesModel> GetHtmlNotes(BindList<WONotesModel> source)
        {
            return (source ?? new BindList<WONotesModel>()).Where(item => item.DisplayedNotes.IsNotEmpty()).ToBindList();
        }

        public BindList<ItemStaffDetailGroup> DetailSource { get; }

        /// <summary>
        /// The setter raises a change notification only when the value actually differs.
        /// </summary>
        bool _canEditNotes;
        bool CanEditNotes
        {
            get => _canEditNotes;
            set
            {
                if (_canEditNotes == value) return;
                _canEditNotes = value;
                OnPropertyChanged();
            }
        }

        [Reactive]
        public bool ScrollToLast { get; set; }

        public bool IsEdit { get; set; }
        /// <summary>
        /// Set by the pickers, date add and remove, notes edits and TimeChangedCommand(true). In
        /// edit mode it decides whether AddCommand calls OnAddStaff at all.
        /// </summary>
        public bool Edited { get; private set; }

        WorkerDetailModel _worker;
        public WorkerDetailModel Worker
        {
            get => _worker;
            set
            {
                // Assigning an equal model does nothing. A new model refreshes WorkerName and
                // WorkingType from its worker and work type.
                if (Equals(_worker, value)) return;
                SetValue(ref _worker, value, onChanged: () =>
                {
                    WorkerName = _worker?.Worker?.FullName;
                    WorkingType = _worker?.WorkType?.Name;
                });
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Receives the filled model and a flag that is true only when an existing entry was
        /// edited. A true return pops the page, and an unset handler counts as false, so the page
        /// stays open.
        /// </summary>
        public Func<WorkerDetailModel, bool, bool> OnAddStaff { get; set; }
        public event Action<WorkerDetailModel> OnRemoveStaff;
        /// <summary>
        /// Each read of this expression-bodied property creates a new Command. The checks run in
        /// order: editable, then staff chosen, then work type chosen.
        /// </summary>
        public ICommand AddCommand => new Command(async () =>
        {
            if (!Editable)
            {
                ShowDisable();
                return;
            }
            if (SelectedWorker == null)
            {
                ShowMessage("Please choose staff", "Info");
                return;
            }
            if (SelectedWorkType == null)
            {
                ShowMessage("Please choose type of work", "Info");
                return;
            }
            // When editing, the model passed to SetData is reused, so the caller's object is
            // changed in place.
            if (Worker == null) Worker = new WorkerDetailModel();

            // A worker ID of -1 is stored as the string "-1". The chosen work type is also carried
            // as the staff's UserType.
            Worker.Worker = new StaffModel
            {
                ID = $"{SelectedWorker?.ID}",
                FirstName = SelectedWorker?.FirstName,
                MiddleName = SelectedWorker?.MiddleName,
                LastName = SelectedWorker?.LastName,
                UserType = new SelectionModel { ID = SelectedWorkType?.ID, Text = SelectedWorkType?.Name }
            };
            Worker.WorkType = SelectedWorkType;
            // Clearing first does not lose the dates: WorkTimes is a separate list, even when its
            // items came from WorkingDetail.
            Worker.WorkingDetail.Clear();
            Worker.PostNotes = PostNotes;
            Worker.WorkingDetail.AddRange(WorkTimes);

            // A new entry always calls OnAddStaff with false, because IsEdit is false in that
            // branch. An unedited existing entry skips the callback and just pops the page, and an
            // edited one calls it with true.
            bool result = true;
            if (!IsEdit)
            {
                result = OnAddStaff?.Invoke(Worker, IsEdit && Edited) ?? false;
            }
            else if (Edited)
            {
                result = OnAddStaff?.Invoke(Worker, true) ?? false;
            }
            if (result)
            {
                await PageService.PopAsync(false);
            }

        });

        /// <summary>
        /// After confirmation, the current Worker, which is null for an unsaved entry, is passed to
        /// OnRemoveStaff and the page is popped.
        /// </summary>
        public ICommand RemoveCommand => new Command(() =>
        {
            if (!Editable)
            {
                ShowDisable();
                return;
            }
            ShowConfirm("Are sure want to delete this data?", "Warning", async () =>
            {
                OnRemoveStaff?.Invoke(Worker);
                await PageService.PopAsync(false);
            });
        });

        void ShowDisable()
        {
            ShowMessage("You only allowed to edit your own working date.");
        }

        WorkerModel _selectedWorker;
        public WorkerModel SelectedWorker
        {
            get => _selectedWorker;
            set
            {
                if (Equals(_selectedWorker, value)) return;
                // Keeps WorkerName and the first row of the head group in step with the selection.
                // The row is skipped while DetailSource is still empty.
                SetValue(ref _selectedWorker, value, onChanged: () =>
                 {
                     WorkerName = value?.FullName;
                     if (!DetailSource.IsEmpty)
                     {
                         DetailSource[0][0].Detail = WorkerName;
                     }
                 });
                OnPropertyChanged();
            }
        }

        public ICommand ChooseStaffCommand => new Command(async () =>
        {
            if (!Editable)
            {
                ShowDisable();
                return;
            }

            // SetData on the search page takes a selection callback and an options loader that
            // receives a reload flag and a result callback.
            var page = new SearchPage(true, true, false, true, true);

            page.SetData("Choose Staff", result =>
            {
                if (result?.IsSelected == true)
                {
                    // IDs are compared as strings. If no worker matches, SelectedWorker keeps its
                    // previous value.
                    foreach (var worker in Workers)
                    {
                        if (result.ID == $"{worker.ID}")
                        {
                            SelectedWorker = worker;
                            break;
                        }
                    }
                    // The worker's own work type becomes the selected type. A WorkTypeID of 7
                    // gives ID "7", and a missing one gives an empty ID.
                    if (SelectedWorker.WorkType.IsNotEmpty())
                    {
                        var workType = SelectedWorker.WorkTypeID ?? -1;
                        SelectedWorkType = new WorkTypeModel { ID = workType == -1 ? "" : $"{workType}", Name = SelectedWorker.WorkType, HourlyRate = SelectedWorker.WorkTypeHourlyRate };
                        WorkingType = SelectedWorkType.Name;
                    }
                    else
                    {
                        WorkingType = null;
                    }

                    // Recomputes the cost with the new hourly rate and marks the entry as edited.
                    TimeChangedCommand.Execute(true);
                    Edited = true;
                }
                else
                {
                    // Clearing the choice clears both staff and work type, and the setters blank
                    // both head rows.
                    SelectedWorker = null;
                    SelectedWorkType = null;
                }
            }, async (reload, result) =>
            {
                // The non-short-circuit | still evaluates both operands. The list is fetched when
                // it is empty or a reload is asked for, otherwise the cached Workers are reused.
                if (Workers.IsEmpty | reload)
                {
                    Workers.Clear();
                    await DataService.GetWorkers((s, d, m) =>
                     {
                         if (s)
                         {
                             // The current worker is marked as selected by comparing numeric IDs.
                             // On failure the search page gets null instead of a list.
                             Workers.AddRange(d, false);
                             var items = new BindList<SelectionModel>();
                             foreach (var item in Workers)
                             {
                                 items.Add(new SelectionModel
                                 {
                                     ID = $"{item.ID}",
                                     Text = item.FullName,
                                     IsSelected = item.ID == SelectedWorker?.ID
                                 });
                             }
                             result?.Invoke(items);
                         }
                         else
                         {
                             result?.Invoke(null);
                         }
                     }, Session);
                }
                else
                {
                    var items = new BindList<SelectionModel>();
                    foreach (var item in Workers)
                    {
                        items.Add(new SelectionModel
                        {
                            ID = $"{item.ID}",
                            Text = item.FullName,
                            IsSelected = item.ID == SelectedWorker?.ID
                        });
                    }
                    result?.Invoke(items);
                }
            });

            await PageService.PushAsync(page, false);
        });

        WorkTypeModel _workTypeSelected;
        public WorkTypeModel SelectedWorkType
        {
            get => _workTypeSelected;
            set
            {
                if (Equals(_workTypeSelected, value)) return;
                // Keeps WorkingType and the second head row in step with the selection.
                SetValue(ref _workTypeSelected, value, onChanged: () =>
                 {
                     WorkingType = value?.Name;
                     if (!DetailSource.IsEmpty)
                     {
                         DetailSource[0][1].Detail = WorkingType;
                     }
                 });
                // TimeChangedCommand returns a new instance on each read, so this notification
                // makes bindings fetch it again.
                OnPropertyChanged(nameof(TimeChangedCommand));
                OnPropertyChanged();
            }
        }

        BindList<WorkTypeModel> _workTypes;
        /// <summary>
        /// Cached after the first load, so reopening the picker does not fetch again unless a
        /// reload is asked for.
        /// </summary>
        BindList<WorkTypeModel> WorkTypes
        {
            get => _workTypes;
            set
            {
                if (Equals(WorkTypes, value)) return;
                _workTypes = value;
                OnPropertyChanged();
            }
        }

        public ICommand WorkTypeCommand => new Command(async () =>
        {
            if (!Editable)
            {
                ShowDisable();
                return;
            }

            // Created lazily so that the loader below can call IsEmpty and Clear on it.
            if (WorkTypes == null) WorkTypes = new BindList<WorkTypeModel>();
            var page = new SearchPage(true, true, false, true, true);

            page.SetData("Type of Work", result =>
            {
                if (result?.IsSelected == true)
                {
                    // String IDs are compared with Equals. If nothing matches, the previous work
                    // type stays selected.
                    foreach (var item in WorkTypes)
                    {
                        if (item.ID.Equals(result.ID))
                        {
                            SelectedWorkType = item;
                            break;
                        }
                    }

                    TimeChangedCommand.Execute(true);
                    Edited = true;
                }
                else
                {
                    SelectedWorkType = null;
                }
            }, async (reload, result) =>
            {
                // Builds the options from the cached types and marks the current type as selected.
                // It is shared by the fetched path and the cached path.
                Action act = () =>
                {
                    var items = new BindList<SelectionModel>();
                    foreach (var item in WorkTypes)
                    {
                        items.Add(new SelectionModel
                        {
                            ID = item.ID,
                            Text = item.Name,
                            IsSelected = item.ID == SelectedWorkType?.ID
                        });
                    }
                    result?.Invoke(items);
                };
                // Same load rule as the staff picker: fetch when the list is empty or a reload is
                // asked for, and pass null to the page on failure.
                if (WorkTypes.IsEmpty | reload)
                {
                    WorkTypes.Clear();
                    await DataService.GetWorkType((s, d, m) =>
                    {
                        if (s)
                        {
                            WorkTypes.AddRange(d, false);
                            act();
                        }
                        else
                        {
                            result?.Invoke(null);
                        }
                    }, Session);
                }
                else
                {
                    act();
                }
            });

            await PageService.PushAsync(page, false);
        });

        [Reactive]
        public string WorkerName { get; set; }

        [Reactive]
        public string WorkingType { get; set; }

        [Reactive]
        public int WorkTimeHeight { get; set; }

        [Reactive]
        public BindList<WorkDateModel> WorkTimes { get; set; }
        /// <summary>
        /// The highest ID handed out so far, seeded from WorkTimes.Count in SetData.
        /// </summary>
        int WorkItemIndex { get; set; }

        /// <summary>
        /// The blank date gets the next ID and IsAdd. Edited is set at once, before the editor
        /// reports whether it was cancelled.
        /// </summary>
        public ICommand AddOtherDateCommand => new Command(() =>
        {
            if (!Editable)
            {
                ShowDisable();
                return;
            }

            WorkItemIndex++;
            IsAddWorkingDate = true;
            EditWorkingDate.Execute(new WorkDateModel { ID = WorkItemIndex, Editable = false, CanDelete = true, IsAdd = true });
            Edited = true;
        });

        bool IsAddWorkingDate { get; set; }
        /// <summary>
        /// One callback serves both adding and editing. IsAddWorkingDate tells them apart.
        /// </summary>
        public ICommand EditWorkingDate => new Command<WorkDateModel>(async workDate =>
        {
            var page = new WOAddWorkingDate();
            page.SetData(workDate);
            page.SetCallback((newWorkDate, cancelled) =>
            {
                if (IsAddWorkingDate)
                {
                    // A cancelled add rolls the counter back, so the next add reuses that ID.
                    if (cancelled)
                    {
                        WorkItemIndex--;
                        IsAddWorkingDate = false;
                        return;
                    }
                }

                // A matching ID replaces the slot with a fresh copy of the listed fields, and
                // fields not listed, such as IsAdd, are not carried over. An ID that is not found
                // is appended as a new date.
                var index = WorkTimes.FindIndex(item => item.ID == newWorkDate.ID);
                if (index >= 0 && index < WorkTimes.Count)
                {
                    WorkTimes[index] = new WorkDateModel
                    {
                        ID = newWorkDate.ID,
                        CanDelete = newWorkDate.CanDelete,
                        Date = newWorkDate.Date,
                        Editable = newWorkDate.Editable,
                        Expense = newWorkDate.Expense,
                        Hours = newWorkDate.Hours,
                        HoursText = newWorkDate.HoursText,
                        Minutes = newWorkDate.Minutes,
                        MinutesText = newWorkDate.MinutesText
                    };
                }
                else
                {
                    WorkTimes.Add(newWorkDate);
                }
                IsAddWorkingDate = false;
            });
            await PageService.PushAsync(page, false);
        });

        /// <summary>
        /// Removes the date with the same ID, and marks the entry as edited even when no date
        /// matched.
        /// </summary>
        public ICommand RemoveDateCommand => new Command<WorkDateModel>(obj =>
        {
            var index = WorkTimes.FindIndex(item => obj.ID == item.ID);
            if (index >= 0) WorkTimes.RemoveAt(index);
            Edited = true;
        });

        [Reactive]
        public string TotalHours { get; set; }
        [Reactive]
        public string TotalCost { get; set; }

        [Reactive]
        public string PostNotes { get; set; }

        public ICommand TimeChangedCommand => new Command<bool>(edited =>
        {

            // Hours and minutes are summed separately, then whole hours are carried out of the
            // minutes. With 2 h 40 min and 1 h 30 min the label reads "4 Hrs 10 Mins".
            double hours = 0, mins = 0;
            foreach (var item in WorkTimes)
            {
                // Zero or negative hours and minutes count as 0.
                hours += item.Hours <= 0 ? double.Parse("0") : double.Parse($"{item.Hours}");
                mins += item.Minutes <= 0 ? double.Parse("0") : double.Parse($"{item.Minutes}");
            }
            hours += Math.Floor(mins / 60);
            mins %= 60;
            var totalText = "";
            // Totals of 1 hour or less use the singular, giving "0 Hr" or "1 Hr". Minutes are
            // shown only when above 0, for example "2 Hrs 1 Min".
            if (hours > 1)
            {
                totalText += $"{hours} Hrs";
            }
            else
            {
                totalText += $"{(hours < 0 ? 0 : hours)} Hr";
            }
            if (mins > 0)
            {
                totalText += $" {mins} {(mins > 1 ? "Mins" : "Min")}";
            }
            TotalHours = $"{totalText}";

            // The cost uses fractional hours. For 4 Hrs 10 Mins at a rate of 30, that is 4 + 10/60
            // = 4.1667 hours, and the cost reads "$ 125.00".
            var convertedHours = (mins / 60) + hours;
            // Without a work type the cost is "$ 0.00". The group separator in the format follows
            // the current culture.
            if (SelectedWorkType == null)
            {
                TotalCost = $"$ 0.00";
            }
            else
            {
                // The "#,0.00" format gives a group separator, two decimals and a leading digit, so
                // 0.5 shows as "$ 0.50".
                TotalCost = $"$ {(SelectedWorkType.HourlyRate * convertedHours):#,0.00}";
            }

            if (!DetailSource.IsEmpty)
            {
                // The cost row is found by its header rather than by position, and it is updated
                // only if its first item is an ItemStaffDetailCost.
                var index = DetailSource.FindIndex(item => item.Header == "cost");
                if (index > -1)
                {
                    if (DetailSource[index][0] is ItemStaffDetailCost cost)
                    {
                        cost.TotalCost = TotalCost;
                        cost.TotalHours = TotalHours;
                    }
                }
            }
            // SetData passes false so that loading does not count as an edit, while the pickers
            // pass true.
            if (edited) Edited = true;
        });

        [Reactive]
        public string BtnTitle { get; set; }

        [Reactive]
        public int NotesHeight { get; set; }
    }
}
