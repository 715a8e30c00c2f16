/*
 * View model for a multi-select list that returns the chosen rows. MData holds all rows sorted by
 * Text, DataSource is the shown and possibly filtered copy, and Selected collects the rows whose
 * IsSelected is set. Taps keep Selected in step; Done pops the page and then passes the selection,
 * sorted by ID, to Callback.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using jalneRo;
using jalneRo.Delegates;
using jalneRo.Forms;
using jalneRo.Model;

namespace jalneRo.ViewModel
{
    public class SelectionPageVM : rViewModel
    {
        private BindList<SelectionModel> _source;

        public BindList<SelectionModel> MData { get; }

        public event Action<BindList<SelectionModel>> Callback;

        private BindList<SelectionModel> Selected { get; }

        public bool UseSearchBar { get; set; }

        public SelectionPageVM()
        {
            UseSearchBar = false;
            MData = new BindList<SelectionModel>();
            Selected = new BindList<SelectionModel>();
        }

        private void AddToSelected()
        {
            foreach (var item in MData)
            {
                if (item.IsSelected)
                {
                    Selected.Add(item);
                }
            }
        }

        /// <summary>
        /// A null source leaves MData and DataSource empty and Selected cleared.
        /// </summary>
        public void SetData(BindList<SelectionModel> dataSource)
        {
            MData.Clear();
            if (dataSource != null)
            {
                // The list is sorted by Text.
                MData.AddRange(new BindList<SelectionModel>(dataSource.OrderBy(p => p.Text)), false);
            }
            // Selected is rebuilt from the new rows, so a reload does not add rows twice.
            Selected.Clear();
            AddToSelected();
            DataSource = new BindList<SelectionModel>(MData);
        }

        public void SetData(Func<BindList<SelectionModel>> getData)
        {
            SetData(getData());
        }

        /// <summary>
        /// The loader runs on a thread-pool task. The continuation runs whatever the outcome, and
        /// because IsCompleted is true for faulted and canceled tasks too, IsLoading ends false.
        /// </summary>
        public void SetData(Func<Task<BindList<SelectionModel>>> getData)
        {
            if (getData != null)
            {
                IsLoading = true;
                Task.Run(async () =>
                {
                    var data = await getData();
                    if (data != null)
                    {
                        SetData(new BindList<SelectionModel>(data));
                    }
                }).ContinueWith(res =>
                {
                    var loadComplete = res.IsCompleted || res.IsCanceled || res.IsFaulted;
                    IsLoading = !loadComplete;
                });
            }
        }

        /// <summary>
        /// The loader is called with false and a callback; IsLoading stays on until the callback
        /// delivers rows.
        /// </summary>
        public void SetData(SearchPageDelegate getData)
        {
            if (getData == null)
                return;
            IsLoading = true;
            getData(false, load =>
            {
                SetData(load);
                IsLoading = false;
            });
        }

        public BindList<SelectionModel> DataSource
        {
            get => _source;
            set => SetValue(ref _source, value);
        }

        /// <summary>
        /// An empty query, as judged by IsEmpty, shows all of MData; otherwise only rows whose Text
        /// contains the query, ignoring case, are shown.
        /// </summary>
        public void SetFilter(string query)
        {
            var items = !query.IsEmpty() ? MData.Where(obj => obj.Text.ToLower().Contains(query.ToLower())) : MData;
            DataSource = new BindList<SelectionModel>(items);
        }

        public ICommand DoneCommand
        {
            // With the search bar on, Selected is rebuilt from the IsSelected flags in MData
            // rather than from taps alone. Callback runs after the pop completes.
            get => new Command(async () =>
            {
                if (UseSearchBar)
                {
                    Selected.Clear();
                    AddToSelected();
                }
                var sorted = new BindList<SelectionModel>(Selected.OrderBy(o => o.ID).ToList());
                await PageService.PopAsync(false);
                Callback?.Invoke(sorted);
            });
        }

        public ICommand CellTappedCommand
        {
            // Expects the tap to have already changed the row's IsSelected. IDs are matched
            // ignoring case, so a selected row is added only once and a deselected row is removed.
            get => new Command<SelectionModel>(o =>
            {
                var idx = Selected.FindIndex(obj => obj.ID.ToLower().Equals(o.ID.ToLower()));
                if (o.IsSelected)
                {
                    if (idx == -1)
                        Selected.Add(o);
                }
                else
                {
                    if (idx >= 0)
                        Selected.RemoveAt(idx);
                }
            });
        }
    }
}
