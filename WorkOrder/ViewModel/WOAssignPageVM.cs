/*
 * Backs the work-order step where staff and materials are assigned, keeping two bindable lists,
 * their row heights and their cost totals in step. SetData must run first: it stores the
 * PostWorkOrder and the caller's callbacks, loads the order's workers and materials into the
 * lists, and recomputes the totals. The staff and material commands push detail pages whose
 * callbacks add, replace or remove entries, then report the changed list through the stored
 * callbacks and rerun UpdateCostCommand. NextCommand copies the lists and notes back into the
 * PostWorkOrder and opens either the recurrence page or the notes page, depending on the role.
 */
using System;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using Rg.Plugins.Popup.Services;
using WorkOrder.Delegates;
using WorkOrder.Model;
using WorkOrder.Views.AddOrder;
using Xamarin.Forms;
using jalneRo;

namespace WorkOrder.ViewModel
{
    /// <summary>
    /// Title, Role, IsLoading, PageService, ShowMessage and CollectionSync are used here but
    /// declared outside this class, in WOViewModel or above.
    /// </summary>
    public class WOAssignPageVM : WOViewModel
    {
        /// <summary>
        /// The order being assembled is null until SetData runs, so commands that read
        /// WorkOrder.TmpFilePath or its lists depend on SetData having been called.
        /// </summary>
        private PostWorkOrder woModel;
        /// <summary>
        /// Callbacks handed in by SetData. onAddWO is only passed on to the next page. The list
        /// callbacks receive the whole current list after each change, and the notes callback
        /// receives the notes text and the temporary file path.
        /// </summary>
        private Action<global::WorkOrder.Model.WorkOrder> onAddWO;
        private Action<jalneRo.BindList<WorkerDetailModel>> onWorkerUpdate;
        private Action<jalneRo.BindList<MaterialModel>> onMaterialUpdate;
        private NotesUpdateDelegate onNotesUpdate;
        private string _postNotes;
        private double _totalStaffCost;
        private double _totalMaterialCost;

        /// <summary>
        /// Fixed row height used to size each list: HStaff and HMaterial are the count times 44, so
        /// three workers give 132.
        /// </summary>
        int ItemHeight => 44;

        public WOAssignPageVM()
        {
            Staffs = new jalneRo.BindList<WorkerDetailModel>();
            // Each list gets its own lock object and the CollectionSync callback, so Xamarin.Forms
            // bindings can coordinate access when a list changes off the UI thread.
            BindingBase.EnableCollectionSynchronization(Staffs, new object(), CollectionSync);
            Materials = new jalneRo.BindList<MaterialModel>();
            BindingBase.EnableCollectionSynchronization(Materials, new object(), CollectionSync);
        }

