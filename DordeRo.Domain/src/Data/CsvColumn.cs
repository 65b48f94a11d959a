/*
 * Maps a CSV column position to the header name found in the file and a separate name used for
 * display.
 */
namespace DordeRo.Domain.Data
{
    public class CsvColumn
    {
        /// <summary>
        /// Stored as given; nothing here checks it against the width of a row.
        /// </summary>
        public int ColIndex { get; set; }
        public string HeaderName { get; set; }
        public string DisplayName { get; set; }

        public CsvColumn(int colIndex, string headerName, string displayName)
        {
            ColIndex = colIndex;
            HeaderName = headerName;
            DisplayName = displayName;
        }
    }
}
