/*
 * Checks the main window's device list and scan window, connecting the four instruments, the
 * device card's context menu and the operation page layout. It also covers concurrent command
 * requests, the teardown of a replaced device page, and each command class's wait on a heartbeat
 * request. Search opens the scan window from the device view and waits for the four found
 * instruments. Connect presses a found instrument's connect button and returns the device it
 * appends to vm.Devices. The last two tests work below the UI, on the BLE command object and on
 * the device command classes built through reflection.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using TELTAFEN.BELMEZAProtocol;
using TELTAFEN.BELMEZAProtocol.DM40;
using TELTAFEN.ViewModels;
using Xunit;

namespace TELTAFEN.Tests;

public class DeviceTests
{
    static async Task<ScanDevView> Search(MainView main, MainViewModel vm)
    {
        var device = main.FindControl<DeviceView>("subview_device");
        // Finds the one button whose text block carries that caption.
        Ui.Click(Ui.Find<Button>(device).Single(b => Ui.Find<TextBlock>(b).Any(t => t.Text == "搜索设备")));
        // The scan window must be the only window the main window owns.
        var scan = Assert.IsType<ScanDevView>(Assert.Single(main.OwnedWindows));
        Assert.True(await TestSetup.WaitFor(() => vm.DevModels.Count == 4));
        return scan;
    }

    static async Task<DevModel> Connect(ScanDevView scan, MainViewModel vm, string name)
    {
        int before = vm.Devices.Count;
        Ui.Click(await Ui.WaitFind<Button>(scan, b => b.Name == "btn_Conn" && ((ScanDevModel)b.DataContext).Name == name));
        Assert.True(await TestSetup.WaitFor(() => vm.Devices.Count == before + 1));
        // The new device is taken from the end of the list, where the connection appends it.
        return vm.Devices.Last();
    }

    [AvaloniaFact]
    public async Task Search_lists_the_instruments_and_refresh_and_close_work()
    {
        var (main, vm) = await Ui.OpenMain();
        var scan = await Search(main, vm);

        Assert.Equal(["DM40C", "HP15", "HP20", "EL15"], vm.DevModels.Select(d => d.Name));
        Assert.Equal(4, Ui.Find<Button>(scan).Count(b => b.Name == "btn_Conn"));

        // The non-connect buttons are the refresh and close buttons, in that order.
        var bar = Ui.Find<Button>(scan).Where(b => b.Name != "btn_Conn").ToList();
        Ui.Click(bar[0]);
        // Refresh empties the list at once and the search then fills it again.
        Assert.Empty(vm.DevModels);
        Assert.True(await TestSetup.WaitFor(() => vm.DevModels.Count == 4));

        await Connect(scan, vm, "HP15"); // a connection attempt stops the search
        // After a connection has stopped the search, refresh must start it again.
        Ui.Click(bar[0]);
        Assert.True(await TestSetup.WaitFor(() => vm.DevModels.Count == 4));

        Ui.Click(bar[1]);
        // The close button hides the scan window.
        Assert.True(await TestSetup.WaitFor(() => !scan.IsVisible));
    }

    [AvaloniaFact]
    public async Task Connecting_each_instrument_lists_it_with_its_model_and_starts_its_heartbeat()
    {
        var (main, vm) = await Ui.OpenMain();
        var scan = await Search(main, vm);

        foreach (var name in new[] { "DM40C", "HP15", "HP20", "EL15" })
        {
            await Connect(scan, vm, name);
        }

        // Connection indexes follow the connection order, from 0 to 3.
        Assert.Equal([0, 1, 2, 3], vm.Devices.Select(d => (int)d.DevConnIndex));
        Assert.Equal(["型号：DM40C", "型号：HP15", "型号：HP20", "型号：EL15"], vm.Devices.Select(d => d.DevTypeModeStr));
        Assert.All(vm.Devices, d => Assert.Equal("状态：已连接", d.ConnStateStr));
        var dm40 = ((ManageCMD_DM40)vm.Devices[0].ManageDevCMD).Parameters;
        // Parameters fill only after the heartbeat and the first replies run, so this is polled.
        Assert.True(await TestSetup.WaitFor(() => dm40.MainValueStr != "0" && dm40.BleName == "DM40C"));
        var device = main.FindControl<DeviceView>("subview_device");
        Assert.Contains(Ui.Find<TextBlock>(device), t => t.Text == "名称：EL15");
    }

    [AvaloniaFact]
    public async Task Context_menu_disconnects_reconnects_and_deletes_a_device()
    {
        var (main, vm) = await Ui.OpenMain();
        var dev = await Connect(await Search(main, vm), vm, "HP15");
        var device = main.FindControl<DeviceView>("subview_device");
        // The card is the border with a context menu whose DataContext is this device.
        var card = await Ui.WaitFind<Border>(device, b => b.ContextMenu != null && b.DataContext == dev);
        card.ContextMenu.Open(card);
        MenuItem Item(string header) => card.ContextMenu.Items.OfType<MenuItem>().Single(m => (string)m.Header == header);

        // Each menu item carries the device itself as its command parameter.
        Assert.Same(dev, Item("断开").CommandParameter);
        Ui.ClickMenu(Item("断开"));
        Assert.True(await TestSetup.WaitFor(() => dev.ConnStateStr == "状态：已断开"));

        Ui.ClickMenu(Item("连接"));
        Assert.True(await TestSetup.WaitFor(() => dev.ConnStateStr == "状态：已连接"));

        Ui.ClickMenu(Item("删除"));
        // Deleting removes the only device from the list.
        Assert.True(await TestSetup.WaitFor(() => vm.Devices.Count == 0));
    }

    [AvaloniaFact]
    public async Task Operation_page_lays_out_one_page_per_device()
    {
        var (main, vm) = await Ui.OpenMain();
        var scan = await Search(main, vm);
        await Connect(scan, vm, "DM40C");
        await Connect(scan, vm, "EL15");
        var operation = main.FindControl<OperationView>("subview_operation");

        vm.SelectedMenuIndex = 1;
        // Two devices are laid out in 2 rows and 1 column, one page per device in connection
        // order.
        Assert.Equal((2, 1), (vm.GridRows, vm.GridColumns));
        Assert.IsType<DM40MainView>(vm.DevicePages[0]);
        Assert.IsType<EL15MainView>(vm.DevicePages[1]);

        vm.SelectedMenuIndex = 0;
        await Connect(scan, vm, "HP20");
        vm.SelectedMenuIndex = 1;
        // A third device gives a 2 × 2 grid. The grid holds only 3 children.
        Assert.Equal((2, 2), (vm.GridRows, vm.GridColumns));
        Assert.True(await TestSetup.WaitFor(() => Ui.Find<Avalonia.Controls.Primitives.UniformGrid>(operation).FirstOrDefault()?.Children.Count == 3));
    }

    [AvaloniaFact]
    public async Task Requests_sent_at_once_from_several_threads_all_get_their_replies()
    {
        var vm = await TestSetup.ConnectedViewModel();
        var ble = vm.ManageBleDevCmd;
        // 60 requests, 20 of each kind, are started together on pool threads.
        var results = await Task.WhenAll(Enumerable.Range(0, 60).Select(i => Task.Run(() => (i % 3) switch
        {
            0 => ble.Pin(),
            1 => ble.StopScan(),
            _ => ble.GetConnBle(),
        })));

        // A request may return WaitRepeat. Any other result must be OK, and at least three must
        // succeed.
        Assert.All(results.Where(r => r != APPConstUtils.APPState.APPState_CMD_WaitRepeat), r => Assert.Equal(APPConstUtils.APPState.APPState_OK, r));
        Assert.True(results.Count(r => r == APPConstUtils.APPState.APPState_OK) >= 3);
    }

    [AvaloniaTheory]
    [InlineData("DM40C")]
    [InlineData("HP15")]
    [InlineData("HP20")]
    [InlineData("EL15")]
    public async Task A_device_page_that_is_replaced_stops_refreshing_and_drops_its_handlers(string name)
    {
        var (_, vm, dev, page) = await Ui.OpenPage<UserControl>(name);
        var cmd = dev.ManageDevCMD;
        var line = page.FindControl<ObdeZo.Waveform.BELMEZA_WaveForm>("belmeza_wave").model.LineModels[0];
        // Waits until the heartbeat handler is attached and the chart has points, so the page is
        // live before it is replaced.
        Assert.True(await TestSetup.WaitFor(() => cmd.ConHeart != null && line.PointCount > 0));

        vm.SelectedMenuIndex = 0;
        vm.SelectedMenuIndex = 1; // the operation page builds its device pages anew
        var again = Assert.Single(vm.DevicePages);
        // After the rebuild only the new page's handler remains on ConHeart. The old page is
        // unloaded.
        Assert.True(await TestSetup.WaitFor(() => again.IsLoaded && !page.IsLoaded && cmd.ConHeart?.GetInvocationList().Length == 1));
        Assert.Single(cmd.DisHeart.GetInvocationList());

        int refreshes = 0;
        ((System.ComponentModel.INotifyPropertyChanged)page.DataContext).PropertyChanged += (_, _) => refreshes++;
        // Lets anything already queued from the old page finish before counting starts.
        await Task.Delay(300);
        refreshes = 0;
        int points = line.PointCount;
        await Task.Delay(600);
        Assert.Equal(0, refreshes);
        // Over 600 ms the old page raises no property change and its chart gains no points.
        Assert.Equal(points, line.PointCount);
    }

    [Theory]
    [InlineData(typeof(ManageCMD_DM40))]
    [InlineData(typeof(BELMEZAProtocol.HP15.ManageCMD_HP15))]
    [InlineData(typeof(BELMEZAProtocol.HP20.ManageCMD_HP20))]
    [InlineData(typeof(BELMEZAProtocol.EL15.ManageCMD_EL15))]
    public async Task A_command_waits_until_the_heartbeat_request_in_flight_is_answered(Type type)
    {
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;
        // Each class is built around a fresh ManageCMD with no device connected.
        var dev = Activator.CreateInstance(type, new DorleDor.BELMEZAProtocol.ManageCMD());
        var inFlight = type.GetField("taskFlag", flags);
        inFlight.SetValue(dev, true); // the heartbeat loop has sent its request

        var stop = (Task<bool>)type.GetMethod("StopHeart", flags).Invoke(dev, null);
        await Task.Delay(100);
        // After 100 ms the stop is still waiting on the flag.
        Assert.False(stop.IsCompleted);

        inFlight.SetValue(dev, false); // its reply came
        Assert.True(await stop);
    }
}
