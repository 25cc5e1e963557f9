/*
 * Lets a bound number drive a check state and be driven by it: going forward it compares the text
 * forms of value and parameter, and going back it writes the parameter's integer only when
 * checked.
 */
namespace TELTAFEN.Converters
{
    using System;
    using System.Globalization;
    using Avalonia.Data;
    using Avalonia.Data.Converters;


    public class EqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            // A null value or parameter was already answered false, so here an int 2 with
            // parameter "2" gives true.
            return value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isChecked && isChecked)
            {
                // The parameter must be integer text, for example "3" writes 3; otherwise
                // int.Parse throws.
                return int.Parse(parameter.ToString());
            }

            // An unchecked state returns DoNothing, so the binding source keeps its current
            // number.
            return BindingOperations.DoNothing;
        }
    }

}
