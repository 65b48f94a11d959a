/*
 * A timestamped, indexed log message, plus a variant that carries a list of nested entries.
 */
using System;
using System.Collections.Generic;

namespace DordeRo.Domain.Data
{
    public class LogEntry : PropertyChangedBase
    {
        public DateTime DateTime { get; set; }
        public int Index { get; set; }
        public string Message { get; set; }
    }
    public class CollapsibleLogEntry : LogEntry
    {
        /// <summary>
        /// Not initialized here, so it is null until a caller assigns a list.
        /// </summary>
        public List<LogEntry> Contents { get; set; }
    }
}
