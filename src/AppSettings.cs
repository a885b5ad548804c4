using System;
using System.IO;
using System.Text.Json;

namespace ObsaTia;

/// <summary>
/// The user's settings, kept as JSON in the app's folder under the application-data folder.
/// </summary>
public class AppSettings
{
    /// <summary>Empty means the default printer.</summary>
    public string PrinterName { get; set; } = "";
    public int PrintFontSize { get; set; } = 72;
    public bool AutoPrintOnCell { get; set; }
    public bool AutoStartMonitoring { get; set; }
    public bool StartMinimized { get; set; }
    public bool OnlyReceipt { get; set; }
    public bool Topmost { get; set; }
    public string ProcessName { get; set; } = "WB_PVZ";
    public string CellsPathPart { get; set; } = "sounds\\woman\\cells";

    /// <summary>The app's own folder, which also holds the cell history database.</summary>
    internal static string DataFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObsaTia");

    private static string FilePath => Path.Combine(DataFolder, "settings.json");

    public static AppSettings Load()
    {
        if (!File.Exists(FilePath))
            return new AppSettings();
        return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new AppSettings();
    }

    public void Save()
    {
        Directory.CreateDirectory(DataFolder);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this));
    }
}
