/*
 * Removes a window's minimize and maximize buttons by clearing those two bits in its Win32 window
 * style. The change is deferred to SourceInitialized because the native handle exists only from
 * then on.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ObsaTia;

/// <summary>
/// Скрытие кнопок сворачивания и разворачивания окна (Windows).
/// </summary>
public static class WindowHelper
{
    private const int GWL_STYLE = -16;
    private const int WS_MINIMIZEBOX = 0x00020000;
    private const int WS_MAXIMIZEBOX = 0x00010000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    public static void HideMinimizeAndMaximizeButtons(Window window)
    {
        window.SourceInitialized += (_, _) =>
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            var style = GetWindowLong(hwnd, GWL_STYLE);
            // All other style bits are written back exactly as they were read.
            SetWindowLong(hwnd, GWL_STYLE, style & ~WS_MINIMIZEBOX & ~WS_MAXIMIZEBOX);
        };
    }
}
