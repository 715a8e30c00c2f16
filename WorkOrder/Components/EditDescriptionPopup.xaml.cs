/*
 * Shows an animated popup whose XAML binds to its own properties. The button label starts as
 * "Dismiss" and becomes "Save" once the text is edited. The IsInit flag makes the first
 * OnTextChanged call after construction be ignored, so only later calls mark the text as changed.
 * DismissClicked closes the topmost popup.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Components
{
    using jalneRo;

    using Rg.Plugins.Popup.Animations;
    using Rg.Plugins.Popup.Enums;
    using Rg.Plugins.Popup.Extensions;

    using ReactiveUI.Fody.Helpers;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDescriptionPopup
    {
        bool isInit;

        public EditDescriptionPopup()
        {
            this.InitializeComponent();

            this.Animation = new ScaleAnimation()
            {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8,
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true
            };

            this.SaveButton = "Dismiss";

            // Binding to itself lets the XAML read Text, SaveButton and IsTextChanged directly
            // from this object.
            this.BindingContext = this;

            // With this set, the next OnTextChanged call is treated as setup rather than an edit.
            this.IsInit = true;
        }

        private bool IsInit
        {
            get
            {
                return isInit;
            }
            set
            {
                if (isInit == value)
                    return;

                isInit = value;

                this.OnPropertyChanged();
            }
        }

        bool isTxtChanged;

        public bool IsTextChanged
        {
            get
            {
                return isTxtChanged;
            }
            private set
            {
                if (isTxtChanged == value)
                    return;

                isTxtChanged = value;
                this.OnPropertyChanged();
            }
        }

        [Reactive]
        public string Text { get; set; }

        [Reactive]
        public string SaveButton { get; set; }

        void OnTextChanged()
        {
            // The first call only clears the flag, and every later call counts as an edit. If Text
            // is set once at setup and then typed into, the second call switches the label to
            // "Save".
            if (IsInit == true)
            {
                this.IsInit = false;
                return;
            }

            this.SaveButton = "Save";
            this.Text.DebugPrint("Popup");
            // Once true, only this class can set it back, because the setter is private.
            this.IsTextChanged = true;
        }

        async void DismissClicked(object sender, EventArgs e)
        {
            // Pops the topmost popup from the shared PopupNavigation stack.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }
    }
}
