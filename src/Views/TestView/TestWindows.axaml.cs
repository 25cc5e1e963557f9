/*
 * Copies an embedded executable resource into the temp folder and runs it as a child process,
 * collecting its output as text. When the window loads, it extracts the file and starts the
 * process with --version without awaiting the result.
 */
using Avalonia.Controls;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Interactivity;

namespace TELTAFEN;

public partial class TestWindows : Window
{
    // 资源名称：namespace + 程序集名 + 文件夹 + 文件名
    private const string ResourceName = "TELTAFEN.Assets.PyDLL.ble_server.exe";
    public TestWindows()
    {
        InitializeComponent();
    }
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        ExtractExe();
        var task = RunBleServerAsync("--version");
    }

    // 将嵌入的 EXE 提取到临时目录并返回路径
    public static string ExtractExe()
    {
        string tempFile = Path.Combine(Path.GetTempPath(), "ble_server.exe");

        using Stream stream = Assembly.GetExecutingAssembly()
                                     .GetManifestResourceStream(ResourceName);
        if (stream == null)
            throw new FileNotFoundException("找不到嵌入的 Python EXE 资源");
        using FileStream fs = File.Create(tempFile);
        // File.Create truncates any earlier ble_server.exe, so each call writes a fresh copy of
        // the resource.
        stream.CopyTo(fs);
        return tempFile;
    }
    // 调用 exe 并返回标准输出和错误输出
    public static async Task<string> RunBleServerAsync(string arguments = "")
    {
        string exePath = ExtractExe();

        var psi = new ProcessStartInfo
        {
            FileName = exePath,
            Arguments = arguments,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = false,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8
        };

        using var process = new Process { StartInfo = psi };
        process.Start();

        // 异步读取输出
        var output = process.StandardOutput.ReadToEndAsync();
        // Standard output is read in the background while standard error is awaited, so neither
        // redirected pipe fills up and stalls the child.
        string error = await process.StandardError.ReadToEndAsync();

        process.WaitForExit();
        // The result is all of stdout followed directly by all of stderr, with no separator.
        return await output + error;
    }

}
