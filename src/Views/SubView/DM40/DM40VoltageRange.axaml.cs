/*
 * Lets the user pick a voltage range and an AC/DC mode for a DM40 device from a panel of buttons.
 * Range buttons b0 to b6 and mode buttons b7 to b9 pass a byte value through the commands. That
 * value is stored in the Set fields of parameters, sent with manageCMD.SetGear, and then
 * RefreshShow highlights the matching button. When the panel becomes visible, the Set fields are
 * seeded from the device's current gear values. parameters and manageCMD have to be assigned
 * before any click or show.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Markup.Xaml;
using System;
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAProtocol.DM40;
using TELTAFEN.BELMEZAUtils;


namespace TELTAFEN;

public partial class DM40VoltageRange : UserControl
{
    public ICommand ButtonClickCommand { get; }
    public ICommand AcDCButtonClickCommand { get; }
    public ManageCMD_DM40 manageCMD { get; set; }
    public ParametersDM40? parameters { get; set; }

    /// <summary>
    /// Index into the VoltageRange label arrays; it is 0 while parameters is unset.
    /// </summary>
    public int devModelIndex
    {
        get
        {
            return parameters?.devModelIndex ?? 0;

        }
    }
    public DM40VoltageRange()
    {

        // The commands are get-only and raise no change notice, so they are created before the
        // XAML loads and DataContext points bindings at this control.
        ButtonClickCommand = new RelayCommand<object>(param =>
        {
            OnButtonClicked(param);

        });

        AcDCButtonClickCommand = new RelayCommand<object>(param =>
        {
            OnAcDCButtonClicked(param);

        });


        InitializeComponent();
        DataContext = this;

    }


    private async void OnButtonClicked(object param)
    {
        Console.WriteLine($"选择了量程：{param}");
        // Convert.ToByte parses a string parameter, so "3" becomes 3 and RefreshShow then
        // highlights b3.
        parameters.SetGearRange = Convert.ToByte(param);

        await manageCMD.SetGear();
        RefreshShow();


    }

    private async void OnAcDCButtonClicked(object param)
    {
        Console.WriteLine($"选择了模式：{param}");
        // Model 0x41 refuses mode 2, and RefreshShow hides b9 for the same model.
        if (parameters.DevModel == 0x41 && Convert.ToByte(param) == 0x02)//AC+DC
        {
            await MessageBox.Show(this.GetVisualRoot() as Window, "当前版本不支持AC+DC模式");
            return;
        }
        


        parameters.SetGearMode = Convert.ToByte(param);
        await manageCMD.SetGear();
        RefreshShow();

    }



    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // 判断是否是IsVisible属性的变化
        if (change.Property == IsVisibleProperty)
        {
            // 如果IsVisible属性变成了true
            var isVisible = (bool)change.NewValue;
            Console.WriteLine($"DM40CurrentRanage IsVisible changed: {isVisible}");
            if (isVisible)
            {
                // Starts from the device's current values, so the highlights show the active gear
                // and not a stale earlier choice.
                parameters.SetGearValue = parameters.GearValue;
                parameters.SetGearRange = parameters.GearRange;
                parameters.SetGearMode = parameters.GearMode;
                RefreshShow();
            }
        }
    }

    private void Border_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {

        IsVisible = false;
    }


    private void RefreshShow()
    {
        if (parameters == null)
            return;

        b9.IsVisible = !(parameters.DevModel == 0x41);
        // Only b0 to b3 get labels for the model; b4 to b6 are only highlighted.
        b0.Content = parameters.VoltageRange0[devModelIndex];
        b1.Content = parameters.VoltageRange1[devModelIndex];
        b2.Content = parameters.VoltageRange2[devModelIndex];
        b3.Content = parameters.VoltageRange3[devModelIndex];



        b0.Background = parameters.SetGearRange == 0 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        b1.Background = parameters.SetGearRange == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        b2.Background = parameters.SetGearRange == 2 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        b3.Background = parameters.SetGearRange == 3 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        b4.Background = parameters.SetGearRange == 4 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        b5.Background = parameters.SetGearRange == 5 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        b6.Background = parameters.SetGearRange == 6 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;


        // The mode values do not follow button order: 1 lights b7, 0 lights b8 and 2 lights b9.
        b7.Background = parameters.SetGearMode == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        b8.Background = parameters.SetGearMode == 0 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        b9.Background = parameters.SetGearMode == 2 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;

    }

}
