using jalneRo.Controls;
using WorkOrder.Models;
using WorkOrder.ViewModel;
using WorkOrder.Views.Common;
using WorkOrder.Views.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile), FileLocation(RelativeLocationPath = "Views/EditWorkOrder")]
    public partial class WORecurringPage : BasePage<WORecurringPageVM>
    {
        /// <summary>
        /// The four values are copied onto the view model only after InitializeComponent, so
        /// anything the XAML binds to them sees the values only once the view model raises change
        /// notification for them.
        /// </summary>
        public WORecurringPage(string workOrderNumber, string storeNumber, int scheduleId, int selectedIndex) : base()
        {
            InitializeComponent();

            // The order of these assignments matters only if the view model's setters depend on
            // each other, such as a setter that loads data using ScheduleId or SelectedIndex; keep
            // ScheduleId and SelectedIndex last in that case.
            this.ViewModel.WorkOrderNumber = workOrderNumber;
            this.ViewModel.StoreNumber = storeNumber;
            this.ViewModel.ScheduleId = scheduleId;
            this.ViewModel.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Builds the cell used for each schedule entry. Bindings carry no explicit Source, so each
        /// switch follows whatever BindingContext the cell is given; if the cell's context is not a
        /// WORecurringPageVM the switches simply stay off and nothing is written back.
        /// </summary>
        protected override object LoadDataTemplate()
            => new CustomViewCell
            {
                View = new StackLayout
                {
                    Padding = new Thickness(20, 5),
                    Spacing = 10,
                    Children =
                            {
                                new Label { Text = "Repeat On", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, },
                                new Grid {
                                    ColumnSpacing = 0,
                                    RowSpacing = 5,
                                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } },
                                    RowDefinitions =
                                    {
                                        new RowDefinition { Height = GridLength.Auto },
                                        new RowDefinition { Height = GridLength.Auto },
                                        new RowDefinition { Height = GridLength.Auto },
                                        new RowDefinition { Height = GridLength.Auto }
                                    },
                                    Children =
                                    {
                                        new StackLayout
                                        {
                                            // Days fill the grid column by column: Monday to
                                            // Thursday run down column 0 (rows 0 to 3) and Friday
                                            // to Sunday down column 1 (rows 0 to 2). Seven days in
                                            // a 2 by 4 grid leave row 3, column 1 empty, which the
                                            // transparent ContentView fills. Adding or moving a
                                            // day means changing both the Column and Row calls so
                                            // no two cells share a slot.
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(WORecurringPageVM.Monday), BindingMode.TwoWay),
                                                new Label { Text = "Monday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(0).Row(0),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(WORecurringPageVM.Friday), BindingMode.TwoWay),
                                                new Label { Text = "Friday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(1).Row(0),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(WORecurringPageVM.Tuesday), BindingMode.TwoWay),
                                                new Label { Text = "Tuesday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(0).Row(1),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(WORecurringPageVM.Saturday), BindingMode.TwoWay),
                                                new Label { Text = "Saturday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(1).Row(1),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(WORecurringPageVM.Wednesday), BindingMode.TwoWay),
                                                new Label { Text = "Wednesday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(0).Row(2),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(WORecurringPageVM.Sunday), BindingMode.TwoWay),
                                                new Label { Text = "Sunday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(1).Row(2),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(WORecurringPageVM.Thursday), BindingMode.TwoWay),
                                                new Label { Text = "Thursday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(0).Row(3),
                                        new ContentView
                                        {
                                            BackgroundColor = Color.Transparent
                                        }.Column(1).Row(3),
                                    } 
                                }
                            }
                }
            };
    }
}
