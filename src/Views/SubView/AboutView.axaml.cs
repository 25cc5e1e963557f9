/*
 * Code-behind for an about panel: each of four pointer-press handlers passes a fixed web address
 * to OpenUrl, which asks the operating system shell to open it with the default handler.
 */
using Avalonia.Controls;
using Avalonia.Input;
using System;
using System.Diagnostics;

namespace TELTAFEN;

public partial class AboutView : UserControl
{
    public AboutView()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged(Avalonia.AvaloniaPropertyChangedEventArgs change)
    {
        // Calling the base first keeps Avalonia's own handling of every property change intact.
        base.OnPropertyChanged(change);
        if (change.Property == IsVisibleProperty)
        {
            _ = IsVisible;
        }
    }

    // 点击处理方法
    private void OnDownloadLinkClick(object sender, PointerPressedEventArgs e)
    {
        // The other click handlers follow this same pattern, differing only in the address passed.
        OpenUrl("https://www.devforum.example/docs/index.html");
    }

    private void OnTechForumLinkClick(object sender, PointerPressedEventArgs e)
    {
        OpenUrl("http://devforum.example/");
    }

    private void OnOfficialSiteLinkClick(object sender, PointerPressedEventArgs e)
    {
        OpenUrl("https://www.vendor.example/");
    }

    private void OnShoppingSiteLinkClick(object sender, PointerPressedEventArgs e)
    {
        OpenUrl("https://shop.example/#/");
    }

    // 浏览器打开链接
    private void OpenUrl(string url)
    {
        // Any exception from launching, such as no registered handler, is caught and dropped, so a
        // click never surfaces an error.
        try
        {
            using Process browser = new();
            // UseShellExecute must be true for a URL to work as FileName; with false, Process
            // tries to run it as an executable and fails.
            browser.StartInfo = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true // 调用系统默认浏览器
            };
            // Disposing browser afterwards only releases this Process object, not the launched
            // browser.
            browser.Start();
        }
        catch (Exception)
        {
        }
    }
}
