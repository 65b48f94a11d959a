/*
 * Describes how to read a delimited indicator file: its path, delimiter char, header-row flag,
 * whether a separate time column exists, the date and time column indexes, and a timezone.
 */
namespace DordeRo.Domain.Inheritance
{
    public class IndicatorImportSettings
    {
        public string FilePath { get; set; }
        public char Delimiter { get; set; }
        public bool HasHeadersRow { get; set; }
        public bool HasTimeField { get; set; }
        public int DateColIndex { get; set; }
        public int TimeColIndex { get; set; }

        public int Timezone { get; set; }

        public IndicatorImportSettings()
        {
        }

        /// <summary>
        /// The parameter order differs from the property order: timezone comes first, then the file
        /// path.
        /// </summary>
        public IndicatorImportSettings(int timezone, string filePath, char delimiter, bool hasHeadersRow, bool hasTimeField, int dateColIndex, int timeColIndex)
        {
            Timezone = timezone;
            FilePath = filePath;
            Delimiter = delimiter;
            HasHeadersRow = hasHeadersRow;
            HasTimeField = hasTimeField;
            DateColIndex = dateColIndex;
            TimeColIndex = timeColIndex;
        }
    }
}
