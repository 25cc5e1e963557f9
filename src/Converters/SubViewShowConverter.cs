/*
 * Returns true when the bound int equals the converter parameter parsed as an int; for example,
 * value 2 with parameter "2" gives true. A non-int value counts as -1. Conversion back is not
 * supported.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace TELTAFEN.Converters;

public class SubViewShowConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        int current = value is int index ? index : -1;
        int expected = int.Parse(parameter!.ToString()!);
        return current == expected;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
