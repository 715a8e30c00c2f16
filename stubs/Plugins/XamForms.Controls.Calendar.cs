// Stand-in for the XamForms.Controls calendar (not served): a month of day buttons under "<" / ">" arrows
// and the month's name, with the special dates in their colours. Tapping a day raises DateClicked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class Calendar : ContentView
    {
        public static readonly BindableProperty LeftArrowCommandProperty = BindableProperty.Create(nameof(LeftArrowCommand), typeof(ICommand), typeof(Calendar));
        public static readonly BindableProperty RightArrowCommandProperty = BindableProperty.Create(nameof(RightArrowCommand), typeof(ICommand), typeof(Calendar));
        public static readonly BindableProperty StartDateProperty = BindableProperty.Create(nameof(StartDate), typeof(DateTime), typeof(Calendar), DateTime.Today,
            propertyChanged: (b, o, n) => ((Calendar)b).ForceRedraw());
        public static readonly BindableProperty SpecialDatesProperty = BindableProperty.Create(nameof(SpecialDates), typeof(IEnumerable<SpecialDate>), typeof(Calendar),
            propertyChanged: (b, o, n) => ((Calendar)b).ForceRedraw());

        public ICommand LeftArrowCommand { get => (ICommand)GetValue(LeftArrowCommandProperty); set => SetValue(LeftArrowCommandProperty, value); }
        public ICommand RightArrowCommand { get => (ICommand)GetValue(RightArrowCommandProperty); set => SetValue(RightArrowCommandProperty, value); }
        /// <summary>A day of the month shown.</summary>
        public DateTime StartDate { get => (DateTime)GetValue(StartDateProperty); set => SetValue(StartDateProperty, value); }
        public IEnumerable<SpecialDate> SpecialDates { get => (IEnumerable<SpecialDate>)GetValue(SpecialDatesProperty); set => SetValue(SpecialDatesProperty, value); }

        // Drawing details with no effect on what the month shows here.
        public bool MultiSelectDates { get; set; }
        public int SelectedBorderWidth { get; set; }
        public Color DisabledBorderColor { get; set; }
        public Color SelectedBorderColor { get; set; }
        public bool ShowNumberOfWeek { get; set; }
        public bool EnableTitleMonthYearView { get; set; }

        public DayOfWeek StartDay { get; set; } = DayOfWeek.Sunday;
        public bool WeekdaysShow { get; set; } = true;
        public string WeekdaysFormat { get; set; } = "ddd";

        public event EventHandler<DateTimeEventArgs> DateClicked;

        DateTime month => new DateTime(StartDate.Year, StartDate.Month, 1);

        public Calendar() => ForceRedraw();

        /// <summary>Builds the shown month again, with the current special dates.</summary>
        public void ForceRedraw()
        {
            var grid = new Grid();
            var left = new Button { Text = "<" };
            left.Clicked += (s, e) => Move(-1, LeftArrowCommand);
            var right = new Button { Text = ">" };
            right.Clicked += (s, e) => Move(1, RightArrowCommand);
            grid.Children.Add(left, 0, 0);
            grid.Children.Add(new Label { Text = month.ToString("MMMM yyyy"), HorizontalTextAlignment = TextAlignment.Center }, 1, 6, 0, 1);
            grid.Children.Add(right, 6, 0);

            var row = 1;
            if (WeekdaysShow)
            {
                for (var i = 0; i < 7; i++)
                    grid.Children.Add(new Label { Text = month.AddDays(((int)StartDay - (int)month.DayOfWeek + i + 7) % 7).ToString(WeekdaysFormat) }, i, row);
                row++;
            }

            var column = ((int)month.DayOfWeek - (int)StartDay + 7) % 7;
            // Only the month's own days get buttons here, starting in the column of its first
            // weekday; the XamForms.Controls calendar also fills the grid with days of the months
            // before and after.
            for (var day = month; day.Month == month.Month; day = day.AddDays(1))
            {
                var date = day;
                var button = new Button { Text = day.Day.ToString() };
                if (SpecialDates?.LastOrDefault(d => d.Date.Date == date) is SpecialDate special)
                {
                    button.BackgroundColor = special.BackgroundColor;
                    button.TextColor = special.TextColor;
                    button.BorderColor = special.BorderColor;
                    button.IsEnabled = special.Selectable;
                }
                button.Clicked += (s, e) => DateClicked?.Invoke(this, new DateTimeEventArgs { DateTime = date });
                grid.Children.Add(button, column, row);
                if (++column == 7) { column = 0; row++; }
            }
            Content = grid;
        }

        void Move(int months, ICommand command)
        {
            var next = month.AddMonths(months);
            command?.Execute(null);
            // A StartDate bound to the command's month has moved already.
            if (month != next)
                StartDate = next;
        }
    }

    public class SpecialDate
    {
        public SpecialDate(DateTime date) => Date = date;
        public DateTime Date { get; set; }
        public Color BackgroundColor { get; set; }
        public Color TextColor { get; set; }
        public Color BorderColor { get; set; }
        public bool Selectable { get; set; }
    }

    public class DateTimeEventArgs : EventArgs
    {
        public DateTime DateTime { get; set; }
    }
}
