/*
 * Popup control that takes one number, checks it against limits held in a shared parameters object
 * and, if it passes, stores it there and calls the matching device command. ShowPopup fills the
 * title, current value and unit and makes the control visible. The submit handler picks the target
 * value and its limits from InterfaceState and BackflowState. The parameters and cmd fields must
 * be assigned before submitting, since the handler reads them directly.
 */
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAProtocol.HP15;
using TELTAFEN.BELMEZAUtils;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;

namespace TELTAFEN
{
    public partial class HP15SetParView : UserControl
    {

        /// <summary>
        /// Shared with the command object's caller; submit writes the new value here before calling
        /// a command, and a null value makes the exception path report a failure.
        /// </summary>
        public ParametersHP15 parameters;

        public ManageCMD_HP15 cmd;

        /// <summary>
        /// Holds the result of the last set command; it is a field, so its value carries over
        /// between clicks.
        /// </summary>
        APPState state;
        public HP15SetParView()
        {
            InitializeComponent();
        }

        //提交
        private async void Button_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // Disabling the control during the awaits blocks repeated submits; the finally
                // block re-enables it on every return path.
                this.IsEnabled = false;

                ushort temp;
                // Empty, non-numeric, negative or above-65535 text fails the parse, and the
                // handler returns without any message.
                if (!ushort.TryParse(txb_input.Text, out temp))
                {
                    return;
                }
                // Interface states 2 and 4 share one range, MinT to MaxT; for example, with limits
                // 20 and 300, entering 350 shows the range message and sends nothing.
                if (parameters.InterfaceState == 2 || parameters.InterfaceState == 4)
                {

                    if ( temp < parameters.MinT || temp > parameters.MaxT )
                    {
                        await MessageBox.Show(this, $"参数范围错误 {parameters.MinT}-{parameters.MaxT}");
                        return;
                    }
                    // BackflowState 0, 1 and 2 choose thermostat value T1, T2 or T3, and the value
                    // is stored before its set call.
                    switch (parameters.BackflowState)
                    {

                        case 0:
                            parameters.ThermostatT1 = temp;
                            state = await cmd.SetThermostatT1();
                            break;
                        case 1:
                            parameters.ThermostatT2 = temp;
                            state = await cmd.SetThermostatT2();
                            break;
                        case 2:
                            parameters.ThermostatT3 = temp;
                            state = await cmd.SetThermostatT3();

                            break;

                    }
                    // Only success is announced here; a failed state gives no message.
                    if (state  == APPState.APPState_OK)
                    {
                        await MessageBox.Show(this, "设置成功！");
                    }
                    // The thermostat values are read back whether or not the set succeeded.
                    await cmd.GetThermostat();


                }
                else if(parameters.InterfaceState == 1)
                {
                    // In interface state 1, each BackflowState has its own minimum and maximum,
                    // checked before anything is stored.
                    switch (parameters.BackflowState)
                    {

                        case 0:
                            if (temp < parameters.MinHeatingTemperature || temp > parameters.MaxHeatingTemperature)
                            {
                                await MessageBox.Show(this, $"参数范围错误 {parameters.MinHeatingTemperature}-{parameters.MaxHeatingTemperature}");
                                return;
                            }
                            parameters.HeatingTemperature = temp;
                            break;
                        case 1:
                            if (temp < parameters.MinHousingTemperature || temp > parameters.MaxHousingTemperature)
                            {
                                await MessageBox.Show(this, $"参数范围错误  {parameters.MinHousingTemperature}-{parameters.MaxHousingTemperature}");
                                return;
                            }
                            parameters.HousingTemperature = temp;
                            break;
                        case 2:
                            if (temp < parameters.MinWeldingTemperature || temp > parameters.MaxWeldingTemperature)
                            {
                                await MessageBox.Show(this, $"参数范围错误 {parameters.MinWeldingTemperature}-{parameters.MaxWeldingTemperature}");
                                return;
                            }
                            parameters.WeldingTemperature = temp;
                            break;
                        case 3:
                            if (temp < parameters.MinCoolingTemperature || temp > parameters.MaxCoolingTemperature)
                            {
                                await MessageBox.Show(this, $"参数范围错误  {parameters.MinCoolingTemperature}-{parameters.MaxCoolingTemperature}");
                                return;
                            }
                            parameters.CoolingTemperature = temp;
                            break;
                    }
                    // A single reflow set call follows whichever value was stored; a failure shows
                    // the tip text with the state name.
                    state = await cmd.SetReflow_HP15();
                    if (state != APPState.APPState_OK)
                    {
                        await MessageBox.Show(this, Strings.Strings.Tip_SetFail + state.ToString());
                        return;
                    }
                    await MessageBox.Show(this, "设置成功！");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the commands or dialogs are shown as a set failure instead of
                // propagating from the async void handler.
                await MessageBox.Show(this, Strings.Strings.Tip_SetFail + ex.Message);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        //取消
        private void Button_Click_1(object? sender, RoutedEventArgs e)
        {
            
            // Cancel only hides the popup; the input text and parameters stay as they were.
            this.IsVisible = false;
        }

        private async void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
        }

        /// <summary>
        /// The current value is placed into the input unchecked; validation happens only on submit.
        /// </summary>
        public void ShowPopup(string title,string currentValue,string unit)
        {
            this.IsVisible = true;
            this.txb_title.Text = title;
            this.txb_input.Text = currentValue;
            this.txb_unit.Text = unit;
        }
    }
}
