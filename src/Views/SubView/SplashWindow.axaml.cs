/*
 * Displays a splash window that, once loaded, waits one second and then, on the UI thread, runs
 * the supplied callback and closes itself.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace TELTAFEN;

public partial class SplashWindow : Window
{
    private readonly Action _mainAction;

    /// <summary>
    /// This constructor leaves the callback null, so the window just closes after the delay.
    /// </summary>
    public SplashWindow()
    {
        InitializeComponent();
    }

    public SplashWindow(Action mainAction)
    {
        InitializeComponent();
        _mainAction = mainAction;
    }

    protected override void OnLoaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Fire-and-forget, so OnLoaded returns immediately while the delay runs.
        DummyLoad();
    }


    private async void DummyLoad()
    {
        // 模拟加载操作，这里可以使用Task.Delay来模拟异步操作
        await Task.Delay(TimeSpan.FromSeconds(1)); // 假设1秒完成
        // 确保UI线程执行
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            _mainAction?.Invoke(); // 加载完成后，触发创建MainWindow
            // Closing comes after the callback, so the callback runs while the splash window is
            // still open.
            Close(); // 关闭加载窗体
        });
    }
}
