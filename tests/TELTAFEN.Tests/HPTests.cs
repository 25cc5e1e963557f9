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

/// <summary>The HP15 and HP20 pages are near copies: each job runs on both.</summary>
public class HPTests
{
    record Page(MainView Main, UserControl View, dynamic Vm, dynamic Par, DevModel Dev, BleHub.HotPlate Plate);

    static async Task<Page> Open(string name, int interfaceState)
    {
        var plate = (BleHub.HotPlate)BleHub.Hub.Find(name);
        plate.InterfaceState = interfaceState;
        var (main, _, dev, view) = await Ui.OpenPage<UserControl>(name);
        dynamic par = ((dynamic)dev.ManageDevCMD).Parameters;
        var page = new Page(main, view, view.DataContext, par, dev, plate);
        Assert.True(await TestSetup.WaitFor(() => (int)page.Par.InterfaceState == interfaceState && (string)page.Par.BleName != ""));
        return page;
    }

    static Task<Button> Button(Page p, object item) => Ui.WaitFind<Button>(p.View, b => b.DataContext == item);

    static TextBlock TargetTile(Page p) =>
        Ui.Find<TextBlock>(p.View).Single(t => t.FontSize == 40 && t.Background is ISolidColorBrush { Color.R: 0, Color.G: 0, Color.B: 0, Color.A: 255 });

    static WaveformUIModel Chart(Page p) => p.View.FindControl<BELMEZA_WaveForm>("belmeza_wave").model;

    [AvaloniaTheory]
    [InlineData("HP15")]
    [InlineData("HP20")]
    public async Task Live_values_follow_the_platform(string name)
    {
        var p = await Open(name, 2);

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

        Ui.Click(await Button(p, p.Vm.BtnDataItems_Basic[1]));
        Assert.True(await TestSetup.WaitFor(() => (int)p.Par.BackflowState == 1 && (int)p.Par.TargetTemp == (int)p.Par.ThermostatT2
                                                 && p.Vm.BtnDataItems_Basic[1].BgColor == ColorHelper.BgSelBrush));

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
    public async Task Settings_rename_set_T1_and_closing_reads_back(string name)
    {
        var p = await Open(name, 2);
        var settings = p.View.FindControl<UserControl>("subview_setview");
        Ui.Click(await Button(p, p.Vm.BtnDownDataItems[1]));
        Assert.True(await TestSetup.WaitFor(() => settings.IsVisible && settings.DataContext == p.Vm));
        await Ui.WaitFind<Button>(settings, b => b.Content as string == "设置");
        var set = Ui.Find<Button>(settings).Where(b => b.Content as string == "设置").ToList();
        try
        {
            settings.FindControl<TextBox>("txb_bleName").Text = "Plate9";
            Ui.Click(set[0]);
            Assert.True(await TestSetup.WaitFor(() => p.Plate.Name == "Plate9" && (string)p.Vm.BleName == "Plate9"));
        }
        finally
        {
            p.Plate.Name = name;
        }

        ushort t1 = (ushort)(p.Par.ThermostatT1 == 180 ? 170 : 180);
        Ui.Find<NumericUpDown>(settings).First().Value = t1;
        Assert.Equal(t1, (ushort)p.Par.ThermostatT1);
        Ui.Click(set[1]);
        Assert.True(await TestSetup.WaitFor(() => p.Main.OwnedWindows.OfType<TipViewWindow>().Any()));
        p.Par.ThermostatT1 = (ushort)0;

        Ui.Click(Ui.Find<Button>(settings).First(b => b.Content as string == "✕"));
        Assert.True(await TestSetup.WaitFor(() => (ushort)p.Par.ThermostatT1 == t1 && !settings.IsVisible));
    }
}
