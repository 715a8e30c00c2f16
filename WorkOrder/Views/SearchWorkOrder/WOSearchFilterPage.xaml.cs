/*
 * Thin code-behind that hands all behavior to its view model. Callers pick the search mode by
 * calling SetFilterParam or SetEditParam, each passing starting data and an update callback. List
 * taps become a view model command. Leaving the page triggers a query update.
 */
using System;
using WorkOrder.Model;
using Xamarin.Forms;
using WorkOrder.ViewModel;

namespace WorkOrder.Views.SearchWorkOrder
{
    public partial class WOSearchFilterPage : BasePage<WOSearchFilterVM>
    {
        public WOSearchFilterPage()
        {
            InitializeComponent();
        }

        void ViewingItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var view = sender as ListView;

            if (view.SelectedItem != null)
            {
                // The null check matters because clearing the selection below raises this handler
                // again with nothing selected.
                VM.ViewingItemSelectedCommand.Execute(view.SelectedItem);
            }

            // Clearing the selection lets the same row be tapped again.
            view.SelectedItem = null;
        }

        public void SetActionCallback(Action<WoSearchModel, bool> callback)
        {
            // Uses += so callbacks add up; calling this twice registers both.
            VM.Callback += callback;
        }

        public void SetFilterParam(SearchFilterParam filterParam, Action<SearchFilterParam, bool> onFilterParamUpdate)
        {
            // The search type is set before the parameters are passed in.
            VM.SetSearchType(WOSearchType.ByFilterParameter);
            VM.SetFilterParam(filterParam, onFilterParamUpdate);
        }

        public void SetEditParam(SearchAdvancedAction searchAdvanced, Action<SearchAdvancedAction, bool> onEditParamUpdate)
        {
            VM.SetSearchType(WOSearchType.ByAdvanceSearch);
            VM.SetEditParam(searchAdvanced, onEditParamUpdate);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Runs on every disappearance, passing false.
            VM.UpdateQuery(false);
        }
    }
}
