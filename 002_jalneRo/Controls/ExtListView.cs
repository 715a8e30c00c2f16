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

        /// <summary>Rebuilds the rows from ItemsSource, e.g. after items were added to a group.</summary>
        public void ReloadData()
        {
            var source = ItemsSource;
            ItemsSource = null;
            ItemsSource = source;
        }
    }
}
