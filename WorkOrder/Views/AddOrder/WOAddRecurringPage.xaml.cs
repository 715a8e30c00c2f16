/*
 * Code-behind that passes work-order data and callbacks to VM, runs VM.LoadCommand on the page's
 * first appearance only, and forwards inventory list taps and delete-button taps to VM commands.
 */
using System;
using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using jalneRo;
using jalneRo.Controls;

using WorkOrder;
using WorkOrder.Model;
using WorkOrder.Views;
using WorkOrder.ViewModel;

namespace WorkOrder.Views.AddOrder {
    public partial class WOAddRecurringPage {
        public WOAddRecurringPage() {
            InitializeComponent();
            // Setting this here makes the first OnAppearing run LoadCommand.
            this.IsInit = true;
        }

        bool isInit = false;
        private bool IsInit {
            get { return isInit; }
            set {
                if (isInit == value) { return; }
                isInit = value;
                OnPropertyChanged();
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            if (this.IsInit) {
                this.VM.LoadCommand.Execute(null);
                // Cleared so that later appearances do not run LoadCommand again.
                this.IsInit = false;
            }
        }
        public void SetData (PostWorkOrder wo, Action<Model.WorkOrder> onAddWO, 
            Action<PostWorkOrder> onUpdateWO) {
            this.VM.SetData(wo, onAddWO, onUpdateWO);
        }

        private void InventorySelected (object sender, SelectedItemChangedEventArgs e) {
            var lstv = sender as ListView;
            if (lstv != null) {
                var model = lstv.SelectedItem as Model.InventoryModel;
                if (model != null) {
                    this.VM.InventoryCommand.Execute(model);
                    // Clearing the selection lets the same row be tapped again; the handler then
                    // fires with a null item, which the model check ignores.
                    lstv.SelectedItem = null;
                }
            }
        }
        private void DeleteInvClicked (object sender, EventArgs e) {
            var btn = sender as jalneRo.Controls.IconButton;
            if (btn != null) {
                // The button's BindingContext is passed as the command parameter.
                this.VM.DeleteInventoryCommand.Execute(btn.BindingContext);
            }
        }
    }
}
