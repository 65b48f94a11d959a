/*
 * An indicator-import step reports whether Next is allowed, supplies its settings, and refreshes
 * its choices from two CSV column lists.
 */
using System.Collections.Generic;
using DordeRo.Domain.Data;
using DordeRo.Domain.Inheritance;

namespace DordeRo.UX.Domain.Inheritance
{
    interface IIndicatorImportSlideView
    {
        bool IsNextEnabled();
        IndicatorImportSettings CollectSettings();
        void RepopulateColumns(List<CsvColumn> cols, List<CsvColumn> colsWithNone);
    }
}
