using System;
using Newtonsoft.Json;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using jalneRo;
using jalneRo.Controls;
using jalneRo.Forms.Delegates;
using jalneRo.Services.Contracts;
using WorkOrder.Controls;
using WorkOrder.Model;
using WorkOrder.ViewModel;
using WorkOrder.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.EditWorkOrder
{
    public partial class WODetailPage  : BasePage<WODetailPageVM>, IPageEvent
    {
        public WODetailPage()
		{
			InitializeComponent();
        }

        /// <summary>
        /// These Has checks let a caller see which callbacks and data are already set before
        /// configuring the page again.
        /// </summary>
        public bool HasEditCallback {
            get { return VM.OnEditStarted != null; }
        }

        public bool HasData {
            get { return VM.CurrentWO != null; }
        }
        
        /// <summary>
        /// Returns the page so setup calls can be chained. The second argument tells the view model
        /// this is not a fresh edit.
        /// </summary>
        public WODetailPage SetData(Model.WorkOrder wo) {
            wo.JSON.DebugPrint();
            VM.SetData(wo, false);
            return this;
        }

        public bool HasCallback {
            get { return VM.Callback != null; }
        }

        public WODetailPage SetEditCallback(EditWODelegate callback) {
            VM.SetActionCallback(callback);
            return this;
        }

        public bool HasSupplyPartCallback {
            get { return VM.OnSupplyPartUpdated != null; }
        }
        
        public void SetSupplyPartUpdated(Action<BindList<SupplyPartModel>> callback) {
            VM.OnSupplyPartUpdated = callback;
        }
        
        public bool HasPermitCallback {
            get { return VM.OnPermitUpdated != null; }
        }
        
        public void SetPermitCallback(Action<PermitModel> callback) {
            VM.OnPermitUpdated = callback;
        }

        public void SetPageLoadingFlag(bool isRunning) {
            VM.IsLoadingPage = isRunning; }
        
        private void ListItemSelected(object sender, SelectedItemChangedEventArgs args) {
            var list = sender as ListView;
            if(list != null) {
                if(list.SelectedItem != null)
                    VM.ItemSelected(list.SelectedItem);
                // Clearing the selection after handling lets the same row raise the event again
                // when tapped twice in a row. Setting it to null fires this handler once more, and
                // the null check above makes that second call do nothing.
                list.SelectedItem = null;
            }
        }
        
        private void PositiveTapped(object sender, EventArgs e) {
            // Any bindable sender works. Only a DetailPageItemButton context runs its command, and
            // a missing command is skipped.
            var button = sender as BindableObject;
            if(button != null) {
                var item = button.BindingContext as DetailPageItemButton;
                item?.PositiveCommand?.Execute(null);
            }
        }

        private void NegativeTapped(object sender, EventArgs e) {
            var button = sender as BindableObject;
            if (button != null) {
                var item = button.BindingContext as DetailPageItemButton;
                item?.NegativeCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Closing the status notes popup sends false to the shared command to discard the notes,
        /// and saving sends true.
        /// </summary>
        private void PopCanceled(object sender, EventArgs args) {
            VM.StatusNotesCommand.Execute(false);
        }

        private void PopSaved(object sender, EventArgs args) {
            VM.StatusNotesCommand.Execute(true);
        }

        private void CostHeadAddTapped(object sender, EventArgs args) {
            var icon = sender as jalneRo.Controls.Icon;
            if(icon != null) {
                var item = icon.BindingContext as DetailPageItemAction;
                if(item != null) {
                    // The add icon runs its action only when the bound item allows it, so a tap on
                    // a disallowed heading does nothing.
                    if (item.Allow) {
                        item.ItemAction();
                    }
                }
            }
        }

        private void CostItemRemoveClicked(object sender, EventArgs e) {
            var icon = sender as jalneRo.Controls.Icon;
            if(icon != null) {
                // A cost row bound to a material is deleted through the view model. Any other
                // deletable row runs its own delete command with its own value. Rows that are
                // neither are ignored.
                var material = icon.BindingContext as DetailPageCostItem<MaterialModel>;
                if (material != null)
                    VM.DeleteMaterialCommand.Execute(material.Value);
                else {
                    var deletableAction = icon.BindingContext as DeletableDetailPageItemAction;
                    deletableAction?.DeleteCommand?.Execute(deletableAction.Value);
                }
            }
        }

        public void OnPopped() {
            VM.Popped();
        }

        public void OnPushed() {
        }
    }
}
