using System;
using System.Globalization;
using Xamarin.Forms;

namespace WorkOrder
{
    /// <summary>
    /// App resource "inverter": binds a bool the other way round, both ways.
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}
