/*
 * Bindable row for a work-order edit screen: a title, optional text and amount, visibility flags,
 * a colour, a row command and commands for positive and negative buttons. Hand-written setters
 * skip equal values and otherwise raise notifications through OnPropertyChanged from BaseModel.
 * The [Reactive] auto-properties leave notification to ReactiveUI.Fody. Which buttons show depends
 * on which commands are set, so the command setters also announce the computed properties that
 * read them.
 */
using System;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
namespace WorkOrder.Model
{
    public class EditWoItem : BaseModel
    {
        EditWoItemType itemType;
        public EditWoItemType ItemType
        {
            get => itemType;
            set
            {
                if (this.itemType == value)
                    return;

                this.itemType = value;
                OnPropertyChanged();
            }
        }
        [Reactive]
        public string Title { get; set; } = default;
        [Reactive]
        public bool Allow { get; set; } = default;
        [Reactive]
        public bool ShowAmount { get; set; } = default;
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
        [Reactive]
        public double Amount { get; set; } = default;
        /// <summary>
        /// Backs CellColor and starts as the string #ffffff. CellColor compares ordinally, so a
        /// change of letter case alone counts as a new value.
        /// </summary>
        string cellColor = "#ffffff";

        [Reactive]
        public string? Text { get; set; } = default;

        /// <summary>
        /// Passes the current Text to the TextChanged callback and does nothing when no callback is
        /// assigned. Because it is private, only code inside this class can trigger it.
        /// </summary>
        private void OnTextChanged()
        {
            TextChanged?.Invoke(this.Text);
        }


        [Reactive]
        public bool ShowDelete { get; set; } = default;

        Action<string> textChanged = default;
        /// <summary>
        /// Callers can assign a callback but cannot read it back, since the getter is private.
        /// Assigning the same delegate again raises no notification.
        /// </summary>
        public Action<string> TextChanged
        {
            private get => textChanged;
            set
            {
                if (Equals(this.TextChanged, value))
                    return;

                this.textChanged = value;
                OnPropertyChanged();
            }
        }


        public bool CanShowPositiveButton => PositiveCommand != null;


        string? positiveTitle = default;
        public string? PositiveTitle
        {
            get => positiveTitle;
            set
            {
                if (string.Equals(positiveTitle, value, StringComparison.Ordinal))
                    return;

                positiveTitle = value;
                OnPropertyChanged();
            }
        }

        ICommand positiveCommand;
        public ICommand PositiveCommand
        {
            get => positiveCommand;
            set
            {
                if (Equals(this.positiveCommand, value))
                    return;

                this.positiveCommand = value;
                // CanShowPositiveButton and ShowSeparator have no setters and are computed from
                // this command. They must be announced here, or bound views would keep stale
                // button visibility.
                OnPropertyChanged(nameof(CanShowPositiveButton));
                OnPropertyChanged(nameof(ShowSeparator));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when both commands are set. With a negative command and no positive one it is
        /// false, so a single button shows no separator.
        /// </summary>
        public bool ShowSeparator => CanShowNegativeButton && CanShowPositiveButton;

        public bool CanShowNegativeButton => NegativeCommand != null;

        string? negativeTitle = default;
        public string? NegativeTitle
        {
            get => negativeTitle;
            set
            {
                if (string.Equals(negativeTitle, value, StringComparison.Ordinal))
                    return;

                negativeTitle = value;
                OnPropertyChanged();
            }
        }

        ICommand negativeCommand;
        public ICommand NegativeCommand
        {
            get => negativeCommand;
            set
            {
                if (Equals(this.negativeCommand, value))
                    return;

                this.negativeCommand = value;
                // Mirrors the positive setter, because both computed flags also read this command.
                OnPropertyChanged(nameof(CanShowNegativeButton));
                OnPropertyChanged(nameof(ShowSeparator));
                OnPropertyChanged();
            }
        }

        object? parms = default;
        public object? Params
        {
            get => parms;
            set
            {
                if (Equals(parms, value))
                    return;

                parms = value;
                OnPropertyChanged();
            }
        }

        public string CellColor
        {
            get => cellColor;
            set
            {
                if (string.Equals(cellColor, value, StringComparison.Ordinal))
                    return;

                cellColor = value;
                OnPropertyChanged();
            }
        }


    }
}
