/*
 * Code-behind for an HP15 settings panel. Button clicks go to the shared ManageCMD_HP15 command
 * object, and the returned APPState is reported in a message box. The host must assign manageCMD
 * and parameters before Show or any handler runs, because they are used without null checks. Show
 * makes the panel visible, rebinds the view model, loads reflow data and refreshes the bound
 * properties. Closing the panel reloads either reflow or thermostat data, depending on
 * InterfaceState, and a chart selector toggles which of two waveform lines are drawn.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using TELTAFEN.BELMEZAProtocol.HP15;
using TELTAFEN.BELMEZAUtils;
using TELTAFEN.ViewModels;
using APPConstUtils = TELTAFEN.APPConstUtils;

namespace TELTAFEN;

public partial class HP15SetView : UserControl
{
    private bool isInit = true;
    /// <summary>
    /// Holds the result of the last set command; TipOK_Err reads this field, so each click handler
    /// assigns it before awaiting TipOK_Err.
    /// </summary>
    private APPConstUtils.APPState state;

    public HP15SetView()
    {
        InitializeComponent();
        // The auto-property is still null at this point in a new instance, so a view model is
        // always created here; a host may replace it later, and Show rebinds DataContext to the
        // current one.
        if (viewModel == null)
        {
            viewModel = new MainViewModel_HP15();
        }

        this.DataContext = viewModel;
    }

    public ManageCMD_HP15 manageCMD { get; set; }
    public ParametersHP15 parameters { get; set; }
    public MainViewModel_HP15 viewModel { get; set; }
    public ObdeZo.Waveform.WaveformUIModel model { get; set; }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
    }

    public async void Show()
    {
        this.IsVisible = true;
        this.DataContext = viewModel;
        // Waits 300 ms after becoming visible before requesting reflow data, then redraws and
        // refreshes all parameter properties so bindings pick up the current values.
        await Task.Delay(300);
        await manageCMD.GetReflow_HP15();
        this.InvalidateVisual();
        isInit = false;

        parameters.RefreshAllProperties();
    }

    private async void OnCloseClicked(object sender, RoutedEventArgs e)
    {
        // The panel is hidden before the await, so it disappears even while the reload is still
        // pending.
        this.IsVisible = false;
        // InterfaceState 1 reloads reflow data and 2 reloads thermostat data; any other value
        // sends no command.
        if (this.parameters.InterfaceState == 1)
        {
            await manageCMD.GetReflow_HP15();
        }
        else if (this.parameters.InterfaceState == 2)
        {
            await manageCMD.GetThermostat();
        }
    }

    private void TxbBleName_TextInput(object sender, TextInputEventArgs e)
    {
        string inputStr = e.Text;
        foreach (char c in inputStr)
        {
            // One bad character rejects the whole input chunk, because setting Handled stops the
            // text from being inserted. For example "ab-c" is dropped entirely while "ab_c"
            // passes; char.IsLetterOrDigit also accepts non-Latin Unicode letters.
            if (!char.IsLetterOrDigit(c) && c != '_')
            {
                e.Handled = true;
                return;
            }
        }
    }

    private async void Btn_SetBleName_Click(object sender, RoutedEventArgs e)
    {
        parameters.BleName = txb_bleName.Text;
        state = await manageCMD.SetBleName();
        // The name is cleared once the command returns, whatever state it reported.
        parameters.BleName = string.Empty;
        await TipOK_Err();
    }

    private async void OnSetReflowSetClicked(object sender, RoutedEventArgs e)
    {
        state = await manageCMD.SetReflow_HP15();
        await TipOK_Err();
    }

    private async void OnSetThermostatT1Clicked(object sender, RoutedEventArgs e)
    {
        state = await manageCMD.SetThermostatT1();
        await TipOK_Err();
    }

    private async void OnSetThermostatT2Clicked(object sender, RoutedEventArgs e)
    {
        state = await manageCMD.SetThermostatT2();
        await TipOK_Err();
    }

    private async void OnSetThermostatT3Clicked(object sender, RoutedEventArgs e)
    {
        state = await manageCMD.SetThermostatT3();
        await TipOK_Err();
    }

    private async Task TipOK_Err()
    {
        // Only APPState_OK shows the success text; every other state shows the failure text.
        if (state == APPConstUtils.APPState.APPState_OK)
        {
            await MessageBox.Show(this, "设置成功！");
        }
        else
        {
            await MessageBox.Show(this, "设置失败！");
        }
    }

    private async void Border_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
    }

    private async void ThermostatT1_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
    {
    }

    private async void ThermostatT2_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
    {
    }

    private async void ThermostatT3_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
    {
    }

    private async void SetReflow_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
    {
    }

    private void ChartSel_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (model == null)
        {
            return;
        }

        model.SetLineShow(0, viewModel.ChartSel == 0 || viewModel.ChartSel == 1);
        model.SetLineShow(1, viewModel.ChartSel == 0 || viewModel.ChartSel == 2);
    }

    private async void HeatingTemperature_ValueChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Every change to this value sends the reflow setting at once, and no result message is
        // shown.
        await manageCMD.SetReflow_HP15();
    }

    private void HeatingTime_ValueChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
    }

    private void HousingTemperature_ValueChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
    }

    private void HousingTime_ValueChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
    }

    private void WeldingTemperature_ValueChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
    }

    private void WeldingTime_ValueChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
    }

    private void CoolingTemperature_ValueChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
    }

    private void CoolingTime_ValueChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
    }
}
