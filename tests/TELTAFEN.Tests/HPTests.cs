/*
 * Runs the HP15 and HP20 pages against BleHub.HotPlate platforms, reaching the view model and
 * parameters through dynamic so one test body serves both page types. Open sets the platform's
 * interface state, opens the page through Ui.OpenPage, and waits until the parameters show that
 * state and a name. The UI tests then click buttons found by their bound items, press tiles,
 * change platform values directly, and poll with TestSetup.WaitFor. The last two tests skip the UI
 * and answer ManageCMD requests with hand-built replies to check decoding and encoding.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using DorleDor.BELMEZAProtocol;
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAProtocol;
using TELTAFEN.BELMEZAProtocol.HP15;
using TELTAFEN.BELMEZAProtocol.HP20;
using TELTAFEN.BELMEZAUtils;
using TELTAFEN.ObdeZo.Waveform;
using TELTAFEN.ViewModels;
using Xunit;

namespace TELTAFEN.Tests;

/// <summary>The HP15 and HP20 pages are near copies: each test runs on both.</summary>
public class HPTests
{
    /// <summary>
    /// Groups what one opened page gives a test; Vm and Par are dynamic because each device has its
    /// own types with the same member names.
    /// </summary>
    record Page(MainView Main, UserControl View, dynamic Vm, dynamic Par, DevModel Dev, BleHub.HotPlate Plate);

    static async Task<Page> Open(string name, int interfaceState)
    {
        // The interface state is set on the platform before the page opens, so the page's first
        // reads already carry it.
        var plate = (BleHub.HotPlate)BleHub.Hub.Find(name);
        plate.InterfaceState = interfaceState;
        var (main, _, dev, view) = await Ui.OpenPage<UserControl>(name);
        dynamic par = ((dynamic)dev.ManageDevCMD).Parameters;
        var page = new Page(main, view, view.DataContext, par, dev, plate);
        Assert.True(await TestSetup.WaitFor(() => (int)page.Par.InterfaceState == interfaceState && (string)page.Par.BleName != ""));
        return page;
    }

    /// <summary>
    /// A button is recognised by the list item it is bound to, not by its caption.
    /// </summary>
    static Task<Button> Button(Page p, object item) => Ui.WaitFind<Button>(p.View, b => b.DataContext == item);

    /// <summary>
    /// The target tile is the only 40-point TextBlock on an opaque black background; Single fails
    /// if none or several match.
    /// </summary>
    static TextBlock TargetTile(Page p) =>
        Ui.Find<TextBlock>(p.View).Single(t => t.FontSize == 40 && t.Background is ISolidColorBrush { Color.R: 0, Color.G: 0, Color.B: 0, Color.A: 255 });

    static WaveformUIModel Chart(Page p) => p.View.FindControl<BELMEZA_WaveForm>("belmeza_wave").model;

    [AvaloniaTheory]
    [InlineData("HP15")]
    [InlineData("HP20")]
    public async Task Live_values_follow_the_platform(string name)
    {
        var p = await Open(name, 2);

        // StateStr is "T" plus BackflowState + 1, so state 1 shows "T2"; the tile must show
        // TargetTempStr, which starts with the numeric TargetTemp.
        Assert.True(await TestSetup.WaitFor(() => (string)p.Vm.StateStr == "T" + ((int)p.Par.BackflowState + 1)
                                                 && TargetTile(p).Text == (string)p.Vm.TargetTempStr
                                                 && ((string)p.Vm.TargetTempStr).StartsWith(p.Par.TargetTemp.ToString())));
        string temp = p.Vm.PlatformTemperatureStr;
        Assert.InRange(int.Parse(temp), 20, 400);
        Assert.Equal(name, (string)p.Vm.BleName);
        Assert.True((bool)p.Vm.ShowBasic);
    }

    [AvaloniaTheory]
    [InlineData("HP15")]
    [InlineData("HP20")]
    public async Task Presets_switch_the_target_and_follow_the_platform(string name)
    {
        var p = await Open(name, 2);

        // Preset 1 must set BackflowState 1, make the target equal ThermostatT2, and give its
        // button the selected brush.
        Ui.Click(await Button(p, p.Vm.BtnDataItems_Basic[1]));
        Assert.True(await TestSetup.WaitFor(() => (int)p.Par.BackflowState == 1 && (int)p.Par.TargetTemp == (int)p.Par.ThermostatT2
                                                 && p.Vm.BtnDataItems_Basic[1].BgColor == ColorHelper.BgSelBrush));

        // Interface state 4 on the platform brings up the repair button set; Repair[3] sets state
        // 3, and Repair[0] returns to 0.
        p.Plate.InterfaceState = 4;
        Assert.True(await TestSetup.WaitFor(() => (bool)p.Vm.ShowRepair));
        Ui.Click(await Ui.WaitFind<Button>(p.View, b => b.DataContext == p.Vm.BtnDataItems_Repair[3]));
        Assert.True(await TestSetup.WaitFor(() => (int)p.Par.BackflowState == 3));
        Ui.Click(await Button(p, p.Vm.BtnDataItems_Repair[0]));
        Assert.True(await TestSetup.WaitFor(() => (int)p.Par.BackflowState == 0));
    }

    [AvaloniaTheory]
    [InlineData("HP15")]
    [InlineData("HP20")]
    public async Task Settings_rename_set_T1_choose_lines_and_closing_reads_back(string name)
    {
        var p = await Open(name, 2);
        var settings = p.View.FindControl<UserControl>("subview_setview");
        // BtnDownDataItems[1] opens the settings subview, which shares the page's view model.
        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[1]));
        Assert.True(await TestSetup.WaitFor(() => settings.IsVisible && settings.DataContext == p.Vm));
        await Ui.WaitFind<Button>(settings, b => b.Content as string == "设置");
        // There are two buttons with this caption: the first applies the name and the second
        // applies T1.
        var set = Ui.Find<Button>(settings).Where(b => b.Content as string == "设置").ToList();
        try
        {
            // The finally block restores the platform's name so later tests can still find it by
            // name.
            settings.FindControl<TextBox>("txb_bleName").Text = "Plate9";
            Ui.Click(set[0]);
            Assert.True(await TestSetup.WaitFor(() => p.Plate.Name == "Plate9" && (string)p.Vm.BleName == "Plate9"));
            await CloseMessages(p);
        }
        finally
        {
            p.Plate.Name = name;
        }

        // Chooses 180, or 170 if T1 is already 180, so the write is always a real change.
        ushort t1 = (ushort)(p.Par.ThermostatT1 == 180 ? 170 : 180);
        // The first NumericUpDown writes straight into ThermostatT1, as the next assert shows,
        // before anything is sent.
        Ui.Find<NumericUpDown>(settings).First().Value = t1;
        Assert.Equal(t1, (ushort)p.Par.ThermostatT1);
        Ui.Click(set[1]);
        // The message window appears once the set has finished, and by then the platform holds t1.
        Assert.True(await TestSetup.WaitFor(() => p.Main.OwnedWindows.OfType<TipViewWindow>().Any()));
        Assert.Equal(t1, p.Plate.Thermostat[0]);
        p.Plate.Thermostat[0] = (ushort)(t1 + 5); // changed on the platform while the settings are open

        // Index 1 of the only ComboBox shows the first chart line and hides the second; index 0
        // puts things back.
        Ui.Find<ComboBox>(settings).Single().SelectedIndex = 1;
        Assert.Equal([true, false], Chart(p).LineModels.Select(l => l.IsShow));
        Ui.Find<ComboBox>(settings).Single().SelectedIndex = 0;

        // Closing must read the thermostat back, so T1 becomes t1 + 5, the platform's later value,
        // not the value written.
        Ui.Click(Ui.Find<Button>(settings).First(b => b.Content as string == "✕"));
        Assert.True(await TestSetup.WaitFor(() => (ushort)p.Par.ThermostatT1 == t1 + 5 && !settings.IsVisible));
    }

    /// <summary>
    /// Waits until each message hides btn_cacle and then presses btn_ok; ToList takes a snapshot so
    /// closing windows does not change the collection being looped over.
    /// </summary>
    static async Task CloseMessages(Page p)
    {
        foreach (var w in p.Main.OwnedWindows.OfType<TipViewWindow>().ToList())
        {
            Assert.True(await TestSetup.WaitFor(() => !w.FindControl<Button>("btn_cacle").IsVisible));
            Ui.Click(w.FindControl<Button>("btn_ok"));
        }
    }

    [AvaloniaTheory]
    [InlineData("HP15")]
    [InlineData("HP20")]
    public async Task Target_temperature_sets_the_thermostat_value_or_the_reflow_stage(string name)
    {
        var p = await Open(name, 2);
        // Preset 0 makes target entry write thermostat T1.
        Ui.Click(await Button(p, p.Vm.BtnDataItems_Basic[0]));
        Assert.True(await TestSetup.WaitFor(() => (int)p.Par.BackflowState == 0));
        var popup = p.View.FindControl<UserControl>("subview_setparam");

        // 190 unless T1 is already 190, so the new value is always distinguishable.
        ushort value = (ushort)(p.Par.ThermostatT1 == 190 ? 195 : 190);
        // Pressing the tile opens the subview_setparam popup for typing a value.
        Ui.Press(p.Main, TargetTile(p));
        Assert.True(await TestSetup.WaitFor(() => popup.IsVisible));
        popup.FindControl<TextBox>("txb_input").Text = value.ToString();
        Ui.Click(await Ui.WaitFind<Button>(popup, b => b.Content as string == "确定"));
        Assert.True(await TestSetup.WaitFor(() => (int)p.Par.TargetTemp == value && TargetTile(p).Text.StartsWith(value.ToString())));
        await CloseMessages(p);
        Ui.Click(await Ui.WaitFind<Button>(popup, b => b.Content as string == "取消"));

        // With interface state 1 the page shows "PH", and a target entry goes into Reflow[0]
        // instead of a thermostat.
        p.Plate.InterfaceState = 1;
        Assert.True(await TestSetup.WaitFor(() => (int)p.Par.InterfaceState == 1 && (string)p.Vm.StateStr == "PH"));
        ushort heat = (ushort)(p.Par.TargetTemp == 140 ? 145 : 140);
        // The cool time is changed on the platform after the page has read the profile; the assert
        // after the write needs the platform's current value kept, not the page's older copy.
        ushort coolTime = (ushort)(p.Plate.Reflow[7] == 70 ? 75 : 70);
        p.Plate.Reflow[7] = coolTime; // changed on the platform after the page read the profile
        Ui.Press(p.Main, TargetTile(p));
        Assert.True(await TestSetup.WaitFor(() => popup.IsVisible));
        popup.FindControl<TextBox>("txb_input").Text = heat.ToString();
        Ui.Click(await Ui.WaitFind<Button>(popup, b => b.Content as string == "确定"));
        Assert.True(await TestSetup.WaitFor(() => (int)p.Par.TargetTemp == heat && p.Plate.Reflow[0] == heat));
        Assert.Equal(coolTime, p.Plate.Reflow[7]);
        await CloseMessages(p);
    }

    [AvaloniaTheory]
    [InlineData("HP15")]
    [InlineData("HP20")]
    public async Task Chart_starts_stops_clears_and_saves_temperature_and_power(string name)
    {
        var p = await Open(name, 2);
        var chart = Chart(p);
        // Saved charts go into a folder named after the device under the app base directory; the
        // file count taken first makes the one new file detectable.
        var folder = Path.Combine(AppContext.BaseDirectory, name);
        int before = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
        // More than five points guarantee the saved file has data rows.
        Assert.True(await TestSetup.WaitFor(() => chart.LineModels[0].PointCount > 5));

        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[2]));
        Assert.True(await TestSetup.WaitFor(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == before + 1));
        var rows = File.ReadAllLines(Directory.GetFiles(folder).OrderBy(File.GetLastWriteTime).Last());
        // The header has an empty first column, then ℃ and W; every row must have exactly three
        // comma-separated fields.
        Assert.Equal(",℃,W", rows[0]);
        Assert.All(rows.Skip(1), r => Assert.Equal(3, r.Split(',').Length));
        Assert.True(await TestSetup.WaitFor(() => p.Main.OwnedWindows.OfType<TipViewWindow>().Any()));
        await CloseMessages(p);

        // BtnDownDataItems[0] toggles recording: the first click stops it and the second restarts
        // it; [3] clears all points.
        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[0]));
        Assert.NotEqual(WorkStatus.Run, chart.Workstatus);
        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[0]));
        Assert.Equal(WorkStatus.Run, chart.Workstatus);
        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[3]));
        Assert.Equal(0, chart.LineModels[0].PointCount);
    }

    [AvaloniaTheory]
    [InlineData("HP15")]
    [InlineData("HP20")]
    public async Task Ble_icon_disconnects_and_connects_after_confirming(string name)
    {
        var p = await Open(name, 2);
        var tip = p.View.FindControl<TipView>("subview_tip");
        var info = p.View.FindControl<TipInfo>("subview_tipinfo");
        // The Bluetooth icon is the only 25×25 image in grid column 5.
        var icon = Ui.Find<Image>(p.View).Single(i => Grid.GetColumn(i) == 5 && i.Width == 25 && i.Height == 25);

        Ui.Press(p.Main, icon);
        await Ui.Confirm(tip);
        Assert.True(await TestSetup.WaitFor(() => !(bool)p.Par.BleConn && info.FindControl<TextBlock>("lab_tip").Text == "设备已经断开"));
        await Task.Delay(2000);

        Ui.Press(p.Main, info);
        Ui.Press(p.Main, icon);
        await Ui.Confirm(tip);
        Assert.True(await TestSetup.WaitFor(() => (bool)p.Par.BleConn && info.FindControl<TextBlock>("lab_tip").Text == "蓝牙连接正常"));
    }

    /// <summary>
    /// Uses device index 1 to match DevConnIndex = 1 given to the managers below.
    /// </summary>
    static FrameEntity Reply(byte fn, byte[] data) => new() { Flag = 0xFF, DevIndex = 1, Dev = 0xFFFF, FrameFunction = fn, DataLenght = (ushort)data.Length, Data = data };

    [AvaloniaTheory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Real_time_reply_decodes_state_target_timer_fan_and_unit(bool hp20)
    {
        var cmd = new ManageCMD();
        dynamic manager = hp20 ? new ManageCMD_HP20(cmd) : new ManageCMD_HP15(cmd);
        manager.devModel = new DevModel { DevConnIndex = 1 };
        manager.Parameters.InterfaceState = 2;
        // 300 | 2<<10 | 2<<12 = 300 + 2048 + 8192 = 10540; the asserts expect TargetTemp 300 and
        // BackflowState 2.
        ushort stateInfo = 300 | 2 << 10 | 2 << 12;
        // 5 | 3<<6 | 1<<13 | 1<<14 = 24773; the asserts expect 3 min 5 s, Fahrenheit, and the fan
        // on.
        ushort stateInfo2 = 5 | 3 << 6 | 1 << 13 | 1 << 14;
        // 0x2C, 0x01 is 300 low byte first, which is the expected PlatformTemperature.
        var data = new List<byte> { 0x2C, 0x01, 100 };
        // HP20 sends a two-byte field (F0 00 = 240) where HP15 sends one byte (200); these match
        // the expected InputVoltage.
        data.AddRange(hp20 ? [0xF0, 0x00] : [200]);
        data.AddRange([4, 50, (byte)stateInfo, (byte)(stateInfo >> 8), (byte)stateInfo2, (byte)(stateInfo2 >> 8)]);

        // The request must already be waiting before ReceFrame delivers the 0xAA reply, hence the
        // 50 ms delay.
        Task<APPState> pending = manager.GetRealTimeData();
        await Task.Delay(50);
        cmd.ReceFrame(Reply(0xAA, data.ToArray()));

        Assert.Equal(APPState.APPState_OK, await pending);
        dynamic par = manager.Parameters;
        Assert.Equal(300, (int)par.PlatformTemperature);
        Assert.Equal(300, (int)par.TargetTemp);
        Assert.Equal(2, (int)par.BackflowState);
        Assert.Equal(2, (int)par.InterfaceState);
        Assert.Equal((3, 5), ((int)par.HeatTimeMin, (int)par.HeatTimeSec));
        Assert.True(par.TempUnit);
        Assert.Equal(50, (int)par.HeatingPower);
        Assert.Equal(hp20 ? 240 : 200, (int)par.InputVoltage);
        Assert.True(Convert.ToBoolean(par.FanState));
    }

    [AvaloniaFact]
    public async Task HP15_reflow_profile_in_fahrenheit_adds_and_removes_the_offsets()
    {
        var cmd = new ManageCMD();
        var hp15 = new ManageCMD_HP15(cmd) { devModel = new DevModel { DevConnIndex = 1 } };
        // With TempUnit true, reading converts the temperatures, so the expected values differ
        // from the raw bytes.
        hp15.Parameters.TempUnit = true;
        byte[] profile = [10, 60, 20, 90, 30, 0, 40, 5, 120, 0];

        var get = hp15.GetReflow_HP15();
        await Task.Delay(50);
        cmd.ReceFrame(Reply(0xA7, profile));
        Assert.Equal(APPState.APPState_OK, await get);

        var par = hp15.Parameters;
        Assert.Equal((258, 60), ((int)par.HeatingTemperature, (int)par.HeatingTime));
        Assert.Equal((322, 90), ((int)par.HousingTemperature, (int)par.HousingTime));
        Assert.Equal((476, 40), ((int)par.WeldingTemperature, (int)par.WeldingTime));
        Assert.Equal((127, 120), ((int)par.CoolingTemperature, (int)par.CoolingTime));

        var set = hp15.SetReflow_HP15();
        await Task.Delay(50);
        // The write must send back exactly the bytes that were read, so the conversion
        // round-trips.
        Assert.Equal(profile, cmd.SendEntity.Data);
        cmd.ReceFrame(Reply(0xA6, []));
        Assert.Equal(APPState.APPState_OK, await set);
    }
}
