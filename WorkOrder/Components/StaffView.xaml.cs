/*
 * Shows a bound BindList of WorkDateModel items as a vertical stack of StaffItemView rows inside a
 * scrollable grid. Assigning ItemSources draws the grid and subscribes to the list's
 * CollectionChanged, so any later change to the list redraws every row from scratch. Each redraw
 * ends by scrolling to the last row. Each row gets the view's HoursChanged, MinutesChanged and
 * DeleteEvent handlers when it is built, and tapping a row raises DateSelected with that row's
 * item. Setting ScrollToLast to true scrolls once and then resets the property to false, so it
 * acts as a one-shot trigger.
 */
using jalneRo;
using System;
using System.Collections.Specialized;
using System.Linq;
using WorkOrder.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaffView : ScrollView
    {
        /// <summary>
        /// True while ItemsChanged is attached to the current ItemSources, so the handler is never
        /// attached twice and is only detached when it was attached.
        /// </summary>
        private bool _addedListener = false;
        public static readonly BindableProperty ItemSourcesProperty = BindableProperty.Create(
            propertyName: "ItemSources",
            returnType: typeof(BindList<WorkDateModel>),
            declaringType: typeof(StaffView),
            propertyChanged: ItemSourceChanged,
            defaultBindingMode: BindingMode.OneWay
        );
        
        public BindList<WorkDateModel> ItemSources
        {
            get { return GetValue(ItemSourcesProperty) as BindList<WorkDateModel>; }
            set
            {
                // An equal value returns early, so reassigning the same list does not redraw the
                // grid.
                if (Equals(ItemSources, value))
                    return;
                SetValue(ItemSourcesProperty, value);
                OnPropertyChanged(nameof(ItemSources));
            }
        }

        public StaffView()
        {
            InitializeComponent();
        }
        public event Action<WorkDateModel> DateSelected;
        public event EventHandler<TextChangedEventArgs> HoursChanged;
        public event EventHandler<TextChangedEventArgs> MinutesChanged;
        public event EventHandler DeleteEvent;
        /// <summary>
        /// event occurs when ItemSources updated/changes
        /// [should only occur when first initializing the listObserver object]
        /// </summary>
        private static void ItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The CollectionChanged handler follows the assigned collection: it leaves the old one,
            // so only the collection in view redraws the grid.
            if (bindable is StaffView staff)
            {
                if (oldValue is BindList<WorkDateModel> oldList && staff._addedListener)
                {
                    oldList.CollectionChanged -= staff.ItemsChanged;
                    staff._addedListener = false;
                }
                if (staff.ItemSources == null)
                {
                    staff.gridData.Children.Clear();
                    return;
                }
                // The grid is drawn before subscribing, so the current contents show even if the
                // list never changes.
                DrawItem(staff);
                if (!staff._addedListener)
                {
                    staff.ItemSources.CollectionChanged += staff.ItemsChanged;
                    staff._addedListener = true;
                }
            }

        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DrawItem(this);
        }

        public static readonly BindableProperty ScrollToLastProperty = BindableProperty.Create(
            propertyName: nameof(ScrollToLast),
            returnType: typeof(bool),
            declaringType: typeof(StaffView),
            defaultValue:false,
            propertyChanged: ScrollToLastChanged,
            defaultBindingMode: BindingMode.OneWay
        );

        public bool ScrollToLast
        {
            get { return (bool)GetValue(ScrollToLastProperty); }
            set
            {
                if (ScrollToLast == value)
                    return;
                SetValue(ScrollToLastProperty, value);
                OnPropertyChanged(nameof(ScrollToLast));
            }
        }
        private static void ScrollToLastChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Only a true value acts, and the reset to false re-enters this method with false,
            // which does nothing; a binding can then set true again later.
            if (bindable is StaffView staff && (bool)newValue)
            {
                ScrollToLastItem(staff, true);
                staff.ScrollToLast = false;
            }
        }
        private static void ScrollToLastItem(StaffView staff, bool reRun = false)
        {
            // With no rows drawn, nothing is scrolled.
            var scrollTo = staff.gridData.Children.LastOrDefault();
            if (scrollTo == null)
                return;

            // iOS scrolls with animation. Other platforms jump to the row: to End after a redraw,
            // or to MakeVisible when called through ScrollToLast with reRun set.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // The scroll is posted to the main thread rather than awaited, so callers return
                // before it runs.
                Device.BeginInvokeOnMainThread(async() =>
                {
                    await staff.ScrollToAsync(scrollTo, ScrollToPosition.MakeVisible, true);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await staff.ScrollToAsync(scrollTo, reRun ? ScrollToPosition.MakeVisible : ScrollToPosition.End, false);
                });
            }
        }
        private static void DrawItem(StaffView obj)
        {
            var rowIndex = 0;
            obj.gridData.Children.Clear();
            obj.gridData.RowDefinitions.Clear();
            foreach (var item in obj.ItemSources)
            {
                // Each item gets an auto-height row, and rowIndex places it in column 0 of that
                // row. For example, three items fill rows 0, 1 and 2, and row 2 is then scrolled
                // to.
                obj.gridData.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                // The events are passed as their delegate values at draw time, so a handler added
                // afterward reaches existing rows only on the next redraw.
                var itemView = new StaffItemView(item, obj.HoursChanged, obj.MinutesChanged, obj.DeleteEvent);
                itemView.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1,
                    Command = new Command(() => {
                        // DateSelected is read when the tap happens, and each closure holds its
                        // own item, so a tap reports that row's item.
                        obj.DateSelected?.Invoke(item);
                    })
                });
                obj.gridData.Children.Add(itemView, 0, rowIndex);
                rowIndex++;
            }
            ScrollToLastItem(obj);
        }
    }
}
