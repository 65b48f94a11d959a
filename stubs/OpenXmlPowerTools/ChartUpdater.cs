// Stand-in for OpenXmlPowerTools' ChartUpdater (not served by any registry): replaces the cached
// series names, categories and values of a chart in a Word document, which Word shows. The cell
// ranges the series point to, and the workbook embedded in the chart, are left as they are.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace OpenXmlPowerTools
{
    public enum ChartDataType
    {
        String
    }

    public class ChartData
    {
        public string[] SeriesNames { get; set; }
        public ChartDataType CategoryDataType { get; set; }
        public string[] CategoryNames { get; set; }
        /// <summary>
        /// One array per series, one value per category.
        /// </summary>
        public double[][] Values { get; set; }
    }

    public static class ChartUpdater
    {
        /// <summary>
        /// Updates the chart in the main document named chartName: by the tag of the content control
        /// around it, or by the name or title of its drawing. Series beyond the data are removed; the
        /// chart keeps its own series when the data has more. False when no such chart is found.
        /// </summary>
        public static bool UpdateChart(WordprocessingDocument wDoc, string chartName, ChartData chartData)
        {
            var mainPart = wDoc.MainDocumentPart;
            var chartRef = mainPart.Document.Descendants<C.ChartReference>().FirstOrDefault(r =>
                r.Ancestors<SdtElement>().Any(s => s.SdtProperties?.GetFirstChild<Tag>()?.Val?.Value == chartName) ||
                r.Ancestors<Drawing>().SelectMany(d => d.Descendants<DW.DocProperties>()).Any(p => p.Name?.Value == chartName || p.Title?.Value == chartName));
            if (chartRef == null)
            {
                return false;
            }

            var chartPart = (ChartPart)mainPart.GetPartById(chartRef.Id);
            var series = chartPart.ChartSpace.Descendants<OpenXmlCompositeElement>()
                .Where(e => e.LocalName == "ser" && e.NamespaceUri == chartRef.NamespaceUri).ToList();
            for (int i = 0; i < series.Count; i++)
            {
                if (i >= chartData.SeriesNames.Length)
                {
                    series[i].Remove();
                    continue;
                }

                var name = series[i].GetFirstChild<C.SeriesText>();
                if (name != null)
                {
                    var formula = Formula(name);
                    name.RemoveAllChildren();
                    name.Append(formula != null ? (OpenXmlElement)new C.StringReference(new C.Formula(formula), Strings<C.StringCache>(new[] { chartData.SeriesNames[i] })) : new C.NumericValue(chartData.SeriesNames[i]));
                }

                var categories = series[i].GetFirstChild<C.CategoryAxisData>();
                if (categories != null)
                {
                    var formula = Formula(categories);
                    categories.RemoveAllChildren();
                    categories.Append(formula != null ? (OpenXmlElement)new C.StringReference(new C.Formula(formula), Strings<C.StringCache>(chartData.CategoryNames)) : Strings<C.StringLiteral>(chartData.CategoryNames));
                }

                var values = series[i].GetFirstChild<C.Values>();
                if (values != null)
                {
                    var formula = Formula(values);
                    values.RemoveAllChildren();
                    values.Append(formula != null ? (OpenXmlElement)new C.NumberReference(new C.Formula(formula), Numbers<C.NumberingCache>(chartData.Values[i])) : Numbers<C.NumberLiteral>(chartData.Values[i]));
                }
            }

            chartPart.ChartSpace.Save();
            return true;
        }

        private static string Formula(OpenXmlElement element)
        {
            return element.Descendants<C.Formula>().FirstOrDefault()?.Text;
        }

        private static T Strings<T>(IList<string> points) where T : OpenXmlCompositeElement, new()
        {
            var list = new T();
            list.Append(new C.PointCount { Val = (uint)points.Count });
            for (int i = 0; i < points.Count; i++)
            {
                list.Append(new C.StringPoint(new C.NumericValue(points[i])) { Index = (uint)i });
            }
            return list;
        }

        private static T Numbers<T>(IList<double> points) where T : OpenXmlCompositeElement, new()
        {
            var list = new T();
            list.Append(new C.FormatCode("General"), new C.PointCount { Val = (uint)points.Count });
            for (int i = 0; i < points.Count; i++)
            {
                list.Append(new C.NumericPoint(new C.NumericValue(points[i].ToString("R", CultureInfo.InvariantCulture))) { Index = (uint)i });
            }
            return list;
        }
    }
}
