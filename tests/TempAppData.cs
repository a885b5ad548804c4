using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace ObsaTia.Tests;

internal static class TempAppData
{
    /// <summary>
    /// On Linux the application-data folder follows XDG_CONFIG_HOME, so the settings and the
    /// history of a test run go to an empty folder of their own.
    /// </summary>
    [ModuleInitializer]
    internal static void PointAppDataAtTempFolder() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
}
