using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using WorkOrder.Library;
using WorkOrder.Selector;
using WorkOrder.ViewModel;
using ReactiveUI;
using jalneRo.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WorkOrder.Models;
using Xamarin.Essentials;
using Acr.UserDialogs;

namespace WorkOrder.Views.EditWorkOrder
{
        [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WODetailPage : BasePage<WODetailPageVM>, IPageEvent
    {

        #region Private methods

        /// <summary>
        /// Child order sets z-order: the loading overlay is added last so it covers the notes
        /// pop-up, which covers the list; reordering would expose controls underneath.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            resources.Add("defaultTemplate", new DataTemplate(LoadDefaultTemplate));
            resources.Add("th", new Thickness(16, 12, 12, 12));
            resources.Add("idTemplate", new DataTemplate(LoadIdTemplate));
            resources.Add("optionTemplate", new DataTemplate(LoadOptionTemplate));
            resources.Add("infoTemplate", new DataTemplate(LoadInfoTemplate));
            resources.Add("statusTemplate", new DataTemplate(LoadStatusTemplate));
            resources.Add("permitTemplate", new DataTemplate(LoadPermitTemplate));
            resources.Add("inputTemplate", new DataTemplate(LoadInputTemplate));
            resources.Add("descriptionTemplate", new DataTemplate(LoadDescriptionTemplate));
            resources.Add("notesTemplate", new DataTemplate(LoadNotesTemplate));
            resources.Add("actionTemplate", new DataTemplate(LoadActionTemplate));
            resources.Add("fileTemplate", new DataTemplate(LoadFileTemplate));
            resources.Add("completionTemplate", new DataTemplate(LoadCompletionTemplate));
            resources.Add("notifTemplate", new DataTemplate(LoadNotifTemplate));
            resources.Add("costHeadTemplate", new DataTemplate(LoadCostHeadTemplate));
            resources.Add("costItemTemplate", new DataTemplate(LoadCostItemTemplate));
            resources.Add("completionRecurring", new DataTemplate(LoadCompletionRecurringTemplate));
            resources.Add("htmlNotes", new DataTemplate(LoadHtmlNotesTemplate));

            var itemSelector = new WODetailPageSelector
            {
                IDTemplate = (DataTemplate)resources["idTemplate"],
                FileTemplate = (DataTemplate)resources["fileTemplate"],
                InputTemplate = (DataTemplate)resources["inputTemplate"],
                PermitTemplate = (DataTemplate)resources["permitTemplate"],
                StatusTemplate = (DataTemplate)resources["statusTemplate"],
                OptionTemplate = (DataTemplate)resources["optionTemplate"],
                ButtonTemplate = (DataTemplate)resources["actionTemplate"],
                NotifTemplate = (DataTemplate)resources["notifTemplate"],
                InfoTemplate = (DataTemplate)resources["infoTemplate"],
                CostHeadTemplate = (DataTemplate)resources["costHeadTemplate"],
                CostItemTemplate = (DataTemplate)resources["costItemTemplate"],
                CompletionTemplate = (DataTemplate)resources["completionTemplate"],
                CompletionRecurring = (DataTemplate)resources["completionRecurring"],
                DefaultTemplate = (DataTemplate)resources["defaultTemplate"],
                HtmlNotesTemplate = (DataTemplate)resources["notesTemplate"],
                PopupTemplate = (DataTemplate)resources["descriptionTemplate"]
            };
            resources.Add("itemSelector", itemSelector);

            var saveItem = new ToolbarItem();
            saveItem.SetBinding(MenuItem.TextProperty, "SaveButtonTitle");
            saveItem.SetBinding(MenuItem.CommandProperty, "EditCommand");
            ToolbarItems.Add(saveItem);

            var listView = new ListView
            {
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupDisplayBinding = new Binding("GroupTitle")
            };
            AbsoluteLayout.SetLayoutBounds(listView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listView, AbsoluteLayoutFlags.All);
            listView.ItemSelected += ListItemSelected;
            listView.SetBinding(ListView.ItemsSourceProperty, "DataItems");
            listView.ItemTemplate = (DataTemplate)resources["itemSelector"];
            listView.GroupHeaderTemplate = new DataTemplate(LoadGroupHeaderTemplate);

            var notesTitle = new Label
            {
                HeightRequest = 44,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(16, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center
            };
            notesTitle.SetBinding(Label.TextProperty, "NotesTitle");

            var notesEditor = new Editor
            {
                Placeholder = "Notes",
                PlaceholderColor = Color.Gray,
                AutoSize = EditorAutoSizeOption.TextChanges,
                Margin = new Thickness(10)
            };
            notesEditor.SetBinding(Editor.TextProperty, "StatusNotes", BindingMode.TwoWay);

            var requiredLabel = new Label
            {
                Text = "* notes is required",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Red,
                Margin = new Thickness(16, 0, 0, 0)
            };

            var cancelButton = new FlatButton
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TintColor = (Color)Application.Current.Resources["colorPrimary"],
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            cancelButton.SetValue(FlatButton.TitleProperty, "Cancel");
            cancelButton.Clicked += PopCanceled;

            var saveButton = new FlatButton
            {
                BackgroundColor = Color.White,
                TintColor = (Color)Application.Current.Resources["colorPrimary"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            saveButton.SetValue(FlatButton.TitleProperty, "Save");
            saveButton.Clicked += PopSaved;
            saveButton.SetBinding(VisualElement.IsEnabledProperty, "EnableSaveNotes");

            var buttonRow = new StackLayout
            {
                HeightRequest = 44,
                Spacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal
            };
            buttonRow.Children.Add(cancelButton);
            buttonRow.Children.Add(saveButton);

            var notesPanel = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(notesPanel, new Rectangle(0.5, 0.5, 0.8, -1));
            AbsoluteLayout.SetLayoutFlags(notesPanel, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            notesPanel.Children.Add(notesTitle);
            notesPanel.Children.Add(notesEditor);
            notesPanel.Children.Add(requiredLabel);
            notesPanel.Children.Add(buttonRow);

            var notesLayout = new AbsoluteLayout
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            notesLayout.Children.Add(notesPanel);

            var notesOverlay = new ContentView
            {
                BackgroundColor = Color.FromHex("#88000000"),
                Content = notesLayout
            };
            notesOverlay.SetBinding(VisualElement.IsVisibleProperty, "ShowStatusNotes");
            AbsoluteLayout.SetLayoutBounds(notesOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(notesOverlay, AbsoluteLayoutFlags.All);

            var indicator = new ActivityIndicator
            {
                Color = Color.White,
                IsRunning = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var loadingBox = new StackLayout
            {
                Spacing = 5,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 120,
                WidthRequest = 120,
                BackgroundColor = Color.FromHex("#BB000000")
            };
            loadingBox.SetValue(RoundCornersEffect.CornerRadiusProperty, 10);
            loadingBox.Children.Add(indicator);

            var loadingOverlay = new ContentView
            {
                BackgroundColor = Color.FromHex("#66000000"),
                Content = loadingBox
            };
            loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, "ShowLoadingView");
            AbsoluteLayout.SetLayoutBounds(loadingOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loadingOverlay, AbsoluteLayoutFlags.All);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(listView);
            rootLayout.Children.Add(notesOverlay);
            rootLayout.Children.Add(loadingOverlay);

            Content = rootLayout;
        }

        #endregion
    }
}
