/*
 * Shows a WONotesModel through its binding context and exposes the index passed in at construction
 * as the read-only ItemIndex.
 */
using Plugin.Media.Abstractions;
using jalneRo;
using System;
using WorkOrder.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkOrderNotes : ContentView
    {
        private int _index;

        /// <summary>
        /// The setter raises notifications for both ItemIndex and Index, but only when the value
        /// actually changes.
        /// </summary>
        private int Index
        {
            get => _index;
            set
            {
                if (_index == value) return;
                _index = value;
                OnPropertyChanged(nameof(ItemIndex));
                OnPropertyChanged(nameof(Index));
            }
        }
        public int ItemIndex => Index;

        public WorkOrderNotes(WONotesModel notes, int itemIndex)
        {
            // Because _index starts at 0, passing 0 raises no notification.
            Index = itemIndex;
            InitializeComponent();
            // A null notes argument throws only after InitializeComponent has already run.
            BindingContext = notes ?? throw new ArgumentNullException(nameof(notes));

        }
    }
}
