/*
 * Runs the main window, which drives a CellMonitorService, shows the last cell number it reports,
 * keeps a history list backed by CellHistoryService and prints cells through PrintHelper. The
 * constructor loads settings and builds the tray icon. The Loaded handler then prepares the
 * history store, fills the list, and may start monitoring and hide the window to the tray. Closing
 * the window only hides it unless CloseApp has set _isRealClose first. Settings live in one
 * AppSettings object that SettingsWindow edits in place; after OK it is saved and reloaded, and a
 * running monitor is rebuilt so it picks up the new values.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.ComponentModel;
using WinForms = System.Windows.Forms;

namespace ObsaTia;

public partial class MainWindow : Window
{
    /// <summary>
    /// Null until the first start. StartMonitoring replaces it with a new instance each time, while
    /// StopMonitoring only stops it, so OpenSettings can still read IsRunning afterwards.
    /// </summary>
    private CellMonitorService? _monitor;
    private AppSettings _settings = new();
    /// <summary>
    /// Last cell reported by the monitor. 0 means none yet, and LoadSettings resets it to 0, so the
    /// print button refuses until a new cell arrives.
    /// </summary>
    private int _lastCell;
    private WinForms.NotifyIcon? _trayIcon;
    private WinForms.ToolStripMenuItem? _trayMonitorItem;
    /// <summary>
    /// Set only by CloseApp; while false, MainWindow_Closing cancels the close and hides the window
    /// instead.
    /// </summary>
    private bool _isRealClose;

    public MainWindow()
    {
        InitializeComponent();
        Icon = LoadIconFromResource("warehouse-off.ico");
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        // Missing version parts fall back to 1, 0 and 0, so a null version shows as 1.0.0.
        TbAppVersion.Text = $"Версия {version?.Major ?? 1}.{version?.Minor ?? 0}.{version?.Build ?? 0}";
        LinkWebsite.NavigateUri = new Uri(AppConstants.WebsiteUrl);
        LinkWebsite.Inlines.Clear();
        LinkWebsite.Inlines.Add(AppConstants.WebsiteDisplay);
        LoadSettings();
        InitTray();
    }

    /// <summary>
    /// Takes the first embedded resource whose name ends with a dot plus the given file name and
    /// converts that icon to a WPF image. Returns null when nothing matches, which leaves the
    /// window's default icon.
    /// </summary>
    private static System.Windows.Media.Imaging.BitmapSource? LoadIconFromResource(string name)
    {
        var asm = Assembly.GetExecutingAssembly();
        var resName = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + name));
        if (resName == null) return null;
        using var stream = asm.GetManifestResourceStream(resName);
        if (stream == null) return null;
        using var icon = new Icon(stream);
        return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
            icon.Handle,
            System.Windows.Int32Rect.Empty,
            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
    }

    private void InitTray()
    {
        _trayIcon = new WinForms.NotifyIcon
        {
            Text = Title,
            Visible = true
        };
        SetTrayIcon(monitoring: false);

        var menu = new WinForms.ContextMenuStrip();
        menu.Items.Add("Открыть", null, (_, _) => RestoreFromTray());
        _trayMonitorItem = new WinForms.ToolStripMenuItem("Запустить мониторинг", null, (_, _) =>
        {
            if (_monitor?.IsRunning == true)
                StopMonitoring();
            else
                StartMonitoring();
        })
        {
            Font = new Font(System.Drawing.SystemFonts.MenuFont ?? System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
        };
        menu.Items.Add(_trayMonitorItem);
        menu.Items.Add("Настройки", null, (_, _) => { RestoreFromTray(); OpenSettings(); });
        // MenuAbout_Click reads neither its sender nor its event arguments, so it is called
        // directly with null ones.
        menu.Items.Add("О программе", null, (_, _) => { RestoreFromTray(); MenuAbout_Click(null!, null!); });
        menu.Items.Add(new WinForms.ToolStripSeparator());
        menu.Items.Add("Закрыть", null, (_, _) => CloseApp());
        _trayIcon.ContextMenuStrip = menu;
        _trayIcon.DoubleClick += (_, _) => RestoreFromTray();
    }

    private void UpdateTrayMonitorItem(bool monitoring)
    {
        if (_trayMonitorItem != null)
            _trayMonitorItem.Text = monitoring ? "Остановить мониторинг" : "Запустить мониторинг";
    }

    /// <summary>
    /// Swaps the tray icon for the on or off resource. The old icon is disposed only after the new
    /// one is assigned, and a missing resource or any failure leaves the current icon in place.
    /// </summary>
    private void SetTrayIcon(bool monitoring)
    {
        if (_trayIcon == null) return;
        try
        {
            var name = monitoring ? "warehouse-on.ico" : "warehouse-off.ico";
            var asm = Assembly.GetExecutingAssembly();
            var resName = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + name));
            if (resName == null) return;
            using var stream = asm.GetManifestResourceStream(resName);
            if (stream == null) return;
            var old = _trayIcon.Icon;
            _trayIcon.Icon = new Icon(stream);
            old?.Dispose();
        }
        catch { }
    }

    /// <summary>
    /// Show comes before resetting WindowState so a hidden or minimized window reappears at normal
    /// size; Activate then brings it to the front.
    /// </summary>
    private void RestoreFromTray()
    {
        Show();
        WindowState = WindowState.Normal;
        Activate();
    }

    private void CloseApp()
    {
        // Set first so that MainWindow_Closing lets the window close instead of hiding it. The
        // tray icon is disposed so it leaves the notification area.
        _isRealClose = true;
        _trayIcon?.Dispose();
        _trayIcon = null;
        System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// A user close only hides the window, and the process keeps running in the tray until CloseApp
    /// is used.
    /// </summary>
    private void MainWindow_Closing(object sender, CancelEventArgs e)
    {
        if (!_isRealClose)
        {
            e.Cancel = true;
            Hide();
        }
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        CellHistoryService.EnsureDb();
        RefreshHistory();
        if (_settings.AutoStartMonitoring)
            StartMonitoring();
        // Hiding happens after an auto-start, so monitoring can run with the window present only
        // in the tray.
        if (_settings.StartMinimized)
            Hide();
    }

    /// <summary>
    /// Runs at construction and after every accepted settings dialog. It reloads from storage,
    /// clears the shown cell back to a dash, and reapplies the topmost and receipt-only check
    /// boxes.
    /// </summary>
    private void LoadSettings()
    {
        _settings = AppSettings.Load();
        _lastCell = 0;
        TbCell.Text = "—";
        Topmost = _settings.Topmost;
        ChkTopmost.IsChecked = _settings.Topmost;
        ChkIgnoreIssue.IsChecked = _settings.OnlyReceipt;
        UpdateMonitorButtonState();
    }

    private void RefreshHistory()
    {
        LbHistory.ItemsSource = CellHistoryService.GetAll();
    }

    private void ChkIgnoreIssue_Changed(object sender, RoutedEventArgs e)
    {
        // The flag reaches the monitor only when StartMonitoring creates it, so a running monitor
        // is rebuilt to apply the change; a stopped one simply uses the saved value at its next
        // start.
        _settings.OnlyReceipt = ChkIgnoreIssue.IsChecked == true;
        _settings.Save();
        if (_monitor?.IsRunning == true)
        {
            _monitor.Stop();
            StartMonitoring();
        }
    }

    private void ChkTopmost_Changed(object sender, RoutedEventArgs e)
    {
        _settings.Topmost = ChkTopmost.IsChecked == true;
        Topmost = _settings.Topmost;
        _settings.Save();
    }

    /// <summary>
    /// Reads IsRunning at call time. StartMonitoring also hooks Started, so the button is refreshed
    /// again on the UI thread when the monitor raises that event.
    /// </summary>
    private void UpdateMonitorButtonState()
    {
        var isOn = _monitor?.IsRunning == true;
        BtnMonitor.Content = isOn ? "Остановить мониторинг" : "Запустить мониторинг";
        BtnMonitor.Background = isOn
            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightCoral)
            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);
    }

    private void BtnMonitor_Click(object sender, RoutedEventArgs e)
    {
        if (_monitor?.IsRunning == true)
            StopMonitoring();
        else
            StartMonitoring();
    }

    private void StartMonitoring()
    {
        // Any earlier monitor is disposed so that only one instance feeds events into this window.
        _monitor?.Dispose();
        _monitor = new CellMonitorService(
            _settings.ProcessName,
            _settings.CellsPathPart,
            _settings.OnlyReceipt);
        // Handlers are attached before Start, so an event raised during startup still reaches
        // them.
        _monitor.CellDetected += OnCellDetected;
        _monitor.Started += () => Dispatcher.InvokeAsync(UpdateMonitorButtonState);
        _monitor.Start();
        SetTrayIcon(monitoring: true);
        UpdateTrayMonitorItem(monitoring: true);
        UpdateMonitorButtonState();
    }

    private void StopMonitoring()
    {
        _monitor?.Stop();
        SetTrayIcon(monitoring: false);
        UpdateTrayMonitorItem(monitoring: false);
        UpdateMonitorButtonState();
    }

    /// <summary>
    /// Dispatcher.Invoke runs the update on the window's thread, which WPF controls require. The
    /// caller blocks until the UI work, including any auto-print, has finished.
    /// </summary>
    private void OnCellDetected(int cell)
    {
        Dispatcher.Invoke(() =>
        {
            _lastCell = cell;
            TbCell.Text = cell.ToString();
            TbCell.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkGreen);

            CellHistoryService.Add(cell);
            RefreshHistory();

            if (_settings.AutoPrintOnCell)
                PrintCell(cell);
        });
    }

    private void BtnPrint_Click(object sender, RoutedEventArgs e)
    {
        // Zero means no cell has been seen since startup or since the last accepted settings
        // change.
        if (_lastCell <= 0)
        {
            System.Windows.MessageBox.Show("Сначала дождитесь определения ячейки по приёмке.", "Печать", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        PrintCell(_lastCell);
    }

    /// <summary>
    /// Every print exception is turned into a warning dialog, so auto-print failures do not reach
    /// the monitor callback.
    /// </summary>
    private void PrintCell(int cell)
    {
        try
        {
            PrintHelper.PrintCell(cell, _settings.PrinterName, _settings.PrintFontSize);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Ошибка печати: {ex.Message}\n\nВыберите принтер в Настройках.", "Печать", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void LbHistory_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (LbHistory.SelectedItem is CellHistoryEntry entry)
            PrintCell(entry.CellNumber);
    }

    private void BtnPrintHistory_Click(object sender, RoutedEventArgs e)
    {
        if (LbHistory.SelectedItem is CellHistoryEntry entry)
        {
            PrintCell(entry.CellNumber);
        }
        else
        {
            System.Windows.MessageBox.Show("Выберите ячейку в списке истории.", "Печать", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    private void BtnClearHistory_Click(object sender, RoutedEventArgs e)
    {
        if (System.Windows.MessageBox.Show("Очистить всю историю ячеек?", "История", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;
        CellHistoryService.Clear();
        RefreshHistory();
    }

    private void BtnSettings_Click(object sender, RoutedEventArgs e)
    {
        OpenSettings();
    }

    private void MenuSettings_Click(object sender, RoutedEventArgs e)
    {
        OpenSettings();
    }

    /// <summary>
    /// SettingsWindow edits _settings in place and writes to it only on OK. The monitor is then
    /// recreated only if it was running, because its process, path and receipt-only values were
    /// fixed when it was built. If no monitor exists yet, the tray and button are just reset to the
    /// stopped look.
    /// </summary>
    private void OpenSettings()
    {
        var win = new SettingsWindow(_settings) { Owner = this };
        if (win.ShowDialog() == true)
        {
            _settings.Save();
            LoadSettings();
            if (_monitor != null)
            {
                var wasRunning = _monitor.IsRunning;
                _monitor.Stop();
                if (wasRunning)
                    StartMonitoring();
            }
            else
            {
                SetTrayIcon(monitoring: false);
                UpdateTrayMonitorItem(monitoring: false);
                UpdateMonitorButtonState();
            }
        }
    }

    private void MenuAbout_Click(object sender, RoutedEventArgs e)
    {
        var win = new AboutWindow { Owner = this };
        win.ShowDialog();
    }

    private void LinkWebsite_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // UseShellExecute lets the shell open the address in the default browser; Handled stops
        // the hyperlink from navigating on its own.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    protected override void OnClosed(EventArgs e)
    {
        _trayIcon?.Dispose();
        _trayIcon = null;
        _monitor?.Dispose();
        base.OnClosed(e);
    }
}
