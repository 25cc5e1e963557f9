/*
 * Picks a menu icon URI string: the checked variant for the button whose number equals the bound
 * selected index, and the plain variant for every other button.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace TELTAFEN.Converters
{
    public class MenuImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-integer value becomes -1 and matches no button. For example, selected 2 with
            // parameter "2" gives menu2_checked.png, and parameter "1" gives menu1.png.
            int selectedIndex = value is int index ? index : -1;
            // A null or non-numeric parameter makes this throw.
            int buttonIndex = int.Parse(parameter.ToString());

            return selectedIndex == buttonIndex
                ? $"avares://TELTAFEN/Assets/Img/menu{buttonIndex}_checked.png"
                : $"avares://TELTAFEN/Assets/Img/menu{buttonIndex}.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
