/*
 * A data-import step reports whether Next is allowed and supplies its collected settings.
 */
using DordeRo.Domain.Inheritance;

namespace DordeRo.UX.Domain.Inheritance
{
    interface IDataImportSlideView
    {
        bool IsNextEnabled();
        DataImportSettings CollectSettings();
    }
}
