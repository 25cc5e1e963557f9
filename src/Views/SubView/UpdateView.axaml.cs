/*
 * Shows an update view that, once loaded, asks the hosting window's MainViewModel to check for
 * updates. A button click downloads a platform-specific installer to the desktop and reports
 * whole-number progress through subview_tipinfo. The control stays disabled while the download
 * runs and is re-enabled in a finally block.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using TELTAFEN.ViewModels;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading.Tasks;

namespace TELTAFEN;

public partial class UpdateView : UserControl
{
    public UpdateView()
    {
        InitializeComponent();
    }
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // The view model comes from the DataContext of the window hosting this control, so that
        // DataContext must be a MainViewModel.
        var vm = (MainViewModel)(this.GetVisualRoot() as Window).DataContext;
        if (vm != null)
        {
            // 触发异步更新检测
            vm.LoadUpdateInfoAsync();
        }
    }
    /// <summary>
    /// 下载最新的软件安装包并保存到指定路径。
    /// </summary>
    public async Task DownloadLatestSoftwareAsync()
    {
        string downloadUrl;
        string localPath;

        // 根据平台选择下载链接和安装包名称
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
        {
            downloadUrl = "http://downloads.example/Prod/XTOOL/PC/XTOOL_MAC";
            localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "TELTAFEN_MAC");
        }
        else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
        {
            downloadUrl = "http://downloads.example/Prod/XTOOL/PC/XTOOL_LINUX";
            localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "TELTAFEN_LINUX");
        }
        else
        {
            downloadUrl = "http://downloads.example/Prod/XTOOL/PC/XTOOL.exe";
            localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "teltafen.exe");
        }

        try
        {
            using HttpClient http = new HttpClient();
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
            // chunks instead of being buffered whole in memory.
            using var response = await http.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            // Without a Content-Length header, total becomes -1 and the check below skips progress
            // reporting, but the file is still written.
            var total = response.Content.Headers.ContentLength ?? -1L;
            using var stream = await response.Content.ReadAsStreamAsync();
            using var fs = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None);
            var buffer = new byte[81920];
            long read = 0;
            int lastPercent = 0;
            int dt;
            while ((dt = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await fs.WriteAsync(buffer, 0, dt);
                read += dt;
                if (total > 0)
                {
                    // Multiplying before dividing keeps integer precision: with total 1,000,000
                    // and read 81,920, 8,192,000 / 1,000,000 gives 8, while read / total first
                    // would give 0.
                    var by = (int)(read * 100 / total);
                    // The tip is redrawn only when the whole percent changes, not on every chunk.
                    if (by != lastPercent)
                    {
                        lastPercent = by;
                        subview_tipinfo.Show($"{by}%");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are written to the console and not rethrown, so the caller returns
            // normally.
            Console.WriteLine(": " + ex.Message);
        }
    }
    private async void Button_Click(object? sender, RoutedEventArgs e)
    {
        try{
            // 禁用按钮，防止重复点击
            this.IsEnabled = false;
            await DownloadLatestSoftwareAsync();
            return;
        }
        catch
        {
            return;
        }
        finally
        {
            this.IsEnabled = true;
        }

    }
}
