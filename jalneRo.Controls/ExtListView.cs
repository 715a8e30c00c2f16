using Xamarin.Forms;

namespace jalneRo.Controls
{
    /// <summary>
    /// A list view that can stop scrolling (a list inside a scrolling page), colours the empty
    /// space below its rows, and can redraw its rows from the same source.
    /// </summary>
    public class ExtListView : ListView
    {
        public static readonly BindableProperty EnableScrollingProperty = BindableProperty.Create(nameof(EnableScrolling), typeof(bool), typeof(ExtListView), true);
        public static readonly BindableProperty EmptyCellColorProperty = BindableProperty.Create(nameof(EmptyCellColor), typeof(Color), typeof(ExtListView), Color.Default);
        public static readonly BindableProperty ActionModeCommandProperty = BindableProperty.Create(nameof(ActionModeCommand), typeof(System.Windows.Input.ICommand), typeof(ExtListView));

        public bool EnableScrolling
        {
            get => (bool)GetValue(EnableScrollingProperty);
            set => SetValue(EnableScrollingProperty, value);
        }

        public Color EmptyCellColor
        {
            get => (Color)GetValue(EmptyCellColorProperty);
            set => SetValue(EmptyCellColorProperty, value);
        }

        /// <summary>Run by the platform when a row is long-pressed (Android's action mode), with the row's position.</summary>
        public System.Windows.Input.ICommand ActionModeCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(ActionModeCommandProperty);
            set => SetValue(ActionModeCommandProperty, value);
        }

        /// <summary>Rebuilds the rows from ItemsSource, e.g. after items were added to a group.</summary>
        public void ReloadData()
        {
            var source = ItemsSource;
            ItemsSource = null;
            ItemsSource = source;
        }
    }
}
