/*
 * Code-behind for a staff detail page in a work order that hands user actions to its view model.
 * The constructor builds the XAML first and then gives the optional worker, notes and note list,
 * any of which may be null, to VM.SetData. Taps, text edits and list selections run the matching
 * VM commands. An owner page uses SetCallback to learn when staff are added or removed.
 */
using System;
using WorkOrder.Model;
using WorkOrder.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalneRo;

namespace WorkOrder.Views.AddOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WOStaffDetailPage : BasePage<WOStaffDetailVM>
    {
        void WorkTypeTapped(object sender, EventArgs e)
        {
            VM.WorkTypeCommand.Execute(null);
        }

        void StaffTapped(object sender, EventArgs e)
        {
            VM.ChooseStaffCommand.Execute(null);
        }

        void TimeTextChanged(object sender, TextChangedEventArgs e)
        {
            VM.TimeChangedCommand.Execute(true);
        }

        void DeleteClicked(object sender, EventArgs e)
        {
            // The button's BindingContext is the row item it is bound to, so the VM gets the date
            // entry to remove.
            VM.RemoveDateCommand.Execute((sender as BindableObject).BindingContext);
        }

        public WOStaffDetailPage(WorkerDetailModel model = null, string postNotes = null,
            BindList<WONotesModel> htmlNotes = null)
        {
            InitializeComponent();
            VM.SetData(model, postNotes, htmlNotes);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Toolbar actions are removed when the VM is not editable, and nothing here adds them
            // back.
            if (!VM.Editable)
                ToolbarItems.Clear();
        }

        public void SetCallback(Func<WorkerDetailModel, bool, bool> onAddStaff, Action<WorkerDetailModel> onRemoveStaff)
        {
            // Handlers are attached with +=, so each call to SetCallback adds another pair. A null
            // onAddStaff makes the add handler return false.
            VM.OnAddStaff += (item, isUpdate) => onAddStaff?.Invoke(item, isUpdate) ?? false;
            VM.OnRemoveStaff += (item) => { onRemoveStaff?.Invoke(item); };
        }

        void DetailSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView listView)
            {
                if (listView.SelectedItem != null)
                {
                    if (listView.SelectedItem is ItemStaffDetail item)
                    {
                        // Only enabled Choose rows (staff person, worker type) run their command.
                        if (item.ItemType == ItemStaffDetailType.Choose && item.IsEnable)
                            item.ItemCommand?.Execute(null);
                    }
                }

                // Clearing the selection lets the same row be tapped again. The ItemSelected event
                // this raises carries a null item, which the null check above skips.
                listView.SelectedItem = null;
            }
        }

        void RemoveClicked(object sender, EventArgs e)
        {
            VM.RemoveCommand.Execute(null);
        }

        void WorkingDateSelected(WorkDateModel workDate)
        {
            VM.EditWorkingDate.Execute(workDate);
        }
    }
}
