using System;
using System.Linq;
using jalneRo.Views;
using WorkOrder.Components;
using WorkOrder.ViewModel;
using WorkOrder.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamForms.Controls;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WORecurringPage : BasePage<WORecurringPageVM>
    {
        /// <summary>
        /// Builds the page in code; the item-template resources must be registered before the
        /// WORecurringTemplate that reads them.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            resources.Add("repeatTemplate", new DataTemplate(CreateRepeatTemplate));
            resources.Add("dateOnTemplate", new DataTemplate(CreateDateOnTemplate));
            resources.Add("endType", new DataTemplate(CreateEndTypeTemplate));
            resources.Add("repeatEvery", new DataTemplate(CreateRepeatEveryTemplate));
            resources.Add("repeatEveryQuarterly", new DataTemplate(CreateRepeatEveryQuarterlyTemplate));
            resources.Add("repeatEverySemiAnnually", new DataTemplate(CreateRepeatEverySemiAnnuallyTemplate));
            resources.Add("repeatOnLabel", new DataTemplate(CreateRepeatOnLabelTemplate));
            resources.Add("dayOfMonth", new DataTemplate(CreateDayOfMonthTemplate));
            resources.Add("repeatOn", new DataTemplate(CreateRepeatOnTemplate));
            resources.Add("endAfterTemplate", new DataTemplate(CreateEndAfterTemplate));

            var itemTemplate = new WORecurringTemplate
            {
                RepeatTemplate = (DataTemplate)resources["repeatTemplate"],
                DateTemplate = (DataTemplate)resources["dateOnTemplate"],
                EveryTemplate = (DataTemplate)resources["repeatEvery"],
                DayOfTemplate = (DataTemplate)resources["dayOfMonth"],
                RepeatOnTemplate = (DataTemplate)resources["repeatOn"],
                EndAfterTemplate = (DataTemplate)resources["endAfterTemplate"],
                SegmentedTemplate = (DataTemplate)resources["endType"],
                RepeatOnLabelTemplate = (DataTemplate)resources["repeatOnLabel"],
                RepeatEveryQuarterlyTemplate = (DataTemplate)resources["repeatEveryQuarterly"],
                RepeatEverySemiAnnuallyTemplate = (DataTemplate)resources["repeatEverySemiAnnually"]
            };
            resources.Add("itemTemplate", itemTemplate);
            Resources = resources;

            var saveItem = new ToolbarItem { Text = "Save" };
            saveItem.SetBinding(MenuItem.CommandProperty, new Binding("SaveCommand"));
            ToolbarItems.Add(saveItem);

            var root = new StackLayout
            {
                Spacing = 5d,
                BackgroundColor = (Color)Application.Current.Resources["legacyBackgroundColor"]
            };

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15d,
                BackgroundColor = Color.White,
                Padding = new Thickness(16d, 5d, 12d, 5d)
            };
            header.Children.Add(new Label
            {
                Text = "Recurring Type",
                VerticalTextAlignment = TextAlignment.Center
            });

            OccurrenceType = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            OccurrenceType.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedRecurringTypeIndex", BindingMode.TwoWay));
            header.Children.Add(OccurrenceType);
            root.Children.Add(header);

            var body = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            CalendarDates = new CustomCalendar
            {
                Margin = new Thickness(0d),
                BackgroundColor = Color.White,
                MultiSelectDates = false,
                SelectedBorderWidth = 4,
                DisabledBorderColor = Color.Silver,
                ShowNumberOfWeek = false,
                StartDay = DayOfWeek.Monday,
                WeekdaysShow = true,
                WeekdaysFormat = "ddd",
                SelectedBorderColor = Color.Transparent,
                EnableTitleMonthYearView = true
            };
            CalendarDates.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowIregular"));
            CalendarDates.SetBinding(Calendar.LeftArrowCommandProperty, new Binding("LeftCommand"));
            CalendarDates.SetBinding(Calendar.RightArrowCommandProperty, new Binding("RightCommand"));
            CalendarDates.DateClicked += Calendar_DateClicked;
            CalendarDates.SetBinding(Calendar.SpecialDatesProperty, new Binding("SpecialDates"));
            AbsoluteLayout.SetLayoutBounds(CalendarDates, new Rectangle(0d, 0d, 1d, -1d));
            AbsoluteLayout.SetLayoutFlags(CalendarDates, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            body.Children.Add(CalendarDates);

            var listViewBackground = (Color)Application.Current.Resources["listViewBG"];
            var recurringList = new ListView
            {
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                ItemTemplate = itemTemplate,
                BackgroundColor = listViewBackground,
                GroupHeaderTemplate = new DataTemplate(CreateGroupHeaderTemplate),
                Footer = new ContentView { BackgroundColor = listViewBackground }
            };
            recurringList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("Recurrings"));
            recurringList.ItemSelected += RecurringSelected;
            recurringList.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowRegular"));
            AbsoluteLayout.SetLayoutBounds(recurringList, new Rectangle(0d, 0d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(recurringList, AbsoluteLayoutFlags.All);
            body.Children.Add(recurringList);

            root.Children.Add(body);
            Content = root;
        }
    }
}
