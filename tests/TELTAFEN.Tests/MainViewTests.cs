/*
 * Checks the main window: the menu radio buttons show one of its four pages at a time, and
 * IsEnable and the hub labels follow the hub going down and coming back, including an abrupt reset
 * of the TCP link.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;

namespace TELTAFEN.Tests;

public class MainViewTests
{
    [AvaloniaFact]
    public async Task Main_window_holds_four_pages_and_the_menu_shows_one_at_a_time()
    {
        var (main, vm) = await Ui.OpenMain();
        Control[] pages =
        [
            main.FindControl<DeviceView>("subview_device"), main.FindControl<OperationView>("subview_operation"),
            main.FindControl<UpdateView>("subview_update"), main.FindControl<AboutView>("subview_about"),
        ];
        Assert.Equal([true, false, false, false], pages.Select(p => p.IsVisible));

        // Checking menu3 alone must set SelectedMenuIndex to 3 and uncheck menu0.
        main.FindControl<RadioButton>("menu3").IsChecked = true;

        Assert.Equal(3, vm.SelectedMenuIndex);
        Assert.Equal([false, false, false, true], pages.Select(p => p.IsVisible));
        Assert.True(main.FindControl<RadioButton>("menu3").IsChecked);
        Assert.False(main.FindControl<RadioButton>("menu0").IsChecked);
    }

    [AvaloniaFact]
    public async Task Hub_state_follows_the_stand_in_stopping_and_starting()
    {
        var (main, vm) = await Ui.OpenMain();
        Assert.True(main.FindControl<TextBlock>("lab_hub_on").IsVisible);
        try
        {
            BleHub.Hub.Stop();
            Assert.True(await TestSetup.WaitFor(() => !vm.IsEnable && main.FindControl<TextBlock>("lab_hub_off").IsVisible));
        }
        finally
        {
            // Restarted in finally so later tests find a running hub even if the wait fails.
            BleHub.Hub.Start();
        }
        Assert.True(await TestSetup.WaitFor(() => vm.IsEnable && main.FindControl<TextBlock>("lab_hub_on").IsVisible));
    }

    [AvaloniaFact]
    public async Task Hub_state_goes_off_when_the_hub_resets_the_link()
    {
        var (main, vm) = await Ui.OpenMain();
        BleHub.Hub.Stop();
        // With BleHub stopped, a listener of the test's own takes the hub's place; IsEnable
        // turning true shows the program has connected to it.
        var hub = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 8888);
        try
        {
            hub.Start();
            Assert.True(await TestSetup.WaitFor(() => vm.IsEnable));
            using var link = await hub.AcceptTcpClientAsync();
            // Stops listening before the reset so the program's reconnect attempt cannot be
            // accepted and turn IsEnable back on.
            hub.Stop();
            link.Client.Close(0); // a reset, not an orderly close

            Assert.True(await TestSetup.WaitFor(() => !vm.IsEnable && main.FindControl<TextBlock>("lab_hub_off").IsVisible));
        }
        finally
        {
            hub.Stop();
            BleHub.Hub.Start();
        }
    }
}
