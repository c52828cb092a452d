using System;
using System.Globalization;
using System.Windows.Data;

namespace Obnevio.Connector.Wpf.Converter
{
    /// <summary>
    /// Binds a radio button to one member of an enum property: the parameter names the member.
    /// Checking the button sets the property to that member; unchecking leaves it.
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }
            return value.Equals(Enum.Parse(value.GetType(), parameter.ToString()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked && isChecked ? Enum.Parse(targetType, parameter.ToString()) : Binding.DoNothing;
        }
    }
}
