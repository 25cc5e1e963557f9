/*
 * Handles the device panel of the window: opening the scan window and the connect, disconnect,
 * delete and refresh menu actions for BLE devices. OnLoaded caches the view model and its BLE
 * command manager, and the menu handlers then use them. Each menu handler gets its target DevModel
 * from the MenuItem's CommandParameter.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using TELTAFEN.ViewModels;
using TELTAFEN.BELMEZAProtocol.BleManage;
using TELTAFEN.BELMEZAProtocol;
using TELTAFEN.APPConstUtils;


namespace TELTAFEN;

public partial class DeviceView : UserControl
{
    /// <summary>
    /// Keeps the last scan window so that a second click while it is still visible does nothing.
    /// </summary>
    ScanDevView? form;
    MainViewModel? viewModel;
    ManageCMDBLEDev? cmd;
    public DeviceView()
    {
        InitializeComponent();
    }
    public async void OnSearchDeviceClick(object sender, PointerPressedEventArgs e)
    {
      
    }

    private async void OnSearchDevice_Click(object? sender, RoutedEventArgs e)
    {
        if (form != null && form.IsVisible)
        {
            return;
        }
        var parentWindow = this.VisualRoot as Window;
        form = new ScanDevView(parentWindow.DataContext as MainViewModel);
        form.Show(parentWindow);
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // The view model and its BLE command manager are cached once the control has loaded.
        viewModel = (MainViewModel?)DataContext;
        if (viewModel != null)
        {
            cmd = viewModel.ManageBleDevCmd;
        }
    }

    private async void OnConnectMenuClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Disabling the whole control blocks further clicks until the connect attempt ends;
            // finally turns it back on after success, failure, an exception or the early return.
            this.IsEnabled = false;
            if (sender is MenuItem menuItem && menuItem.CommandParameter is DevModel dev)
            {
                if (dev.State)
                {
                    return;
                }
                subview_tip.Show("连接设备中...");
                var res = await cmd.ResConnBle(dev.DevConnIndex, dev.Name, dev.Uuid);
                // Only APPState_OK hides the tip; any other result shows the error message
                // instead.
                if (res == APPState.APPState_OK)
                {
                    subview_tip.IsVisible = false;
                }
                else
                {
                    subview_tip.ShowErr("连接设备失败,请重试");
                }

            }
        }
        catch (Exception)
        {
            subview_tip.ShowErr("连接设备失败,请重试");
        }
        finally
        {
            this.IsEnabled = true;
        }
        
    }

    private async void OnDisconnectMenuClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem menuItem && menuItem.CommandParameter is DevModel dev)
        {
            // Devices whose State is false are treated as not connected and skipped.
            if (!dev.State)
            {
                return;
            }
            await cmd.DisBle(dev.DevConnIndex, dev.Uuid);
        }
    }

    private async void OnDeleteMenuClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem menuItem && menuItem.CommandParameter is DevModel dev)
        {
            System.Console.WriteLine("删除设备: " + dev.Name);
            // The device's own command manager is torn down first, then the link is dropped, and
            // only then is the device removed from the list.
            dev.ManageDevCMD.Destroy();
            await cmd.DisBle(dev.DevConnIndex, dev.Uuid);
            viewModel.Devices.Remove(dev);
        }
    }

    private async void OnRefreshDevClick(object sender, RoutedEventArgs e)
    {
        // The null check makes a refresh before load do nothing.
        cmd?.GetConnDev();
    }
}
