/*
 * Holds one log row read from a daily executions table, with its timestamp.
 */
using System;

namespace DordeRo.LogReader.Data;

public class LogEntry
{
    public DateTime Timestamp { get; set; }

    public string Message { get; set; }

    public string Symbol { get; set; }

    public string Strategy { get; set; }
}
