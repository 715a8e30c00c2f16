namespace WorkOrder.Views.EditWorkOrder {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class WODetailPage : BasePage<global::WorkOrder.ViewModel.WODetailPageVM>, global::jalneRo.Controls.IPageEvent {
        
        private object FindStaticResource(string key) {
            // Keys on this page take precedence over application-wide resources with the same
            // name.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            // The application dictionary indexer throws KeyNotFoundException when the key exists
            // in neither place, so every key used below must be defined somewhere.
            return Application.Current.Resources[key];
        }
        
        private object LoadDetailItemTemplate() {
            global::jalneRo.Controls.CustomViewCell customViewCell = new global::jalneRo.Controls.CustomViewCell();
            // Each row takes its background from the item's CellColor, so rows can be tinted one
            // by one.
            customViewCell.SetBinding(global::jalneRo.Controls.CustomViewCell.BackgroundColorProperty, "CellColor");
            
            global::Xamarin.Forms.StackLayout stackLayout3 = new global::Xamarin.Forms.StackLayout();
            stackLayout3.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
            stackLayout3.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 0d);
            // The "th" resource must be a Thickness, or this cast throws.
            stackLayout3.Padding = (global::Xamarin.Forms.Thickness)FindStaticResource("th");
            
            global::Xamarin.Forms.StackLayout stackLayout4 = new global::Xamarin.Forms.StackLayout();
            stackLayout4.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 0d);
            stackLayout4.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            
            global::Xamarin.Forms.Label label = new global::Xamarin.Forms.Label();
            label.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Title");
            stackLayout4.Children.Add(label);
            
            global::Xamarin.Forms.Editor editor = new global::Xamarin.Forms.Editor();
            editor.SetBinding(global::Xamarin.Forms.Editor.TextProperty, "Text");
            // Disabled together with read-only, the editor shows the bound text in grey but never
            // takes input.
            editor.SetValue(global::Xamarin.Forms.VisualElement.IsEnabledProperty, false);
            editor.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(16, 0, 0, 0));
            editor.SetValue(global::Xamarin.Forms.InputView.IsReadOnlyProperty, true);
            editor.SetValue(global::Xamarin.Forms.Editor.TextColorProperty, global::Xamarin.Forms.Color.Silver);
            // The editor resizes as the bound text changes, so the row's height follows the length
            // of the text instead of staying fixed.
            editor.SetValue(global::Xamarin.Forms.Editor.AutoSizeProperty, global::Xamarin.Forms.EditorAutoSizeOption.TextChanges);
            stackLayout4.Children.Add(editor);
            stackLayout3.Children.Add(stackLayout4);
            
            global::jalneRo.Controls.Icon icon = new global::jalneRo.Controls.Icon();
            // The icon source is resolved from the name "next_32" through the standard
            // image-source conversion.
            icon.SetValue(global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("next_32"));
            icon.SetValue(global::jalneRo.Controls.Icon.TintProperty, global::Xamarin.Forms.Color.Silver);
            // The arrow appears only when the item's Allow value is true; hidden, it takes no
            // space, and the text column widens into it.
            icon.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, "Allow");
            icon.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 15d);
            icon.SetValue(global::Xamarin.Forms.Image.AspectProperty, global::Xamarin.Forms.Aspect.AspectFit);
            icon.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            stackLayout3.Children.Add(icon);
            
            customViewCell.View = stackLayout3;
            return customViewCell;
        }
        
        private object LoadNotesTemplate() {
            global::jalneRo.Controls.CustomViewCell customViewCell = new global::jalneRo.Controls.CustomViewCell();
            customViewCell.SetValue(global::jalneRo.Controls.CustomViewCell.SelectionTypeProperty, global::jalneRo.Controls.ViewCellType.None);
            
            global::WorkOrder.Components.WorkOrderNotesHtml workOrderNotesHtml = new global::WorkOrder.Components.WorkOrderNotesHtml();
            // The whole notes view is driven by the item's HtmlNotes value.
            workOrderNotesHtml.SetBinding(global::WorkOrder.Components.WorkOrderNotesHtml.SourcesProperty, "HtmlNotes");
            
            customViewCell.View = workOrderNotesHtml;
            return customViewCell;
        }
        
        private object LoadGroupHeaderTemplate() {
            global::jalneRo.Controls.CustomViewCell customViewCell = new global::jalneRo.Controls.CustomViewCell();
            // A disabled cell with selection type None cannot be tapped or highlighted, so headers
            // never act like items.
            customViewCell.SetValue(global::Xamarin.Forms.Cell.IsEnabledProperty, false);
            customViewCell.SetValue(global::jalneRo.Controls.CustomViewCell.SelectionTypeProperty, global::jalneRo.Controls.ViewCellType.None);
            // The header row is a fixed 35 units tall whatever the label's text length.
            customViewCell.Height = 35;
            // The "legacyBackgroundColor" resource must be a Color, or this cast throws.
            customViewCell.BackgroundColor = (global::Xamarin.Forms.Color)FindStaticResource("legacyBackgroundColor");
            
            global::Xamarin.Forms.Label label = new global::Xamarin.Forms.Label();
            label.SetBinding(global::Xamarin.Forms.Label.TextProperty, "GroupTitle");
            label.TextColor = (global::Xamarin.Forms.Color)FindStaticResource("legacyBackgroundColor");
            
            customViewCell.View = label;
            return customViewCell;
        }
    }
}
