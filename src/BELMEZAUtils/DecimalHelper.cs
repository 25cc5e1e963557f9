/*
 * Offers float helpers that format with the invariant culture.
 */
using System.Globalization;

namespace TELTAFEN.BELMEZAUtils;

public class DecimalHelper
{
    /// <summary>
    /// Formats with up to 28 fractional digits and returns the last one. For example, 1.25f gives
    /// "1.25", which returns 5; 3f has no dot and returns 0.
    /// </summary>
    public static int GetLastDecimalDigit(float value)
    {
        string text = value.ToString("0.############################", CultureInfo.InvariantCulture);
        int dotIndex = text.IndexOf('.');
        if (dotIndex == -1 || dotIndex == text.Length - 1)
        {
            return 0;
        }

        string fraction = text.Substring(dotIndex + 1);
        char lastChar = fraction[fraction.Length - 1];
        if (char.IsDigit(lastChar))
        {
            return int.Parse(lastChar.ToString());
        }

        return 0;
    }

    public static string FormatWithSixSignificantDigits(float value)
    {
        return value.ToString("G6", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Rounds by round-tripping through the G6 string, so 1234567f becomes "1.23457E+06" and then
    /// 1234570.
    /// </summary>
    public static float FormatWithSixSignificantDigitsF(float value)
    {
        return Convert.ToSingle(FormatWithSixSignificantDigits(value), CultureInfo.InvariantCulture);
    }
}
