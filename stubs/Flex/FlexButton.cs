// Stand-in for Flex's FlexButton (not served): a Xamarin.Forms Button showing the text, icon and colours;
// a click raises Clicked and runs ClickedCommand. The highlight colours belong to a pressed look that
// has no effect here.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Flex.Controls
{
    public class FlexButton : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FlexButton));
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(FlexButton));
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(FlexButton), Color.Default);
        /// <summary>
        /// Both highlight colours are stored here but nothing reads them, so pressing the button
        /// never changes its look in this stub, unlike Flex, which shows them while the button is
        /// pressed.
        /// </summary>
        public static readonly BindableProperty HighlightForegroundColorProperty = BindableProperty.Create(nameof(HighlightForegroundColor), typeof(Color), typeof(FlexButton), Color.Default);
        public static readonly BindableProperty HighlightBackgroundColorProperty = BindableProperty.Create(nameof(HighlightBackgroundColor), typeof(Color), typeof(FlexButton), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(FlexButton), -1);
        public static readonly BindableProperty ClickedCommandProperty = BindableProperty.Create(nameof(ClickedCommand), typeof(ICommand), typeof(FlexButton));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ImageSource Icon { get => (ImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public Color ForegroundColor { get => (Color)GetValue(ForegroundColorProperty); set => SetValue(ForegroundColorProperty, value); }
        public Color HighlightForegroundColor { get => (Color)GetValue(HighlightForegroundColorProperty); set => SetValue(HighlightForegroundColorProperty, value); }
        public Color HighlightBackgroundColor { get => (Color)GetValue(HighlightBackgroundColorProperty); set => SetValue(HighlightBackgroundColorProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public ICommand ClickedCommand { get => (ICommand)GetValue(ClickedCommandProperty); set => SetValue(ClickedCommandProperty, value); }

        public event EventHandler Clicked;

        public FlexButton()
        {
            var button = new Button { BackgroundColor = Color.Transparent };
            button.SetBinding(Button.TextProperty, new Binding(nameof(Text), source: this));
            button.SetBinding(Button.ImageSourceProperty, new Binding(nameof(Icon), source: this));
            button.SetBinding(Button.TextColorProperty, new Binding(nameof(ForegroundColor), source: this));
            button.SetBinding(Button.CornerRadiusProperty, new Binding(nameof(CornerRadius), source: this));
            button.Clicked += (s, e) =>
            {
                Clicked?.Invoke(this, e);
                if (ClickedCommand?.CanExecute(null) == true)
                    ClickedCommand.Execute(null);
            };
            Content = button;
        }
    }
}

namespace Flex.Controls.Input
{
    /// <summary>Holds the namespace that some files import without using anything from it.</summary>
    static class NamespaceHolder { }
}
