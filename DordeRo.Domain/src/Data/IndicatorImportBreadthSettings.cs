/*
 * Extends the shared indicator import settings with three column positions for breadth data,
 * labeled above, inside and below. The base constructor receives the timezone, file, delimiter,
 * header, time and date options, and this class stores its three indexes unchanged.
 */
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.Data
{
    public class IndicatorImportBreadthSettings : IndicatorImportSettings
    {
        #region Properties
        public int AboveColIndex { get; set; }
        public int InsideColIndex { get; set; }
        public int BelowColIndex { get; set; }
        #endregion

        #region Constructors
        public IndicatorImportBreadthSettings(int timezone, string filePath, char delimiter, bool hasHeadersRow, bool hasTimeField, int dateColIndex,
                    int timeColIndex, int aboveColIndex, int insideColIndex, int belowColIndex) 
            : base (timezone, filePath, delimiter, hasHeadersRow, hasTimeField, dateColIndex, timeColIndex)
        {
            this.AboveColIndex = aboveColIndex;
            this.InsideColIndex = insideColIndex;
            this.BelowColIndex = belowColIndex;
        }
        #endregion
    }
}
