using jalneRo;
using jalneRo.Controls;
using jalneRo.Extensions;
using System.Collections.Generic;
using WorkOrder.Components;
using WorkOrder.Utils;
using WorkOrder.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WODetailPage : BasePage<WODetailPageVM>, IPageEvent
    {
        public void PageCreated() { }

        public void OnSaveClicked()
        {
        }

        /// <summary>
        /// Each access builds a new DataTemplate, so callers get a fresh template object every
        /// time.
        /// </summary>
        private DataTemplate EditorCellTemplate => new DataTemplate(LoadEditorCell);

        private DataTemplate NavigationCellTemplate => new DataTemplate(LoadNavigationCell);

        /// <summary>
        /// Looks in the page's own resources first, then falls back to the application resources.
        /// The cast fails if the value under the key is not a Thickness. The application lookup
        /// throws if neither dictionary has the key.
        /// </summary>
        private Thickness GetThicknessResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (Thickness)value;
            return (Thickness)Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds a row with the title on top and a two-way bound editor below it. Edits in the
        /// editor write back to the row's Text property.
        /// </summary>
        private object LoadEditorCell()
        {
            var cell = new CustomViewCell();
            cell.SetBinding(CustomViewCell.BackgroundColorProperty, "CellColor");

            var grid = new Grid
            {
                Padding = GetThicknessResource("th"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, "Title");
            Grid.SetColumn(titleLabel, 0);
            Grid.SetRow(titleLabel, 0);
            grid.Children.Add(titleLabel);

            // The iOS editor gets a fixed starting height of 60 and takes part in tab order. It
            // also grows as its text changes.
            var iosEditor = new ExtEditor
            {
                HeightRequest = 60d,
                AutoSize = EditorAutoSizeOption.TextChanges,
                IsTabStop = true,
                TabIndex = 0,
                PlaceholderColor = Color.Silver
            };
            Grid.SetColumn(iosEditor, 0);
            Grid.SetRow(iosEditor, 1);
            // Editing is possible only when the row's Allow is true. The same flag shows or hides
            // the arrow on navigation rows.
            iosEditor.SetBinding(VisualElement.IsEnabledProperty, "Allow");
            iosEditor.SetBinding(Editor.TextProperty, "Text", BindingMode.TwoWay);
            iosEditor.SetBinding(Editor.PlaceholderProperty, "Title");

            var androidEditor = new Editor
            {
                AutoSize = EditorAutoSizeOption.TextChanges,
                PlaceholderColor = Color.Silver
            };
            androidEditor.SetBinding(VisualElement.IsEnabledProperty, "Allow");
            Grid.SetColumn(androidEditor, 0);
            Grid.SetRow(androidEditor, 1);
            androidEditor.SetBinding(Editor.TextProperty, "Text", BindingMode.TwoWay);
            androidEditor.SetBinding(Editor.PlaceholderProperty, "Title");

            // Only the editor for the running platform is used as the row's content. On any
            // platform other than iOS or Android, no editor value is selected.
            var editor = new OnPlatform<View>();
            editor.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = iosEditor });
            editor.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = androidEditor });
            grid.Children.Add((View)editor);

            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Builds a read-only row with the title, the value in silver and an arrow to the right.
        /// The value wraps across lines instead of being cut off.
        /// </summary>
        private object LoadNavigationCell()
        {
            var cell = new CustomViewCell();
            cell.SetBinding(CustomViewCell.BackgroundColorProperty, "CellColor");

            var row = new StackLayout
            {
                Spacing = 5d,
                Margin = new Thickness(0d),
                Padding = GetThicknessResource("th"),
                Orientation = StackOrientation.Horizontal
            };

            var textStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, "Title");
            textStack.Children.Add(titleLabel);

            var valueLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Silver,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            valueLabel.SetBinding(Label.TextProperty, "Text");
            textStack.Children.Add(valueLabel);

            row.Children.Add(textStack);

            var nextIcon = new Icon
            {
                Source = ImageSource.FromFile("next_32"),
                WidthRequest = 15d,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            nextIcon.SetValue(Icon.TintProperty, Color.Silver);
            // The arrow is hidden when Allow is false, so rows that cannot be edited show no cue
            // to go further.
            nextIcon.SetBinding(VisualElement.IsVisibleProperty, "Allow");
            row.Children.Add(nextIcon);

            cell.View = row;
            return cell;
        }
    }
}
