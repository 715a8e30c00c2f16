/*
 * Builds a grouped work-order detail list for a Xamarin.Forms page, with a notes popup and a
 * loading overlay, and passes taps and callbacks through to the `WODetailPageVM` view model. The
 * constructor loads the XAML, then `BuildPage` registers one `DataTemplate` per row kind in the
 * page resources. It hands them to a `WODetailPageSelector`, which becomes the list's item
 * template, and stacks the list and two overlays in one `AbsoluteLayout`. Row views bind to
 * properties of each row item such as `Title`, `Text`, `Allow` and `CellColor`, while page-level
 * elements bind to view-model properties. Button and icon handlers read the tapped control's
 * `BindingContext` to find the row item, then run its command or a view-model command.
 */
using System;
using System.Collections.Generic;
using jalneRo;
using jalneRo.Controls;
using WorkOrder.Components;
using WorkOrder.Model;
using WorkOrder.Selector;
using WorkOrder.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WODetailPage  : BasePage<WODetailPageVM>, IPageEvent
    {
        /// <summary>
        /// `InitializeComponent` must run before `BuildPage`, because `BuildPage` reads the
        /// "DetailTemplate" and "MainTemplate" entries that the XAML puts into `Resources`. It also
        /// adds new keys to that same dictionary, so those keys must not already be declared in the
        /// XAML.
        /// </summary>
        public WODetailPage()
		{
			InitializeComponent();
			BuildPage();
        }

        /// <summary>
        /// Reports whether the view model's `OnEditStarted` delegate is set. The other `Has*`
        /// properties below likewise only test their view-model delegate or data for null.
        /// </summary>
        public bool HasEditCallback {
            get { return VM.OnEditStarted != null; }
        }

        public bool HasData {
            get { return VM.CurrentWO != null; }
        }
        
        /// <summary>
        /// Prints the work order's JSON, then hands it to the view model with `false` as the second
        /// argument. A null work order fails on the first line, at the `JSON` access. The method
        /// returns the page so setup calls can be chained, for example `new
        /// WODetailPage().SetData(wo).SetEditCallback(cb)`.
        /// </summary>
        public WODetailPage SetData(Model.WorkOrder wo) {
            wo.JSON.DebugPrint();
            VM.SetData(wo, false);
            return this;
        }

        public bool HasCallback {
            get { return VM.Callback != null; }
        }

        /// <summary>
        /// Passes the callback to the view model through `SetActionCallback` rather than by
        /// assigning a field. It returns the page for chaining.
        /// </summary>
        public WODetailPage SetEditCallback(EditWODelegate callback) {
            VM.SetActionCallback(callback);
            return this;
        }

        public bool HasSupplyPartCallback {
            get { return VM.OnSupplyPartUpdated != null; }
        }
        
        /// <summary>
        /// Assigns the delegate directly, so a second call replaces the first callback rather than
        /// adding to it.
        /// </summary>
        public void SetSupplyPartUpdated(Action<BindList<SupplyPartModel>> callback) {
            VM.OnSupplyPartUpdated = callback;
        }
        
        public bool HasPermitCallback {
            get { return VM.OnPermitUpdated != null; }
        }
        
        /// <summary>
        /// Like `SetSupplyPartUpdated`, this holds a single delegate that each call overwrites.
        /// </summary>
        public void SetPermitCallback(Action<PermitModel> callback) {
            VM.OnPermitUpdated = callback;
        }

        /// <summary>
        /// Only stores the flag on the view model. The overlay built in `BuildPage` binds to
        /// `ShowLoadingView`, not to this property.
        /// </summary>
        public void SetPageLoadingFlag(bool isRunning) {
            VM.IsLoadingPage = isRunning; }
        
        /// <summary>
        /// Forwards the chosen row item to the view model. The handler then clears the selection,
        /// so the same row can be tapped again and no row stays highlighted.
        /// </summary>
        private void ListItemSelected(object sender, SelectedItemChangedEventArgs args) {
            var list = sender as ListView;
            if(list != null) {
                if(list.SelectedItem != null)
                    VM.ItemSelected(list.SelectedItem);
                // Setting `SelectedItem` to null raises `ItemSelected` a second time with no item.
                // The null check above makes that second pass a no-op instead of sending null to
                // `VM.ItemSelected`.
                list.SelectedItem = null;
            }
        }
        
        /// <summary>
        /// The tapped button sits inside a row built by `CreateDialogButtonsTemplate`, so its
        /// `BindingContext` is that row's item. When the item is not a `DetailPageItemButton`, or
        /// it has no positive command, nothing happens.
        /// </summary>
        private void PositiveTapped(object sender, EventArgs e) {
            var button = sender as BindableObject;
            if(button != null) {
                var item = button.BindingContext as DetailPageItemButton;
                item?.PositiveCommand?.Execute(null);
            }
        }

        /// <summary>
        /// This is the mirror of `PositiveTapped`. It runs the row item's `NegativeCommand` with a
        /// null parameter.
        /// </summary>
        private void NegativeTapped(object sender, EventArgs e) {
            var button = sender as BindableObject;
            if (button != null) {
                var item = button.BindingContext as DetailPageItemButton;
                item?.NegativeCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Cancel and Save in the notes popup both go through `StatusNotesCommand`. Only the
        /// boolean argument differs: false here and true in `PopSaved`.
        /// </summary>
        private void PopCanceled(object sender, EventArgs args) {
            VM.StatusNotesCommand.Execute(false);
        }

        private void PopSaved(object sender, EventArgs args) {
            VM.StatusNotesCommand.Execute(true);
        }

        /// <summary>
        /// Runs the action of a cost header row when its add icon is tapped. The sender must be the
        /// `Icon` from `CreateCostHeadCell` and its context a `DetailPageItemAction`; otherwise the
        /// tap is ignored.
        /// </summary>
        private void CostHeadAddTapped(object sender, EventArgs args) {
            var icon = sender as jalneRo.Controls.Icon;
            if(icon != null) {
                var item = icon.BindingContext as DetailPageItemAction;
                if(item != null) {
                    // The icon's visibility is also bound to `Allow`. This check still blocks the
                    // action if a tap arrives while `Allow` is false.
                    if (item.Allow) {
                        item.ItemAction();
                    }
                }
            }
        }

        /// <summary>
        /// Serves the remove button of every cost item row. The row item may be a material entry or
        /// a generic deletable action, so each type is tried in turn.
        /// </summary>
        private void CostItemRemoveClicked(object sender, EventArgs e) {
            var icon = sender as jalneRo.Controls.Icon;
            if(icon != null) {
                var material = icon.BindingContext as DetailPageCostItem<MaterialModel>;
                if (material != null)
                    VM.DeleteMaterialCommand.Execute(material.Value);
                else {
                    // Any other row deletes itself through its own `DeleteCommand`, which receives
                    // its `Value`. Rows of neither type are ignored.
                    var deletableAction = icon.BindingContext as DeletableDetailPageItemAction;
                    deletableAction?.DeleteCommand?.Execute(deletableAction.Value);
                }
            }
        }

        /// <summary>
        /// Page lifecycle hook that notifies the view model once the page has left the navigation
        /// stack.
        /// </summary>
        public void OnPopped() {
            VM.Popped();
        }

        public void OnPushed() {
        }

        #region Private methods

        /// <summary>
        /// Builds the whole visual tree in code. Steps: register the row templates, build the
        /// template selector from them, add the Save toolbar item, then create the list, the notes
        /// popup and the loading overlay and layer them in a root `AbsoluteLayout`.
        /// </summary>
        private void BuildPage()
        {
            var resources = Resources;

            // These templates wrap factory methods, so each list row that uses one gets a freshly
            // built cell.
            resources.Add("defaultTemplate", new DataTemplate(CreateEmptyCell));
            resources.Add("idTemplate", new DataTemplate(CreateTitleIdCell));
            resources.Add("optionTemplate", new DataTemplate(CreateTitleValueCell));
            // These two entries reuse templates declared in the XAML under other keys, so the
            // names used below map onto them.
            resources.Add("infoTemplate", resources["DetailTemplate"]);
            resources.Add("statusTemplate", resources["MainTemplate"]);
            resources.Add("permitTemplate", LoadCenteredDataTemplate());
            resources.Add("inputTemplate", CreateNoteTemplate());
            resources.Add("descriptionTemplate", new DataTemplate(LoadDetailItemTemplate));
            resources.Add("notesTemplate", new DataTemplate(LoadNotesTemplate));
            resources.Add("actionTemplate", CreateDialogButtonsTemplate());
            resources.Add("fileTemplate", CreateAttachmentTemplate());
            // The same factory is called twice, so "completionTemplate" and "notifTemplate" are
            // separate template instances with identical layouts.
            resources.Add("completionTemplate", LoadDataTemplate());
            resources.Add("notifTemplate", LoadDataTemplate());
            resources.Add("costHeadTemplate", new DataTemplate(CreateCostHeadCell));
            resources.Add("costItemTemplate", new DataTemplate(CreateCostItemCell));
            // `NavigationCellTemplate` and `EditorCellTemplate` are expression-bodied properties,
            // so each read here creates a new `DataTemplate`.
            resources.Add("completionRecurring", NavigationCellTemplate);
            resources.Add("htmlNotes", EditorCellTemplate);

            // The selector can only be built after every key it reads has been added above, since
            // each entry is fetched by key and cast to `DataTemplate`. Which row goes to which
            // template is decided by `WODetailPageSelector` itself.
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
            // The selector is stored as a resource and read back below as the list's item
            // template. The cast to `DataTemplate` works because the selector is assigned where a
            // `DataTemplate` is expected.
            resources.Add("itemSelector", itemSelector);

            // The toolbar item's text and command are bound to `SaveButtonTitle` and `EditCommand`
            // on the page's binding context. Nothing is wired to it in code.
            var saveItem = new ToolbarItem();
            saveItem.SetBinding(MenuItem.TextProperty, "SaveButtonTitle");
            saveItem.SetBinding(MenuItem.CommandProperty, "EditCommand");
            ToolbarItems.Add(saveItem);

            // Grouping is on, so `DataItems` is expected to be a collection of groups. Each
            // group's `GroupTitle` feeds both the group display binding and the header template.
            var listView = new ListView
            {
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupDisplayBinding = new Binding("GroupTitle")
            };
            // Proportional bounds (0, 0, 1, 1) with all flags make the list fill the whole root
            // layout.
            AbsoluteLayout.SetLayoutBounds(listView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listView, AbsoluteLayoutFlags.All);
            listView.ItemSelected += ListItemSelected;
            listView.SetBinding(ListView.ItemsSourceProperty, "DataItems");
            listView.ItemTemplate = (DataTemplate)resources["itemSelector"];
            listView.GroupHeaderTemplate = new DataTemplate(LoadGroupHeaderTemplate);

            // Start of the notes popup: a title, a multi-line editor, a fixed "required" hint and
            // a Cancel/Save button row.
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
            // The binding is two-way, so text typed here flows back into `StatusNotes` on the view
            // model before Save or Cancel runs the command.
            notesEditor.SetBinding(Editor.TextProperty, "StatusNotes", BindingMode.TwoWay);

            // The hint has no visibility binding, so it shows whenever the popup is open.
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
            // Save stays disabled while `EnableSaveNotes` is false. Cancel has no such binding and
            // can always be pressed.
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
            // The panel is centred at 80% of the overlay's width, with its height sized to content
            // (the -1 means automatic size). On a 400-wide screen the panel is 320 wide, and its x
            // is (400 − 320) × 0.5 = 40.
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

            // A translucent black backdrop that dims the list and holds the centred panel. Its
            // visibility is bound to `ShowStatusNotes`.
            var notesOverlay = new ContentView
            {
                BackgroundColor = Color.FromHex("#88000000"),
                Content = notesLayout
            };
            notesOverlay.SetBinding(VisualElement.IsVisibleProperty, "ShowStatusNotes");
            AbsoluteLayout.SetLayoutBounds(notesOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(notesOverlay, AbsoluteLayoutFlags.All);

            // The loading view is a running spinner inside a 120×120 dark box. The box's corners
            // are rounded through `RoundCornersEffect`.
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
            // The overlay shows only while `ShowLoadingView` is true. Because it fills the whole
            // page, it also covers the list and the notes popup.
            loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, "ShowLoadingView");
            AbsoluteLayout.SetLayoutBounds(loadingOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loadingOverlay, AbsoluteLayoutFlags.All);

            // Later children of an `AbsoluteLayout` draw on top of earlier ones. This order puts
            // the loading overlay above the notes popup, and the popup above the list.
            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(listView);
            rootLayout.Children.Add(notesOverlay);
            rootLayout.Children.Add(loadingOverlay);

            Content = rootLayout;
        }

        #endregion

        /// <summary>
        /// Looks up a padding value in the page resources first, then in the application resources.
        /// The app indexer is used without a check and the result is cast to `Thickness`, so a
        /// missing key or a value of another type fails here.
        /// </summary>
        private Thickness GetThicknessResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Thickness)value;
            return (Thickness)Application.Current.Resources[key];
        }

        /// <summary>
        /// Fallback cell showing the fixed text "Empty" at 44 units high. Its background follows
        /// the row's `CellColor`.
        /// </summary>
        private object CreateEmptyCell()
        {
            var cell = new CustomTextCell
            {
                Text = "Empty",
                Height = 44d
            };
            cell.SetBinding(CustomTextCell.BackgroundColorProperty, "CellColor");
            return cell;
        }

        /// <summary>
        /// Builds a row with the title on the left, stretched to fill the row, and the bound `Text`
        /// in silver on the right.
        /// </summary>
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
            // The value is shown through the format string "ID#{0:N}", so the `ID#` prefix comes
            // from the template, not from the data.
            idLabel.SetBinding(Label.TextProperty, "Text", stringFormat: "ID#{0:N}");
            layout.Children.Add(idLabel);

            cell.View = layout;
            return cell;
        }

        /// <summary>
        /// Builds a two-column row inside an `AbsoluteLayout`: the title takes the left 30% and the
        /// value plus an arrow take the right 70%.
        /// </summary>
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
            // With x = 0 and width 0.3, the title sits at the left edge. The value layout below
            // uses x = 1 and width 0.7, so its left edge is (W − 0.7W) × 1 = 0.3W. For W = 300 the
            // title spans 0–90 and the value spans 90–300.
            AbsoluteLayout.SetLayoutBounds(titleLabel, new Rectangle(0d, 0.5, 0.3, -1d));
            AbsoluteLayout.SetLayoutFlags(titleLabel, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            layout.Children.Add(titleLabel);

            var valueLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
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
            nextIcon.SetValue(jalneRo.Controls.Icon.TintProperty, Color.Silver);
            // The arrow shows only when the row's `Allow` is true, which marks the row as one the
            // user can open.
            nextIcon.SetBinding(VisualElement.IsVisibleProperty, "Allow");
            valueLayout.Children.Add(nextIcon);

            layout.Children.Add(valueLayout);

            cell.View = layout;
            return cell;
        }

        public void PageCreated() { }

        public void OnSaveClicked()
        {
        }

        /// <summary>
        /// Each read builds a new `DataTemplate` around the factory method. In the code shown,
        /// `BuildPage` reads each property once.
        /// </summary>
        private DataTemplate EditorCellTemplate => new DataTemplate(LoadEditorCell);

        private DataTemplate NavigationCellTemplate => new DataTemplate(LoadNavigationCell);

        /// <summary>
        /// Builds a row with the title above a two-way bound editor. `IsEnabled` follows `Allow`,
        /// and the title is also used as the placeholder.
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

            // Both editors are always created, but only one is used. The cast to `View` uses
            // `OnPlatform`'s conversion, which picks the value registered for the running
            // platform, or the default value when neither name matches.
            var editor = new OnPlatform<View>();
            editor.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = iosEditor });
            editor.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = androidEditor });
            grid.Children.Add((View)editor);

            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Builds a row with the title and a word-wrapped value stacked on the left and a centred
        /// arrow on the right. Unlike the title/value cells, long values wrap instead of being cut
        /// off.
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
            nextIcon.SetValue(jalneRo.Controls.Icon.TintProperty, Color.Silver);
            nextIcon.SetBinding(VisualElement.IsVisibleProperty, "Allow");
            row.Children.Add(nextIcon);

            cell.View = row;
            return cell;
        }

        /// <summary>
        /// Builds a three-row grid: the title, an editable note field, and a `WorkOrderNotesHtml`
        /// view bound to the row's `Notes`. The editor row is star-sized, so it takes the space
        /// left after the two auto rows.
        /// </summary>
        DataTemplate CreateNoteTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new CustomViewCell();
                cell.SetBinding(CustomViewCell.BackgroundColorProperty, "CellColor");

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // This lookup does not fail when the key is missing. A miss in the page resources
                // tries the application resources, and if nothing usable is found the padding is
                // not set.
                object padding;
                if (!Resources.TryGetValue("th", out padding) && Application.Current != null)
                    Application.Current.Resources.TryGetValue("th", out padding);
                if (padding is Thickness thickness)
                    grid.Padding = thickness;
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var title = new Label();
                title.SetBinding(Label.TextProperty, "Title");
                Grid.SetColumn(title, 0);
                Grid.SetRow(title, 0);
                grid.Children.Add(title);

                // Only iOS and Android get an editor. On any other platform, row 1 stays empty and
                // only the title and notes show.
                View editor = null;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var iosEditor = new ExtEditor
                    {
                        HeightRequest = 60,
                        AutoSize = EditorAutoSizeOption.TextChanges,
                        IsTabStop = true,
                        TabIndex = 0,
                        PlaceholderColor = Color.Silver
                    };
                    Grid.SetColumn(iosEditor, 0);
                    Grid.SetRow(iosEditor, 1);
                    iosEditor.SetBinding(VisualElement.IsEnabledProperty, "Allow");
                    iosEditor.SetBinding(Editor.TextProperty, "Text", BindingMode.TwoWay);
                    iosEditor.SetBinding(Editor.PlaceholderProperty, "Title");
                    editor = iosEditor;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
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
                    editor = androidEditor;
                }
                if (editor != null)
                    grid.Children.Add(editor);

                // The notes view is bound to `Notes`. The separate "notesTemplate" cell binds the
                // same control type to `HtmlNotes`.
                var notes = new WorkOrderNotesHtml();
                notes.SetBinding(WorkOrderNotesHtml.SourcesProperty, "Notes");
                Grid.SetColumn(notes, 0);
                Grid.SetRow(notes, 2);
                grid.Children.Add(notes);

                cell.View = grid;
                return cell;
            });
        }

        /// <summary>
        /// Row with a negative and a positive button, separated by an optional spacer.
        /// </summary>
        private DataTemplate CreateDialogButtonsTemplate()
        {
            // The cell is transparent and cannot be selected. Each button's title and visibility
            // come from the row item, and taps go through the code-behind handlers.
            return new DataTemplate(() =>
            {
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
                negativeButton.SetBinding(FlatButton.TitleProperty, "NegativeTitle");
                negativeButton.SetBinding(VisualElement.IsVisibleProperty, "CanShowNegativeButton");
                // The buttons call handlers rather than binding `Command` directly. The handlers
                // look up `DetailPageItemButton` from the button's context and run its command.
                negativeButton.Clicked += NegativeTapped;
                layout.Children.Add(negativeButton);

                var separator = new ContentView
                {
                    WidthRequest = 10d,
                    BackgroundColor = Color.Transparent
                };
                // The 10-unit spacer shows only when `ShowSeparator` is true. When it is hidden,
                // the two buttons sit directly against each other.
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
            // Builds a row with the file title and a middle-truncated text on the left and
            // download/delete icons on the right. The cell background is fixed to white instead of
            // bound to `CellColor`.
            return new DataTemplate(() =>
            {
                var cell = new CustomViewCell();
                cell.SetValue(CustomViewCell.BackgroundColorProperty, Color.White);

                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Uses the same non-failing padding lookup as `CreateNoteTemplate`.
                object padding;
                if (!Resources.TryGetValue("th", out padding) && Application.Current != null)
                {
                    Application.Current.Resources.TryGetValue("th", out padding);
                }
                if (padding is Thickness thickness)
                {
                    layout.Padding = thickness;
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

                // A silver frame with 1-unit padding, holding buttons spaced 1 unit apart, leaves
                // thin silver lines around and between the white buttons, which reads as a border.
                var buttonsFrame = new ContentView
                {
                    BackgroundColor = Color.Silver,
                    Padding = new Thickness(1d)
                };
                // Bounds (0.5, 0.5, auto, auto) with proportional position centre the framed
                // buttons at their natural size within the host.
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
                // These icons bind `Command` straight to the row item's `DownloadCommand` and
                // `DeleteCommand`. The delete icon is hidden when `CanDeleteFile` is false.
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
                deleteButton.SetBinding(VisualElement.IsVisibleProperty, "CanDeleteFile");
                buttonsLayout.Children.Add(deleteButton);

                buttonsFrame.Content = buttonsLayout;
                buttonsHost.Children.Add(buttonsFrame);
                layout.Children.Add(buttonsHost);

                cell.View = layout;
                return cell;
            });
        }

        #region Template
        /// <summary>
        /// Detail row data template
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            // The arrow fills the row height in this variant. `LoadCenteredDataTemplate` differs
            // only by centring the arrow vertically.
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
        /// Builds the shared title/value/arrow row. It uses the same 30%/70% proportional split as
        /// `CreateTitleValueCell`, with the arrow's vertical placement passed in by the caller.
        /// </summary>
        private ViewCell CreateCell(LayoutOptions arrowOptions)
        {
            var cell = new jalneRo.Controls.CustomViewCell();

            cell.SetBinding(jalneRo.Controls.CustomViewCell.BackgroundColorProperty, "CellColor");

            var layout = new AbsoluteLayout
            {
                Padding = GetThicknessResource("th")
            };

            var title = new Label();

            title.SetBinding(Label.TextProperty, "Title");

            // `AutoSize` as the height lets the label take its natural height, while x = 0 and
            // width 0.3 keep it in the left 30% of the row.
            title.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, .5, .3, AbsoluteLayout.AutoSize));
            title.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            layout.Children.Add(title);

            var valueLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };

            var valueLabel = new Label
            {
                TextColor = Color.Silver,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            valueLabel.SetBinding(Label.TextProperty, "Text");

            var arrow = new jalneRo.Controls.Icon
            {
                Source = "next_32",
                WidthRequest = 15,
                Tint = Color.Silver,
                Aspect = Aspect.AspectFit,
                VerticalOptions = arrowOptions
            };

            // The unqualified `IsVisibleProperty` resolves to the inherited `VisualElement`
            // property, so this hides the arrow when `Allow` is false.
            arrow.SetBinding(IsVisibleProperty, "Allow");

            valueLayout.Children.Add(valueLabel);
            valueLayout.Children.Add(arrow);
            valueLayout.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(1, .5, .7, AbsoluteLayout.AutoSize));
            valueLayout.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            layout.Children.Add(valueLayout);
            cell.View = layout;
            return cell;
        }
        #endregion

        /// <summary>
        /// Builds a cost group header row: the title stretches, an amount label shows only when
        /// `ShowAmount` is true, and a red add icon runs the row action when tapped.
        /// </summary>
        private ViewCell CreateCostHeadCell()
        {
            var cell = new CustomViewCell();
            cell.SetBinding(CustomViewCell.BackgroundColorProperty, "CellColor");
            // The selection type is set to the zero value of the `ViewCellType` enum. Other
            // templates here name `ViewCellType.None` explicitly instead.
            cell.SetValue(CustomViewCell.SelectionTypeProperty, default(ViewCellType));

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Aqua
            };
            // A dynamic resource reference keeps the padding in step if the "th" resource is
            // replaced later. It also does not fail at build time when the key is missing.
            layout.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "th");

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            layout.Children.Add(titleLabel);

            var amountLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center
            };
            amountLabel.SetBinding(Label.TextProperty, "Text");
            amountLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowAmount");
            layout.Children.Add(amountLabel);

            var addIcon = new Icon();
            addIcon.SetValue(jalneRo.Controls.Icon.TintProperty, Color.Red);
            addIcon.Source = "add_32";
            addIcon.SetBinding(VisualElement.IsVisibleProperty, "Allow");
            addIcon.WidthRequest = 20;
            addIcon.VerticalOptions = LayoutOptions.FillAndExpand;
            addIcon.Aspect = Aspect.AspectFit;

            // The icon has no click event of its own, so a single-tap recognizer routes taps to
            // `CostHeadAddTapped`.
            var addTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            addTap.Tapped += CostHeadAddTapped;
            addIcon.GestureRecognizers.Add(addTap);
            layout.Children.Add(addIcon);

            cell.View = layout;
            return cell;
        }

        /// <summary>
        /// Builds a cost line row: tail-truncated text, and a small remove button that shows only
        /// when `ShowDelete` is true.
        /// </summary>
        private ViewCell CreateCostItemCell()
        {
            var cell = new CustomViewCell();
            cell.SetBinding(CustomViewCell.BackgroundColorProperty, "CellColor");

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White
            };
            layout.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "th");

            var textLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            textLabel.SetBinding(Label.TextProperty, "Text");
            layout.Children.Add(textLabel);

            var removeButton = new IconButton();
            removeButton.SetValue(Image.SourceProperty, ImageSource.FromFile("no"));
            removeButton.SetValue(Image.AspectProperty, Aspect.AspectFit);
            removeButton.SetBinding(VisualElement.IsVisibleProperty, "ShowDelete");
            removeButton.WidthRequest = 16;
            // Removal is resolved in `CostItemRemoveClicked` from the button's `BindingContext`,
            // because a row may hold a material entry or a deletable action.
            removeButton.Clicked += CostItemRemoveClicked;
            layout.Children.Add(removeButton);

            cell.View = layout;
            return cell;
        }
        
        /// <summary>
        /// Uses the same page-then-application lookup as `GetThicknessResource` but returns the raw
        /// object. A key missing from both dictionaries fails at the application indexer.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }
        
        /// <summary>
        /// Builds a row with the title above a read-only, auto-growing editor, plus a centred arrow
        /// shown when `Allow` is true. The editor is used only to show long multi-line text.
        /// </summary>
        private object LoadDetailItemTemplate() {
            global::jalneRo.Controls.CustomViewCell customViewCell = new global::jalneRo.Controls.CustomViewCell();
            customViewCell.SetBinding(global::jalneRo.Controls.CustomViewCell.BackgroundColorProperty, "CellColor");
            
            global::Xamarin.Forms.StackLayout rowLayout = new global::Xamarin.Forms.StackLayout();
            rowLayout.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
            rowLayout.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 0d);
            rowLayout.Padding = (global::Xamarin.Forms.Thickness)FindStaticResource("th");
            
            global::Xamarin.Forms.StackLayout textLayout = new global::Xamarin.Forms.StackLayout();
            textLayout.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 0d);
            textLayout.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            
            global::Xamarin.Forms.Label label = new global::Xamarin.Forms.Label();
            label.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Title");
            textLayout.Children.Add(label);
            
            global::Xamarin.Forms.Editor editor = new global::Xamarin.Forms.Editor();
            editor.SetBinding(global::Xamarin.Forms.Editor.TextProperty, "Text");
            // The editor is both disabled and read-only, so the bound text can be shown and
            // scrolled but not changed from this row.
            editor.SetValue(global::Xamarin.Forms.VisualElement.IsEnabledProperty, false);
            editor.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(16, 0, 0, 0));
            editor.SetValue(global::Xamarin.Forms.InputView.IsReadOnlyProperty, true);
            editor.SetValue(global::Xamarin.Forms.Editor.TextColorProperty, global::Xamarin.Forms.Color.Silver);
            editor.SetValue(global::Xamarin.Forms.Editor.AutoSizeProperty, global::Xamarin.Forms.EditorAutoSizeOption.TextChanges);
            textLayout.Children.Add(editor);
            rowLayout.Children.Add(textLayout);
            
            global::jalneRo.Controls.Icon icon = new global::jalneRo.Controls.Icon();
            icon.SetValue(global::Xamarin.Forms.Image.SourceProperty, ImageSource.FromFile("next_32"));
            icon.SetValue(global::jalneRo.Controls.Icon.TintProperty, global::Xamarin.Forms.Color.Silver);
            icon.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, "Allow");
            icon.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 15d);
            icon.SetValue(global::Xamarin.Forms.Image.AspectProperty, global::Xamarin.Forms.Aspect.AspectFit);
            icon.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            rowLayout.Children.Add(icon);
            
            customViewCell.View = rowLayout;
            return customViewCell;
        }
        
        /// <summary>
        /// The row holds only a `WorkOrderNotesHtml` view bound to `HtmlNotes`. Selection is turned
        /// off so taps do not highlight it.
        /// </summary>
        private object LoadNotesTemplate() {
            global::jalneRo.Controls.CustomViewCell customViewCell = new global::jalneRo.Controls.CustomViewCell();
            customViewCell.SetValue(global::jalneRo.Controls.CustomViewCell.SelectionTypeProperty, global::jalneRo.Controls.ViewCellType.None);
            
            global::WorkOrder.Components.WorkOrderNotesHtml workOrderNotesHtml = new global::WorkOrder.Components.WorkOrderNotesHtml();
            workOrderNotesHtml.SetBinding(global::WorkOrder.Components.WorkOrderNotesHtml.SourcesProperty, "HtmlNotes");
            
            customViewCell.View = workOrderNotesHtml;
            return customViewCell;
        }
        
        /// <summary>
        /// Builds a group header: a 35-unit, non-selectable cell whose label shows the group's
        /// `GroupTitle`. Both colours come from the "legacyBackgroundColor" resource.
        /// </summary>
        private object LoadGroupHeaderTemplate() {
            global::jalneRo.Controls.CustomViewCell customViewCell = new global::jalneRo.Controls.CustomViewCell();
            // The cell is disabled as well as set to no selection, so a group header cannot be
            // picked as a list item.
            customViewCell.SetValue(global::Xamarin.Forms.Cell.IsEnabledProperty, false);
            customViewCell.SetValue(global::jalneRo.Controls.CustomViewCell.SelectionTypeProperty, global::jalneRo.Controls.ViewCellType.None);
            customViewCell.Height = 35;
            customViewCell.BackgroundColor = (global::Xamarin.Forms.Color)FindStaticResource("legacyBackgroundColor");
            
            global::Xamarin.Forms.Label label = new global::Xamarin.Forms.Label();
            label.SetBinding(global::Xamarin.Forms.Label.TextProperty, "GroupTitle");
            label.TextColor = (global::Xamarin.Forms.Color)FindStaticResource("legacyBackgroundColor");
            
            customViewCell.View = label;
            return customViewCell;
        }
    }
}
