/*
 * Builds a signal report from trading results. For each result it renders one WPF price chart per
 * timeframe of the result's instrument. It then fills a copy of a Word template with one page copy
 * per chart and exports that copy to PDF. GenerateChartsOutput drives the flow: it creates the
 * charts on the UI dispatcher through InitializePriceCharts and hands them to RenderDoc. RenderDoc
 * repeats the template once per chart and walks the content controls from GetAllContentControls in
 * order. It uses a marker control at the end of each page copy to know which chart feeds the
 * fields it is filling.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.GlobalUI.Cards;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.StrategyExecution.Results;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;
using Task = System.Threading.Tasks.Task;

namespace DordeRo.Domain.Helpers
{
    /// <summary>
    /// Holds only static methods and keeps no state; the chart list is passed from one step to the
    /// next.
    /// </summary>
    public class DocumentGenerationService
    {
        /// <summary>
        /// Does nothing when data is empty or path is null or empty, and returns 0 in every case,
        /// so the result carries no status. The charts are built inside Dispatcher.Invoke because
        /// CardPriceChart and Viewbox are WPF elements that must be created and laid out on the UI
        /// thread. The list is reassigned inside the lambda and read after Invoke returns, which
        /// works because Invoke runs synchronously.
        /// </summary>
        public static async Task<int> GenerateChartsOutput(string path, List<VelteTecResult> data, LogMessenger log)
        {
            if (data.Count > 0)
            {
                if (!string.IsNullOrEmpty(path))
                {
                    var charts = new List<ChartRenderingHolder>();

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        charts = InitializePriceCharts(log, data);
                    });
                    
                     // RenderDoc goes back to the same dispatcher to save each chart image, so the
                     // charts must stay attached to their Viewbox until it finishes.
                     await RenderDoc(path, charts, log);
                }
            }
            return 0;
        }

        /// <summary>
        /// Produces one holder per data list of each result's instrument, in result order and then
        /// timeframe order. For example, 3 results whose instruments each have 2 data lists give 6
        /// holders. This order decides which page copy each chart fills. Each result's Instrument
        /// must be an Instrument: the 'as' cast gives null otherwise, and reading DataLists then
        /// throws outside the try, ending the whole call.
        /// </summary>
        private static List<ChartRenderingHolder> InitializePriceCharts(LogMessenger log, List<VelteTecResult> data)
        {
            var pc = new List<ChartRenderingHolder>();

            foreach (var signal in data)
            {
                var instrument = signal.Instrument as Instrument;
                foreach (var timeframe in instrument.DataLists)
                { 
                    var priceChart = new CardPriceChart();
                    var viewbox = new Viewbox();

                    // An exception while building one chart drops only that holder and the loop
                    // continues, so the returned list can hold fewer entries than there are
                    // timeframes.
                    try
                    {
                        priceChart.Initialize(log, false);
                        priceChart.SetInitialData(instrument);
                        priceChart.ActiveDataList = timeframe;

                        // The chart gets a fixed size of 1580 by 930 inside a Viewbox. Measuring
                        // and arranging the Viewbox at 400 by 400 forces a WPF layout pass, so the
                        // chart has real dimensions before it is rendered and later saved as an
                        // image.
                        priceChart.Height = 930;
                        priceChart.Width = 1580;
                        viewbox.Child = priceChart;

                        // Create a viewbox and calculate the visible range based on the container's size and the content's original size
                        viewbox.Measure(new Size(400, 400));
                        viewbox.Arrange(new Rect(0, 0, 400, 400));
                        viewbox.UpdateLayout();

                        var visibleRange = 80; // Number of candlesticks visible currently on the screen
                        var firstVisibleIndex = 0;
                        // With 200 bars and a visible range of 80, firstVisibleIndex becomes 120
                        // and lastVisibleIndex and position become 200. With 50 bars,
                        // firstVisibleIndex stays 0.
                        if (priceChart.ActiveDataList.Data.Count > visibleRange)
                        {
                            firstVisibleIndex = priceChart.ActiveDataList.Data.Count - visibleRange; // Index of the first visible candlestick currently displayed
                        }
                        var lastVisibleIndex = priceChart.ActiveDataList.Data.Count;
                        var position = priceChart.ActiveDataList.Data.Count; // Position where we need to scroll/move to

                        priceChart.RenderChart();
                        priceChart.SCXPriceChart.StockChartX.IsChartScrollerVisible = false;

                        // Below fixes unremovable pencils in scx chart
                        priceChart.SCXPriceChart.ZoomIn();
                        priceChart.SCXPriceChart.ZoomOut();

                        // The whole result is kept, not just its values, because RenderDoc reads
                        // its result type, strategies, instrument, targets and stops when filling
                        // each page.
                        var chart = new ChartRenderingHolder()
                        {
                            Symbol = instrument.Symbol,
                            Timeframe = timeframe.Timeframe,
                            Viewbox = viewbox,
                            Chart = priceChart,
                            Signal = signal
                        };
                        pc.Add(chart);
                    }
                    catch (Exception ex)
                    {
                        
                    }

                }

            }

            return pc;
        }

        /// <summary>
        /// Current implementation takes a while to run.
        /// </summary>
        private static async Task<int> RenderDoc(string path, List<ChartRenderingHolder> charts, LogMessenger log)
        {
            
            // Waits ten seconds before any file or Word work starts, so every report takes at
            // least that long.
            await Task.Delay(10000);
            // Repeats the caller's path check, so an empty path returns 0 without touching the
            // disk.
            if (!string.IsNullOrEmpty(path))
            {
                // Generation of folders with unique path
                var reportPath = Path.Combine(path, $"Signal report {DateTime.Now.ToString("MMMdd_HH_mm")}.docx");

                // Verify path
                string initialReportPath = reportPath; // Assign new path name with already existing => change file name
                int fileIndex = 1; // If the path needs to be changed
                string dir = Path.GetDirectoryName(reportPath);
                // dir is the folder given in path; it is created when missing so that the template
                // copy below has a place to go.
                if (!Directory.Exists(dir)) // If intial directory does not exist
                {
                    Directory.CreateDirectory(dir);
                }
                // If "Signal report <stamp>.docx" or its .pdf twin exists, the loop tries "Signal
                // report <stamp>1.docx", then "<stamp>2.docx", and so on. The .pdf is checked too
                // because only the PDF remains once the method ends.
                while (File.Exists(reportPath) || File.Exists(Path.ChangeExtension(reportPath, "pdf"))) // If the path is already used by another files this will generate a record path/pathx.x with new index
                {
                    // adding "index"  before the Dot and the extension
                    reportPath = Path.Combine(dir, Path.GetFileNameWithoutExtension(initialReportPath) + fileIndex + Path.GetExtension(initialReportPath));
                    fileIndex++;
                }
                // The template is copied to the new name, so the template file itself is never
                // opened or changed. File.Copy throws if the target exists, which the loop above
                // rules out.
                File.Copy(Constants.Paths.SignalOutputTemplate, reportPath);

                // Microsoft office.interop wrapper has retired and is replaced by install a specific package for each version of office in the NuGet ecosystem
                // It was decided to remove this additional dependency and simply specify that for the Report Writer functionality, users must have
                // ms-office installed on their machine. A core part of the product is report exports so it is a requirement to have it installed fully anya asay.
                var word = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046")));
                // The finally block quits Word and releases its COM object even when opening,
                // filling or exporting throws. The .docx delete after it runs only when no
                // exception escapes.
                try
                {
                var objects = word.Documents;
                object objDoc = reportPath;
                // Documents.Open takes its optional arguments by reference, so each one needs its
                // own variable; Missing lets Word use its default for that argument.
                var objNullSortKey = System.Type.Missing;
                var objNullLoadEncoding = System.Type.Missing;
                var objNullLoadAutomacros = System.Type.Missing;
                var objNullreadOnly = System.Type.Missing;
                var objNullFormat = System.Type.Missing;
                var objNullPasswordDocument = System.Type.Missing;
                var objNullPasswordTemplate = System.Type.Missing;
                var objNullRevert = System.Type.Missing;
                var objNullWritePasswordDocument = System.Type.Missing;
                var objNullWritePasswordTemplate = System.Type.Missing;
                var objNullIsInternetDocument = System.Type.Missing;
                var objNullAddtoRecentFiles = System.Type.Missing;
                var objNullRepairLoad = System.Type.Missing;
                var objNullOpenAndRepair = System.Type.Missing;
                var objNullxmlTransformVarar = System.Type.Missing;
                var document = objects.Open(ref objDoc, ref objNullSortKey, ref objNullreadOnly, ref objNullFormat, ref objNullPasswordDocument,
                                        ref objNullPasswordTemplate, ref objNullLoadAutomacros, ref objNullLoadEncoding, ref objNullIsInternetDocument,
                                        ref objNullRevert, ref objNullWritePasswordDocument, ref objNullWritePasswordTemplate,
                                        ref objNullRepairLoad, ref objNullAddtoRecentFiles, ref objNullOpenAndRepair, ref objNullxmlTransformVarar);

                // List to hold one single Content Control
               var contentControlsList = new List<ContentControl>(); 

                // Capturing the last selected control at the end of the document
                document.Characters.Last.Select();
                // A text control titled page_index_up is placed at the last character to mark the
                // end of the template page. Because it is added before the copy, every pasted copy
                // ends with its own marker.
                var conControls = document.ActiveWindow.Selection.ContentControls;
                var conType = WdContentControlType.wdContentControlText;
                var conTypeNull = System.Type.Missing;
                var separator = conControls.Add(conType, ref conTypeNull);
                separator.Title = "page_index_up";
                // The whole story, marker included, goes to the system clipboard, replacing
                // whatever it held before.
                document.ActiveWindow.Selection.WholeStory(); // Select all document
                document.ActiveWindow.Selection.Copy(); // Copy document content*

                // Paste pages of the document for each signal
                for (int pages = 0; pages < charts.Count; pages++)
                {
                    // Paste replaces the current selection, so the first paste overwrites the
                    // selected original with an identical copy and each later paste lands after
                    // it. N charts therefore give N page copies, and an empty chart list leaves
                    // the single template copy.
                    document.ActiveWindow.Selection.Paste();
                }

                // Update the content controls collection list
                var contentControls = GetAllContentControls(document);
                // index points at the chart for the page copy being filled; it starts at 0 and
                // rises at each marker, which sits after its page's fields. With two charts, page
                // one reads charts[0], the first marker moves index to 1, and page two reads
                // charts[1]. The last marker leaves index at 2 with no fields after it.
                int index = 0;

                // Fields are matched by control Title. A control with any other title gets no
                // value but is still deleted below, keeping its template text.
                foreach (var contentControl in contentControls)
                {
                    try
                    {
                        var tag = contentControl.Title;


                        // Update VALUE of content controls of the page
                        if (tag == "page_index_up")
                        {
                            index++;
                        }

                        if (tag == "side")
                        {
                            // BuyLimit, BuyStop and GoLongMarket show LONG, while SellLimit and
                            // GoShortMarket show SHORT. A result type not listed here leaves the
                            // field's template text unchanged.
                            switch (charts[index].Signal.ResultType)
                            {
                                case Enums.VelteTecExecResultType.BuyLimit:
                                case Enums.VelteTecExecResultType.BuyStop:
                                case Enums.VelteTecExecResultType.GoLongMarket:
                                    contentControl.Range.Text = "LONG";
                                    break;
                                case Enums.VelteTecExecResultType.SellLimit:
                                case Enums.VelteTecExecResultType.GoShortMarket:
                                    contentControl.Range.Text = "SHORT";
                                    break;
                                case Enums.VelteTecExecResultType.Close:
                                    contentControl.Range.Text = "CLOSE";
                                    break;
                                case Enums.VelteTecExecResultType.ClosePartial:
                                    contentControl.Range.Text = "CLOSE PART";
                                    break;
                                case Enums.VelteTecExecResultType.IncreasePositionMarket:
                                    contentControl.Range.Text = "INCREASE POS MKT";
                                    break;
                            }
                            
                        }

                        if (tag == "pattern")
                        {
                            var algo = charts[index].Signal.TriggerStrategy;
                            contentControl.Range.Text = algo.StrategyName;

                        }

                        if (tag == "initiator")
                        {
                            var algo = charts[index].Signal.TriggerSubStrategy;
                            // A null TriggerSubStrategy prints "Not set"; otherwise its ToString
                            // output is used.
                            if (algo != null)
                            {
                                contentControl.Range.Text = algo.ToString();
                            }
                            else
                            {
                                contentControl.Range.Text = "Not set";
                            }

                        }

                        if (tag == "description")
                        {
                            // The description comes from the instrument's FullTitle, so Instrument
                            // must be an Instrument here as well.
                            var instr = charts[index].Signal.Instrument as Instrument;
                            contentControl.Range.Text = instr.FullTitle;

                        }

                        if (tag == "timeframe")
                        {
                            // The timeframe is taken from the holder rather than the result, since
                            // one result produces a holder for each timeframe.
                            contentControl.Range.Text = charts[index].Timeframe.ToString();
                        }

                        if (tag == "target")
                        {

                            // Only four types have target lists; each is cast to its own result
                            // class and its targets written as volume:price pairs, with price
                            // rounded to the instrument's PairDecimals. A target with CloseVolume
                            // 0.5 and ClosePrice 1.234567 at 4 decimals gives "0.5:1.2346; ", and
                            // a second target is appended after it. A target without a ClosePrice
                            // throws and is logged below. Every other type writes "-".
                            switch (charts[index].Signal.ResultType)
                            {
                                case Enums.VelteTecExecResultType.GoLongMarket:
                                    var goLong = charts[index].Signal as DiamondResultGoLongMarket;
                                    string goLongTargets = string.Empty;
                                    foreach (var target in goLong.Targets)
                                        goLongTargets = goLongTargets + target.CloseVolume.ToString() + ":" + Math.Round(target.ClosePrice.Value, goLong.Instrument.PairDecimals).ToString() + "; ";

                                    contentControl.Range.Text = goLongTargets;
                                    break;
                                case Enums.VelteTecExecResultType.BuyLimit:
                                    var buyLimit = charts[index].Signal as DiamondResultBuyLimit;
                                    string buyLimitTargets = string.Empty;
                                    foreach (var target in buyLimit.Targets)
                                        buyLimitTargets = buyLimitTargets + target.CloseVolume.ToString() + ":" + Math.Round(target.ClosePrice.Value, buyLimit.Instrument.PairDecimals).ToString() + "; ";

                                    contentControl.Range.Text = buyLimitTargets;
                                    break;
                                case Enums.VelteTecExecResultType.GoShortMarket:
                                    var goShort = charts[index].Signal as DiamondResultGoShortMarket;
                                    string goShortTargets = string.Empty;
                                    foreach (var target in goShort.Targets)
                                        goShortTargets = goShortTargets + target.CloseVolume.ToString() + ":" + Math.Round(target.ClosePrice.Value, goShort.Instrument.PairDecimals).ToString() + "; ";

                                    contentControl.Range.Text = goShortTargets;
                                    break;
                                case Enums.VelteTecExecResultType.SellLimit:
                                    var sellLimit = charts[index].Signal as DiamondResultSellLimit;
                                    string sellLimitTargets = string.Empty;
                                    foreach (var target in sellLimit.Targets)
                                        sellLimitTargets = sellLimitTargets + target.CloseVolume.ToString() + ":" + Math.Round(target.ClosePrice.Value, sellLimit.Instrument.PairDecimals).ToString() + "; ";

                                    contentControl.Range.Text = sellLimitTargets;
                                    break;
                                default:
                                    contentControl.Range.Text = "-";
                                    break;
                            }

                        }

                        if (tag == "stop")
                        {
                            
                            // Stops follow the same types, casts and volume:price rounding as the
                            // targets above, reading Stops instead; every other type writes "-".
                            switch (charts[index].Signal.ResultType)
                            {
                                case Enums.VelteTecExecResultType.GoLongMarket:
                                    var goLong = charts[index].Signal as DiamondResultGoLongMarket;
                                    string goLongStops = string.Empty;
                                    foreach (var stop in goLong.Stops)
                                        goLongStops = goLongStops + stop.CloseVolume.ToString() + ":" + Math.Round(stop.ClosePrice.Value, goLong.Instrument.PairDecimals).ToString() + "; ";

                                    contentControl.Range.Text = goLongStops;
                                    break;
                                case Enums.VelteTecExecResultType.BuyLimit:
                                    var buyLimit = charts[index].Signal as DiamondResultBuyLimit;
                                    string buyLimitStops = string.Empty;
                                    foreach (var stop in buyLimit.Stops)
                                        buyLimitStops = buyLimitStops + stop.CloseVolume.ToString() + ":" + Math.Round(stop.ClosePrice.Value, buyLimit.Instrument.PairDecimals).ToString() + "; ";

                                    contentControl.Range.Text = buyLimitStops;
                                    break;
                                case Enums.VelteTecExecResultType.GoShortMarket:
                                    var goShort = charts[index].Signal as DiamondResultGoShortMarket;
                                    string goShortStops = string.Empty;
                                    foreach (var stop in goShort.Stops)
                                        goShortStops = goShortStops + stop.CloseVolume.ToString() + ":" + Math.Round(stop.ClosePrice.Value, goShort.Instrument.PairDecimals).ToString() + "; ";

                                    contentControl.Range.Text = goShortStops;
                                    break;
                                case Enums.VelteTecExecResultType.SellLimit:
                                    var sellLimit = charts[index].Signal as DiamondResultSellLimit;
                                    string sellLimitStops = string.Empty;
                                    foreach (var stop in sellLimit.Stops)
                                        sellLimitStops = sellLimitStops + stop.CloseVolume.ToString() + ":" + Math.Round(stop.ClosePrice.Value, sellLimit.Instrument.PairDecimals).ToString() + "; ";

                                    contentControl.Range.Text = sellLimitStops;
                                    break;
                                default:
                                    contentControl.Range.Text = "-";
                                    break;
                            }

                        }

                        if (tag == "chart")
                        {
                            // Create a unique path for a temporary single price chart image
                            var tempPath = path + "temp.jpg";
                            // The image is saved on the UI thread because the chart is a WPF
                            // element, and UpdateLayout first refreshes the Viewbox so the image
                            // matches the sized chart. The file name is path with "temp.jpg"
                            // appended directly. The same file is reused for every chart and
                            // deleted right after the picture is inserted into the control's
                            // range.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                charts[index].Viewbox.UpdateLayout();
                                charts[index].Chart.SCXPriceChart.StockChartX.SaveAsImage(tempPath);
                            }); 

                            // Insert the picture
                            var inlineShape = contentControl.Range.InlineShapes.AddPicture(tempPath);

                            // Remove temporary Image
                            File.Delete(tempPath);
                        }



                        // Update list of controls
                        contentControlsList.Add(contentControl);



                        // Delete controls of the page that we are working on
                        foreach (var cc in contentControlsList)
                        {
                            // The list only ever holds the current control, so each control is
                            // removed right after it is filled, and markers go the same way.
                            // Delete(false) removes the control itself but keeps its text or
                            // picture, leaving plain content in the export.
                            cc.Delete(false);
                        }

                        contentControlsList.Clear();

                    }
                    catch (Exception ex)
                    {
                        // A failure on one control is logged and the loop moves on. That control
                        // is not deleted, so it stays in the exported file.
                        log.AppendError(ex.Message);
                    }
                    
                }

                // Save the document as a PDF
                var pdfPath = Path.ChangeExtension(reportPath, "pdf");
                // Exports the filled document to a PDF next to the .docx, with the same name. The
                // whole-document range is chosen here, so all pages are exported.
                document.ExportAsFixedFormat(
                    OutputFileName: pdfPath,
                    ExportFormat: WdExportFormat.wdExportFormatPDF,
                    OpenAfterExport: false,
                    OptimizeFor: WdExportOptimizeFor.wdExportOptimizeForPrint,
                    Range: WdExportRange.wdExportAllDocument,
                    From: 1,
                    To: 1,
                    Item: WdExportItem.wdExportDocumentContent,
                    IncludeDocProps: false,
                    KeepIRM: true,
                    CreateBookmarks: WdExportCreateBookmarks.wdExportCreateNoBookmarks,
                    DocStructureTags: true,
                    BitmapMissingFonts: true,
                    UseISO19005_1: false);

                // These are reset to Missing before Close, which also takes its three optional
                // arguments by reference.
                objNullSortKey = System.Type.Missing;
                objNullWritePasswordDocument = System.Type.Missing;
                objNullWritePasswordTemplate = System.Type.Missing;

                // close the document
                document.Close(ref objNullSortKey, ref objNullWritePasswordDocument, ref objNullWritePasswordTemplate);
                }
                finally
                {
                    ((dynamic)word).Quit(false);
                    // Quit(false) closes Word without saving. ReleaseComObject then drops this
                    // reference to the Word COM object.
                    Marshal.ReleaseComObject(word);
                }

                // delete the '.docx' file
                File.Delete(reportPath);
                

            }
            // Returns 0 whether or not a report was produced.
            return 0;
        }

        /// <summary>
        /// Returns a list of all content controls in a document, including those inside shapes.
        /// </summary>
        /// <param name="wordDocument">Document to search for ContentControl objects</param>
        /// <returns>List of ContentControl objects</returns>
        public static List<ContentControl> GetAllContentControls(Document wordDocument)
        {
            if (wordDocument == null)
                throw new ArgumentNullException("wordDocument");
            var controlList = new List<ContentControl>();
            // StoryRanges gives the first range of each story type. NextStoryRange walks the
            // further linked ranges of that same type until it returns null.
            foreach (Range addressRange in wordDocument.StoryRanges)
            {
                var rangeToVisit = addressRange;
                do
                {
                    // A COMException while reading a range skips whatever is left of that range,
                    // but the walk still moves on to NextStoryRange.
                    try
                    {
                        foreach (ContentControl cc in rangeToVisit.ContentControls)
                        {
                            controlList.Add(cc);
                        }
                        // Controls inside shapes anchored in this range are read through each
                        // shape's text frame, separately from the range's own ContentControls.
                        foreach (Shape cc in rangeToVisit.ShapeRange)
                        {
                            foreach (ContentControl shapeControl in cc.TextFrame.TextRange.ContentControls)
                            {
                                controlList.Add(shapeControl);
                            }
                        }
                    }
                    catch (COMException) // StoryType.wdTextFrameStory
                    {
                    }
                    rangeToVisit = rangeToVisit.NextStoryRange;
                } while (rangeToVisit != null);
            }
            // Controls come back in story order and then in document order within each range.
            // RenderDoc relies on this to pair each page's fields with the marker that follows
            // them.
            return controlList;
        }


    }
}
