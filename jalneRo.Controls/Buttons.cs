/*
 * Four Xamarin.Forms controls whose settings are bindable properties, so XAML and bindings can
 * drive them. IconButton puts a tap gesture on itself that raises Clicked and then runs Command.
 * FlatButton shows one centred Label that follows its own Title, TintColor and FontNamedSize.
 * CustomButton copies IconSource into ImageSource and Spacing into ContentLayout. Nothing in this
 * file reads Tint, IconSize or HighlightColor.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace jalneRo.Controls
{
    /// <summary>An image drawn in one colour, Tint (colouring is the renderer's part).</summary>
    public class Icon : Image
    {
        public static readonly BindableProperty TintProperty = BindableProperty.Create(nameof(Tint), typeof(Color), typeof(Icon), Color.Default);

        public Color Tint
        {
            get => (Color)GetValue(TintProperty);
            set => SetValue(TintProperty, value);
        }
    }

    /// <summary>A tappable Icon: a tap raises Clicked and runs Command.</summary>
    public class IconButton : Icon
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(IconButton));

        public event EventHandler Clicked;

        public IconButton()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                // A disabled button ignores the tap, so neither Clicked nor Command runs.
                if (!IsEnabled) return;
                Clicked?.Invoke(this, EventArgs.Empty);
                // Clicked handlers have already run by now. A null Command gives null here, and
                // null == true is false, so nothing runs. Both calls pass null as the command
                // parameter.
                if (Command?.CanExecute(null) == true)
                    Command.Execute(null);
            };
            GestureRecognizers.Add(tap);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }

    /// <summary>A borderless button: its Title in TintColor; a tap raises Clicked.</summary>
    public class FlatButton : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(FlatButton));
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(FlatButton), Color.Default);
        /// <summary>
        /// The callback turns the named size into a Label point size and writes it straight to the
        /// label. It runs only when the value changes, so at the default NamedSize.Default the
        /// label keeps its own size.
        /// </summary>
        public static readonly BindableProperty FontNamedSizeProperty = BindableProperty.Create(nameof(FontNamedSize), typeof(NamedSize), typeof(FlatButton), NamedSize.Default,
            propertyChanged: (b, o, n) => ((FlatButton)b)._label.FontSize = Device.GetNamedSize((NamedSize)n, typeof(Label)));

        /// <summary>
        /// The field is created before the constructor body runs, so the bindings and the
        /// FontNamedSize callback always find it.
        /// </summary>
        readonly Label _label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        public event EventHandler Clicked;

        public FlatButton()
        {
            // With source: this, the label binds to this control and not to its BindingContext, so
            // Title and TintColor reach it whatever the page binds to.
            _label.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            _label.SetBinding(Label.TextColorProperty, new Binding(nameof(TintColor), source: this));
            Content = _label;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                // There is no Command here: a tap only raises Clicked, and only while the button
                // is enabled.
                if (IsEnabled) Clicked?.Invoke(this, EventArgs.Empty);
            };
            GestureRecognizers.Add(tap);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        public NamedSize FontNamedSize
        {
            get => (NamedSize)GetValue(FontNamedSizeProperty);
            set => SetValue(FontNamedSizeProperty, value);
        }
    }

    /// <summary>A button with an icon (IconSource, IconSize, Tint) beside its text, Spacing apart.</summary>
    public class CustomButton : Button
    {
        /// <summary>
        /// The copy goes one way: setting ImageSource directly leaves IconSource unchanged.
        /// </summary>
        public static readonly BindableProperty IconSourceProperty = BindableProperty.Create(nameof(IconSource), typeof(ImageSource), typeof(CustomButton),
            propertyChanged: (b, o, n) => ((CustomButton)b).ImageSource = (ImageSource)n);
        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(CustomButton), 0d);
        public static readonly BindableProperty TintProperty = BindableProperty.Create(nameof(Tint), typeof(Color), typeof(CustomButton), Color.Default);
        public static readonly BindableProperty HighlightColorProperty = BindableProperty.Create(nameof(HighlightColor), typeof(Color), typeof(CustomButton), Color.Default);
        /// <summary>
        /// Each change builds an image-left layout, so Spacing 8 puts 8 units between image and
        /// text. The default 0 never triggers this, so Button's own layout stays until Spacing
        /// changes.
        /// </summary>
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(CustomButton), 0d,
            propertyChanged: (b, o, n) => ((CustomButton)b).ContentLayout = new ButtonContentLayout(ButtonContentLayout.ImagePosition.Left, (double)n));

        public ImageSource IconSource
        {
            get => (ImageSource)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public Color Tint
        {
            get => (Color)GetValue(TintProperty);
            set => SetValue(TintProperty, value);
        }

        public Color HighlightColor
        {
            get => (Color)GetValue(HighlightColorProperty);
            set => SetValue(HighlightColorProperty, value);
        }

        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }
    }
}
