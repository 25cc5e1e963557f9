/*
 * Registers code-page encodings, then builds and runs the Avalonia desktop app with platform
 * detection.
 */
using System.Text;
using Avalonia;

namespace TELTAFEN;

class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Needed before GetEncoding can return legacy code pages on .NET.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
