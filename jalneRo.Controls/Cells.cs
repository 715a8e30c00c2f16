/*
 * Adds bindable background colour to two cell types, plus a tap command and a selection style to
 * CustomViewCell. The colour and selection style are only stored as bindable values here, while
 * the command is run from the tap override.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace jalneRo.Controls
{
    /// <summary>How a CustomViewCell row shows a tap (drawing is the renderer's part).</summary>
    public enum ViewCellType
    {
        None,
        NoSelection
    }

    /// <summary>A view cell with a background colour and a Command run when the row is tapped.</summary>
    public class CustomViewCell : ViewCell
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(CustomViewCell), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CustomViewCell));
        /// <summary>
        /// An unset cell reads as None, so only cells that set or bind this property get
        /// NoSelection.
        /// </summary>
        public static readonly BindableProperty SelectionTypeProperty = BindableProperty.Create(nameof(SelectionType), typeof(ViewCellType), typeof(CustomViewCell), ViewCellType.None);

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ViewCellType SelectionType
        {
            get => (ViewCellType)GetValue(SelectionTypeProperty);
            set => SetValue(SelectionTypeProperty, value);
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            // The command is given null as its parameter and runs only when CanExecute(null)
            // returns true. With no command the tap does only the base handling.
            if (Command?.CanExecute(null) == true)
                Command.Execute(null);
        }
    }

    /// <summary>A text cell with a background colour (list section headers).</summary>
    public class CustomTextCell : TextCell
    {
        /// <summary>
        /// This is a separate property from CustomViewCell's, so a style or binding aimed at one
        /// cell type does not reach the other.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(CustomTextCell), Color.Default);

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }
    }
}
