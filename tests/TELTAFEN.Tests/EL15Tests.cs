/*
 * Drives the EL15 electronic load page and checks how it decodes a real-time reply. Open shows the
 * page for the connected "EL15" and waits for the name. It then turns the output off and selects
 * basic measurement mode 1 with work mode 0, so every UI test starts from the same state. Buttons
 * are found through their view-model items and value tiles through the text they show. Set points
 * go through the shared popup in SetValue, and results are polled with TestSetup.WaitFor. Tests
 * that change the name, the alarm set point or the output restore them before they end. The last
 * theory bypasses the page: it builds a reply frame with RealTime and hands it to a standalone
 * ManageCMD while a request is pending.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using DorleDor.BELMEZAProtocol;
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAProtocol;
using TELTAFEN.BELMEZAProtocol.EL15;
using TELTAFEN.ObdeZo.Waveform;
using TELTAFEN.ViewModels;
using Xunit;

namespace TELTAFEN.Tests;

public class EL15Tests
{
    /// <summary>
    /// Bundles the page, its view model, the command object with its parameters, and the device.
    /// </summary>
    record Page(MainView Main, EL15MainView View, MainViewModel_EL15 Vm, ParametersEL15 Par, DevModel Dev, ManageCMD_EL15 Cmd);

    /// <summary>The EL15 page with the load in basic CC mode and its output off.</summary>
    static async Task<Page> Open()
    {
        var (main, _, dev, view) = await Ui.OpenPage<EL15MainView>("EL15");
        var cmd = (ManageCMD_EL15)dev.ManageDevCMD;
        var p = new Page(main, view, (MainViewModel_EL15)view.DataContext, cmd.Parameters, dev, cmd);
        Assert.True(await TestSetup.WaitFor(() => p.Par.BleName != ""));
        // The output is switched off before the mode is changed, and the next wait confirms it.
        if (p.Par.OutSwitch != 0) Ui.Click(await Button(p, p.Vm.BtnDataItems[2]));
        Assert.True(await TestSetup.WaitFor(() => p.Par.OutSwitch == 0));
        // Button 0 selects basic measurement. The wait checks that work mode 0 comes with it.
        if (p.Par.MeasurementMode != 1 || p.Par.WorkMode != 0) Ui.Click(await Button(p, p.Vm.BtnDataItems[0]));
        Assert.True(await TestSetup.WaitFor(() => p.Par.MeasurementMode == 1 && p.Par.WorkMode == 0));
        return p;
    }

    /// <summary>
    /// Matches by reference to the item, which can come from any of the view model's button lists.
    /// </summary>
    static Task<Button> Button(Page p, object item) => Ui.WaitFind<Button>(p.View, b => b.DataContext == item);

    /// <summary>The secondary tile that shows the view model's value of that name.</summary>
    static Task<TextBlock> Tile(Page p, string binding) =>
        Ui.WaitFind<TextBlock>(p.View, t => t.FontSize == 40 && t.Text == (string)typeof(MainViewModel_EL15).GetProperty(binding)!.GetValue(p.Vm));

    static async Task SetValue(Page p, string value)
    {
        var popup = p.View.FindControl<EL15SetParView>("subview_setparam");
        Assert.True(await TestSetup.WaitFor(() => popup.IsVisible));
        popup.FindControl<TextBox>("txb_input").Text = value;
        // The popup's confirm button is found by its caption.
        Ui.Click(await Ui.WaitFind<Button>(popup, b => b.Content as string == "确定"));
        // The popup hides once the value has been sent.
        Assert.True(await TestSetup.WaitFor(() => !popup.IsVisible));
    }

    static WaveformUIModel Chart(Page p) => p.View.FindControl<BELMEZA_WaveForm>("belmeza_wave").model;

    [AvaloniaFact]
    public async Task Live_values_follow_the_load()
    {
        var p = await Open();

        // With the output off the current is 0 and the voltage string starts with "1". The next
        // line bounds it between 11.5 and 12.5.
        Assert.True(await TestSetup.WaitFor(() => p.Vm.Voltage_M_Str.StartsWith("1") && p.Par.Current == 0));
        Assert.InRange(p.Par.Voltage, 11.5f, 12.5f);
        Assert.Equal("OFF", p.Vm.OutSwitchStr);
        Assert.Equal("基本测量", p.Vm.MeasurementModeStr);
        Assert.Equal("EL15", p.Vm.BleName);
        // The third tile shows a zero timer, "00:00:00", while the output is off.
        Assert.True(await TestSetup.WaitFor(() => Ui.Find<TextBlock>(p.View).Any(t => t.Text == p.Vm.ParValStr3 && t.Text == "00:00:00")));
    }

    [AvaloniaFact]
    public async Task Measurement_and_work_mode_buttons_switch_the_load()
    {
        var p = await Open();

        Ui.Click(await Button(p, p.Vm.BtnDataItems_Basic[2]));
        // Basic button 2 sets work mode 2 and highlights the CR background.
        Assert.True(await TestSetup.WaitFor(() => p.Par.WorkMode == 2 && p.Vm.BgColorCR == ColorHelper.BgSelBrush));

        Ui.Click(await Button(p, p.Vm.BtnDataItems[1]));
        // Switching to battery measurement resets the work mode to 0 and shows the battery panel.
        Assert.True(await TestSetup.WaitFor(() => p.Par.MeasurementMode == 2 && p.Par.WorkMode == 0 && p.Vm.ShowBatteryMeasurement));
        Ui.Click(await Button(p, p.Vm.BtnDataItems_Battery[1]));
        // Battery button 1 sets work mode 1 and highlights the DCR background.
        Assert.True(await TestSetup.WaitFor(() => p.Par.MeasurementMode == 2 && p.Par.WorkMode == 1 && p.Vm.BgColorDCR == ColorHelper.BgSelBrush));
    }

    [AvaloniaFact]
    public async Task Output_switch_and_lock_icon_follow_the_load()
    {
        var p = await Open();
        byte lockFlag = p.Par.LockFlag;

        Ui.Click(await Button(p, p.Vm.BtnDataItems[2]));
        // With the output on the current rises above 0.9 A. The label may be padded, so it is
        // trimmed.
        Assert.True(await TestSetup.WaitFor(() => p.Par.OutSwitch == 1 && p.Vm.OutSwitchStr.Trim() == "ON" && p.Par.Current > 0.9f));

        // The lock icon is the 25-wide image in row 0, column 4.
        Ui.Press(p.Main, Ui.Find<Image>(p.View).Single(i => Grid.GetColumn(i) == 4 && Grid.GetRow(i) == 0 && i.Width == 25));
        // Pressing the lock changes LockFlag and leaves the output on.
        Assert.True(await TestSetup.WaitFor(() => p.Par.LockFlag != lockFlag && p.Par.OutSwitch == 1));

        Ui.Press(p.Main, Ui.Find<Image>(p.View).Single(i => Grid.GetColumn(i) == 4 && Grid.GetRow(i) == 0 && i.Width == 25));
        Assert.True(await TestSetup.WaitFor(() => p.Par.LockFlag == lockFlag));
        Ui.Click(await Button(p, p.Vm.BtnDataItems[2]));
        // The test ends with the output off and the lock as it was at the start.
        Assert.True(await TestSetup.WaitFor(() => p.Par.OutSwitch == 0 && p.Par.LockFlag == lockFlag && p.Par.Current == 0));
    }

    [AvaloniaFact]
    public async Task Set_point_tile_sends_the_value_of_the_work_mode()
    {
        var p = await Open();
        // Picks a value other than the one shown, so the change can be seen: "2.5A" leads to
        // "1.5", anything else to "2.5".
        string value = p.Vm.ParValStr1 == "2.5A" ? "1.5" : "2.5";

        Ui.Press(p.Main, await Tile(p, nameof(MainViewModel_EL15.ParValStr1)));
        // The popup opens with the tile's value without its "A" suffix.
        Assert.Equal(p.Vm.ParValStr1, p.View.FindControl<EL15SetParView>("subview_setparam").FindControl<TextBox>("txb_input").Text + "A");
        await SetValue(p, value);

        Assert.True(await TestSetup.WaitFor(() => p.Vm.ParValStr1 == value + "A"));
        Ui.Click(await Button(p, p.Vm.BtnDataItems[2]));
        // Once the output is on, the measured current must be within 0.05 A of the set point.
        Assert.True(await TestSetup.WaitFor(() => Math.Abs(p.Par.Current - float.Parse(value)) < 0.05f));
    }

    [AvaloniaFact]
    public async Task Discharge_current_tile_reads_and_sends_it_in_battery_capacity_mode()
    {
        var p = await Open();
        Ui.Click(await Button(p, p.Vm.BtnDataItems[1]));
        Assert.True(await TestSetup.WaitFor(() => p.Par.MeasurementMode == 2 && p.Par.WorkMode == 0));
        var popup = p.View.FindControl<EL15SetParView>("subview_setparam");

        Ui.Press(p.Main, await Tile(p, nameof(MainViewModel_EL15.ParValStr2)));
        Assert.True(await TestSetup.WaitFor(() => popup.IsVisible));
        // Takes whichever of 1.5 and 2.0 differs from the value the popup shows.
        string value = popup.FindControl<TextBox>("txb_input").Text == "1.5" ? "2.0" : "1.5";
        await SetValue(p, value);

        // Zeroing the local value means it can only come back from the instrument when the tile is
        // pressed again.
        p.Par.BatteryDischargeCurrent = 0;
        Ui.Press(p.Main, await Tile(p, nameof(MainViewModel_EL15.ParValStr2)));
        Assert.True(await TestSetup.WaitFor(() => popup.IsVisible && p.Par.BatteryDischargeCurrent == float.Parse(value)));
        Assert.Equal(float.Parse(value), float.Parse(popup.FindControl<TextBox>("txb_input").Text));
        // The cancel button closes the popup without sending.
        Ui.Click(await Ui.WaitFind<Button>(popup, b => b.Content as string == "取消"));
    }

    [AvaloniaFact]
    public async Task Alarm_shows_its_message_and_clearing_it_keeps_the_output_as_it_was()
    {
        var p = await Open();
        Ui.Click(await Button(p, p.Vm.BtnDataItems_Basic[3]));
        // Basic button 3 selects work mode 3, whose set point ends in "W".
        Assert.True(await TestSetup.WaitFor(() => p.Par.WorkMode == 3 && p.Vm.ParValStr1.EndsWith("W")));
        Ui.Press(p.Main, await Tile(p, nameof(MainViewModel_EL15.ParValStr1)));
        // A 200 W set point makes the load raise a power alarm once the output is on.
        await SetValue(p, "200");
        Ui.Click(await Button(p, p.Vm.BtnDataItems[2]));

        var err = p.View.FindControl<ErrInfo>("subview_errinfo");
        Assert.True(await TestSetup.WaitFor(() => err.IsVisible && err.FindControl<TextBlock>("lab_tip").Text == "输入功率超过预警功率"));
        // The alarm turns the output off.
        Assert.True(await TestSetup.WaitFor(() => p.Par.OutSwitch == 0));
        Ui.Click(err.FindControl<Button>("btn_ok"));

        Assert.True(await TestSetup.WaitFor(() => !err.IsVisible && p.Par.AlarmInterface == 0));
        // WaitFor returns false when its condition stays untrue for 1000 ms. Here neither the
        // output nor the alarm may come back after the OK press.
        Assert.False(await TestSetup.WaitFor(() => p.Par.OutSwitch != 0 || p.Par.AlarmInterface != 0, 1000));
        Ui.Press(p.Main, await Tile(p, nameof(MainViewModel_EL15.ParValStr1)));
        // Restores a 10 W set point for later tests.
        await SetValue(p, "10");
    }

    [AvaloniaFact]
    public async Task Rename_sends_the_name_and_the_page_and_device_list_show_it()
    {
        var p = await Open();
        var rename = p.View.FindControl<SetBleName>("subview_setblename");
        // Pressing the label that shows the device name opens the rename view.
        Ui.Press(p.Main, await Ui.WaitFind<Label>(p.View, l => l.Content as string == "EL15"));
        Assert.True(rename.IsVisible);
        try
        {
            rename.FindControl<TextBox>("inputEntry").Text = "Load2";
            Ui.Click(await Ui.WaitFind<Button>(rename, b => b.Content as string == "确定"));
            Assert.True(await TestSetup.WaitFor(() => p.Dev.Name == "Load2" && p.Vm.BleName == "Load2"));
        }
        finally
        {
            // Runs even when an assertion fails, so later tests can still find the device as
            // "EL15".
            BleHub.Hub.Find("Load2").Name = "EL15";
        }
    }

    [AvaloniaFact]
    public async Task Chart_of_volt_amp_watt_selects_lines_saves_and_clears()
    {
        var p = await Open();
        var chart = Chart(p);
        Assert.True(await TestSetup.WaitFor(() => chart.LineModels[0].PointCount > 5));

        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[1]));
        var select = p.View.FindControl<ChartTypeViewSelect>("subview_charttype");
        Assert.True(select.IsVisible);
        Ui.Click(await Ui.WaitFind<Button>(select, b => b.Content as string == "电流"));
        // Choosing that chart type shows only the second of the three lines and closes the
        // selector.
        Assert.Equal([false, true, false], chart.LineModels.Select(l => l.IsShow));
        Assert.False(select.IsVisible);

        var folder = Path.Combine(AppContext.BaseDirectory, "EL15");
        int before = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[2]));
        Assert.True(await TestSetup.WaitFor(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == before + 1));
        var rows = File.ReadAllLines(Directory.GetFiles(folder).OrderBy(File.GetLastWriteTime).Last());
        // The header has an empty first column and then the three units. Each data row also has
        // four columns.
        Assert.Equal(",V,A,W", rows[0]);
        Assert.Equal(4, rows[1].Split(',').Length);

        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[0]));
        // The first chart button stops the chart. The clear button then empties the line.
        Assert.NotEqual(WorkStatus.Run, chart.Workstatus);
        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[3]));
        Assert.Equal(0, chart.LineModels[0].PointCount);
    }

    [AvaloniaFact]
    public async Task Ble_icon_asks_in_a_dialog_then_disconnects_and_connects()
    {
        var p = await Open();
        // the program runs under the desktop lifetime, whose main window MessageBox.ShowDialog asks for
        typeof(Application).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Single(f => f.FieldType == typeof(IApplicationLifetime))
            .SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = p.Main });
        // The BLE icon is the 25-wide image in row 0, column 2.
        var icon = Ui.Find<Image>(p.View).Single(i => Grid.GetColumn(i) == 2 && Grid.GetRow(i) == 0 && i.Width == 25);
        var info = p.View.FindControl<TipInfo>("subview_tipinfo");

        Ui.Press(p.Main, icon);
        // The confirmation appears as a TipViewWindow owned by the main window.
        var ask = await TestSetup.WaitFor(() => p.Main.OwnedWindows.OfType<TipViewWindow>().Any()) ? p.Main.OwnedWindows.OfType<TipViewWindow>().Single() : null;
        Ui.Click(ask.FindControl<Button>("btn_ok"));
        // Confirming disconnects the load and shows the disconnect message in the info view.
        Assert.True(await TestSetup.WaitFor(() => !p.Par.bleConn && info.IsVisible && info.FindControl<TextBlock>("lab_tip").Text == "设备已经断开"));

        // Hides the info view before asking to reconnect.
        Ui.Press(p.Main, info);
        Ui.Press(p.Main, icon);
        Assert.True(await TestSetup.WaitFor(() => p.Main.OwnedWindows.OfType<TipViewWindow>().Any()));
        Ui.Click(p.Main.OwnedWindows.OfType<TipViewWindow>().Single().FindControl<Button>("btn_ok"));
        // Both the parameters and the device must report the connection again.
        Assert.True(await TestSetup.WaitFor(() => p.Par.bleConn && p.Dev.State));
    }

    /// <summary>
    /// Builds a real-time reply frame with function 0xA8 for DevIndex 1. Seven header bytes carry
    /// the timer at offset 1, the work mode at 5 and the measurement mode at 6. Then come voltage
    /// 12.0 and current 2.0 as floats, then v1 as a float. v2 is written as an int when the timer
    /// is 1 and measurement is 1, and as a float otherwise. v3 is written as a float divided by
    /// 1000 in battery mode 2 with work mode 1, and as an int otherwise.
    /// </summary>
    static FrameEntity RealTime(byte measurement, byte workMode, byte timer, float v1, float v2, int v3)
    {
        var data = new List<byte> { 0, timer, 0, 1, 0, workMode, measurement };
        data.AddRange(BitConverter.GetBytes(12.0f));
        data.AddRange(BitConverter.GetBytes(2.0f));
        data.AddRange(BitConverter.GetBytes(v1));
        data.AddRange(timer == 1 && measurement == 1 ? BitConverter.GetBytes((int)v2) : BitConverter.GetBytes(v2));
        data.AddRange(measurement == 2 && workMode == 1 ? BitConverter.GetBytes((float)v3 / 1000) : BitConverter.GetBytes(v3));
        return new FrameEntity { Flag = 0xFF, DevIndex = 1, Dev = 0xFFFF, FrameFunction = 0xA8, DataLenght = (ushort)data.Count, Data = data.ToArray() };
    }

    /// <summary>
    /// The expected strings follow from the raw values. 75 s reads "00:01:15", 90 as an int reads
    /// "00:01:30" and 3600 reads "01:00:00". In battery mode, 1500 reads "1.5000Ah". In the last
    /// row 2000 is sent as 2.0 and shown as "2000mA".
    /// </summary>
    [AvaloniaTheory]
    [InlineData(1, 0, 0, 2.5f, 31.5f, 75, "2.5A", "31.50℃", "00:01:15")]
    [InlineData(1, 3, 1, 40f, 90, 3600, "40.0W", "00:01:30", "01:00:00")]
    [InlineData(2, 0, 0, 1500f, 18000f, 61, "1.5000Ah", "18.0000Wh", "00:01:01")]
    [InlineData(2, 1, 0, 100f, 2f, 2000, "100mΩ", "2000mA", "2000mA")]
    public async Task Real_time_reply_is_decoded_per_measurement_and_work_mode(byte measurement, byte workMode, byte timer, float v1, float v2, int v3,
        string tile1, string tile2, string tile3)
    {
        var cmd = new ManageCMD();
        // DevConnIndex 1 matches the frame's DevIndex, so the reply can be routed to this object.
        var el15 = new ManageCMD_EL15(cmd) { devModel = new DevModel { DevConnIndex = 1 } };
        // The view model shares the parameters object, so the tiles reflect the decoded values.
        var vm = new MainViewModel_EL15 { Parameters = el15.Parameters };

        var pending = el15.GetRealTimeData();
        // Gives the request time to register before its reply is fed in.
        await Task.Delay(50);
        cmd.ReceFrame(RealTime(measurement, workMode, timer, v1, v2, v3));

        Assert.Equal(APPState.APPState_OK, await pending);
        Assert.Equal((12.0f, 2.0f), (el15.Parameters.Voltage, el15.Parameters.Current));
        Assert.Equal((tile1, tile2, tile3), (vm.ParValStr1, vm.ParValStr2, vm.ParValStr3));
    }
}
