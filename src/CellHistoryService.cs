/*
 * Records each detected cell number with the local time in a SQLite file, history.db, inside the
 * settings folder, and reads back or wipes that log. Every call opens its own connection and
 * disposes it on return, so no connection is shared between calls. EnsureDb must run first so the
 * folder and table exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace ObsaTia;

/// <summary>
/// One row of the history as GetAll returns it; only the cell number is read back.
/// </summary>
public class CellHistoryEntry
{
    public int CellNumber { get; set; }
}

/// <summary>
/// The history of detected cells, in a SQLite file beside the settings.
/// </summary>
public static class CellHistoryService
{
    private static SqliteConnection Open()
    {
        var connection = new SqliteConnection($"Data Source={Path.Combine(AppSettings.DataFolder, "history.db")}");
        connection.Open();
        return connection;
    }

    public static void EnsureDb()
    {
        Directory.CreateDirectory(AppSettings.DataFolder);
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText =
            "CREATE TABLE IF NOT EXISTS CellHistory (Id INTEGER PRIMARY KEY AUTOINCREMENT, CellNumber INTEGER NOT NULL, DetectedAt TEXT NOT NULL)";
        command.ExecuteNonQuery();
    }

    public static void Add(int cell)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "INSERT INTO CellHistory (CellNumber, DetectedAt) VALUES ($cell, $detectedAt)";
        command.Parameters.AddWithValue("$cell", cell);
        command.Parameters.AddWithValue("$detectedAt", DateTime.Now);
        command.ExecuteNonQuery();
    }

    /// <summary>All entries, newest first.</summary>
    public static List<CellHistoryEntry> GetAll()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // Id grows with each insert under AUTOINCREMENT, so descending Id gives newest first:
        // adding 17 then 342 returns 342, 17.
        command.CommandText = "SELECT CellNumber FROM CellHistory ORDER BY Id DESC";
        using var reader = command.ExecuteReader();
        var entries = new List<CellHistoryEntry>();
        while (reader.Read())
            entries.Add(new CellHistoryEntry { CellNumber = reader.GetInt32(0) });
        return entries;
    }

    public static void Clear()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // Removes the rows but keeps the table, so Add works again without EnsureDb.
        command.CommandText = "DELETE FROM CellHistory";
        command.ExecuteNonQuery();
    }
}
