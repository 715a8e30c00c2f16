using Rg.Plugins.Popup.Services;
using jalneRo.Styles;
using jalneRo;
using jalneRo.NetWork;
using jalneRo.Controls;
using jalneRo.Models;
using ServiceRequest;
    

using ReactiveUI.AppEnum.Modules;
using ReactiveUI;
using reactive = ReactiveUI;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using FFImageLoading.Forms;
using WorkOrder.Views;
using WorkOrder.Share.Drawing;
using WorkOrder.ViewModel;
using WorkOrder.Components;


using Newtonsoft.Json;

using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using WorkOrder.Services;
using Rg.Plugins.Popup.Extensions;
using ReactiveUI.Fody;
using Acr.UserDialogs;
using jalneRo.Views;

using WorkOrder.Resx;
using ReactiveUI.AppEnum.Enums;

namespace WorkOrder.Views.EditWorkOrder
{
    /// <summary>
    /// Work order detail page
    /// </summary>
    /// <seealso cref="BasePage{WODetailPageVM}" />
    /// <seealso cref="IPageEvent" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WODetailPage : BasePage<WODetailPageVM>, IPageEvent
    {
        /// <summary>
        /// Row with a negative and a positive button, separated by an optional spacer.
        /// </summary>
        private DataTemplate CreateDialogButtonsTemplate()
        {
            // The factory runs once for each cell the list realizes, so every row gets its own
            // controls and handlers. Bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                // The cell is 44 high and the layout inside it 40, so 4 units of the cell's
                // transparent background stay visible as a gap between rows.
                var cell = new CustomViewCell { Height = 44d };
                cell.SetValue(CustomViewCell.BackgroundColorProperty, Color.Transparent);
                cell.SetValue(CustomViewCell.SelectionTypeProperty, ViewCellType.None);

                var layout = new StackLayout
                {
                    HeightRequest = 40d,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d,
                    Margin = new Thickness(0d),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };

                var negativeButton = new FlatButton
                {
                    BackgroundColor = Color.White,
                    TintColor = Color.Red,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // These paths must match property names on the row item. A misspelt name does not
                // throw; the caption just stays empty.
                negativeButton.SetBinding(FlatButton.TitleProperty, "NegativeTitle");
                negativeButton.SetBinding(VisualElement.IsVisibleProperty, "CanShowNegativeButton");
                // Every realized row subscribes to the same page method, so that method has to
                // find its row from the sender's binding context.
                negativeButton.Clicked += NegativeTapped;
                layout.Children.Add(negativeButton);

                var separator = new ContentView
                {
                    WidthRequest = 10d,
                    BackgroundColor = Color.Transparent
                };
                // The 10-unit gap appears only when ShowSeparator is true. When it is false, the
                // two buttons sit side by side with no space between them.
                separator.SetBinding(VisualElement.IsVisibleProperty, "ShowSeparator");
                layout.Children.Add(separator);

                var positiveButton = new FlatButton
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                positiveButton.SetBinding(FlatButton.TitleProperty, "PositiveTitle");
                positiveButton.SetBinding(VisualElement.IsVisibleProperty, "CanShowPositiveButton");
                positiveButton.Clicked += PositiveTapped;
                layout.Children.Add(positiveButton);

                cell.View = layout;
                return cell;
            });
        }

        /// <summary>
        /// Row of an attached file with download and delete buttons.
        /// </summary>
        private DataTemplate CreateAttachmentTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new CustomViewCell();
                cell.SetValue(CustomViewCell.BackgroundColorProperty, Color.White);

                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
                object padding;
                // The page's own resources are searched first, then the application's. If neither
                // holds "th" as a Thickness, the layout keeps its default padding.
                if (!Resources.TryGetValue("th", out padding) && Application.Current != null)
                {
                    Application.Current.Resources.TryGetValue("th", out padding);
                }
                if (padding is Thickness)
                {
                    layout.Padding = (Thickness)padding;
                }

                var textLayout = new StackLayout
                {
                    Spacing = 0d,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var titleLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                textLayout.Children.Add(titleLabel);

                // Middle truncation keeps both the start and the end of a long text, so an ending
                // such as a file extension stays readable.
                var textLabel = new Label
                {
                    TextColor = Color.Gray,
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    VerticalTextAlignment = TextAlignment.Center
                };
                textLabel.SetBinding(Label.TextProperty, "Text");
                textLayout.Children.Add(textLabel);

                layout.Children.Add(textLayout);

                var buttonsHost = new AbsoluteLayout();

                // The silver background shows through the 1-unit padding and the 1-unit spacing
                // between buttons, drawing a border around and between them.
                var buttonsFrame = new ContentView
                {
                    BackgroundColor = Color.Silver,
                    Padding = new Thickness(1d)
                };
                // A width and height of -1 let the frame size itself to its buttons. With
                // PositionProportional, 0.5/0.5 centres it inside the host.
                AbsoluteLayout.SetLayoutBounds(buttonsFrame, new Rectangle(0.5, 0.5, -1d, -1d));
                AbsoluteLayout.SetLayoutFlags(buttonsFrame, AbsoluteLayoutFlags.PositionProportional);

                var buttonsLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 1d
                };

                var downloadButton = new IconButton
                {
                    Source = "download",
                    WidthRequest = 30d,
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.White
                };
                downloadButton.SetBinding(IconButton.CommandProperty, "DownloadCommand");
                buttonsLayout.Children.Add(downloadButton);

                var deleteButton = new IconButton
                {
                    Source = "cno",
                    WidthRequest = 30d,
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.White
                };
                deleteButton.SetBinding(IconButton.CommandProperty, "DeleteCommand");
                // Delete is hidden per row by CanDeleteFile. Download has no visibility binding
                // and is always shown.
                deleteButton.SetBinding(VisualElement.IsVisibleProperty, "CanDeleteFile");
                buttonsLayout.Children.Add(deleteButton);

                buttonsFrame.Content = buttonsLayout;
                buttonsHost.Children.Add(buttonsFrame);
                layout.Children.Add(buttonsHost);

                cell.View = layout;
                return cell;
            });
        }
    }
}
