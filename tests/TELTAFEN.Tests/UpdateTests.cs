/*
 * Opens the update page through the menu. It checks the latest version, the update text and the
 * history fetched from the update server that TestSetup starts. It also checks that a download
 * lands on the desktop byte for byte and that the tip shows 100%.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;

namespace TELTAFEN.Tests;

public class UpdateTests
{
    [AvaloniaFact]
    public async Task Update_page_shows_the_current_and_latest_version_and_the_history()
    {
        var (main, vm) = await Ui.OpenMain();
        main.FindControl<RadioButton>("menu2").IsChecked = true;
        var page = main.FindControl<UpdateView>("subview_update");

        // The fetch is asynchronous, so the test waits for LatestVersion before reading the other
        // fields.
        Assert.True(await TestSetup.WaitFor(() => vm.LatestVersion == "1.2.0"));
        Assert.Equal("V1.2.0 新增EL15电池内阻测量，优化波形显示", vm.LatestUpdateInfo);
        // History lines are joined with CRLF, newest version first.
        Assert.Equal(string.Join("\r\n",
            "V1.2.0 新增EL15电池内阻测量，优化波形显示",
            "V1.1.0 支持HP20加热台回流焊曲线设置",
            "V1.0.0 首次发布，支持DM40万用表和HP15加热台"), vm.UpdateHistory);
        Assert.True(await TestSetup.WaitFor(() => Ui.Find<TextBlock>(page).Any(t => t.Text == "1.2.0")
                                                 && Ui.Find<TextBlock>(page).Any(t => t.Text == vm.UpdateHistory)
                                                 && Ui.Find<TextBlock>(page).Any(t => t.Text == vm.CurrentVersion)));
    }

    [AvaloniaFact]
    public async Task Download_writes_the_package_where_the_code_puts_it_and_shows_the_percentage()
    {
        var (main, _) = await Ui.OpenMain();
        main.FindControl<RadioButton>("menu2").IsChecked = true;
        var page = main.FindControl<UpdateView>("subview_update");
        // Any earlier download is deleted first so the comparison cannot pass on a stale file; the
        // finally deletes it again.
        var target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "TELTAFEN_LINUX");
        File.Delete(target);
        try
        {
            Ui.Click(await Ui.WaitFind<Button>(page, b => b.Content as string == "下载最新软件"));

            // The file the server serves, compared byte for byte with the download.
            var served = Path.Combine(AppContext.BaseDirectory, "files", "Prod", "XTOOL", "PC", "XTOOL_LINUX");
            // the page holds the file open until the last byte is written
            Assert.True(await TestSetup.WaitFor(() =>
            {
                // Reading while the page still holds the file open throws IOException, which
                // counts as not done yet, so polling goes on.
                try { return File.ReadAllBytes(target).SequenceEqual(File.ReadAllBytes(served)); }
                catch (IOException) { return false; }
            }));
            var tip = page.FindControl<TipInfo>("subview_tipinfo");
            // The tip must end at exactly "100%" once the transfer completes.
            Assert.True(await TestSetup.WaitFor(() => tip.IsVisible && tip.FindControl<TextBlock>("lab_tip").Text == "100%"));
        }
        finally
        {
            File.Delete(target);
        }
    }
}
