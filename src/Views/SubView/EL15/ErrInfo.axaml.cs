/*
 * A pop-up panel that shows one of eleven fixed alarm texts, picked by index, and hides itself
 * when a close handler or a backdrop tap fires. Show checks the index and then posts the label and
 * visibility changes to the UI thread, so it can be called from any thread. The clear handler
 * copies the current switch and lock state into the parameters, raises the clear flag and awaits
 * the device command, hiding only on a zero result. manageCMD and parameters must be assigned
 * before the clear handler runs.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TELTAFEN.BELMEZAProtocol.EL15;

namespace TELTAFEN;

public partial class ErrInfo : UserControl
{
    public ManageCMD_EL15 manageCMD;
    public ParametersEL15 parameters;
    /// <summary>
    /// Indexed by alarm code, so valid codes are 0 to 10; Show ignores any other value, e.g. 11 or
    /// -1.
    /// </summary>
    private string[] alarmMessages = new string[] {
            "系统工作正常，无警告", // 0: 系统工作正常
            "输入电压超过预警电压", // 1: 输入电压超过预警电压
            "输入电流超过预警电流", // 2: 输入电流超过预警电流
            "输入功率超过预警功率", // 3: 输入功率超过预警功率
            "系统温度超过预警温度", // 4: 系统温度超过预警温度
            "检测到漏电", // 5: 漏电
            "检测到接反", // 6: 接反
            "检测到定时结束", // 7: 定时结束
            "检测到循环结束", // 8: 循环结束
            "检测到欠压保护", // 9: 欠压保护
            "自定义警报" // 10: 自定义警报 
        };


    public ErrInfo()
    {
        InitializeComponent();
    }



    private async void Button_Click(object? sender, RoutedEventArgs e)
    {
        // Fills the switch and lock set-fields from the present state and raises the clear flag
        // before the command is issued.
        parameters.SetSwitch = Convert.ToByte(parameters.OutSwitch);
        parameters.SetClear = 1;
        parameters.SetLockScreen = parameters.LockFlag;
        // A nonzero result leaves the panel open, so the alarm text stays on screen.
        if (await manageCMD.SetLockClear() == 0)
        {
            this.IsVisible = false;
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


    public void Show(int alarmIndex, string title = "设备警告")
    {
        if (alarmIndex < 0 || alarmIndex >= alarmMessages.Length)
            return;
        // Only the label and visibility updates are posted; the index check above runs on the
        // caller's thread.
        Dispatcher.UIThread.Post(() =>
        {
            // 使用索引直接获取对应的警报消息
            lab_title.Text = title;
            lab_tip.Text = alarmMessages[alarmIndex];

            lab_title.IsVisible = true;
            lab_tip.IsVisible = true;
            btn_ok.IsVisible = true;
            this.IsVisible = true;
        });
    }
}
