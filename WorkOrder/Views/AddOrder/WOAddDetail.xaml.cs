/*
 * Passes the given completion to the view model, clears list selections after each tap, and lets
 * callers subscribe to the view model's Callback.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using jalneRo.Controls;

using ReactiveUI;

using WorkOrder.Model;
using WorkOrder.ViewModel;

namespace WorkOrder.Views.AddOrder
{
    public partial class WOAddDetail : BasePage<WOAddDetailVM>
    {
        public WOAddDetail(CompletionModel completion)
        {
            InitializeComponent();

            VM.SetData(completion);
        }

        private void CompletionSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var listView = sender as ListView;
            if (listView == null)
                return;

            // Clearing the selection raises this handler again with a null item, which just clears
            // it once more.
            listView.SelectedItem = null;
        }

        public void SetCallback(Action<CompletionModel> callback)
        {
            // Uses +=, so each call adds another handler instead of replacing earlier ones.
            VM.Callback += callback;
        }
    }
}
