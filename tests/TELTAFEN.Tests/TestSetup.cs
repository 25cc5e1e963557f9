using Avalonia;
using Avalonia.Headless;
using TELTAFEN;
using TELTAFEN.ViewModels;

[assembly: AvaloniaTestApplication(typeof(TELTAFEN.Tests.TestSetup))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TELTAFEN.Tests;

public static class TestSetup
{
    public static AppBuilder BuildAvaloniaApp()
    {
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        BleHub.Hub.Start();
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    /// <summary>Waits, letting the UI dispatcher run, until the condition holds or the time is up.</summary>
    public static async Task<bool> WaitFor(Func<bool> condition, int milliseconds = 8000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            await Task.Delay(50);
        }
        return true;
    }

    /// <summary>A MainViewModel whose TCP client has reached the stand-in hub.</summary>
    public static async Task<MainViewModel> ConnectedViewModel()
    {
        var vm = new MainViewModel();
        Xunit.Assert.True(await WaitFor(() => vm.IsEnable));
        return vm;
    }
}

public static class Ui
{
    /// <summary>The main window as App opens it after the splash, with a view model that reached the hub.</summary>
    public static async Task<(MainView, MainViewModel)> OpenMain()
    {
        var vm = await TestSetup.ConnectedViewModel();
        var main = new MainView { DataContext = vm };
        main.Show();
        return (main, vm);
    }

    public static void Click(Avalonia.Interactivity.Interactive control) =>
        control.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Controls.Button.ClickEvent));

    public static void ClickMenu(Avalonia.Controls.MenuItem item) =>
        item.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Controls.MenuItem.ClickEvent));

    public static IEnumerable<T> Find<T>(Avalonia.Visual root) => Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(root).OfType<T>();
}
