using jalneRo.Controls;
using WorkOrder.Components;
using WorkOrder.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlFilePath("Views/EditWorkOrder/WORecurringPage.xaml")]
    public partial class WORecurringPage : BasePage<WORecurringPageVM>
    {
        private static ViewCell CreateRepeatEveryThreeCell()
        {
            return CreateRepeatEveryCell(new[] { "1st", "2nd", "3rd" });
        }

        private static ViewCell CreateRepeatEverySixCell()
        {
            return CreateRepeatEveryCell(new[] { "1st", "2nd", "3rd", "4th", "5th", "6th" });
        }

        /// <summary>
        /// Shared builder for the interval rows; the option array fixes how many intervals can be
        /// picked, and the labels are shown as given.
        /// </summary>
        private static ViewCell CreateRepeatEveryCell(string[] everyOptions)
        {
            var cell = new CustomViewCell();
            var layout = new StackLayout
            {
                Padding = new Thickness(20, 5, 20, 5),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };

            layout.Children.Add(new Label
            {
                Text = "Repeat Every",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            });

            var picker = new Picker();
            // SelectedIndex is zero-based, so index 0 is the "1st" item and the last valid index
            // is one less than the option count; the two-way binding writes the chosen index back
            // to the cell's binding context.
            picker.SetBinding(Picker.SelectedIndexProperty, "SelectedIndex", BindingMode.TwoWay);
            picker.HorizontalOptions = LayoutOptions.FillAndExpand;
            picker.ItemsSource = everyOptions;
            layout.Children.Add(picker);

            var everyTypeLabel = new Label();
            // Reads EveryType from the cell's binding context, so the unit text follows whatever
            // that context sets rather than the options passed in.
            everyTypeLabel.SetBinding(Label.TextProperty, "EveryType");
            everyTypeLabel.VerticalTextAlignment = TextAlignment.Center;
            layout.Children.Add(everyTypeLabel);

            cell.View = layout;
            return cell;
        }

        private static ViewCell CreateRepeatOnDayOfMonthCell()
        {
            var cell = new CustomViewCell();
            var layout = new StackLayout
            {
                Padding = new Thickness(20, 12, 20, 12),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };

            layout.Children.Add(new Label
            {
                Text = "Repeat On",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            });

            // Fixed text with no binding, so this row never shows a chosen day.
            layout.Children.Add(new Label
            {
                Text = "day of the month",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            });

            cell.View = layout;
            return cell;
        }

        private static ViewCell CreateOptionsSegmentCell()
        {
            var cell = new CustomViewCell();
            // Set through the bindable property so the white background applies to the cell
            // itself, behind the segmented control.
            cell.SetValue(CustomViewCell.BackgroundColorProperty, Color.White);

            var segmentedControl = new SegmentedControl();
            // Shares the "SelectedIndex" path name with the repeat picker, so the value depends on
            // whichever binding context this cell gets, not on the picker's.
            segmentedControl.SetBinding(SegmentedControl.SelectedIndexProperty, "SelectedIndex", BindingMode.TwoWay);
            segmentedControl.SetBinding(SegmentedControl.ItemSourceProperty, "Options");
            segmentedControl.Margin = new Thickness(20, 0, 12, 0);

            cell.View = segmentedControl;
            return cell;
        }
    }
}
