using Xamarin.Forms;

namespace jalneRo.Controls
{
    /// <summary>Entry of the app's forms.</summary>
    public class ExtEntry : Entry { }

    /// <summary>Editor of the app's note cells.</summary>
    public class ExtEditor : Editor { }

    /// <summary>Search bar of the search and selection pages.</summary>
    public class ExtSearchBar : SearchBar { }

    /// <summary>Label of the app's forms.</summary>
    public class ExtLabel : Label { }

    /// <summary>
    /// A label underlined while it is a link (the default), as the tappable "Go" / "+ Add" texts.
    /// </summary>
    public class UnderlinedLabel : Label
    {
        public static readonly BindableProperty IsLinkProperty = BindableProperty.Create(nameof(IsLink), typeof(bool), typeof(UnderlinedLabel), true,
            propertyChanged: (b, o, n) => ((UnderlinedLabel)b).TextDecorations = (bool)n ? TextDecorations.Underline : TextDecorations.None);

        public UnderlinedLabel() => TextDecorations = TextDecorations.Underline;

        public bool IsLink
        {
            get => (bool)GetValue(IsLinkProperty);
            set => SetValue(IsLinkProperty, value);
        }
    }
}
