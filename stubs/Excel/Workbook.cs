// Stand-in for the "Excel" workbook reader library (not served by any registry): reads every
// worksheet of an .xls or .xlsx file into rows of cells; hands the reading on to ExcelDataReader.
using System;
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace Excel
{
    public static class Workbook
    {
        /// <summary>
        /// All worksheets of the file, in workbook order, read in full before this returns.
        /// </summary>
        public static IEnumerable<Worksheet> Worksheets(string path)
        {
            var sheets = new List<Worksheet>();
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var sheet = new Worksheet();
                    while (reader.Read())
                    {
                        var row = new Row();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row.Cells.Add(new Cell { Text = Convert.ToString(reader.GetValue(i)) });
                        }
                        sheet.Rows.Add(row);
                    }
                    sheets.Add(sheet);
                }
                while (reader.NextResult());
            }
            return sheets;
        }
    }

    public class Worksheet
    {
        public List<Row> Rows { get; } = new List<Row>();
    }

    public class Row
    {
        /// <summary>
        /// One cell per column of the sheet's used range; empty cells have empty text.
        /// </summary>
        public List<Cell> Cells { get; } = new List<Cell>();
    }

    public class Cell
    {
        public string Text { get; set; }
    }
}
