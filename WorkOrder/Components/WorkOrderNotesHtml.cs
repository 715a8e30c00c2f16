/*
 * Shows a bound list of WONotesModel items as a single-column grid, with one WorkOrderNotes view
 * per item stacked in auto-sized rows. Assigning Sources runs ItemSourceChanged. That detaches the
 * collection listener from the previous list, clears the grid, draws the new list and attaches the
 * listener to it. After that, any CollectionChanged on the current list rebuilds the whole grid
 * through DrawItem instead of updating individual rows.
 */
using System;
using Xamarin.Forms;
using jalneRo;
using WorkOrder.Model;
using System.Collections.Specialized;
namespace WorkOrder.Components
{
    public class WorkOrderNotesHtml: ContentView
    {
        Grid DataGrid
        {
            get;
        }
        public WorkOrderNotesHtml()
        {
            DataGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // A single star-width column, so every note spans the full width of the control.
            DataGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star,
            });
            VerticalOptions= LayoutOptions.FillAndExpand;
            Content = DataGrid;
        }
        public static readonly BindableProperty SourcesProperty
            = BindableProperty.Create(nameof(Sources),
                typeof(BindList<WONotesModel>),
                typeof(WorkOrderNotesHtml), default(BindList<WONotesModel>), BindingMode.OneWay, null, ItemSourceChanged);
        public BindList<WONotesModel> Sources
        {
            get => GetValue(SourcesProperty) as BindList<WONotesModel>;
            set
            {
                // Assigning the list already held does nothing, so no redraw or listener change
                // follows.
                if (Object.Equals(Sources, value))
                    return;
                SetValue(SourcesProperty, value);
                OnPropertyChanged(nameof(Sources));
            }
        }
        /// <summary>
        /// Records whether SourcesChanged is hooked to the current list, so the handler is not
        /// added to it twice and is removed from the old list only when it was attached.
        /// </summary>
        bool isListenerAdded = false;
        bool IsListenerAdded
        {
            get => isListenerAdded;
            set
            {
                if (isListenerAdded == value)
                    return;
                isListenerAdded = value;
                OnPropertyChanged(nameof(IsListenerAdded));
            }
        }
        static void ItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as WorkOrderNotesHtml;
            if (control == null)
                return;
            // The collection listener follows the bound list: it leaves the old list, so only the
            // list in view redraws the grid.
            if (oldValue is BindList<WONotesModel> oldList && control.IsListenerAdded)
            {
                oldList.CollectionChanged -= control.SourcesChanged;
                control.IsListenerAdded = false;
            }
            // When the new list is null, the grid is left without children and no listener is
            // attached.
            control.DataGrid.Children.Clear();
            if (control.Sources == null)
                return;

            DrawItem(control);
            // The collection listener is attached once per list, tracked by IsListenerAdded.
            if (!control.IsListenerAdded)
            {
                control.Sources.CollectionChanged += control.SourcesChanged;
                control.IsListenerAdded = true;
            }
        }

        /// <summary>
        /// Every kind of change, whether add, remove, replace or reset, leads to the same full
        /// rebuild.
        /// </summary>
        void SourcesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DrawItem(this);
        }

        static void DrawItem(WorkOrderNotesHtml obj)
        {
            var rowIndex = 0;
            // Children and row definitions are both cleared first, so a redraw replaces the
            // previous rows instead of adding to them.
            obj.DataGrid.Children.Clear();
            obj.DataGrid.RowDefinitions.Clear();

            foreach (var item in obj.Sources)
            {
                // One auto-height row per note; each view goes in column 0 at row rowIndex, so three
                // notes use rows 0, 1 and 2.
                obj.DataGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, });

                var view = new WorkOrderNotes(item, rowIndex);
                
                obj.DataGrid.Children.Add(view, 0, rowIndex);
                rowIndex += 1;
            }
        }
    }
}
