/*
 * Checks the waveform chart through its model, its drawing helper, the recording save and load
 * functions and the chart control, mostly under the headless Avalonia runner. The recording test
 * writes into the DM40 folder beside the test binaries and the auto-save test into a temp file,
 * and both delete what they wrote. The axis tests set sizes and ranges by hand and run the scale
 * calculations before drawing or reading positions.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using TELTAFEN.BELMEZAUtils;
using TELTAFEN.ObdeZo.Waveform;
using Xunit;

namespace TELTAFEN.Tests;

/// <summary>The waveform chart and the recordings it saves, beside the device pages that use them.</summary>
public class ChartTests
{
    [AvaloniaFact]
    public async Task Saved_recording_reloads_with_the_hours_of_its_time_axis()
    {
        var line = new LineModel("test1", "V", System.Drawing.Color.White);
        // The last two times pass one hour: 3,600,000 + 5,000 = 3,605,000 ms and 7,200,000 +
        // 61,250 = 7,261,250 ms. Both are exact in a float, so losing the hour part on save or
        // load fails the comparison.
        float[] times = { 0, 1000, 2000, 3000, 3_600_000 + 5000, 2 * 3_600_000 + 61_250 };
        foreach (var t in times) line.AddPointF(t, 1.5f);
        Assert.True(await ManageLogData.SaveData_DM40(new List<LineModel> { line }, "hours", 2));

        var folder = Path.Combine(AppContext.BaseDirectory, "DM40");
        // The saved name only starts with the given prefix, and earlier runs may have left files
        // behind, so the newest by write time is used.
        var file = Directory.GetFiles(folder, "hours-*").OrderBy(File.GetLastWriteTime).Last();
        var loaded = await ManageLogData.LoadData_DM40(file);
        // Only the first PointCount entries of LinePoints hold data.
        Assert.Equal(times, loaded[0].LinePoints.Take(loaded[0].PointCount).Select(p => p.X));
        File.Delete(file);
    }

    [AvaloniaFact]
    public async Task Auto_save_writes_each_row_once_in_order_when_a_write_fails_or_is_still_running()
    {
        var file = Path.GetTempFileName();
        var chart = new WaveformUIModel { IsAutoSave = true, SaveFilePath = file };
        try
        {
            // While this handle holds the file with FileShare.None the write fails and returns
            // false, yet row "1" must still come first in the file at the end.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.False(await chart.AutoSaveData(new List<float> { 1 }));
            }
            // 200,000 buffered rows make the next write long enough that the following calls
            // arrive while it is still running.
            for (int i = 0; i < 200_000; i++) chart.AddData(new List<float> { 2 });
            var first = chart.AutoSaveData(new List<float> { 3 });
            Assert.False(await chart.AutoSaveData(new List<float> { 4 }));
            var third = chart.AutoSaveData(new List<float> { 5 });
            // A call made during a running write already returns a completed task holding false.
            Assert.True(third.IsCompleted && !third.Result);
            Assert.True(await first);
            Assert.True(await chart.AutoSaveData(new List<float> { 6 }));

            var rows = File.ReadAllLines(file);
            // Rows from failed and overlapping calls appear once each and in call order: 1, the
            // 200,000 twos, then 3 to 6.
            Assert.Equal(new[] { "1" }.Concat(Enumerable.Repeat("2", 200_000)).Concat(new[] { "3", "4", "5", "6" }), rows);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [AvaloniaFact]
    public void Y_zoom_and_shrink_keep_the_value_under_the_pointer()
    {
        var chart = new WaveformUIModel { YHeight = 100 };
        // Maps a pixel row in 0..100 linearly from YAxisStart at the top to YAxisEnd at the
        // bottom. With 10 and 0, row 25 gives 10 − 0.25 × 10 = 7.5.
        float Under(int y) => chart.YAxisStart - y / 100f * (chart.YAxisStart - chart.YAxisEnd);

        float before = Under(25);
        chart.YAxisZoom(25);
        Assert.Equal(before, Under(25), 3);
        Assert.True(chart.YAxisStart - chart.YAxisEnd < 12);

        before = Under(0);
        chart.YAxisShrink(0);
        Assert.Equal(before, Under(0), 3);
        Assert.True(chart.YAxisStart - chart.YAxisEnd > 12);
    }

    [AvaloniaFact]
    public void Y_labels_in_thousands_keep_the_decimals_of_the_divided_interval()
    {
        var chart = new WaveformUIModel { MainHeight = 300, MainWidth = 400, YAxisStart = 3000, YAxisEnd = 0 };
        chart.YIntervalIndex = Array.IndexOf(chart.YScaleUnit, 500f);
        chart.CalculationScaleBasic();
        chart.CalculationCalibrate();
        var drawing = new DrawingGroup();
        using (var context = drawing.Open()) new DrawHelper(chart).DrawYAxis(context);

        var labels = Texts(drawing).ToList();
        // The values are shown divided by 1000 under the "10³" label, and the 500 step becomes
        // 0.5, which needs one decimal. So 3000 reads "3.0" and 0 reads "0.0".
        Assert.Equal(new[] { "10³", "3.0", "2.5", "2.0", "1.5", "1.0", "0.5", "0.0" }, labels);
    }

    /// <summary>
    /// Walks the drawing tree depth first in child order and collects the text of each glyph run.
    /// Other drawing kinds add nothing.
    /// </summary>
    static IEnumerable<string> Texts(Drawing drawing) => drawing switch
    {
        DrawingGroup group => group.Children.SelectMany(Texts),
        GlyphRunDrawing text => new[] { text.GlyphRun.Characters.ToString() },
        _ => Enumerable.Empty<string>()
    };

    [Fact]
    public void Nearest_value_of_an_empty_line_is_zero()
    {
        Assert.Equal(0, new LineModel("test1", "V", System.Drawing.Color.White).FindNearestYValue(100));
    }

    [AvaloniaFact]
    public void Chart_refresh_starts_again_when_the_chart_is_shown_again()
    {
        var wave = new BELMEZA_WaveForm();
        var window = new Window { Content = wave };
        window.Show();
        window.Content = null;
        window.Content = wave;
        // The timer is private, so reflection reads it after the control has been detached and
        // attached again.
        var timer = (System.Timers.Timer)typeof(BELMEZA_WaveForm).GetField("_refreshTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(wave);
        Assert.True(timer.Enabled);
        window.Close();
    }
}