        PostWorkOrder WorkOrder
        {
            get => woModel;
            set
            {
                // Skipping equal values avoids a PropertyChanged event when the same order is set
                // again; the other setters here follow the same pattern.
                if (Equals(this.woModel, value))
                    return;
                woModel = value;
                OnPropertyChanged();
            }
        }
        Action<global::WorkOrder.Model.WorkOrder> OnAddWO
        {
            get => onAddWO;
            set
            {
                if (Equals(this.onAddWO, value))
                    return;
                onAddWO = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaces the contents of both lists rather than merging with what was there before, and
        /// wires the callbacks that every later command reports through.
        /// </summary>
        public void SetData(PostWorkOrder wo, Action<global::WorkOrder.Model.WorkOrder> onAddWO,
            Action<jalneRo.BindList<WorkerDetailModel>> onWorkerUpdate, Action<jalneRo.BindList<MaterialModel>> onMaterialUpdate, NotesUpdateDelegate onNotesUpdate)
        {
            OnAddWO = onAddWO;

            WorkOrder = wo;
            Title = "Assign Staff & Material";
            this.OnMaterialUpdate = onMaterialUpdate;
            this.OnWorkerUpdate = onWorkerUpdate;
            this.OnNotesUpdate = onNotesUpdate;

            Staffs.Clear();
            // A null or empty worker list leaves Staffs empty and HStaff at 0; materials are
            // handled the same way below.
            if (wo.Workers != null && !wo.Workers.IsEmpty)
            {
                Staffs.AddRange(wo.Workers);
            }
            HStaff = Staffs.Count <= 0 ? 0 : Staffs.Count * ItemHeight;

            Materials.Clear();
            if (wo.Materials != null && !wo.Materials.IsEmpty)
            {
                Materials.AddRange(wo.Materials);
            }
            HMaterial = Materials.Count <= 0 ? 0 : Materials.Count * ItemHeight;

            // Totals are recomputed from the lists just loaded; with both lists empty they are 0.
            UpdateCostCommand.Execute(null);
        }

        Action<jalneRo.BindList<WorkerDetailModel>> OnWorkerUpdate
        {
            get => onWorkerUpdate;
            set
            {
                if (Equals(this.onWorkerUpdate, value))
                    return;
                onWorkerUpdate = value;
                OnPropertyChanged();
            }
        }

        Action<jalneRo.BindList<MaterialModel>> OnMaterialUpdate
        {
            get => onMaterialUpdate;
            set
            {
                if (Equals(this.onMaterialUpdate, value)) 
                    return;
                onMaterialUpdate = value;
                // Also raises a change for MaterialDeleteCommand; because that getter builds a new
                // Command on each read, bindings re-read it and receive a fresh instance.
                OnPropertyChanged(nameof(MaterialDeleteCommand));
                OnPropertyChanged();
            }
        }
        NotesUpdateDelegate OnNotesUpdate
        {
            get => onNotesUpdate;
            set
            {
                if (Equals(onNotesUpdate, value))
                    return;
                onNotesUpdate = value;
                OnPropertyChanged();
            }
        }
        public jalneRo.BindList<WorkerDetailModel> Staffs { get; }
        [Reactive]
        public int HStaff { get; set; }
        [Reactive]
        public int HMaterial { get; set; }
        public string PostNotes
        {
            get => _postNotes;
            set
            {
                // The comparison is ordinal, so a change of case alone counts as a change; two
                // nulls compare equal and raise nothing.
                if (string.Equals(_postNotes, value, StringComparison.Ordinal))
                    return;
                _postNotes = value;
                OnPropertyChanged();
            }
        }

        public ICommand StaffSelectedCommand
        {
            get
            {
                // Each read of this property creates a new Command. The worker's position is
                // looked up by Worker.ID once, before the page is shown, and both callbacks use
                // that captured index.
                return new Command<WorkerDetailModel>(async (obj) =>
                {
                    var page = new WOStaffDetailPage(obj, PostNotes) { };
                    var index = Staffs.FindIndex(item => item.Worker.ID == obj.Worker.ID);
                    // The save callback takes the notes from the returned detail. It replaces the
                    // entry at the found position, or appends the detail when the worker was not
                    // in the list, then reports the list and notes and returns true.
                    page.SetCallback((workingDetail, update) =>
                    {
                        PostNotes = workingDetail?.PostNotes;
                        if (index < 0)
                        {
                            Staffs.Add(workingDetail);
                            OnWorkerUpdate?.Invoke(Staffs);
                            this.OnNotesUpdate?.Invoke(PostNotes, WorkOrder.TmpFilePath);
                        }
                        else
                        {
                            Staffs[index] = workingDetail;
                            OnWorkerUpdate?.Invoke(Staffs);
                            this.OnNotesUpdate?.Invoke(PostNotes, WorkOrder.TmpFilePath);
                        }
                        HStaff = Staffs.Count * ItemHeight;

                        UpdateCostCommand.Execute(null);
                        return true;
                    }, o =>
                    {
                        // The remove callback only acts when the worker was found at selection
                        // time; otherwise nothing changes.
                        if (index >= 0)
                        {
                            Staffs.Delete(index);
                            HStaff = Staffs.Count * ItemHeight;
                            OnWorkerUpdate?.Invoke(Staffs);
                            UpdateCostCommand.Execute(null);
                            this.OnNotesUpdate?.Invoke(PostNotes, WorkOrder.TmpFilePath);
                        }
                    });
                    await PageService.PushAsync(page);
                });
            }
        }

        /// <summary>
        /// Opens a blank staff detail page. Saving a worker whose ID is already in Staffs shows a
        /// message and returns false, leaving the list and the notes unchanged.
        /// </summary>
        public ICommand AddStaffCommand => new Command(async () =>
        {
            var page = new WOStaffDetailPage(null, PostNotes);
            page.SetCallback((workingDetail , update) =>
            {
                var index = Staffs.FindIndex(item => item.Worker.ID == workingDetail?.Worker.ID);
                if (index >= 0)
                {
                    ShowMessage( $"Worker '{workingDetail.Worker.FullName}' has been added before.",
                        null, null);
                    return false;
                }

                PostNotes = workingDetail?.PostNotes;
                Staffs.Add(workingDetail);
                HStaff = Staffs.Count * ItemHeight;
                OnWorkerUpdate?.Invoke(Staffs);
                this.OnNotesUpdate?.Invoke(PostNotes, WorkOrder.TmpFilePath);
                UpdateCostCommand.Execute(null);
                return true;
            }, o =>
            {
                // The remove callback searches by Worker.ID at the time of the call, because a
                // newly added worker has no position captured in advance. If no ID matches,
                // nothing changes.
                var index = 0;
                var found = false;
                foreach (var source in Staffs)
                {
                    if (source.Worker.ID.Equals(o.Worker.ID))
                    {
                        found = true;
                        break;
                    }
                    index++;
                }
                if (found)
                {
                    Staffs.Delete(index);
                    HStaff = Staffs.Count * ItemHeight;
                    OnWorkerUpdate?.Invoke(Staffs);
                    this.OnNotesUpdate?.Invoke(PostNotes, WorkOrder.TmpFilePath);
                    UpdateCostCommand.Execute(null);
                }
            });
            await PageService.PushAsync(page);
        });

        public BindList<MaterialModel> Materials { get; }

        public ICommand AddMaterialCommand => new Command(async () =>
        {
            // Every saved material is appended. Unlike workers, which are checked by ID, materials
            // get no duplicate check here.
            await PageService.PushAsync(new WOMaterialDetailPage((newMaterial, update) =>
            {
                Materials.Add(newMaterial);
                OnMaterialUpdate?.Invoke(Materials);
                UpdateCostCommand.Execute(null);
            }));
        });

        public ICommand MaterialDeleteCommand
        {
            get
            {
                return new Command<MaterialModel>(obj =>
                {
                    // Materials are matched by MaterialName, so the first entry with that name is
                    // the one deleted.
                    var index = Materials.FindIndex(item => obj.MaterialName.Equals(item.MaterialName));
                    Materials.Delete(index);
                    OnMaterialUpdate?.Invoke(Materials);
                    UpdateCostCommand.Execute(null);
                });
            }
        }

        public ICommand MaterialSelectedCommand
        {
            get
            {
                return new Command<MaterialModel>(async (MaterialModel material) =>
                {
                    // The position is found by name before the page opens. A save flagged as an
                    // update with a found position replaces that entry. Any other save, including
                    // one with update false, appends a new entry.
                    var index = Materials.FindIndex(item => item.MaterialName == material.MaterialName);
                    await PageService.PushAsync(new WOMaterialDetailPage((newMaterial, update) =>
                    {
                        if (update && index >= 0)
                        {
                            Materials[index] = newMaterial;
                            OnMaterialUpdate?.Invoke(Materials);
                            UpdateCostCommand.Execute(null);
                        }
                        else
                        {
                            Materials.Add(newMaterial);
                            OnMaterialUpdate?.Invoke(Materials);
                            UpdateCostCommand.Execute(null);
                        }
                    }, material));
                });
            }
        }

        public ICommand NextCommand
        {
            get
            {
                return new Command(async () =>
                  {
                      // Both order lists are cleared and refilled from Staffs and Materials, and
                      // every worker receives the shared PostNotes, so the order matches what the
                      // page shows before the next step opens.
                      WorkOrder.Materials.Clear();
                      WorkOrder.Workers.Clear();
                      foreach (var workerDetailModel in Staffs)
                      {
                          workerDetailModel.PostNotes = PostNotes;
                      }

                      OnWorkerUpdate?.Invoke(Staffs);

                      WorkOrder.PostNotes = PostNotes;
                      WorkOrder.Materials.AddRange(Materials);
                      WorkOrder.Workers.AddRange(Staffs);
                      // Admin and Supervisor roles go on to the recurrence step. All other
                      // roles go straight to the notes step.
                      if (this.Role == WORole.WORoleAdmin || this.Role == WORole.WORoleSupervisor)
                      {
                          var page = new WOAddRecurringPage();
                          // This callback applies the notes only when NotesUpdated is set and the
                          // file path only when ImgPathUpdated is set. It still calls
                          // OnNotesUpdate every time, passing the returned path.
                          page.SetData(WorkOrder, OnAddWO, postWO =>
                          {
                              if (postWO.NotesUpdated)
                              {
                                  WorkOrder.PostNotes = PostNotes = postWO.PostNotes;
                                  foreach (var workerDetailModel in Staffs)
                                  {
                                      workerDetailModel.PostNotes = PostNotes;
                                  }
                                  OnWorkerUpdate?.Invoke(Staffs);
                              }

                              if (postWO.ImgPathUpdated)
                              {
                                  WorkOrder.TmpFilePath = postWO.TmpFilePath;
                              }
                              OnNotesUpdate?.Invoke(PostNotes, postWO.TmpFilePath);
                          });
                          await PageService.PushAsync(page);
                      }
                      else
                      {
                          // This callback always overwrites both the notes and the file path,
                          // copies the notes to every worker, and reports both through the
                          // callbacks.
                          await PageService.PushAsync(new WOAddNotesPage(WorkOrder, OnAddWO, ( notes , imgPath) =>
                              {
                                  WorkOrder.PostNotes = PostNotes = notes;
                                  WorkOrder.TmpFilePath = imgPath;
                                  foreach (var workerDetailModel in Staffs)
                                  {
                                      workerDetailModel.PostNotes = PostNotes;
                                  }

                                  OnWorkerUpdate?.Invoke(Staffs);
                                  OnNotesUpdate?.Invoke(notes, imgPath);
                              }
                          ));
                      }
                  });
            }
        }
        [Reactive]
        public double TotalStaffCost
        {
            get => _totalStaffCost;
            set
            {
                if (Equals(_totalStaffCost, value))
                    return;
                _totalStaffCost = value;
                OnPropertyChanged();
            }
        }
        [Reactive]
        public double TotalMaterialCost
        {
            get => _totalMaterialCost;
            set
            {
                if (Equals(_totalMaterialCost, value))
                    return;
                _totalMaterialCost = value;
                OnPropertyChanged();
            }
        }
        public ICommand UpdateCostCommand
        {
            get
            {
                // Sums TotalCost over Staffs and Cost over Materials: workers at 120.5 and 80 give
                // a staff total of 200.5, and empty lists give 0. It also clears IsLoading if it
                // is set.
                return new Command(() =>
                {
                   var totalStaff = 0.0;
                   foreach (var staff in Staffs)
                   {
                       totalStaff += staff.TotalCost;
                   }
                   TotalStaffCost = totalStaff;

                   var totalMaterial = 0.0;
                   foreach (var material in Materials)
                   {
                       totalMaterial += material.Cost;
                   }
                   TotalMaterialCost = totalMaterial;
                   if (base.IsLoading)
                       base.IsLoading = false;
                });
            }
        }
    }
}
