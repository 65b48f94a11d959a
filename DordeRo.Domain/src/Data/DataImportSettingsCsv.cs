/*
 * Carries the choices for reading price bars from a delimited text file: the path, the delimiter,
 * whether a header row and a time column exist, and the column position of each date, time and
 * price field. The constructor copies every argument into its property unchanged and checks
 * nothing, so ranges and consistency are left to whatever reads these settings.
 */
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.Data
{
    public class DataImportSettingsCsv : DataImportSettings
    {
        #region Properties
        public bool SkipEmptyEntries { get; set; }
        public string FilePath { get; set; }
        public char Delimiter { get; set; }
        public bool HasHeadersRow { get; set; }
        public bool HasTimeField { get; set; }
        public bool HasCustomIndis { get; set; }
        public int DateColIndex { get; set; }
        public int TimeColIndex { get; set; }
        public int OpenColIndex { get; set; }
        public int HighColIndex { get; set; }
        public int LowColIndex { get; set; }
        public int CloseColIndex { get; set; }
        public int VolumeColIndex { get; set; }

        public int LTForceTop { get; set; }
        public int LTForceBot { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Five int column indexes sit side by side in this parameter list, so passing them out of
        /// order compiles without error; named arguments avoid that.
        /// </summary>
        public DataImportSettingsCsv(string filePath, char delimiter, bool skipEmptyEntries, bool hasHeadersRow, int dateColIndex,
            bool hasTimeCol, int timeColIndex, int openColIndex, int highColIndex, int lowColIndex, int closeColIndex, int volumeColIndex, bool hasCustomIndis, int ltForceTop, int ltForceBot)
        {
            this.SkipEmptyEntries = skipEmptyEntries;
            this.FilePath = filePath;
            this.HasHeadersRow = hasHeadersRow;
            this.DateColIndex = dateColIndex;
            this.OpenColIndex = openColIndex;
            this.HighColIndex = highColIndex;
            this.LowColIndex = lowColIndex;
            this.CloseColIndex = closeColIndex;
            this.VolumeColIndex = volumeColIndex;
            this.HasTimeField = hasTimeCol;
            this.TimeColIndex = timeColIndex;
            this.Delimiter = delimiter;
            this.HasCustomIndis = hasCustomIndis;

            this.LTForceTop = ltForceTop;
            this.LTForceBot = ltForceBot;
        }
        #endregion
    }
}
