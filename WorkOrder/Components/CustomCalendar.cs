using System;
using System.Collections.Generic;
using Xamarin.Forms;
using XamForms.Controls;

namespace WorkOrder.Components
{
    /// <summary>
    /// The calendar of the recurrence page. With TapDateEnable a tapped day raises TapDateChange
    /// (the page toggles the day), otherwise DateClicked; past days are not tappable unless
    /// IsEnablePastDate.
    /// </summary>
    public class CustomCalendar : Calendar
    {
        public CustomCalendar()
        {
            base.DateClicked += (sender, e) =>
            {
                if (!IsEnablePastDate && e.DateTime.Date < DateTime.Today)
                    return;
                (TapDateEnable ? TapDateChange : DateClicked)?.Invoke(this, e);
            };
        }

        public new event EventHandler<DateTimeEventArgs> DateClicked;

        public event EventHandler<DateTimeEventArgs> TapDateChange;

        public bool TapDateEnable { get; set; }

        public bool IsEnablePastDate { get; set; } = true;

        // Drawing details, as the base calendar's, with no effect on what the month shows here.
        public Label TitleStyle { get; } = new Label();

        public BoxView DivisionLine { get; } = new BoxView();

        public Button DateStyle { get; } = new Button();

        public IList<object> Subtitles { get; } = new List<object>();
    }
}
