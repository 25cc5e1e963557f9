/*
 * Provides a popup control that shows a title, a current value and a unit, and takes an unsigned
 * 16-bit value typed by the user. On confirm, the value is checked against the range held in the
 * parameters object, stored there, and sent with a set command through cmd. The field and command
 * used depend on parameters.InterfaceState and, when that is 1, on parameters.BackflowState.
 * ShowPopup makes the control visible and fills its text boxes, and the close button only hides
 * it. The host must assign cmd and parameters before the confirm button is clicked.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TELTAFEN.BELMEZAProtocol.HP20;
using TELTAFEN.BELMEZAUtils;
using TELTAFEN;
using Avalonia.Input;

namespace TELTAFEN
{
    public partial class HP20SetParView : UserControl
    {
        public HP20SetParView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Command sender used to push the value; the host must assign it, since the code uses it
        /// without a null check.
        /// </summary>
        public ManageCMD_HP20 cmd;
        /// <summary>
        /// Holds the current values and their min/max bounds; the chosen field is overwritten in
        /// place before the setter is called, and the setter is called without arguments.
        /// </summary>
        public DorleDor.BELMEZAProtocol.HP20.ParametersHP20 parameters;

        /// <summary>
        /// Result of the last command, read only within the same click.
        /// </summary>
        private APPConstUtils.APPState state;

        private async void Button_Click(object? sender, RoutedEventArgs e)
        {

            try
            {
                // Disabling the whole control blocks repeated clicks while awaits are pending; the
                // finally block re-enables it on every exit path, including early returns.
                this.IsEnabled = false;
                ushort v;
                // TryParse rejects empty, negative or non-numeric text and anything above 65535
                // (for example "70000"); such input returns silently with no message.
                bool isSuccess = ushort.TryParse(txb_input.Text, out v);
                if (!isSuccess)
                {
                    return;
                }
                if (parameters.InterfaceState == 2 || parameters.InterfaceState == 4)
                {
                    // Bounds are inclusive: with MinT 30 and MaxT 90, both 30 and 90 pass, while
                    // 91 shows the range message and sends nothing.
                    if (v < parameters.MinT || v > parameters.MaxT)
                    {
                        await MessageBox.Show(this, "参数范围错误" + $" {parameters.MinT}-{parameters.MaxT}");
                        return;
                    }
                    parameters.ThermostatT5 = v;
                    state = await cmd.SetThermostatT5();
                    if (state != APPConstUtils.APPState.APPState_OK)
                    {
                        await MessageBox.Show(this, Strings.Strings.Tip_SetFail + state.ToString());
                    }
                    else
                    {
                        await MessageBox.Show(this, "设置成功！");
                    }
                }
                else if (parameters.InterfaceState == 1)
                {
                    // Each case updates one temperature field after its own inclusive range check;
                    // the reflow command below runs after the switch whichever case was taken.
                    switch (parameters.BackflowState)
                    {
                        case 0:
                            if (v < parameters.MinHeatingTemperature || v > parameters.MaxHeatingTemperature)
                            {
                                await MessageBox.Show(this, "参数范围错误" + $" {parameters.MinHeatingTemperature}-{parameters.MaxHeatingTemperature}");
                                return;
                            }
                            parameters.HeatingTemperature = v;
                            break;
                        case 1:
                            if (v < parameters.MinHousingTemperature || v > parameters.MaxHousingTemperature)
                            {
                                await MessageBox.Show(this, "参数范围错误" + $"  {parameters.MinHousingTemperature}-{parameters.MaxHousingTemperature}");
                                return;
                            }
                            parameters.HousingTemperature = v;
                            break;
                        case 2:
                            if (v < parameters.MinWeldingTemperature || v > parameters.MaxWeldingTemperature)
                            {
                                await MessageBox.Show(this, "参数范围错误" + $" {parameters.MinWeldingTemperature}-{parameters.MaxWeldingTemperature}");
                                return;
                            }
                            parameters.WeldingTemperature = v;
                            break;
                        case 3:
                            if (v < parameters.MinCoolingTemperature || v > parameters.MaxCoolingTemperature)
                            {
                                await MessageBox.Show(this, "参数范围错误" + $"  {parameters.MinCoolingTemperature}-{parameters.MaxCoolingTemperature}");
                                return;
                            }
                            parameters.CoolingTemperature = v;
                            break;
                    }
                    state = await cmd.SetReflow_HP20();
                    if (state != APPConstUtils.APPState.APPState_OK)
                    {
                        await MessageBox.Show(this, Strings.Strings.Tip_SetFail + state.ToString());
                    }
                    else
                    {
                        await MessageBox.Show(this, "设置成功！");
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions from the command calls are shown with the failure prefix instead of
                // leaving the async void handler, where no caller could catch them.
                await MessageBox.Show(this, Strings.Strings.Tip_SetFail + ex.Message);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        private void Button_Click_1(object? sender, RoutedEventArgs e)
        {
            // Hides the popup without changing parameters or sending anything.
            this.IsVisible = false;
        }

        private async void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
        }

        /// <summary>
        /// Values are shown exactly as given; nothing is validated until confirm is clicked.
        /// </summary>
        public void ShowPopup(string title, string currentValue, string unit)
        {
            this.IsVisible = true;
            txb_title.Text = title;
            txb_input.Text = currentValue;
            txb_unit.Text = unit;
    
        }
    }
}
