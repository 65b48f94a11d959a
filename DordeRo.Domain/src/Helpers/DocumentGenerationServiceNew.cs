/*
 * Fills Word report templates with backtest or optimization results and writes the backtest's raw
 * data as CSV files. Each public report method makes an output folder, copies a template there
 * under a free file name, and opens that copy for editing. It then fills the template's content
 * controls by tag and replaces the data of its charts by name. The document must stay open while
 * the insert and chart helpers run; it is saved and closed at the end, or closed and the error
 * logged if any step throws. A separate helper converts an open document to HTML and saves its
 * images to disk.
 */
using AmCharts.Windows.Column;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OpenXmlPowerTools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace DordeRo.Domain.Helpers
{
    /// <summary>
    /// Has no fields. Every method works only on the document, paths and results passed to it.
    /// </summary>
    public class DocumentGenerationServiceNew
    {
        public DocumentGenerationServiceNew()
        {
        }

        /// <summary>
        /// Any exception closes the document and is written to the settings' log; a failed report
        /// leaves a partly filled copy on disk.
        /// </summary>
        public void GenerateBacktestReport(BacktesterSettings settings, BacktestAnalysisResult result, UserControl overview, UserControl risk, UserControl returns)
        {
            // Declared outside the try so the catch block can close a document that was already
            // opened.
            WordprocessingDocument doc = null;

            try
            {
                // copy template to folder
                var dir = Path.Combine(settings.OutputDir, "Backtest " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
                // The folder name carries the time to the second, so each run normally gets a new,
                // empty folder. The counter loop below only comes into play when the report file
                // already exists.
                var filePath = Path.Combine(dir, "Backtest report.docx");
                var plPath = Path.Combine(dir, "PnL Chart Dump.csv");
                var tradesPath = Path.Combine(dir, "Trades Dump.csv");

                var originalFilePath = filePath;
                var counter = 1;

                var directory = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Adds a counter before the extension, e.g. "Backtest report.docx" becomes
                // "Backtest report1.docx", then "Backtest report2.docx".
                while (File.Exists(filePath))
                {
                    filePath = Path.Combine(dir, Path.GetFileNameWithoutExtension(originalFilePath) + counter.ToString() + Path.GetExtension(originalFilePath));
                    counter++;
                }

                // Passing false makes the copy throw if the target exists, but the loop above has
                // already picked a name that is free.
                File.Copy(Constants.Paths.BacktestReportTemplate, filePath, false);

                var fileName = Path.GetFileNameWithoutExtension(filePath);

                // Opened for writing, so every edit below goes into the copy and never into the
                // template.
                doc = WordprocessingDocument.Open(filePath, true);

                var body = doc.MainDocumentPart.Document.Body;

                //
                // settings
                //

                InsertTextToCC(body, "date", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"));
                // Unlike InsertTextToCC, which returns false when a tag is missing, this call
                // throws when the template has no "settings" block.
                InsertMultilineText(doc.MainDocumentPart, "settings", settings.ToString());

                //
                // metrics
                //

                InsertTextToCC(body, "pctpnl", result.ClosedPLPer.ToString("#.##"));
                // With the "#.##" format used in this block, an integer zero is not shown: 0.5
                // becomes ".5" and 0 becomes an empty string, which InsertTextToCC then writes as
                // "-".
                InsertTextToCC(body, "amtpnl", result.ClosedPLAmt.ToString("#.##"));
                InsertTextToCC(body, "longcount", result.LongTradeCount.ToString());
                InsertTextToCC(body, "shortcount", result.ShortTradeCount.ToString());
                InsertTextToCC(body, "pctwin", result.PercentProfitableTrades.ToString("#.##"));
                InsertTextToCC(body, "amtwin", result.ProfitableTrades.ToString());
                InsertTextToCC(body, "pctlosing", result.PercentLosingTrades.ToString("#.##"));
                InsertTextToCC(body, "amtlosing", result.LosingTrades.ToString());
                InsertTextToCC(body, "pctmaxdd", result.MaxDrawDownPercentage.ToString("#.##"));
                InsertTextToCC(body, "amtmaxdd", result.MaxDrawDownAmount.ToString("#.##"));
                InsertTextToCC(body, "pctavgdd", result.AvgDrawDownPercentage.ToString("#.##"));
                InsertTextToCC(body, "amtavgdd", result.AvgDrawDownAmount.ToString("#.##"));
                InsertTextToCC(body, "pctwinlong", result.LongPercentProfitableTrades.ToString("#.##"));
                InsertTextToCC(body, "amtwinlong", result.LongProfitableTrades.ToString());
                InsertTextToCC(body, "pctloselong", result.LongPercentLosingTrades.ToString("#.##"));
                InsertTextToCC(body, "amtloselong", result.LongLosingTrades.ToString());
                InsertTextToCC(body, "pctwinshort", result.ShortPercentProfitableTrades.ToString("#.##"));
                InsertTextToCC(body, "amtwinshort", result.ShortProfitableTrades.ToString());
                InsertTextToCC(body, "pctloseshort", result.ShortPercentLosingTrades.ToString("#.##"));
                InsertTextToCC(body, "amtloseshort", result.ShortLosingTrades.ToString());
                InsertTextToCC(body, "rsquared", result.RSquaredGrowth.ToString("#.##"));
                InsertTextToCC(body, "diamondmar", result.DiamondMAR.ToString("#.##"));
                InsertTextToCC(body, "sortinomonthly", result.MonthlySortinoRatio.ToString("#.##"));
                InsertTextToCC(body, "sortinoanual", result.AnnualSortinoRatio.ToString("#.##"));
                InsertTextToCC(body, "rar", result.RARPer.ToString("#.##"));
                InsertTextToCC(body, "rrrr", result.RRRR.ToString("#.##"));
                InsertTextToCC(body, "robustsharpe", result.RobustSharpeRatio.ToString("#.##"));
                InsertTextToCC(body, "cagr", result.CAGRPer.ToString("#.##"));
                InsertTextToCC(body, "tradecount", result.TradeCount.ToString());
                InsertTextToCC(body, "longestdd", result.LongestDrawDownDays.ToString());
                InsertTextToCC(body, "monthlyreturns", result.AvgMonthlyReturns.ToString("#.##"));
                InsertTextToCC(body, "monthlyreturnsstd", result.MonthlyReturnsStandardDeviation.ToString("#.##"));
                InsertTextToCC(body, "rolling1y", result.Avg1MRollingReturns1Y.ToString("#.##"));
                InsertTextToCC(body, "rolling3y", result.Avg1MRollingReturns3Y.ToString("#.##"));
                InsertTextToCC(body, "rolling5y", result.Avg1MRollingReturns5Y.ToString("#.##"));
                InsertTextToCC(body, "trlret1y", result.TrailingReturns1Y.ToString("#.##"));
                InsertTextToCC(body, "trlret3y", result.TrailingReturns3Y.ToString("#.##"));
                InsertTextToCC(body, "trlret5y", result.TrailingReturns5Y.ToString("#.##"));
                InsertTextToCC(body, "sharpemnth", result.MonthlySharpeRatio.ToString("#.##"));
                InsertTextToCC(body, "sharpeannual", result.AnnualSharpeRatio.ToString("#.##"));
                InsertTextToCC(body, "sharpedailygeo", result.DailyGeometricSharpeRatio.ToString("#.##"));
                InsertTextToCC(body, "diamondrolsharpe", result.Diamond1MRolling1YSharpeRatio.ToString("#.##"));
                InsertTextToCC(body, "sharpemodified", result.ModifiedSharpeRatio.ToString("#.##"));

                //
                // charts
                //

                CreatePnLChart(settings, result, doc);
                // Each chart is found by the name passed as its series name, so the templates'
                // chart names must match these strings.
                CreateMonthlyReturnsChart(settings, result, doc);

                //
                // dump csv
                //

                DumpPLChart(result, plPath);
                // Both CSV files go into the same folder as the report, one row per item.
                DumpTrades(result, tradesPath);

                // Save writes the changes into the copied file before Close releases the package.
                doc.Save();

                doc.Close();
            }
            catch (Exception ex)
            {
                if (doc != null) doc.Close();
                // The whole exception text, including the stack trace, goes to the log. Nothing is
                // rethrown.
                settings.Log.AppendError(ex.ToString());
            }
        }

        /// <summary>
        /// Writes one CSV row per PLData entry, with one column per public property of the entry
        /// type.
        /// </summary>
        public void DumpPLChart(BacktestAnalysisResult result, string path)
        {
            FileService.ListToCSV(result.PLData, path);
        }

        public void DumpTrades(BacktestAnalysisResult result, string path)
        {
            FileService.ListToCSV(result.ClosedTrades, path);
        }

        /// <summary>
        /// Builds two lists in step, one category label and one value per PLData entry, for the
        /// chart named "Closed P&amp;L Percentage".
        /// </summary>
        private void CreatePnLChart(BacktesterSettings settings, BacktestAnalysisResult result, WordprocessingDocument doc)
        {
            List<string> chartCategories = new List<string>();
            List<double> chartValues = new List<double>();
            foreach (var item in result.PLData)
            {
                // Daily and weekly data get date-only labels such as "2020-01-03". Every other
                // timeframe gets date and time, such as "2020-01-03 14:30:00".
                if (settings.MainTimeframe == Timeframes.D || settings.MainTimeframe == Timeframes.W)
                {
                    chartCategories.Add(item.Date.ToString("yyyy-MM-dd"));
                }
                else
                {
                    chartCategories.Add(item.Date.ToString("yyyy-MM-dd HH':'mm':'ss"));
                }

                chartValues.Add(item.Value);
            }

            PopulateSingleLineChartValues(doc, "Closed P&L Percentage", chartCategories, chartValues, ChartDataType.String);
        }

        private void CreateMonthlyReturnsChart(BacktesterSettings settings, BacktestAnalysisResult result, WordprocessingDocument doc)
        {
            List<string> chartCategories = new List<string>();
            List<double> chartValues = new List<double>();
            foreach (var item in result.MonthlyReturnsColumnChart)
            {
                // Each item is cast to ColumnDataPoint. An item of any other type throws, and the
                // report's catch logs it.
                chartCategories.Add(((ColumnDataPoint)item).Title);
                chartValues.Add(((ColumnDataPoint)item).Value);
            }

            PopulateSingleLineChartValues(doc, "Monthly Returns", chartCategories, chartValues, ChartDataType.String);
        }

        /// <summary>
        /// Follows the same copy, open, fill, save and close sequence as GenerateBacktestReport,
        /// with an optimization template.
        /// </summary>
        public void GenerateOptimizationReport(BacktesterOptimizerSettings settings, List<BacktesterOptimizerResults> result, UserControl resultView)
        {
            WordprocessingDocument doc = null;

            try
            {
                // Every '.' in the folder name is replaced by a space, so a decimal step such as
                // 0.5 becomes "0 5".
                var dir = Path.Combine(settings.OutputDir, ("Optimization_" + DateTime.Now.ToString("MM-dd HH-mm") + "_" + settings.PropertyToOptimize.PropertyName + "_" + settings.PopertyMinVal + "_" + settings.PopertyMaxVal + "_" + settings.PopertyStepVal).Replace(".", " "));
                // The folder name carries the time only to the minute. Two runs in the same minute
                // with the same settings share a folder, and the loop below then names the second
                // report "Optimization1.docx".
                var filePath = Path.Combine(dir, "Optimization.docx");

                var originalFilePath = filePath;
                var counter = 1;

                var directory = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                while (File.Exists(filePath))
                {
                    filePath = Path.Combine(dir, Path.GetFileNameWithoutExtension(originalFilePath) + counter.ToString() + Path.GetExtension(originalFilePath));
                    counter++;
                }

                File.Copy(Constants.Paths.OptimizationReportTemplate, filePath, false);

                var fileName = Path.GetFileNameWithoutExtension(filePath);

                doc = WordprocessingDocument.Open(filePath, true);

                var body = doc.MainDocumentPart.Document.Body;

                //
                // settings
                //

                InsertTextToCC(body, "date", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"));
                InsertMultilineText(doc.MainDocumentPart, "settings", settings.ToString());
                InsertTextToCC(body, "property", settings.PropertyToOptimize.DisplayName);
                InsertTextToCC(body, "min", settings.PopertyMinVal.ToString());
                InsertTextToCC(body, "max", settings.PopertyMaxVal.ToString());
                InsertTextToCC(body, "step", settings.PopertyStepVal.ToString());

                // Needs at least one result, because GenerateOptimizerCharts reads the first
                // element to find the properties to chart.
                GenerateOptimizerCharts(doc, result);

                doc.Save();

                doc.Close();

            }
            catch (Exception ex)
            {
                if (doc != null) doc.Close();
                settings.Log.AppendError(ex.ToString());
            }

        }

        private void GenerateOptimizerCharts(WordprocessingDocument doc, List<BacktesterOptimizerResults> results)
        {
            // The property list comes from the runtime type of the first result's Analysis, and
            // only double and int properties are kept. An empty results list throws here.
            var properties = results[0].Analysis.GetType().GetProperties().Where(x => x.PropertyType == typeof(double) || x.PropertyType == typeof(int));

            foreach (var property in properties)
            {
                // Stays empty when the property has no DisplayNameAttribute, and an empty string
                // is then used as the chart name.
                var propertyDisplayName = string.Empty;
                var atts = property.GetCustomAttributes();
                var chartAttr = false;
                foreach (var attr in atts)
                {
                    if (attr is DisplayNameAttribute)
                    {
                        propertyDisplayName = ((DisplayNameAttribute)attr).DisplayName;
                    }
                    if (attr is RenderOptimizationChartAttribute)
                    {
                        // If several such attributes are present, the last one read decides.
                        chartAttr = ((RenderOptimizationChartAttribute)attr).RenderChart;
                    }
                }

                // Properties without the render attribute, or with RenderChart false, get no
                // chart.
                if (!chartAttr)
                {
                    continue;
                }

                var chartCategories = new List<string>();
                var chartValues = new List<double>();

                foreach (BacktesterOptimizerResults result in results)
                {
                    double propertyValue = 0;
                    if (property.PropertyType == typeof(double))
                    {
                        propertyValue = (double)property.GetValue(result.Analysis);
                    }
                    if (property.PropertyType == typeof(int))
                    {
                        // The boxed int is unboxed as int and then widened to double. Unboxing it
                        // straight to double would throw.
                        propertyValue = (int)property.GetValue(result.Analysis);
                    }

                    // The category is the optimized property's value for that run, in list order.
                    // For example, runs at 10, 15 and 20 give the categories "10", "15" and "20",
                    // each paired with that run's metric.
                    chartCategories.Add(result.PropertyValue.ToString());
                    chartValues.Add(propertyValue);
                }

                // Produces one chart per rendered property, found in the template by the
                // property's display name.
                PopulateSingleLineChartValues(doc, propertyDisplayName, chartCategories, chartValues, ChartDataType.String);
            }
        }

        /// <summary>
        /// Converts the open document to HTML and writes it to path. Each embedded image is saved
        /// by the ImageHandler into an "img" folder next to path, and the method returns path.
        /// </summary>
        private string DocToHTML(WordprocessingDocument doc, string path)
        {

            int imageCounter = 0;
            var settings = new OpenXmlPowerTools.HtmlConverterSettings()
            {
                PageTitle = Path.GetFileNameWithoutExtension(path),
                ImageHandler = imageInfo =>
                {
                    var dirInfo = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(path), "img"));
                    if (!dirInfo.Exists) dirInfo.Create();

                    ++imageCounter;
                    // Takes the MIME subtype as the extension; for example, "image/png" gives
                    // "png".
                    string extension = imageInfo.ContentType.Split('/')[1].ToLower();
                    ImageFormat imageFormat = null;

                    // PNG and TIFF images are saved as GIF; GIF, BMP and JPEG keep their format;
                    // "x-wmf" is saved as .wmf.
                    if (extension == "png")
                    {
                        extension = "gif";
                        imageFormat = ImageFormat.Gif;
                    }
                    else if (extension == "gif") imageFormat = ImageFormat.Gif;
                    else if (extension == "bmp") imageFormat = ImageFormat.Bmp;
                    else if (extension == "jpeg") imageFormat = ImageFormat.Jpeg;
                    else if (extension == "tiff")
                    {
                        extension = "gif";
                        imageFormat = ImageFormat.Gif;
                    }
                    else if (extension == "x-wmf")
                    {
                        extension = "wmf";
                        imageFormat = ImageFormat.Wmf;
                    }

                    // Any other content type returns null, and that image gets no img element.
                    if (imageFormat == null) return null;

                    // The counter is raised before the type check, so a skipped image leaves a gap
                    // in the numbering, for example "image1.gif" followed by "image3.jpeg".
                    string imageFileName = "image" + imageCounter.ToString() + "." + extension;
                    var fileName = Path.Combine(dirInfo.FullName, imageFileName);
                    try
                    {
                        imageInfo.Bitmap.Save(fileName, imageFormat);
                    }
                    catch (System.Runtime.InteropServices.ExternalException)
                    {
                        // A failed save returns null, and that image is left out of the HTML.
                        return null;
                    }

                    // The src attribute holds the full path built from dirInfo.FullName, not a
                    // path relative to the HTML file.
                    var img = new XElement(Xhtml.img,
                        new XAttribute(NoNamespace.src, fileName),
                        imageInfo.ImgStyleAttribute,
                        imageInfo.AltText != null ?
                            new XAttribute(NoNamespace.alt, imageInfo.AltText) : null);

                    return img;
                },
            };
            var html = HtmlConverter.ConvertToHtml(doc, settings);

            var docText = html.ToStringNewLineOnAttributes();
            File.WriteAllText(path, docText);
            return path;
        }

        /// <summary>
        /// Replaces the tagged block with a plain paragraph that carries a copy of the block's style
        /// element. The block must exist and every block must have a Tag, otherwise this throws.
        /// </summary>
        private void InsertMultilineText(MainDocumentPart mainDocumentPart, string sdtBlockTag, string txt)
        {
            // Blocks are searched in document order, and the first one whose tag matches is used.
            var sdtBlocks = mainDocumentPart.Document.Descendants<SdtBlock>().ToList();

            SdtBlock block = null;
            foreach (var item in sdtBlocks)
            {
                if (((item).SdtProperties.GetFirstChild<Tag>()).Val.Value == sdtBlockTag)
                {
                    block = item;
                    break;
                }
            }

            var blockStyle = block.SdtProperties.GetFirstChild<Style>();

            var para = new Paragraph();
            var run = new Run();

            ParseTextToRun(run, txt);

            para.Append(run);
            para.Append(blockStyle?.CloneNode(true));

            var parent = block.GetFirstChild<SdtContentBlock>();
            var parentContainer = block.Parent;

            // The new paragraph is inserted in the block's parent where the block was.
            parentContainer.InsertBefore(para, block);
            block.Remove();
        }

        /// <summary>
        /// Splits the text at line breaks and appends each piece as a Text element, with a Break
        /// element between pieces, so "a\nb" becomes "a", a Break, then "b".
        /// </summary>
        private void ParseTextToRun(Run run, string text)
        {
            var nlString = new[] { System.Environment.NewLine, "\n", "\r\n", "\n\r" };
            // StringSplitOptions.None keeps empty pieces, so "a\n\nb" gives two Breaks with an
            // empty Text between them.
            var strings = text.Split(nlString, StringSplitOptions.None);

            // Puts a Break before every piece except the first, so no Break starts or ends the
            // run.
            bool first = true;
            foreach (var item in strings)
            {
                if (first == false)
                {
                    run.Append(new Break());
                }
                first = false;

                var t = new Text();
                t.Text = item;

                run.Append(t);
            }
        }

        /// <summary>
        /// Returns false, and changes nothing, when no content control has the tag.
        /// </summary>
        private bool InsertTextToCC(OpenXmlElement insertIn, string contentControlTag, string text)
        {
            var cc = GetCC(insertIn, contentControlTag);
            if (cc == null)
                return false;

            // The first Text element takes the value, so the template's run formatting is kept. A
            // null or empty value is written as "-". A control with no Text element throws.
            cc.Descendants<Text>().First().Text = string.IsNullOrEmpty(text) ? "-" : text;
            // Removes every other Text element, so placeholder text split across runs does not
            // stay behind the new value.
            cc.Descendants<Text>().Skip(1).ToList().ForEach(t => t.Remove());

            return true;
        }

        /// <summary>
        /// Loads the image file, encodes it as JPEG into a new image part, and points the control's
        /// first Blip at that part. The control must already contain a picture, or First() throws.
        /// </summary>
        private bool InsertImgToCC(MainDocumentPart mainPart, OpenXmlElement insertIn, string contentControlTag, string imgPath)
        {
            var cc = GetCC(insertIn, contentControlTag);
            if (cc == null)
                return false;

            var img = new System.Drawing.Bitmap(imgPath);

            var blip = cc.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().First();

            var imagePart = mainPart.AddImagePart(ImagePartType.Jpeg);

            using (var stream = new MemoryStream())
            {
                img.Save(stream, ImageFormat.Jpeg);
                stream.Position = 0;
                imagePart.FeedData(stream);
            }

            // Set the relationship ID to the image part.
            blip.Embed = mainPart.GetIdOfPart(imagePart);

            return true;
        }

        private SdtElement GetCC(OpenXmlElement findIn, string contentControlTag)
        {
            // Matches block, run and cell controls alike and returns the first match in document
            // order. A control with no Tag gives null and is skipped.
            var cc = findIn.Descendants<SdtElement>().FirstOrDefault(sdt => (string)sdt.SdtProperties.GetFirstChild<Tag>()?.Val == contentControlTag);

            return cc;
        }

        /// <summary>
        /// Updates the specified chart with the series, category, and value information provided.
        /// </summary>
        /// <param name="chartName">name of the chart to update</param>
        /// <param name="x">Category data</param>
        /// <param name="y">Value data</param>
        /// <param name="xType"><see cref="ChartDataType"/> for category data</param>
        public void PopulateSingleLineChartValues(WordprocessingDocument doc, string chartName, List<string> x, List<double> y, ChartDataType xType = ChartDataType.String)
        {
            // Builds chart data with a single series named chartName. Each category pairs with the
            // value at the same index.
            var chartData = new ChartData
            {
                SeriesNames = new[] { chartName },
                CategoryDataType = xType,
                CategoryNames = x.Select(r => r).ToArray(),
                Values = new[] { y.Select(r => r).ToArray() }
            };

            // The same chartName string is used to find the chart in the document and as the name
            // of its only series.
            ChartUpdater.UpdateChart(doc, chartName, chartData);
        }
    }
}
