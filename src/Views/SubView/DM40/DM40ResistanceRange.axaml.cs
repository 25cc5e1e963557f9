/*
 * A popup panel for choosing the resistance range and the measurement mode of a DM40 device. Each
 * button command writes the chosen byte into the shared parameters object, asks the command
 * manager to send the gear setting, and then repaints the buttons. When the panel becomes visible,
 * the pending set-values are reloaded from the device's current gear values before painting. Both
 * manageCMD and parameters must be assigned before any button is clicked or the panel is shown,
 * because those paths dereference them without checks.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.VisualTree;
using TELTAFEN.BELMEZAProtocol.DM40;
using TELTAFEN.APPConstUtils;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using TELTAFEN.BELMEZAUtils;

namespace TELTAFEN
{
    public partial class DM40ResistanceRange : UserControl
    {
        public ICommand ButtonClickCommand { get; }
        public ICommand AcDCButtonClickCommand { get; }

        public ManageCMD_DM40? manageCMD { get; set; }

        public ParametersDM40? parameters { get; set; }
        /// <summary>
        /// Falls back to 0 while parameters is null.
        /// </summary>
        public int devModelIndex => parameters?.devModelIndex ?? 0;
        public DM40ResistanceRange()
        {
            ButtonClickCommand = new RelayCommand<object>(obj => OnButtonClicked(obj));
            AcDCButtonClickCommand = new RelayCommand<object>(obj => OnAcDCButtonClicked(obj));

            InitializeComponent();
            // The control is its own data context, so XAML bindings can reach the two command
            // properties.
            DataContext = this;
        }

        private async void OnButtonClicked(object? param)
        {
            Console.WriteLine($"选择了量程：{param}");
            // The button's command parameter is converted to a range byte; for example, "3"
            // becomes 3, which RefreshShow highlights on b3.
            parameters!.SetGearRange = Convert.ToByte(param);
            await manageCMD!.SetGear();
            // Repainting waits until SetGear has finished, then highlights from SetGearRange.
            RefreshShow();
        }

        private async void OnAcDCButtonClicked(object? param)
        {
            Console.WriteLine($"选择了模式：{param}");
            // On model 0x41, mode 2 is refused with a message box and no command is sent.
            if (parameters!.DevModel == 0x41 && Convert.ToByte(param) == 2)
            {
                await MessageBox.Show((VisualRoot as Window)!, "当前版本不支持AC+DC模式");
                return;
            }
            parameters!.SetGearMode = Convert.ToByte(param);
            await manageCMD!.SetGear();
            RefreshShow();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == IsVisibleProperty)
            {
                var isVisible = (bool)change.NewValue!;
                Console.WriteLine($"DM40CurrentRanage IsVisible changed: {isVisible}");
                if (isVisible)
                {
                    // Copying the current gear into the set-values makes the highlight start from
                    // the device state rather than from an earlier unsent choice.
                    parameters!.SetGearValue = parameters!.GearValue;
                    parameters!.SetGearRange = parameters!.GearRange;
                    parameters!.SetGearMode = parameters!.GearMode;
                    RefreshShow();
                }
            }
        }
        private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Hiding the panel means the next time it is shown, OnPropertyChanged reloads the
            // set-values.
            IsVisible = false;
        }

        private void RefreshShow()
        {
            if (parameters == null)
                return;

            // The six range labels come from parameters; b6 gets a highlight below but no label
            // here.
            b0.Content = parameters.GetResistanceRnage0;
            b1.Content = parameters.GetResistanceRnage1;
            b2.Content = parameters.GetResistanceRnage2;
            b3.Content = parameters.GetResistanceRnage3;
            b4.Content = parameters.GetResistanceRnage4;
            b5.Content = parameters.GetResistanceRnage5;

            b0.Background = parameters.SetGearRange == 0 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            b1.Background = parameters.SetGearRange == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            b2.Background = parameters.SetGearRange == 2 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            b3.Background = parameters.SetGearRange == 3 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            b4.Background = parameters.SetGearRange == 4 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            b5.Background = parameters.SetGearRange == 5 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            b6.Background = parameters.SetGearRange == 6 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            // Only modes 0 and 1 have buttons, so after mode 2 is chosen neither b7 nor b8 is
            // highlighted.
            b7.Background = parameters.SetGearMode == 0 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
            b8.Background = parameters.SetGearMode == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;

        }
    }
}
