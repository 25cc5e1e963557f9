/*
 * Drives the DM40 multimeter page end to end and then checks ParametersDM40 on its own. Open uses
 * the shared Ui helper to show the page for the connected "DM40C". It returns the page's view
 * model, the command object's parameters and the device together, and only once BleName is
 * non-empty. Each UI test clicks a button found through its view-model item, then polls with
 * TestSetup.WaitFor until both the parameters and the view model reflect the change. Several tests
 * end by selecting the voltage gear, which other tests also select first. The last three tests set
 * parameter fields directly and read the gear settings or display strings derived from them.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAProtocol.DM40;
using TELTAFEN.ObdeZo.Waveform;
using TELTAFEN.ViewModels;
using Xunit;

namespace TELTAFEN.Tests;

public class DM40Tests
{
    record Page(MainView Main, MainViewModel_DM40 Vm, ParametersDM40 Par, DM40MainView View, BELMEZAProtocol.DevModel Dev);

    static async Task<Page> Open()
    {
        // OpenPage also yields a view model that these tests do not need, so it is discarded.
        var (main, _, dev, view) = await Ui.OpenPage<DM40MainView>("DM40C");
        var vm = (MainViewModel_DM40)view.DataContext;
        var par = ((ManageCMD_DM40)dev.ManageDevCMD).Parameters;
        // Parameters count as filled once the device name has arrived. Tests read them only after
        // this point.
        Assert.True(await TestSetup.WaitFor(() => par.BleName != ""));
        return new Page(main, vm, par, view, dev);
    }

    /// <summary>
    /// Matches by reference to the item, so the item must come from this page's own view model.
    /// </summary>
    static Task<Button> Button(Page p, DM40BtnUIDataItem item) => Ui.WaitFind<Button>(p.View, b => b.DataContext == item);

    /// <summary>Switches to the gear, unless it is on already (a press then would cycle its mode).</summary>
    static async Task Gear(Page p, int button, byte gear)
    {
        if (p.Par.GearValue == gear) return;
        Ui.Click(await Button(p, p.Vm.BtnDataItems[button]));
        // Waits for both the instrument's gear and the button highlight, since they update
        // separately.
        Assert.True(await TestSetup.WaitFor(() => p.Par.GearValue == gear && p.Vm.BtnDataItems[button].BgColor == ColorHelper.BgSelBrush));
    }

    static WaveformUIModel Chart(Page p) => p.View.FindControl<BELMEZA_WaveForm>("belmeza_wave").model;

    [AvaloniaFact]
    public async Task Live_reading_follows_the_instrument()
    {
        var p = await Open();
        // Hold would freeze the reading this test waits to see change, so it is released first.
        // Button 0 toggles hold, as Hold_and_rel shows.
        if (p.Par.Hold == 1) Ui.Click(await Button(p, p.Vm.BtnDataItems[0]));
        await Gear(p, 4, ParametersDM40.AppGear.GearVol);

        var main = p.View.FindControl<TextBlock>("lab_main");
        string first = p.Vm.MainValueStr;
        // The reading must change from the first value seen, and the label must show the view
        // model's string, before it is parsed.
        Assert.True(await TestSetup.WaitFor(() => p.Vm.MainValueStr != first && main.Text == p.Vm.MainValueStr));
        Assert.InRange(double.Parse(main.Text), 0.1, 1000);
        Assert.Equal("RUN", p.Vm.IsRunStr);
        // The range label is the VoltageRange entry at the current GearRange index.
        Assert.Equal(p.Par.VoltageRange[p.Par.GearRange], p.Vm.GearStrStr);
        Assert.Equal("DM40C", p.Vm.BleName);
    }

    [AvaloniaFact]
    public async Task Function_buttons_switch_the_gear_and_a_second_press_cycles_its_mode()
    {
        var p = await Open();
        await Gear(p, 6, ParametersDM40.AppGear.GearRes);
        // Only the newly chosen function button is highlighted. The voltage button reverts to the
        // default brush.
        Assert.True(await TestSetup.WaitFor(() => p.Vm.BtnDataItems[6].BgColor == ColorHelper.BgSelBrush
                                                 && p.Vm.BtnDataItems[4].BgColor == ColorHelper.BgDefBrush));
        byte mode = p.Par.GearMode;

        Ui.Click(await Button(p, p.Vm.BtnDataItems[6]));

        // A second press on the active gear flips GearMode: 0 becomes 1, and any other mode
        // becomes 0.
        Assert.True(await TestSetup.WaitFor(() => p.Par.GearMode == (mode == 0 ? 1 : 0)));
        // Moves to another gear and then back to voltage, so the test ends on the voltage gear.
        await Gear(p, 8, 4);
        await Gear(p, 4, ParametersDM40.AppGear.GearVol);
    }

    [AvaloniaFact]
    public async Task Range_view_sets_the_range_and_the_mode()
    {
        var p = await Open();
        await Gear(p, 4, ParametersDM40.AppGear.GearVol);
        var range = p.View.FindControl<DM40VoltageRange>("subview_voltage");

        // Pressing the gear label opens the range view synchronously.
        Ui.Press(p.Main, p.View.FindControl<TextBlock>("lab_gear"));
        Assert.True(range.IsVisible);

        Ui.Click(range.FindControl<Button>("b0"));
        // Button b0 picks range 0, which the page shows as "600mV". The pressed button is
        // highlighted.
        Assert.True(await TestSetup.WaitFor(() => p.Par.GearRange == 0 && p.Vm.GearStrStr == "600mV"
                                                 && range.FindControl<Button>("b0").Background == ColorHelper.BgSelBrush));
        Ui.Click(range.FindControl<Button>("b8"));
        Assert.True(await TestSetup.WaitFor(() => p.Par.GearMode == 0 && range.FindControl<Button>("b8").Background == ColorHelper.BgSelBrush));
        Ui.Click(range.FindControl<Button>("b5"));
        // After b5 the range label reads "AUTO".
        Assert.True(await TestSetup.WaitFor(() => p.Vm.GearStrStr == "AUTO"));
    }

    [AvaloniaFact]
    public async Task Hold_and_rel_toggle_on_the_instrument()
    {
        var p = await Open();
        byte hold = p.Par.Hold, rel = p.Par.Rel;

        Ui.Click(await Button(p, p.Vm.BtnDataItems[0]));
        // Hold toggles, and the run label reads "HOLD" when hold was off before the press and
        // "RUN" otherwise.
        Assert.True(await TestSetup.WaitFor(() => p.Par.Hold != hold && p.Vm.IsRunStr == (hold == 0 ? "HOLD" : "RUN")));
        Ui.Click(await Button(p, p.Vm.BtnDataItems[3]));
        Assert.True(await TestSetup.WaitFor(() => p.Par.Rel != rel));

        Ui.Click(await Button(p, p.Vm.BtnDataItems[0]));
        Ui.Click(await Button(p, p.Vm.BtnDataItems[3]));
        // A second press on each button restores both values as they were at the start.
        Assert.True(await TestSetup.WaitFor(() => p.Par.Hold == hold && p.Par.Rel == rel));
    }

    [AvaloniaFact]
    public async Task Quick_record_fills_the_next_slot_and_clears()
    {
        var p = await Open();
        if (p.Par.Hold == 1) Ui.Click(await Button(p, p.Vm.BtnDataItems[0]));
        Assert.True(await TestSetup.WaitFor(() => p.Par.Hold == 0));

        Ui.Click(await Button(p, p.Vm.BtnDataItems[1]));
        // Two quick records fill slots 0 and 1. Only the newest slot is coloured "#FF9800", and
        // the earlier one goes back to "White".
        Ui.Click(await Button(p, p.Vm.BtnDataItems[1]));

        Assert.NotEqual("", p.Vm.DataItems[1].Value);
        Assert.Equal("#FF9800", p.Vm.DataItems[1].Color);
        Assert.Equal("White", p.Vm.DataItems[0].Color);
        Assert.Equal("", p.Vm.DataItems[2].Value);
        Ui.Click(await Button(p, p.Vm.BtnDataItems[2]));
        // Button 2 empties every slot.
        Assert.All(p.Vm.DataItems, d => Assert.Equal("", d.Value));
    }

    [AvaloniaFact]
    public async Task Chart_draws_the_reading_in_its_unit_and_starts_stops_and_clears()
    {
        var p = await Open();
        var chart = Chart(p);
        await Gear(p, 6, ParametersDM40.AppGear.GearRes);
        // The line's unit follows the instrument's unit once the resistance gear is active. More
        // than two points shows that drawing goes on.
        Assert.True(await TestSetup.WaitFor(() => chart.LineModels[0].Unit == p.Par.GetUnit(p.Par.MainValueUnit) && chart.LineModels[0].PointCount > 2));

        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[0]));
        // The first chart button stops the chart and a second press runs it again.
        Assert.NotEqual(WorkStatus.Run, chart.Workstatus);
        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[0]));
        Assert.Equal(WorkStatus.Run, chart.Workstatus);

        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[3]));
        // The clear button empties the line at once.
        Assert.Equal(0, chart.LineModels[0].PointCount);
        await Gear(p, 4, ParametersDM40.AppGear.GearVol);
    }

    [AvaloniaFact]
    public async Task Save_writes_the_chart_as_csv_under_the_DM40_folder()
    {
        var p = await Open();
        var folder = Path.Combine(AppContext.BaseDirectory, "DM40");
        // Files from earlier runs may exist, so the test counts them and expects exactly one more.
        int before = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
        Assert.True(await TestSetup.WaitFor(() => Chart(p).LineModels[0].PointCount > 5));

        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[2]));

        Assert.True(await TestSetup.WaitFor(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == before + 1));
        var rows = File.ReadAllLines(Directory.GetFiles(folder).OrderBy(File.GetLastWriteTime).Last());
        // The header row has an empty first column followed by the line's unit.
        Assert.StartsWith("," + Chart(p).LineModels[0].Unit + ",", rows[0]);
        Assert.True(rows.Length > 5);
        // Saving also opens a tip window owned by the main window.
        Assert.True(await TestSetup.WaitFor(() => p.Main.OwnedWindows.OfType<TipViewWindow>().Any()));
    }

    [AvaloniaFact]
    public async Task Rename_sends_the_name_and_the_page_and_device_list_show_it()
    {
        var p = await Open();
        var rename = p.View.FindControl<SetBleNameDM40>("subview_setname");
        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[1]));
        Assert.True(rename.IsVisible);
        try
        {
            rename.FindControl<TextBox>("inputEntry").Text = "Bench1";
            Ui.Click(await Ui.WaitFind<Button>(rename, b => (string)b.Content == "确定"));
            Assert.True(await TestSetup.WaitFor(() => p.Dev.Name == "Bench1" && p.Vm.BleName == "Bench1"));
        }
        finally
        {
            // Runs even when an assertion fails, so later tests can still find the device as
            // "DM40C".
            BleHub.Hub.Find("Bench1").Name = "DM40C";
        }
    }

    [AvaloniaFact]
    public async Task Ble_icon_disconnects_and_connects_after_confirming()
    {
        var p = await Open();
        var tip = p.View.FindControl<TipView>("subview_tip");
        var info = p.View.FindControl<TipInfo>("subview_tipinfo");
        var icon = p.View.FindControl<Image>("img_ble");

        Ui.Press(p.Main, icon);
        await Ui.Confirm(tip);
        // Disconnecting shows a message in the info view and clears bleConn.
        Assert.True(await TestSetup.WaitFor(() => !p.Par.bleConn && info.IsVisible && info.FindControl<TextBlock>("lab_tip").Text == "设备已经断开"));
        await Task.Delay(2000); // the page greets a reconnection only after more than ten missed heartbeats

        // Pressing the info view hides it before the reconnect.
        Ui.Press(p.Main, info);
        Assert.False(info.IsVisible);
        Ui.Press(p.Main, icon);
        await Ui.Confirm(tip);
        Assert.True(await TestSetup.WaitFor(() => p.Par.bleConn && info.FindControl<TextBlock>("lab_tip").Text == "蓝牙连接正常"));
    }

    [AvaloniaFact]
    public void Voltage_button_cycles_DC_AC_and_AC_plus_DC_except_on_the_A_model()
    {
        // The expectations are built from these set values, not from what the instrument reports.
        var par = new ParametersDM40 { GearValue = 0, GearRange = 3, GearMode = 2 };
        par.SetGearVoltage();
        // From mode 2 a press gives mode 0 and keeps range 3 on the voltage gear.
        Assert.Equal((0, 3, 0), (par.SetGearValue, par.SetGearRange, par.SetGearMode));
        par.GearMode = 1;
        par.SetGearVoltage();
        // Mode 1 steps on to mode 2.
        Assert.Equal(2, par.SetGearMode);

        par.DevModel = 0x41;
        par.SetGearVoltage();
        // With DevModel 0x41, mode 1 wraps to 0 instead of going on to 2.
        Assert.Equal(0, par.SetGearMode);

        par.GearValue = 2;
        par.SetGearVoltage();
        // Coming from another gear, voltage starts at range 6 and mode 0.
        Assert.Equal((0, 6, 0), (par.SetGearValue, par.SetGearRange, par.SetGearMode));
    }

    [AvaloniaFact]
    public void Resistance_button_keeps_and_toggles_its_own_mode()
    {
        var par = new ParametersDM40 { GearValue = 0, Rgearmode = 1 };
        par.SetGearResistance();
        // Coming from another gear, resistance starts at range 6 with the mode stored in
        // Rgearmode.
        Assert.Equal((2, 6, 1), (par.SetGearValue, par.SetGearRange, par.SetGearMode));

        par.GearValue = 2;
        par.GearRange = 4;
        par.SetGearResistance();
        // Already on resistance, the range stays 4 and the mode toggles from 1 to 0.
        Assert.Equal((2, 4, 0), (par.SetGearValue, par.SetGearRange, par.SetGearMode));
    }

    [AvaloniaFact]
    public void Main_value_is_decoded_with_sign_power_and_overload()
    {
        var par = new ParametersDM40();
        par.Init();
        par.GearValue = 0;
        par.MainValueUnit = 1;
        par.MainValue = 1234;
        par.MainValuePower = 3;
        par.MainValueSign = 1;
        // 1234 with power 3 gives 1234 / 10³ = 1.234, negated by sign 1. The expectation is
        // formatted in the current culture, as the parameters format it.
        Assert.Equal((-1.234).ToString("0.000"), par.MainValueStr);
        Assert.Equal(-1.234f, par.MainValueR, 3);

        par.MainValueSign = 0;
        par.MainValuePower = 1;
        // Power 1 gives 123.4 with one decimal. MainShowStr appends the unit "V".
        Assert.Equal(123.4.ToString("0.0"), par.MainValueStr);
        Assert.Equal(123.4.ToString("0.0") + "V", par.MainShowStr);

        par.MainValue = 0xFFFF;
        // 0xFFFF reads as overload and shows as ParametersDM40.OL. MainShowStr then reads "0LV".
        Assert.Equal(ParametersDM40.OL, par.MainValueStr);
        Assert.Equal("0LV", par.MainShowStr);
    }
}
