using jalneRo;
using jalneRo.Forms.Controls;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using WorkOrder.Utils;
using WorkOrder.ViewModel;
using WorkOrder.Views.AddWorkOrder;
using XamForms.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WORecurringPage : BasePage<WORecurringPageVM>
    {
		public WORecurringPage ()
		{
			InitializeComponent ();            

            CalendarDates.TitleStyle.TextColor = (Xamarin.Forms.Color) Color.FromHex ("#9B9B9B");
            CalendarDates.TitleStyle.BackgroundColor = Color.White;            

            CalendarDates.DivisionLine.BackgroundColor = Color.FromHex ("F9FAFA");
            CalendarDates.DivisionLine.HeightRequest = 1;
            
            CalendarDates.DateStyle.BackgroundColor = Color.White;        
            CalendarDates.DateStyle.TextColor = Color.Black;           

            CalendarDates.IsEnablePastDate = false;

            CalendarDates.TapDateChange += CalendarDates_TapDateChange;

            CalendarDates.TapDateEnable = true;
            CalendarDates.Subtitles.Add (new WORecurringSource (this));
        }

        private async void CalendarDates_TapDateChange (object sender, DateTimeEventArgs e)
        {
            try {
                // Taps on days from the neighbouring month are ignored and only days of the month
                // in view can be toggled.
                if (e.DateTime.Month != VM.CurrentDate.Month)
                    return;

                // The formatted string is the key into IrregularSelected, so add and remove must
                // both use this same format.
                var keyDate = e.DateTime.ToString (WOUtils.DefaultIrregularDateFormat);

                var blackout = VM.IsBlackout (e.DateTime);

                // The blackout check runs only when a date is being added, so a selected blackout
                // day can always be removed without a prompt.
                if (blackout.IsBlackout && !VM.IrregularSelected.ContainsKey (keyDate)) {

                    if(!blackout.IsAllowBooking)
                        return;

                    if (!await DisplayAlert (null, $"{blackout.EventName}. Are you sure to proceed booking?", "Yes", "No"))
                        return;
                }


                // Tapping an already selected date removes it and tapping any other date adds it,
                // so IrregularSelected and SpecialDates must change together to keep the
                // highlighted days matching the selection.
                if (VM.IrregularSelected.ContainsKey (keyDate)) {
                    VM.IrregularSelected.Remove (keyDate);

                    var deleteIndex = VM.SpecialDates.FindIndex (item => item.Date.Date == e.DateTime.Date);
                    VM.SpecialDates.Delete (deleteIndex);
                } else {
                    VM.IrregularSelected.Add (keyDate, e.DateTime.Date);

                    VM.SpecialDates.Add (new SpecialDate (e.DateTime.Date) { BackgroundColor = Color.FromHex ("#037aff"), TextColor = Color.White, BorderColor = Color.Transparent, Selectable = true });
                }

                // The calendar is redrawn after each change so the new highlight shows.
                CalendarDates.ForceRedraw ();
            }
            catch (Exception ex) {
                await App.Current.MainPageGeneral.DisplayAlert ("Error", ex.Message, "OK");
            }
        }
           
    }
}
