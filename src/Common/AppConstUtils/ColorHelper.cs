/*
 * Shared static brushes for default and selected backgrounds, plus red and white.
 */
using Avalonia.Media;

namespace TELTAFEN.APPConstUtils
{
    public static class ColorHelper
    {
        public static readonly IBrush BgDefBrush = new SolidColorBrush(Color.Parse("#35383B"));
        public static readonly IBrush BgSelBrush = new SolidColorBrush(Color.Parse("#FF8D1A"));
        /// <summary>
        /// Leading two hex digits are alpha, giving the selection color partly transparent.
        /// </summary>
        public static readonly IBrush BgBrush_20 = new SolidColorBrush(Color.Parse("#33FF8D1A"));
        public static readonly IBrush RedBrush = Brushes.Red;
        public static readonly IBrush WhiteBrush = Brushes.White;
    }
}
