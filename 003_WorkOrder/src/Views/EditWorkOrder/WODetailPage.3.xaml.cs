using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalneRo.Controls;
using WorkOrder.Models;
using WorkOrder.Library.Storage.Sync.Service;
using WorkOrder.Library;
using jalneRo.Forms;
using WorkOrder.Models.Action;
using WorkOrder.Selector;
using Rg.Plugins.Popup.Pages;
using WorkOrder.Models.MapModel;
using ReactiveUI;
using jalneRo;
using Acr.UserDialogs;
using System.Reactive.Linq;
using WorkOrder.Library.Storage.Sync;
using WorkOrder.Library.Factory.Interface;
using WorkOrder.Library.Storage;
using WorkOrder.UserControl;
using WorkOrder.ViewModel;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlFilePath("Views/EditWorkOrder/WODetailPage.xaml")]
    public partial class WODetailPage : BasePage<WODetailPageVM>, IPageEvent
    {
        private void __InitComponentRuntime()
        {
            LoadFromXaml(this, typeof(WODetailPage));
        }

        /// <summary>
        /// Looks in the page's own resources first, then the application's. A missing application
        /// key or a value that is not a Thickness throws.
        /// </summary>
        private Thickness GetThicknessResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Thickness)value;
            return (Thickness)Application.Current.Resources[key];
        }

        private object CreateEmptyCell()
        {
            var cell = new CustomTextCell
            {
                Text = "Empty",
                Height = 44d
            };
            // Each row's item supplies its own colour.
            cell.SetBinding(CustomTextCell.BackgroundColorProperty, "CellColor");
            return cell;
        }

        private object CreateTitleIdCell()
        {
            var cell = new CustomViewCell();
            cell.SetBinding(CustomViewCell.BackgroundColorProperty, "CellColor");

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d,
                Padding = GetThicknessResource("th")
            };

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            layout.Children.Add(titleLabel);

            var idLabel = new Label
            {
                TextColor = Color.Silver
            };
            // The N format applies only if Text is numeric. For example, 1234 shows as
            // "ID#1,234.00" in en-US. A string Text is shown unformatted after "ID#".
            idLabel.SetBinding(Label.TextProperty, "Text", stringFormat: "ID#{0:N}");
            layout.Children.Add(idLabel);

            cell.View = layout;
            return cell;
        }

        private object CreateTitleValueCell()
        {
            var cell = new CustomViewCell();
            cell.SetBinding(CustomViewCell.BackgroundColorProperty, "CellColor");

            var layout = new AbsoluteLayout
            {
                Padding = GetThicknessResource("th")
            };

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, "Title");
            // X 0 and Y 0.5 place the title at the left, vertically centred. Width 0.3 gives it
            // 30% of the row, and height -1 sizes it to its content.
            AbsoluteLayout.SetLayoutBounds(titleLabel, new Rectangle(0d, 0.5, 0.3, -1d));
            AbsoluteLayout.SetLayoutFlags(titleLabel, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            layout.Children.Add(titleLabel);

            var valueLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // X 1 right-aligns this block. Its 0.7 width pairs with the title's 0.3 to fill the
            // row.
            AbsoluteLayout.SetLayoutBounds(valueLayout, new Rectangle(1d, 0.5, 0.7, -1d));
            AbsoluteLayout.SetLayoutFlags(valueLayout, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            var valueLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Silver,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            valueLabel.SetBinding(Label.TextProperty, "Text");
            valueLayout.Children.Add(valueLabel);

            var nextIcon = new Icon
            {
                Source = "next_32",
                WidthRequest = 15d,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            nextIcon.SetValue(Icon.TintProperty, Color.Silver);
            // The arrow shows only for rows whose Allow is true.
            nextIcon.SetBinding(VisualElement.IsVisibleProperty, "Allow");
            valueLayout.Children.Add(nextIcon);

            layout.Children.Add(valueLayout);

            cell.View = layout;
            return cell;
        }
    }
}
