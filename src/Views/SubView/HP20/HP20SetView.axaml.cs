/*
 * Code-behind for an HP20 settings panel that sends thermostat, reflow and Bluetooth-name settings
 * through a shared command manager and reports each result in a message box. Show and the close
 * handler both request the thermostat and reflow settings, while each button handler stores the
 * returned status in a shared field that TipOK_Err then reads. The command manager and parameters
 * objects are set from outside, and Show and the handlers use both of them.
 */
using TELTAFEN.ObdeZo.Waveform;
using TELTAFEN.BELMEZAProtocol.HP20;
using TELTAFEN.BELMEZAUtils;
using TELTAFEN.ViewModels;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System;
using System.Threading.Tasks;
using TELTAFEN.APPConstUtils;

namespace TELTAFEN
{
    public partial class HP20SetView : UserControl
    {
        public ManageCMD_HP20 manageCMD { get; set; }

        public DorleDor.BELMEZAProtocol.HP20.ParametersHP20 parameters { get; set; }
        public MainViewModel_HP20 viewModel { get; set; }
        public WaveformUIModel model { get; set; }

        /// <summary>
        /// Status of the most recent set command. TipOK_Err reads it, so each button handler
        /// assigns it before awaiting that method.
        /// </summary>
        private APPState state;
        private bool isInit = true;

        public HP20SetView()
        {
            InitializeComponent();

            // No value has been assigned to the property at this point, so a new view model is
            // created and used as the DataContext.
            if (viewModel == null)
            {
                viewModel = new MainViewModel_HP20();
            }
            this.DataContext = viewModel;
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
        }

        /// <summary>
        /// Dereferences manageCMD and parameters, so both must be set before this is called. The
        /// view becomes visible first, and the two requests run one after the other, each finishing
        /// before the next starts.
        /// </summary>
        public async void Show()
        {
            IsVisible = true;

            await manageCMD.GetThermostat();

            await manageCMD.GetReflow_HP20();

            DataContext = viewModel;
            InvalidateVisual();
            isInit = false;

            // Runs only after both requests finish, so the bindings refresh from whatever the
            // requests left in parameters.
            parameters.RefreshAllProperties();
        }

        /// <summary>
        /// Rejects the whole input chunk if any character fails the check. Typing "ab_1" passes,
        /// but pasting "ab-1" inserts nothing. IsLetterOrDigit also accepts non-Latin letters and
        /// digits.
        /// </summary>
        private void TxbBleName_TextInput(object sender, Avalonia.Input.TextInputEventArgs e)
        {
            string text = e.Text;
            foreach (var c in text)
            {
                // 仅允许字母、数字和下划线
                if (!char.IsLetterOrDigit(c) && c != '_')
                {
                    e.Handled = true;
                    return;
                }
            }
        }


        private async void Btn_SetBleName_Click(object? sender, RoutedEventArgs e)
        {
            // The name is placed in parameters because SetBleName takes no argument. It is cleared
            // after the call, before the result message is shown.
            parameters.BleName = txb_bleName.Text;
            state = await manageCMD.SetBleName();
            parameters.BleName = string.Empty;
            await TipOK_Err();
        }

        private async void OnSetReflowSetClicked(object? sender, RoutedEventArgs e)
        {
            state = await manageCMD.SetReflow_HP20();
            await TipOK_Err();
        }

        private async void OnSetThermostatT1Clicked(object? sender, RoutedEventArgs e)
        {
            state = await manageCMD.SetThermostatT1();
            await TipOK_Err();
        }

        private async void OnSetThermostatT2Clicked(object? sender, RoutedEventArgs e)
        {
            state = await manageCMD.SetThermostatT2();
            await TipOK_Err();
        }

        private async void OnSetThermostatT3Clicked(object? sender, RoutedEventArgs e)
        {
            state = await manageCMD.SetThermostatT3();
            await TipOK_Err();
        }

        private async Task TipOK_Err()
        {
            // Any status other than OK shows the failure message.
            if (state == APPState.APPState_OK)
            {
                await MessageBox.Show(this, "设置成功！");
            }
            else
            {
                await MessageBox.Show(this, "设置失败！");
            }
        }

        private async void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Hides the view first, then requests the same two setting groups as Show.
        /// </summary>
        private async void OnCloseClicked(object? sender, RoutedEventArgs e)
        {
            IsVisible = false;

            await manageCMD.GetThermostat();

            await manageCMD.GetReflow_HP20();

            await Task.CompletedTask;
        }

        private async void ThermostatT1_ValueChanged(object? sender, Avalonia.Controls.NumericUpDownValueChangedEventArgs e)
        {
            await Task.CompletedTask;
        }

        private async void ThermostatT2_ValueChanged(object? sender, Avalonia.Controls.NumericUpDownValueChangedEventArgs e)
        {
            await Task.CompletedTask;
        }

        private async void ThermostatT3_ValueChanged(object? sender, Avalonia.Controls.NumericUpDownValueChangedEventArgs e)
        {
            await Task.CompletedTask;
        }

        private async void SetReflow_ValueChanged(object? sender, Avalonia.Controls.NumericUpDownValueChangedEventArgs e)
        {
            await Task.CompletedTask;
        }

        private void ChartSel_SelectionChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            // The chart model is assigned from outside, and selection changes before that are
            // ignored.
            if (model is null)
            {
                return;
            }

            model.SetLineShow(0, viewModel.ChartSel is 0 or 1);
            model.SetLineShow(1, viewModel.ChartSel is 0 or 2);
        }


        /// <summary>
        /// Sends the reflow settings on every value change. The returned status is not stored in
        /// state, so no message box appears.
        /// </summary>
        private async void HeatingTemperature_ValueChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {
           await manageCMD.SetReflow_HP20();
        }

        private void HeatingTime_ValueChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {

        }

        private void HousingTemperature_ValueChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {

        }

        private void HousingTime_ValueChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {

        }

        private void WeldingTemperature_ValueChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {

        }

        private void WeldingTime_ValueChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {

        }

        private void CoolingTemperature_ValueChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {

        }

        private void CoolingTime_ValueChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {

        }
    }
}
