/*
 * Shows a pop-up panel for choosing a current range and an AC/DC mode on a DM40 device. Button
 * commands write the chosen byte into the shared ParametersDM40 object, send it with
 * ManageCMD_DM40.SetGear, and then repaint the buttons from those values. Whenever the panel
 * becomes visible, it copies the device's reported gear into the Set fields so that the highlights
 * start from the device state. Both manageCMD and parameters must be assigned from outside before
 * the panel is shown or clicked.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using TELTAFEN.BELMEZAProtocol.DM40;
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace TELTAFEN
{
    public partial class DM40CurrentRanage : UserControl
    {
        public ICommand ButtonClickCommand { get; }
        public ICommand AcDCButtonClickCommand { get; }
        public ManageCMD_DM40 manageCMD { get; set; }
        public ParametersDM40 parameters { get; set; }

        public DM40CurrentRanage()
        {
            // The commands exist before the XAML loads and DataContext points at this control, so
            // the button bindings resolve to non-null commands.
            ButtonClickCommand = new RelayCommand<object>(param => OnButtonClicked(param));
            AcDCButtonClickCommand = new RelayCommand<object>(param => OnAcDCButtonClicked(param));
            InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// The param value comes from the button's CommandParameter and goes through
        /// Convert.ToByte, so "3" becomes range 3. The repaint waits until SetGear has finished.
        /// </summary>
        private async void OnButtonClicked(object param)
        {
            Console.WriteLine($"选择了量程：{param}");
            parameters.SetGearRange = Convert.ToByte(param);
            await manageCMD.SetGear();
            RefreshShow();
        }

        private async void OnAcDCButtonClicked(object param)
        {
            Console.WriteLine($"选择了模式：{param}");
            // When DevModel is 65, mode 2 is refused with a message box, and neither the parameter
            // nor the device is changed.
            if (parameters.DevModel == 65 && Convert.ToByte(param) == 2)
            {
                await BELMEZAUtils.MessageBox.Show(this.GetVisualRoot() as Window, "当前版本不支持AC+DC模式");
                return;
            }
            parameters.SetGearMode = Convert.ToByte(param);
            await manageCMD.SetGear();
            RefreshShow();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            // 检查是否是IsVisible属性发生了变更
            if (change.Property == IsVisibleProperty)
            {
                bool newVisibility = (bool)change.NewValue;
                System.Console.WriteLine($"DM40CurrentRanage IsVisible changed: {newVisibility}");
                if (newVisibility)
                {
                    // The device's reported value, range and mode overwrite the Set fields, so
                    // reopening the panel highlights the actual state. Unlike RefreshShow, this
                    // step does not check parameters for null.
                    parameters.SetGearValue = parameters.GearValue;
                    parameters.SetGearRange = parameters.GearRange;
                    parameters.SetGearMode = parameters.GearMode;
                    RefreshShow();
                }
            }
        }

        /// <summary>
        /// Lights the range button whose index equals SetGearRange (0–7). It lights b8 for mode 1,
        /// b9 for mode 0 and b10 for mode 2. For example, range 2 with mode 0 lights b2 and b9.
        /// Out-of-range values leave every button in the default colour.
        /// </summary>
        private void RefreshShow()
        {
            if (parameters == null) { return; }
            // The b10 button is hidden for DevModel 65, matching the refusal in
            // OnAcDCButtonClicked.
            b10.IsVisible = !(parameters.DevModel == 65);

            // Only b0 to b4 get labels from parameters here.
            b0.Content = parameters.GetCurrentRange0;
            b1.Content = parameters.GetCurrentRange1;
            b2.Content = parameters.GetCurrentRange2;
            b3.Content = parameters.GetCurrentRange3;
            b4.Content = parameters.GetCurrentRange4;


            b0.Background = parameters.SetGearRange == 0 ? TELTAFEN.APPConstUtils.ColorHelper.BgSelBrush : TELTAFEN.APPConstUtils.ColorHelper.BgDefBrush;
            b1.Background = parameters.SetGearRange == 1 ? TELTAFEN.APPConstUtils.ColorHelper.BgSelBrush : TELTAFEN.APPConstUtils.ColorHelper.BgDefBrush;
            b2.Background = parameters.SetGearRange == 2 ? TELTAFEN.APPConstUtils.ColorHelper.BgSelBrush : TELTAFEN.APPConstUtils.ColorHelper.BgDefBrush;
            b3.Background = parameters.SetGearRange == 3 ? TELTAFEN.APPConstUtils.ColorHelper.BgSelBrush : TELTAFEN.APPConstUtils.ColorHelper.BgDefBrush;
            b4.Background = parameters.SetGearRange == 4 ? TELTAFEN.APPConstUtils.ColorHelper.BgSelBrush : TELTAFEN.APPConstUtils.ColorHelper.BgDefBrush;
            b5.Background = parameters.SetGearRange == 5 ? TELTAFEN.APPConstUtils.ColorHelper.BgSelBrush : TELTAFEN.APPConstUtils.ColorHelper.BgDefBrush;
            b6.Background = parameters.SetGearRange == 6 ? TELTAFEN.APPConstUtils.ColorHelper.BgSelBrush : TELTAFEN.APPConstUtils.ColorHelper.BgDefBrush;
            b7.Background = parameters.SetGearRange == 7 ? TELTAFEN.APPConstUtils.ColorHelper.BgSelBrush : TELTAFEN.APPConstUtils.ColorHelper.BgDefBrush;

            b8.Background = parameters.SetGearMode == 1 ? TELTAFEN.APPConstUtils.ColorHelper.BgSelBrush : TELTAFEN.APPConstUtils.ColorHelper.BgDefBrush;
            b9.Background = parameters.SetGearMode == 0 ? TELTAFEN.APPConstUtils.ColorHelper.BgSelBrush : TELTAFEN.APPConstUtils.ColorHelper.BgDefBrush;
            b10.Background = parameters.SetGearMode == 2 ? TELTAFEN.APPConstUtils.ColorHelper.BgSelBrush : TELTAFEN.APPConstUtils.ColorHelper.BgDefBrush;
        }

        private void Border_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Hiding also raises OnPropertyChanged, but only the visible branch copies values and
            // repaints.
            this.IsVisible = false;
        }
    }
}
