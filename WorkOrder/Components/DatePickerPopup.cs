/*
 * Popup page that collects a set of distinct dates. The picker chooses one date, Add appends it to
 * DatesSelected, and Done closes the popup through the popup navigation stack. The list is only
 * ever added to, so dates picked earlier stay in it.
 */
using System;
using jalneRo;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace WorkOrder.Components
{
    /// <summary>
    /// Popup to pick several dates; like every popup it is visible only while shown.
    /// </summary>
    public class DatePickerPopup : PopupPage
    {
        public BindList<DateTime> DatesSelected { get; } = new BindList<DateTime>();

        public DatePickerPopup()
        {
            var picker = new DatePicker();
            var add = new Button { Text = "Add" };
            add.Clicked += (sender, e) =>
            {
                // Skips a date already in the list, so pressing Add twice on the same day keeps
                // one entry.
                if (!DatesSelected.Contains(picker.Date))
                    DatesSelected.Add(picker.Date);
            };
            var done = new Button { Text = "Done" };
            done.Clicked += async (sender, e) => await PopupNavigation.Instance.PopAsync();
            Content = new StackLayout { BackgroundColor = Color.White, Children = { picker, add, done } };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
