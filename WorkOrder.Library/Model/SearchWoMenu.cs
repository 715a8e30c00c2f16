/*
 * Bindable search menu row. Its kind number, title and selectability are fixed by the constructor.
 * Detail text, command, parameters and the current-filter flag can change later and raise
 * notifications through OnPropertyChanged when they do. Values that are unchanged, by ordinal
 * string compare or by Equals, raise nothing.
 */
using System;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
namespace WorkOrder.Model
{
    public class SearchWoMenu : BaseModel
    {
        public int Type { get; }


        string? rowDetail = default;
        [Reactive]
        public string? RowDetail
        {
            get => rowDetail;
            set
            {
                if (string.Equals(rowDetail, value, StringComparison.Ordinal))
                    return;

                rowDetail = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Has no setter, so changing the title means creating a new row.
        /// </summary>
        public string RowTitle { get; }

        ICommand itemCommand;
        public ICommand ItemCommand
        {
            get => itemCommand;
            set
            {
                if (Equals(this.itemCommand, value))
                    return;

                this.itemCommand = value;
                OnPropertyChanged();
            }
        }

        bool useCurrentFilters = default;
        public bool UseCurrentFilters
        {
            get => useCurrentFilters;
            set
            {
                if (useCurrentFilters == value)
                    return;

                useCurrentFilters = value;
                OnPropertyChanged();
            }
        }
        public bool CanSelectItem { get; }


        public SearchWoMenu? Parent { get; }


        string? param = default;
        public string? Param
        {
            get => param;
            set
            {
                if (string.Equals(param, value, StringComparison.Ordinal))
                    return;

                param = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Compared with object.Equals, so a different instance that reports itself equal raises no
        /// notification.
        /// </summary>
        object? objectParam = default;
        public object? ObjectParam
        {
            get => objectParam;
            set
            {
                if (Equals(objectParam, value))
                    return;

                objectParam = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// canSelectItem defaults to true, so rows are selectable unless a caller passes false.
        /// </summary>
        public SearchWoMenu(int type,
            string title,
            bool canSelectItem = true)
        {
            Type = type;
            RowTitle = title;
            CanSelectItem = canSelectItem;
        }
    }
}
