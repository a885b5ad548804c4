using System;
using System.IO;
using System.Threading;
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Session;

namespace ObsaTia;

/// <summary>
/// Watches, through a real-time kernel trace of file opens, which cell voice files the watched
/// process opens, and raises CellDetected with each cell's number. A stopped monitor is not
/// started again.
/// </summary>
public sealed class CellMonitorService : IDisposable
{
    // With onlyReceipt, a cell file opened within this time after another .mp3 outside the cells
    // folder belongs to an issue announcement and is not reported.
    private static readonly TimeSpan IssueAnnouncementWindow = TimeSpan.FromSeconds(2);

    private readonly string _processName;
    private readonly string _cellsPathPart;
    private readonly bool _onlyReceipt;
    private readonly object _sync = new();
    private TraceEventSession? _session;
    private bool _stopped;
    private DateTime _lastOtherMp3 = DateTime.MinValue;

    public event Action<int>? CellDetected;
    public event Action? Started;

    public bool IsRunning { get; private set; }

    public CellMonitorService(string processName, string cellsPathPart, bool onlyReceipt)
    {
        _processName = processName;
        _cellsPathPart = cellsPathPart;
        _onlyReceipt = onlyReceipt;
    }

    /// <summary>Returns at once; the trace session runs on a background thread.</summary>
    public void Start()
    {
        new Thread(Run) { IsBackground = true, Name = "CellMonitor" }.Start();
    }

    private void Run()
    {
        try
        {
            TraceEventSession session;
            lock (_sync)
            {
                if (_stopped) return;
                // Only Stop disposes the session, as a later monitor's session has the same name.
                session = _session = new TraceEventSession("ObsaTia-CellMonitor");
                session.EnableKernelProvider(
                    KernelTraceEventParser.Keywords.FileIOInit | KernelTraceEventParser.Keywords.Process);
                session.Source.Kernel.FileIOCreate += data => OnFileOpened(data.ProcessName, data.FileName, data.TimeStamp);
                IsRunning = true;
            }
            Started?.Invoke();
            // Returns once Stop disposes the session.
            session.Source.Process();
        }
        finally
        {
            IsRunning = false;
        }
    }

    public void Stop()
    {
        lock (_sync)
        {
            _stopped = true;
            _session?.Dispose();
        }
        IsRunning = false;
    }

    public void Dispose()
    {
        Stop();
        CellDetected = null;
        Started = null;
    }

    /// <summary>Handles one file opened by any process, at the event's time.</summary>
    internal void OnFileOpened(string processName, string path, DateTime time)
    {
        if (!string.Equals(processName, _processName, StringComparison.OrdinalIgnoreCase))
            return;
        var fileName = path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        if (path.IndexOf(_cellsPathPart, StringComparison.OrdinalIgnoreCase) < 0)
        {
            if (fileName.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                _lastOtherMp3 = time;
            return;
        }
        if (!int.TryParse(Path.GetFileNameWithoutExtension(fileName), out var cell))
            return;
        if (_onlyReceipt && time - _lastOtherMp3 <= IssueAnnouncementWindow)
            return;
        CellDetected?.Invoke(cell);
    }
}
