/*
 * Runs a Bluetooth device-scan window: loading starts a scan and a background loop that calls
 * GetAllBle once per second, while the view model's DevModels list feeds the bound view. The shown
 * code never adds devices itself; the tip is hidden once DevModels holds entries. Clicking a
 * device stops polling and connects it through the shared ManageCMDBLEDev. Hiding or closing the
 * window runs the same StopBgTask teardown, and Refresh restarts polling only after that teardown
 * has cleared _bgTask.
 */
using Avalonia.Controls;
using System;
using TELTAFEN.BELMEZAProtocol;
using TELTAFEN.BELMEZAProtocol.BleManage;
using TELTAFEN.ViewModels;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.VisualTree;
using Avalonia.Markup.Xaml;
using static System.Net.Mime.MediaTypeNames;



namespace TELTAFEN;

public partial class ScanDevView : Window
{

    private MainViewModel viewModel;
    /// <summary>
    /// Taken from the view model, so scanning and connecting share the view model's command object.
    /// </summary>
    private ManageCMDBLEDev cmd;
    /// <summary>
    /// Replaced on every bgTaskGetBle call; set to null once StopBgTask has cancelled and disposed
    /// it.
    /// </summary>
    private CancellationTokenSource _cts;
    private Task _bgTask;

    public ScanDevView() : this(new MainViewModel())
    {

    }

    public ScanDevView(MainViewModel viewModel)
    {

        InitializeComponent();
        this.viewModel = viewModel;

        this.DataContext = viewModel;

        cmd = viewModel.ManageBleDevCmd;
        // Clearing here makes each new window start with an empty device list.
        viewModel.DevModels.Clear();
        _cts = new CancellationTokenSource();
    }

    public override void BeginInit()
    {
        base.BeginInit();
    }

    public override void EndInit()
    {
        base.EndInit();
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
    }

    protected override async void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // The scan is started and awaited before polling begins, so the first GetAllBle call runs
        // against an active scan.
        await cmd.StartScan();
        subview_tip.Show("设备搜索中...");
        bgTaskGetBle();
    }

    private async void bgTaskGetBle()
    {
        _cts = new CancellationTokenSource();
        var token = _cts.Token;

        // 轮询设备列表的后台任务
        _bgTask = Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    // A failed query is ignored, so one bad poll does not end the loop.
                    try { await cmd.GetAllBle(); } catch (Exception) { }// 查询设备队列
                    // The loop runs on a thread-pool thread, so control changes are posted to the
                    // UI thread.
                    Dispatcher.UIThread.Post(() =>
                    {
                        // 已搜索到设备时隐藏提示
                        if(viewModel.DevModels.Count > 0) 
                        {
                            subview_tip.IsVisible = false;
                        }

                    });
                    // Passing the token makes cancellation throw out of the delay at once, instead
                    // of waiting up to one second.
                    await Task.Delay(1000, token); // 响应取消

                }
            }
            catch (OperationCanceledException)
            {
                // 被取消
            }
            catch (Exception ex)
            {
            }
        }, token);
    }

    /// <summary>
    /// Stops the scan, cancels the loop and awaits its exit before disposing the token source. A
    /// second call still stops the scan but skips the rest, because _cts is then null.
    /// </summary>
    private async Task StopBgTask()
    {
        await cmd.StopScan();
        // 在关闭窗口时取消
        if (_cts != null)
        {

            _cts.Cancel();
            if (_bgTask != null)
            {
                try
                {
                    await _bgTask;
                }
                catch { }
                _bgTask = null;
            }
            _cts.Dispose();
            _cts = null;
        }
    }

    public override async void Hide()
    {
        base.Hide();
        await StopBgTask();

    }
    protected override async void OnClosing(WindowClosingEventArgs e)
    {
        await StopBgTask();
        base.OnClosing(e);
    }

    protected override async void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

    }
    private async void OnConnectClick(object? sender, RoutedEventArgs e)
    {
        // 使用 try-finally 确保状态恢复
        this.IsEnabled = false;
        try
        {
            if (sender is Button button)
            {
                if (button.DataContext is ScanDevModel dev)
                {
                    Console.WriteLine($"Name: {dev.Name}, Uuid: {dev.Uuid}");
                    var connIndex = viewModel.GetConnDevIndex();

                    // A connection index of 255 makes the click do nothing beyond re-enabling the
                    // window.
                    if (connIndex == 255)
                    {
                        return;
                    }

                    // Polling stays stopped after a failed connection until Refresh restarts it.
                    await StopBgTask();
                    subview_tip.Show("连接设备中...");
                    var rt = await cmd.ConnBle(connIndex, dev.Name, dev.Uuid);

                    if (rt != APPConstUtils.APPState.APPState_OK)
                    {
                        subview_tip.ShowErr("连接设备失败,请重试");
                        return;
                    }
                    else
                    {
                        this.subview_tip.IsVisible = false;
                    }

                }
            }
        }
        finally
        {
            // 重新启用窗口（仅在窗口仍然可见时）
            if (this.IsVisible)
            {
                this.IsEnabled = true;
            }
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
    private async void Refresh_Click(object sender, RoutedEventArgs e)
    {
        viewModel.DevModels.Clear();
        await cmd.StartScan();
        subview_tip.Show("设备搜索中...");
        // If the loop is still running, it simply keeps polling against the new scan.
        if (_bgTask == null) bgTaskGetBle();
    }
    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
        cmd.StartScan();

    }

    private void Button_Click_2(object sender, RoutedEventArgs e)
    {
        cmd.GetAllBle();
    }
}
