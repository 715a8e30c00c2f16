using System.Reflection;
using Xamarin.Forms;

namespace WorkOrder
{
    /// <summary>
    /// Fluent binding and grid placement for views built in code (the C#-markup style the
    /// recurrence page and the staff rows are written in).
    /// </summary>
    public static class ViewExtensions
    {
        public static T Bind<T>(this T bindable, BindableProperty property, string path, BindingMode mode = BindingMode.Default) where T : BindableObject
        {
            bindable.SetBinding(property, path, mode);
            return bindable;
        }

        /// <summary>
        /// Binds the property named targetProperty, e.g. "IsEnabled" for IsEnabledProperty.
        /// </summary>
        public static T Bind<T>(this T bindable, string targetProperty, string path) where T : BindableObject
        {
            var field = bindable.GetType().GetField(targetProperty + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return bindable.Bind((BindableProperty)field.GetValue(null), path);
        }

        public static T Invoke<T>(this T bindable, System.Action<T> action) where T : BindableObject
        {
            action(bindable);
            return bindable;
        }

        public static T Column<T>(this T bindable, int column) where T : BindableObject
        {
            Grid.SetColumn(bindable, column);
            return bindable;
        }

        public static T Row<T>(this T bindable, int row) where T : BindableObject
        {
            Grid.SetRow(bindable, row);
            return bindable;
        }
    }
}
