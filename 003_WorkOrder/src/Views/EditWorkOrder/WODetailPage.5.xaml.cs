using jalneRo;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalneRo.Forms.Extension;
using jalneRo.Controls;
using WorkOrder.Library;
using WorkOrder.Components;
using Acr.UserDialogs;

using Plugin.Media;
using Plugin.Media.Abstractions;

using WorkOrder.ViewModel;
using jalneRo.Forms.Base;
using ReactiveUI;
using rxF = jalneRo.Forms.Extension.ReactiveExtensions;
using Xamarin.Essentials;
using WorkOrder.Helper;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WODetailPage : BasePage<WODetailPageVM>, IPageEvent
    {
        public WODetailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds each row in code: the title sits over the description in a star-width grid, and
        /// the arrow follows it in a horizontal stack. The grid takes the remaining width, and the
        /// arrow is held to 15 units wide.
        /// </summary>
        private DataTemplate CreateDetailItemTemplate()
        {
            // The factory runs once for every cell it creates, so each row gets its own labels and
            // bindings.
            return new DataTemplate(() =>
            {
                var title = new Label();
                title.SetBinding(Label.TextProperty, "Title");
                Grid.SetColumn(title, 0);
                Grid.SetRow(title, 0);

                var text = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.Silver,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                text.SetBinding(Label.TextProperty, "Text");
                Grid.SetColumn(text, 0);
                Grid.SetRow(text, 1);

                var grid = new Grid
                {
                    RowSpacing = 5,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Both rows are Auto height, so a wrapped description makes its row grow taller.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(title);
                grid.Children.Add(text);

                var arrow = new Icon
                {
                    Source = "next_32",
                    Tint = Color.Silver,
                    WidthRequest = 15,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // When Allow is false the arrow is hidden, and the horizontal stack no longer
                // reserves its 15-unit width.
                arrow.SetBinding(VisualElement.IsVisibleProperty, "Allow");

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Margin = new Thickness(0),
                    Padding = FindThickness("th")
                };
                layout.Children.Add(grid);
                layout.Children.Add(arrow);

                var cell = new CustomViewCell { View = layout };
                // The row colour is bound from the item, which lets each row have its own
                // background.
                cell.SetBinding(CustomViewCell.BackgroundColorProperty, "CellColor");
                return cell;
            });
        }

        /// <summary>
        /// Looks up a Thickness resource by key, checking this page's resources before the
        /// application's, so a page-level entry overrides an app-wide one. A key that is missing in
        /// both, or that holds a value that is not a Thickness, yields default(Thickness), which is
        /// zero on every side.
        /// </summary>
        private Thickness FindThickness(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Thickness pageValue)
                return pageValue;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value) && value is Thickness appValue)
                return appValue;
            return default(Thickness);
        }
    }
}
