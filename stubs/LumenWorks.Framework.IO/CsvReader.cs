// Stand-in for LumenWorks.Framework.IO.Csv.CsvReader (not served by any registry): reads delimited
// records one at a time, the first as headers when asked; hands the parsing on to CsvHelper.
using System;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    public class CsvReader : IDisposable
    {
        private readonly CsvParser parser;
        private readonly bool hasHeaders;
        private string[] headers;
        private string[] record;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
        {
            parser = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = delimiter.ToString() });
            this.hasHeaders = hasHeaders;
        }

        /// <summary>
        /// The header row, read on first use (by this or by ReadNextRecord); empty without headers.
        /// </summary>
        public string[] GetFieldHeaders()
        {
            if (headers == null)
            {
                headers = hasHeaders && parser.Read() ? parser.Record : new string[0];
            }
            return headers;
        }

        public bool ReadNextRecord()
        {
            GetFieldHeaders();
            if (!parser.Read())
            {
                return false;
            }
            record = parser.Record;
            return true;
        }

        /// <summary>
        /// Field of the current record; an index past its fields throws.
        /// </summary>
        public string this[int field] => record[field];

        public void Dispose()
        {
            parser.Dispose();
        }
    }
}
