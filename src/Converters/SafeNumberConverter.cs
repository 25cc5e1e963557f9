/*
 * Converts values to int in both binding directions and never throws. Null gives 0, and strings
 * use TryParse, so "abc" gives 0. Other values go through Convert.ToInt32, where 2.5 rounds to 2
 * and an overflow or unsupported type gives 0.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace TELTAFEN.Converters;

public class SafeNumberConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return ToSafeInt(value);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return ToSafeInt(value);
    }

    private static int ToSafeInt(object? value)
    {
        if (value == null)
        {
            return 0;
        }

        if (value is string text)
        {
            return int.TryParse(text, out var number) ? number : 0;
        }

        try
        {
            return System.Convert.ToInt32(value);
        }
        catch
        {
            return 0;
        }
    }
}
