/*
 * Bindable selector drawn as a grid of buttons. Any change to ItemSource or SelectedIndex rebuilds
 * the whole grid. A tap writes SelectedIndex, which binds two-way, so the redraw and any bound
 * source follow. Column is a plain property, so changing it alone does not redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace WorkOrder.Components
{
    public class SegmentOption
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// One button per option, Column of them to a row; tapping one makes it the selected one.
    /// </summary>
    public class SegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemSourceProperty = BindableProperty.Create(nameof(ItemSource), typeof(IEnumerable<SegmentOption>), typeof(SegmentedControl),
            propertyChanged: (bindable, oldValue, newValue) => ((SegmentedControl)bindable).Draw());

        /// <summary>
        /// Defaults to -1, which matches no index, so no button is highlighted until one is chosen.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SegmentedControl), -1, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SegmentedControl)bindable).Draw());

        public IEnumerable<SegmentOption> ItemSource
        {
            get => (IEnumerable<SegmentOption>)GetValue(ItemSourceProperty);
            set => SetValue(ItemSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public int Column { get; set; } = 1;

        void Draw()
        {
            var grid = new Grid { ColumnSpacing = 1, RowSpacing = 1 };
            // A Column of 0 or less is treated as 1, so the modulo and division below never divide
            // by zero.
            var columns = Math.Max(Column, 1);
            // A null ItemSource draws an empty grid.
            foreach (var (option, index) in (ItemSource ?? Enumerable.Empty<SegmentOption>()).Select((option, index) => (option, index)))
            {
                var selected = index == SelectedIndex;
                var button = new Button
                {
                    Text = option.Text,
                    BackgroundColor = selected ? Color.FromHex("#037aff") : Color.White,
                    TextColor = selected ? Color.White : Color.FromHex("#037aff")
                };
                // Each loop pass has its own index, so every button selects its own position.
                button.Clicked += (sender, e) => SelectedIndex = index;
                // Option i goes to column i % columns and row i / columns; with 3 columns, index 4
                // lands in column 1 of row 1.
                grid.Children.Add(button, index % columns, index / columns);
            }
            Content = grid;
        }
    }
}
