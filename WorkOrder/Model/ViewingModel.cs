using System;
using jalneRo;

namespace WorkOrder.Model
{
    /// <summary>
    /// One row of the search filter page: a picker row (IsData), a text row (IsInput) or, with
    /// neither, a switch row. Edits of Value and IsSelected are passed to ValueChanged and
    /// SelectedChanged.
    /// </summary>
    public class ViewingModel : BaseModel
    {
        private string _value;
        private bool _isSelected;

        public ViewingModel(bool isData = false, bool isInput = false)
        {
            IsData = isData;
            IsInput = isInput;
        }

        public int ID { get; set; }
        public string Title { get; set; }
        public bool IsData { get; }
        public bool IsInput { get; }
        public bool IsSwitch => !IsData && !IsInput;
        public bool ByRange { get; set; }
        public bool ShowValue => !Value.IsEmpty();
        public Action<string> ValueChanged { get; set; }
        public Action<bool> SelectedChanged { get; set; }

        public string Value
        {
            get => _value;
            set => SetValue(ref _value, value, nameof(Value), () => ValueChanged?.Invoke(_value));
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetValue(ref _isSelected, value, nameof(IsSelected), () => SelectedChanged?.Invoke(_isSelected));
        }
    }
}
