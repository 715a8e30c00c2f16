/*
 * Hands a work-order search page's data and user actions to its view model. Callers pass a query
 * through SetData and a back callback through SetActionCallback. The first appearance runs the
 * load command once. Taps on labels, list rows and reset buttons send the bound menu item to a
 * command.
 */
using jalneRo.Controls;
using System;
using Xamarin.Forms;

namespace WorkOrder.Views.SearchWorkOrder
{
    public partial class WOSearchNewPage : BasePage<ViewModel.WOSearchNewVM>
    {
        bool isInit;

        public WOSearchNewPage()
        {
            InitializeComponent();
            // Set after InitializeComponent so that the first OnAppearing starts the load.
            IsInit = true;
        }

        bool IsInit
        {
            get => isInit;
            set
            {
                if (isInit == value) return;
                isInit = value;
                OnPropertyChanged();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if(IsInit)
            {
                VM.LoadCommand.Execute(null);
                // Cleared after loading so that later appearances do not load again.
                IsInit = false;
            }
        }

        public void SetData(Model.WoSearchModel query)
        {
            VM.SetData(query);
        }

        public void SetActionCallback(Action<Model.WoSearchModel, bool> onBack)
        {
            // Uses += so each call adds a handler, and calling twice makes the callback run twice.
            VM.OnBack += onBack;
        }

        void GoTapped(object sender, EventArgs e)
        {
            if (sender is UnderlinedLabel label)
                if(label.BindingContext is Model.SearchWoMenu m)
                    m.ItemCommand.Execute(m);
        }

        void SearchItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listview = sender as ListView;
            if (listview.SelectedItem != null)
            {
                var menu = listview.SelectedItem as Model.SearchWoMenu;
                // Rows whose CanSelectItem is false are ignored but are still deselected below.
                if (menu.CanSelectItem)
                    VM.SelectedItemCommand.Execute(menu);
            }

            // Clearing the selection lets the same row raise the event on its next tap. The event
            // this null assignment raises fails the null check and does nothing.
            listview.SelectedItem = null;
        }

        private void ResetClicked(object sender, EventArgs e)
        {
            if (sender is Flex.Controls.FlexButton button)
                if (button.BindingContext is Model.SearchWoMenu menu)
                    menu.ItemCommand?.Execute(menu);
        }
    }
}
