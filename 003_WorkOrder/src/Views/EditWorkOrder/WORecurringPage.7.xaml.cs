using Xamarin.Forms;
using jalneRo.Controls;

using WorkOrder.ViewModel;
using WorkOrder.Library;

namespace WorkOrder.Views.EditWorkOrder
{
    public partial class WORecurringPage : BasePage<WORecurringPageVM>
    {
        /// <summary>
        /// Expression-bodied property: every read builds a new DataTemplate, so two reads never
        /// return the same instance.
        /// </summary>
        DataTemplate ListTemp1 => new DataTemplate(() =>
        {
            var _cell = new CustomViewCell
            {
                BackgroundColor = Color.White
            };

            var _stackl = new StackLayout
            {
                Padding = new Thickness(16, 5, 12, 5),
                Orientation = StackOrientation.Horizontal,
                Spacing = 5
            };

            var _entry = new ExtEntry
            {
                WidthRequest=80,
            };
            // TwoWay pushes typed text back into the bound item's Text, not just displays it.
            _entry.SetBinding(Entry.TextProperty, "Text", BindingMode.TwoWay);
            // The converter turns the string "Numeric" into Keyboard.Numeric; any other string
            // that it can't convert leaves the keyboard unset.
            _entry.Keyboard = new KeyboardTypeConverter().ConvertFromInvariantString("Numeric") as Keyboard;
            _stackl.Children.Add(_entry);

            var _label = new Label();
            _label.SetBinding(Label.TextProperty, "Title");
            _label.HorizontalOptions = LayoutOptions.FillAndExpand;
            _label.VerticalTextAlignment = TextAlignment.Center;
            _stackl.Children.Add(_label);

            _cell.View = _stackl;

            return _cell;
        });

        DataTemplate ListTemp2 => new DataTemplate(() =>
        {
            var _cell = new CustomTextCell();
            // Binding to "." shows the item itself, so each plain item is rendered through its
            // string form.
            _cell.SetBinding(TextCell.TextProperty, ".");
            _cell.TextColor=Color.Transparent;
            _cell.BackgroundColor=Color.Transparent;
            return _cell;
        });
    }
}
