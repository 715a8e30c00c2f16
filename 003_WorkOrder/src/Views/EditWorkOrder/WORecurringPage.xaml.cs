using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using WorkOrder.ViewModel;
using WorkOrderSDK.BackendModels.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using static WorkOrder.Views.Controls.WardPage;

namespace WorkOrder.Views.EditWorkOrder
{
    public partial class WORecurringPage : BasePage<WORecurringPageVM>
    {
        public WORecurringPage()
        {
            InitializeComponent();
            VM.OnSpecialDatesCleared += () => CalendarDates.ForceRedraw();
        }

        public WORecurringPage SetWorkOrder(Model.WorkOrder wo)
        {
            if (wo.IsEquipment)
            {
                OccurrenceType.ItemsSource = new List<string>()
                {
                    "Regularly Occuring",
                };
            }
            else
            {
                OccurrenceType.ItemsSource = new List<string>()
                {
                    "Regularly Occuring",
                    "Irregularly Occuring",
                    "Irregularly Yearly Occuring"
                };
            }

            // Initial index selection:
            if (wo.IsEquipment)
            {
                // Equipment orders list only the regular option, so index 0 is the only valid
                // choice.
                VM.SelectedRecurringTypeIndex = 0;
            }
            else
            {
                // An unknown recurring type leaves no occurrence selected rather than falling back
                // to the regular schedule.
                VM.SelectedRecurringTypeIndex = wo.RecurringType switch
                {
                    WORecurringTypes.Regularly => 0,
                    WORecurringTypes.IrregularlyRecurring => 1,
                    WORecurringTypes.IrregularlyYearly => 2,
                    _ => null,
                };
            }

            VM.SetCurrentWO(wo);

            return this;
        }

        public WORecurringPage SetRegularOccurringCallback(Action<Dictionary<int, object>> callback)
        {
            // Callbacks are added with +=, so calling this twice makes both run.
            VM.RegularCallback += callback;
            return this;
        }

        public WORecurringPage SetIrregularOccurringCallback(Action<Dictionary<string, DateTime>, bool> callback)
        {
            VM.IrregularCallback += callback;
            return this;
        }

        void RecurringSelected(object sender, SelectedItemChangedEventArgs ev)
        {
            // Skip opening of the WO, whenever it's not the selected 'week' in the calendar.
            if (sender is ListView lv)
            {
                if (lv.SelectedItem is null)
                    return;

                if (lv.SelectedItem is Model.WoRecurringModel rec)
                {
                    if (rec.SelectAllowed)
                        rec.ItemAction();
                }

                // Clearing the selection lets the same row fire again when tapped next time.
                lv.SelectedItem = null;
            }
        }

        async void Calendar_DateClicked(object sender, XamForms.Controls.DateTimeEventArgs e)
        {
            // A click while the popup is already showing is ignored, so the handler below is never
            // attached twice and the popup is never pushed twice.
            if (e is null || DatePickerPopup.IsVisible)
                return;

            DatePickerPopup.DatesSelected.Clear();

            // Subscribe before pushing so the close is caught; the local handler detaches itself,
            // keeping one subscription per open.
            DatePickerPopup.PropertyChanged += DatePickerPopup_PropertyChanged;
            await Navigation.PushPopupAsync(DatePickerPopup, true);

            void DatePickerPopup_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Popup.IsVisible))
                {
                    // Only the transition to hidden counts as closing the popup; becoming visible
                    // is ignored.
                    if (!DatePickerPopup.IsVisible)
                    {
                        DatePickerPopup.PropertyChanged -= DatePickerPopup_PropertyChanged;
                        // Special dates are cleared before labels are added again, so dates
                        // removed in the popup do not stay on the calendar.
                        VM.ClearSpecialDates();
                        AddDateLabels();
                        VM.ReorderList();
                    }
                }
            }
        }
    }
}
