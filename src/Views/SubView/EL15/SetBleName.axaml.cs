/*
 * A dialog that edits the device's Bluetooth name: the field is filled from the parameters when
 * the control loads, and confirming writes the text back and sends it before hiding.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TELTAFEN.BELMEZAProtocol.EL15;

namespace TELTAFEN;

public partial class SetBleName : UserControl
{
    public ManageCMD_EL15 manageCMD { get; set; }
    public ParametersEL15 parameters { get; set; }

    public SetBleName()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // parameters must be assigned before the control loads.
        inputEntry.Text = parameters.BleName;
    }

    private async void Button_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            parameters.BleName = inputEntry.Text;
            // Blocks repeat clicks while the send is pending; the finally block re-enables the
            // control whether it succeeds or throws.
            IsEnabled = false;
            await manageCMD.SetBleName();
            // The stored name is cleared on both success and failure, so it holds the typed text
            // only during the send.
            parameters.BleName = string.Empty;
            IsVisible = false;
        }
        catch (Exception ex)
        {
            parameters.BleName = string.Empty;
            // The dialog stays open after a failure so the name can be retried.
            await BELMEZAUtils.MessageBox.Show(this, Strings.Strings.Tip_SetFail + ex.Message);
        }
        finally
        {
            IsEnabled = true;
        }
    }

    private void Button_Click_1(object? sender, RoutedEventArgs e)
    {
        this.IsVisible = false;
    }

    private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        this.IsVisible = false;
    }
}
