using WorkOrder.Components;
using WorkOrder.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.EditWorkOrder
{
	public partial class WODetailPage : BasePage<WODetailPageVM>, jalneRo.Controls.IPageEvent
    {
        #region Template
        /// <summary>
        /// Detail row data template
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() => CreateCell(LayoutOptions.FillAndExpand));
        }

        /// <summary>
        /// Detail row data template with a vertically centered arrow
        /// </summary>
        private DataTemplate LoadCenteredDataTemplate()
        {
            return new DataTemplate(() => CreateCell(LayoutOptions.CenterAndExpand));
        }

        /// <summary>
        /// Builds one detail row; the two templates differ only in the arrow's vertical placement.
        /// Bindings are by path name, so the row item needs CellColor, Title, Text and Allow
        /// properties.
        /// </summary>
        private ViewCell CreateCell(LayoutOptions arrowOptions)
        {
            var cell = new jalneRo.Controls.CustomViewCell();

            cell.SetBinding(jalneRo.Controls.CustomViewCell.BackgroundColorProperty, "CellColor");

            var grid = new AbsoluteLayout
            {
                Padding = (Thickness)Application.Current.Resources["th"]
            };

            var title = new Label();

            title.SetBinding(Label.TextProperty, "Title");

            // Proportional bounds: x = 0 and y = .5 pin the title to the left edge, vertically
            // centred, at 30% of the row width; height stays auto-sized.
            title.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, .5, .3, AbsoluteLayout.AutoSize));
            title.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            grid.Children.Add(title);

            var columnGrid = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };

            // FillAndExpand lets the value take all space left of the arrow, and tail truncation
            // keeps long values on one line.
            var lastCol = new Label
            {
                TextColor = Color.Silver,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            lastCol.SetBinding(Label.TextProperty, "Text");

            var arrow = new jalneRo.Controls.Icon
            {
                Source = "next_32",
                WidthRequest = 15,
                Tint = Color.Silver,
                Aspect = Aspect.AspectFit,
                VerticalOptions = arrowOptions
            };

            // The arrow only shows when the row can be opened.
            arrow.SetBinding(IsVisibleProperty, "Allow");

            columnGrid.Children.Add(lastCol);
            columnGrid.Children.Add(arrow);
            // x = 1 right-aligns the value column, and its width of .7 fills the remaining 70%, so
            // title and value never overlap.
            columnGrid.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(1, .5, .7, AbsoluteLayout.AutoSize));
            columnGrid.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            grid.Children.Add(columnGrid);
            cell.View = grid;
            return cell;
        }
        #endregion
    }
}
