/*
 * Edits the AppSettings instance handed in by the caller. The constructor copies its values into
 * the controls, and only OK writes them back, filling in defaults for an empty process name or
 * path before setting DialogResult true so the caller saves. Cancel leaves the object untouched.
 * The process list reflects the processes running when the dialog opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using WinForms = System.Windows.Forms;

namespace ObsaTia;

public partial class SettingsWindow : Window
{
    private readonly AppSettings _settings;

    public SettingsWindow(AppSettings settings)
    {
        InitializeComponent();
        // Must run before the window is shown, since the helper only hooks SourceInitialized.
        WindowHelper.HideMinimizeAndMaximizeButtons(this);
        _settings = settings;

        var printers = PrintHelper.GetPrinterNames();
        CbPrinter.ItemsSource = printers;
        // Set through Text, so a saved printer missing from the list, such as one filtered out for
        // its name, still shows.
        CbPrinter.Text = _settings.PrinterName;

        TbPrintFontSize.Text = _settings.PrintFontSize.ToString();
        ChkAutoPrint.IsChecked = _settings.AutoPrintOnCell;
        ChkAutoStartMonitoring.IsChecked = _settings.AutoStartMonitoring;
        ChkStartMinimized.IsChecked = _settings.StartMinimized;

        var processNames = GetProcessNamesList(_settings.ProcessName);
        CbProcess.ItemsSource = processNames;
        // A case-insensitive match selects the list entry; otherwise the saved name is put into
        // the editable text.
        var selected = processNames.FirstOrDefault(s => string.Equals(s, _settings.ProcessName, StringComparison.OrdinalIgnoreCase));
        if (selected != null)
            CbProcess.SelectedItem = selected;
        else
            CbProcess.Text = _settings.ProcessName;
        TbCellsPath.Text = _settings.CellsPathPart;
    }

    /// <summary>
    /// Falls back to Documents when the expected folder under Program Files (x86) is absent.
    /// </summary>
    private static string GetDefaultCellsFolderPath()
    {
        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        var path = System.IO.Path.Combine(programFiles, "WB_PVZ", "data", "flutter_assets", "assets", "sounds", "woman", "cells");
        if (!System.IO.Directory.Exists(path))
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        return path;
    }

    private void BtnBrowsePath_Click(object sender, RoutedEventArgs e)
    {
        var initialPath = (TbCellsPath.Text ?? "").Trim();
        // The dialog opens at the current text if that folder exists, otherwise at the default
        // folder.
        var dir = System.IO.Directory.Exists(initialPath) ? initialPath : GetDefaultCellsFolderPath();
        using var dialog = new WinForms.FolderBrowserDialog
        {
            Description = "Выберите папку с файлами озвучки ячеек (*.mp3)",
            SelectedPath = dir,
            UseDescriptionForTitle = true
        };
        if (dialog.ShowDialog() == WinForms.DialogResult.OK)
            TbCellsPath.Text = dialog.SelectedPath;
    }

    /// <summary>Список уникальных имён процессов; наверху — значение из настроек (если задано).</summary>
    private static List<string> GetProcessNamesList(string? savedName)
    {
        // Names are deduplicated ignoring case and then sorted. Processes whose name cannot be
        // read are skipped, and each Process object is disposed. A saved name that is not running
        // goes first: saved "X" with running "a" and "b" gives X, a, b. A saved name that is
        // running stays in its sorted place.
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var process in Process.GetProcesses())
        {
            try
            {
                set.Add(process.ProcessName);
            }
            catch { }
            finally { process.Dispose(); }
        }
        var list = set.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
        var saved = (savedName ?? "").Trim();
        if (!string.IsNullOrEmpty(saved) && !set.Contains(saved))
            list.Insert(0, saved);
        return list;
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        _settings.PrinterName = CbPrinter.Text ?? "";
        // A non-numeric or out-of-range size, such as "abc" or "7", keeps the previous value.
        if (int.TryParse(TbPrintFontSize.Text?.Trim(), out var fontSize) && fontSize >= 8 && fontSize <= 500)
            _settings.PrintFontSize = fontSize;
        _settings.AutoPrintOnCell = ChkAutoPrint.IsChecked == true;
        _settings.AutoStartMonitoring = ChkAutoStartMonitoring.IsChecked == true;
        _settings.StartMinimized = ChkStartMinimized.IsChecked == true;
        _settings.ProcessName = (CbProcess.Text ?? "").Trim();
        if (string.IsNullOrEmpty(_settings.ProcessName))
            _settings.ProcessName = "WB_PVZ";
        // An empty path falls back to a relative folder fragment rather than a full path.
        _settings.CellsPathPart = TbCellsPath.Text?.Trim() is { Length: > 0 } cellsPath ? cellsPath : "sounds\\woman\\cells";
        DialogResult = true;
        Close();
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
