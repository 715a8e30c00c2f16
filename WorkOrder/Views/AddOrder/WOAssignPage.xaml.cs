/*
 * Code-behind for a Xamarin.Forms page that passes a work order and its update callbacks to the
 * view model, then turns staff and material list taps and material delete taps into view model
 * commands.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WorkOrder.Model;
using WorkOrder.ViewModel;
using jalneRo;

namespace WorkOrder.Views.AddOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WOAssignPage : BasePage<WOAssignPageVM>
    {
        /// <summary>
        /// Passes the tapped button's BindingContext, its material row, as the delete command's
        /// parameter.
        /// </summary>
        private void MaterialDeleteClicked(object sender, EventArgs e)
        {
            if (sender is jalneRo.Controls.IconButton element)
            {
                VM.MaterialDeleteCommand.Execute(element.BindingContext);
            }
        }

        public WOAssignPage(
           PostWorkOrder wo,
           Action<WorkOrder.Model.WorkOrder> onAddWO,
           Action<BindList<WorkerDetailModel>> onWorkerUpdate,
           Action<BindList<MaterialModel>> onMaterialUpdate,
           Delegates.NotesUpdateDelegate onNotesUpdate)
        {
            InitializeComponent();
            // The page keeps none of these callbacks; only the view model holds them.
            VM.SetData(wo, onAddWO, onWorkerUpdate, onMaterialUpdate, onNotesUpdate);
        }

        private void StaffItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView element)
            {
                if (element.SelectedItem != null)
                {
                    VM.StaffSelectedCommand.Execute(element.SelectedItem);
                }

                // Clearing the selection lets the same row be tapped again; the resulting
                // null-item event is skipped by the check above.
                element.SelectedItem = null;
            }
        }

        private void MaterialItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView element)
            {
                if (element.SelectedItem != null)
                {
                    VM.MaterialSelectedCommand.Execute(element.SelectedItem);
                }

                // Cleared for the same reason as the staff list.
                element.SelectedItem = null;
            }
        }
    }
}
