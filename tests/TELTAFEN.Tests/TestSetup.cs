using Avalonia;
using Avalonia.Headless;
using TELTAFEN;
using TELTAFEN.ViewModels;

[assembly: AvaloniaTestApplication(typeof(TELTAFEN.Tests.TestSetup))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace TELTAFEN.Tests;

public static class TestSetup
{
    public static AppBuilder BuildAvaloniaApp()
    {
        // .NET ships only the Unicode encodings, so the code page provider must be registered
        // before anything asks Encoding.GetEncoding for another code page.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        // Started here, once for the assembly and before any view model is built, so every
        // ConnectedViewModel call finds the hub already listening.
        BleHub.Hub.Start();
        // the program's HttpClients reach the update server stand-in through the standard proxy setting
        Environment.SetEnvironmentVariable("http_proxy", $"http://127.0.0.1:{UpdateServer.Server.Start(0)}");
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    /// <summary>Waits, letting the UI dispatcher run, until the condition holds or the time is up.</summary>
    public static async Task<bool> WaitFor(Func<bool> condition, int milliseconds = 8000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        // The condition is tested before the deadline, so one that already holds returns true even
        // with a zero wait.
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            // Awaiting yields to the UI dispatcher, so bindings, layout and network callbacks run
            // between checks.
            await Task.Delay(50);
        }
        return true;
    }

    /// <summary>
    /// A static list is enough because the assembly attribute turns off test parallelization, so
    /// one test at a time uses it.
    /// </summary>
    static readonly List<MainViewModel> Opened = new();

    /// <summary>A MainViewModel whose TCP client has reached the stand-in hub; the one of the test before is shut
    /// down first, so that one program at a time talks to the hub, as in use.</summary>
    public static async Task<MainViewModel> ConnectedViewModel()
    {
        foreach (var old in Opened)
        {
            foreach (var dev in old.Devices) dev.ManageDevCMD.Destroy();
            old.TCP.Stop();
        }
        Opened.Clear();
        var vm = new MainViewModel();
        Opened.Add(vm);
        // Fails the test if the client has not connected within the default 8 seconds.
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

    /// <summary>Connects the named instrument as the scan window does, then opens the operation page and returns its device page.</summary>
    public static async Task<(MainView main, MainViewModel vm, TELTAFEN.BELMEZAProtocol.DevModel dev, T page)> OpenPage<T>(string name) where T : Avalonia.Controls.Control
    {
        var (main, vm) = await OpenMain();
        var ble = vm.ManageBleDevCmd;
        await ble.StartScan();
        // Gives up after 50 rounds. First then throws if the name never appeared.
        for (int i = 0; i < 50 && !vm.DevModels.Any(d => d.Name == name); i++)
        {
            await ble.GetAllBle();
        }
        var found = vm.DevModels.First(d => d.Name == name);
        Xunit.Assert.Equal(TELTAFEN.APPConstUtils.APPState.APPState_OK, await ble.ConnBle(vm.GetConnDevIndex(), found.Name, found.Uuid));
        vm.SelectedMenuIndex = 1;
        // Exactly one device page must exist. This also makes Devices[0] below the instrument just
        // connected.
        var page = Xunit.Assert.IsAssignableFrom<T>(Xunit.Assert.Single(vm.DevicePages));
        Xunit.Assert.True(await TestSetup.WaitFor(() => page.IsLoaded));
        return (main, vm, vm.Devices[0], page);
    }

    /// <summary>A left press on the control, as the mouse gives it when it is over that control.</summary>
    public static void Press(Avalonia.Controls.Window window, Avalonia.Controls.Control control)
    {
        // The centre in the control's own coordinates, e.g. 40,12 for an 80×24 control.
        // TranslatePoint gives null, and .Value throws, when the control is not in the window.
        var at = new Avalonia.Point(control.Bounds.Width / 2, control.Bounds.Height / 2);
        var properties = new Avalonia.Input.PointerPointProperties(Avalonia.Input.RawInputModifiers.LeftMouseButton, Avalonia.Input.PointerUpdateKind.LeftButtonPressed);
        control.RaiseEvent(new Avalonia.Input.PointerPressedEventArgs(control, new Avalonia.Input.Pointer(0, Avalonia.Input.PointerType.Mouse, true),
            window, control.TranslatePoint(at, window).Value, 0, properties, Avalonia.Input.KeyModifiers.None));
    }

    /// <summary>Answers a TipView question with its OK button once it shows.</summary>
    public static async Task Confirm(TipView tip)
    {
        Xunit.Assert.True(await TestSetup.WaitFor(() => tip.IsVisible));
        Click(Avalonia.Controls.ControlExtensions.FindControl<Avalonia.Controls.Button>(tip, "btn_ok"));
    }

    /// <summary>What a click on the button does: its Click event, then its command.</summary>
    public static void Click(Avalonia.Controls.Button button)
    {
        button.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Controls.Button.ClickEvent));
        // The command runs only when CanExecute allows it, as a disabled button would behave.
        if (button.Command?.CanExecute(button.CommandParameter) == true) button.Command.Execute(button.CommandParameter);
    }

    public static void ClickMenu(Avalonia.Controls.MenuItem item) =>
        item.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Controls.MenuItem.ClickEvent));

    /// <summary>The first matching control once layout has made it.</summary>
    public static async Task<T> WaitFind<T>(Avalonia.Visual root, Func<T, bool> match) where T : class
    {
        T found = null;
        // The lambda assigns found, so the match seen on the passing check is the one returned.
        Xunit.Assert.True(await TestSetup.WaitFor(() => (found = Find<T>(root).FirstOrDefault(match)) != null));
        return found;
    }

    public static IEnumerable<T> Find<T>(Avalonia.Visual root) => Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(root).OfType<T>();
}
