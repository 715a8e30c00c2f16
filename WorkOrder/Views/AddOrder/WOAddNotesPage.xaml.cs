/*
 * Page where notes are added to a work order, with row taps handled by the items behind them. Each
 * constructor hands the order and callbacks to its view model; the second one turns the view
 * model's notes callback into flag updates on the order itself.
 */
using System;
using WorkOrder.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace WorkOrder.Views.AddOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WOAddNotesPage : BasePage<ViewModel.WOAddNotesVM>
    {

        void AttachmentClicked(object sender, EventArgs e)
        {
            // Taps from any other sender or binding context are ignored.
            if (sender is jalneRo.Controls.Icon obj && obj.BindingContext is AddWoNotesAttachment item)
            {
                item.ItemAction();
            }
        }

        public WOAddNotesPage(PostWorkOrder wo, Action<WorkOrder.Model.WorkOrder> onAddWO, Delegates.NotesUpdateDelegate onNotesUpdate)
        {
            InitializeComponent();
            VM.SetData(wo, onAddWO, onNotesUpdate);
        }

        public WOAddNotesPage(PostWorkOrder wo, Action<WorkOrder.Model.WorkOrder> onAddWO, Action<PostWorkOrder> callback)
        {
            InitializeComponent();
            VM.SetData(wo, onAddWO, (notes, imgPath) =>
            {
                // The flags are computed before the new values are stored; if the values were
                // assigned first, both comparisons would always report no change.
                wo.NotesUpdated = wo.PostNotes != notes;
                wo.ImgPathUpdated = imgPath != wo.TmpFilePath;
                wo.PostNotes = notes;
                wo.TmpFilePath = imgPath;
                callback?.Invoke(wo);
            });
        }


        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null raises this handler again, and the null check ends that
            // second call.
            if (sender is ListView obj
                && obj.SelectedItem != null)
            {
                obj.SelectedItem = null;
            }
        }
    }
}
