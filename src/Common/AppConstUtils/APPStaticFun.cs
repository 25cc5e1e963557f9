/*
 * Returns the desktop main window, or null when no application or classic desktop lifetime is
 * running.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace TELTAFEN.APPConstUtils
{
    public static class APPStaticFun
    {
        public static Window GetMainWindows()
        {
            return (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        }
    }
}
