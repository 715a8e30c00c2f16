/*
 * Code-behind for a page that adds a work order: it hands the caller's callback to the view model,
 * forwards button taps to view model commands, runs an allowed list item's action, and tells the
 * view model when the page is popped.
 */
using System;
using jalneRo;
using WorkOrder.Model;
using WorkOrder.Selector;
using WorkOrder.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.AddOrder
{
    public partial class WOAddOrder : BasePage<WOAddOrderVM>, jalneRo.Controls.IPageEvent
    {
        public WOAddOrder(Action<Model.WorkOrder> onAddWO)
        {
            InitializeComponent();

            if (Constants.UseLegacyCreateNavigation)
                NavigationPage.SetHasNavigationBar(this, false);

            VM.SetData(onAddWO);
        }

        void CancelClicked(object sender, EventArgs args) => VM.CancelCommand.Execute(null);
        void NextClicked(object sender, EventArgs args) => VM.NextCommand.Execute(null);
        protected override bool OnBackButtonPressed()
        {
            "OnBackButtonPressed".DebugPrint();
            // Returning true consumes the hardware back press, so the page closes only through the
            // view model.
            return true;
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView listView)
            {
                if (listView.SelectedItem is AddWoItem item)
                {
                    if (item.Allow)
                        item.ItemAction();

                    // Clearing the selection lets the same item be tapped again. The ItemSelected
                    // event this raises fails the item check and does nothing.
                    listView.SelectedItem = null;
                }
            }
        }

        public void OnPopped() => VM.Popped();
        public void OnPushed() { }
    }
}
