/*
 * Saves chart lines as CSV files under a per-device folder next to the application. Each file name
 * is the device name plus a timestamp to the second, so two saves in the same second overwrite
 * each other. The first row starts with an empty cell and then lists the unit or units; DM40 files
 * also append the pow byte. Each later row holds a time as hours:minutes:seconds:milliseconds,
 * built from the X value, followed by each Y multiplied by RMultiplier. LoadData_DM40 reads that
 * layout back and stores the pow byte in DM40Pow. Failures return false, null or an empty string
 * rather than throwing.
 */
using System.Drawing;
using System.Globalization;
using TELTAFEN.ObdeZo.Waveform;

namespace TELTAFEN.BELMEZAUtils;

public class ManageLogData
{
    /// <summary>
    /// Set by LoadData_DM40 from the header's third field.
    /// </summary>
    public static byte DM40Pow;

    private const string TimeFormat = "hh\\:mm\\:ss\\:fff";

    private static string FormatTime(PointF point)
    {
        // X is truncated to whole milliseconds; for example, 3723456 becomes 01:02:03:456. Whole
        // days are not part of the format.
        return TimeSpan.FromMilliseconds((int)point.X).ToString(TimeFormat);
    }

    private static string NewFilePath(string folder, string devName)
    {
        string fileName = devName + "-" + DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss");
        return Path.Combine(folder, fileName + ".csv");
    }

    public static async Task<bool> SaveData_DM40(List<LineModel> lines, string devName, byte pow)
    {
        try
        {
            // Lines whose first list has four or fewer points are not saved. A null or empty list
            // makes the lifted comparison false, so the code goes on and the exception that
            // follows returns false.
            if (lines?.FirstOrDefault()?.PointCount <= 4)
            {
                return false;
            }

            string folder = Path.Combine(AppContext.BaseDirectory, "DM40");
            Directory.CreateDirectory(folder);
            string filePath = NewFilePath(folder, devName);

            using (var writer = new StreamWriter(filePath, false))
            {
                await writer.WriteLineAsync($",{lines![0].Unit},{pow}");
                for (int i = 0; i < lines[0].PointCount; i++)
                {
                    PointF point = lines[0].LinePoints[i];
                    await writer.WriteLineAsync($"{FormatTime(point)},{(point.Y * lines[0].RMultiplier).ToString(CultureInfo.InvariantCulture)}");
                }

                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static async Task<List<LineModel>?> LoadData_DM40(string fileName)
    {
        try
        {
            string[] rows = await File.ReadAllLinesAsync(fileName);
            string[] fields = rows[0].Split(",");
            string unit = fields.Length > 1 ? fields[1] : string.Empty;
            var line = new LineModel("test1", unit, Color.FromArgb(255, 255, 141, 26), 1f);
            // Missing or non-numeric third field throws, so the whole load returns null.
            DM40Pow = Convert.ToByte(fields[2]);

            for (int i = 1; i < rows.Length; i++)
            {
                fields = rows[i].Split(",");
                // An unparsable time becomes 0 instead of failing the row.
                float time = TimeSpan.TryParseExact(fields[0], TimeFormat, null, out var span)
                    ? (float)span.TotalMilliseconds
                    : 0f;
                float value = float.Parse(fields[1], CultureInfo.InvariantCulture);
                line.AddPointF(time, value);
            }

            return new List<LineModel> { line };
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Creates a DM40 file holding only the header row and returns its path, or an empty string on
    /// failure.
    /// </summary>
    public static async Task<string> ResetDM40SaveFile(List<LineModel> lines, string devName, byte pow)
    {
        try
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "DM40");
            if (!Path.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            string savefilepath = NewFilePath(folder, devName);
            using (var writer = new StreamWriter(savefilepath, false))
            {
                await writer.WriteLineAsync($",{lines[0].Unit},{pow}");
                return savefilepath;
            }
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    public static Task<bool> SaveData_EL15(List<LineModel> lines, string devName)
    {
        return SaveThreeLines(lines, devName, "EL15");
    }

    public static Task<bool> SaveData_HP15(List<LineModel> lines, string devName)
    {
        return SaveThreeLines(lines, devName, "HP15");
    }

    public static Task<bool> SaveData_HP20(List<LineModel> lines, string devName)
    {
        return SaveThreeLines(lines, devName, "HP20");
    }

    /// <summary>
    /// Uses the first line's times for every row and reads each other line at the same index. Any
    /// line shorter than the first makes the save throw and return false.
    /// </summary>
    private static async Task<bool> SaveThreeLines(List<LineModel> lines, string devName, string folderName)
    {
        try
        {
            if (lines?.FirstOrDefault()?.PointCount <= 4)
            {
                return false;
            }

            string folder = Path.Combine(AppContext.BaseDirectory, folderName);
            Directory.CreateDirectory(folder);
            string filePath = NewFilePath(folder, devName);

            using (var writer = new StreamWriter(filePath, false))
            {
                await writer.WriteLineAsync("," + string.Join(",", lines!.Select(line => line.Unit)));
                for (int i = 0; i < lines[0].PointCount; i++)
                {
                    string time = FormatTime(lines[0].LinePoints[i]);
                    await writer.WriteLineAsync(time + "," + string.Join(",", lines.Select(line => (line.LinePoints[i].Y * line.RMultiplier).ToString(CultureInfo.InvariantCulture))));
                }

                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }
}
