/*
 * Edits one EL15 parameter in an inline popup: ShowPopup fills and shows it, and the confirm
 * handler parses the number, writes it into the shared parameters object, sends it through cmd and
 * hides the popup on an OK result. Both cmd and parameters must be assigned before confirming.
 */
using Avalonia.Controls;
using Avalonia.Input;
using System;
using TELTAFEN.APPConstUtils;

namespace TELTAFEN;

/// <summary>
/// Interaction logic for EL15SetParView.xaml
/// </summary>
public partial class EL15SetParView : UserControl
{
    public BELMEZAProtocol.EL15.ManageCMD_EL15 cmd;
    public BELMEZAProtocol.EL15.ParametersEL15 parameters;
    public EL15SetParView()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLoaded(e);
    }
    private async void Button_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        try
        {
            // Input that does not parse returns without any message, leaving the popup open with
            // the typed text.
            if(!float.TryParse(txb_input.Text,out var newPar))
            {
                return;
            }
            // Starting at OK means that in any mode not matched below nothing is sent, yet the
            // popup still closes.
            var iResult = APPState.APPState_OK;
            if (parameters.MeasurementMode == 1)
            {
                parameters.MeasurementPar = newPar;
                iResult = await cmd.SetMeasurementPar();
            }
            else if(parameters.MeasurementMode == 2 && parameters.WorkMode == 0)
            {
                parameters.BatteryDischargeCurrent = newPar;
                iResult = await cmd.SetBatteryDischargeCurrent();
            }

            // A non-OK result or an exception leaves the popup open for another try.
            if (iResult == APPState.APPState_OK)
            {
                this.IsVisible = false;
            }
        }
        catch (Exception ex)
        {
            await BELMEZAUtils.MessageBox.Show(this, Strings.Strings.Tip_SetFail + ex.Message);
        }
        finally
        {
            this.IsEnabled = true;
        }
    }
    private async void Button_Click_1(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Closes without touching parameters or sending anything.
        this.IsVisible = false;
    }

    private async void Border_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {

    }

    public void ShowPopup(string title, string currentValue, string unit)
    {
        this.IsVisible = true;
        this.txb_title.Text = title;
        txb_input.Text = currentValue;
        this.txb_unit.Text = unit;
    }
}
