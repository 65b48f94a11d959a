// Stand-in for OpenXmlPowerTools' HtmlConverter (not served by any registry): turns the body of a
// Word document into plain XHTML: paragraphs (headings 1-6 as h1-h6), text, line breaks, tables,
// content-control contents and images (through the settings' ImageHandler). Formatting is dropped.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace OpenXmlPowerTools
{
    /// <summary>
    /// OpenXmlPowerTools turns paragraph and run formatting into CSS, and its settings hold many
    /// options for that. Here the settings hold only the page title and the image handler, and the
    /// output carries no styles or classes.
    /// </summary>
    public class HtmlConverterSettings
    {
        public string PageTitle { get; set; }
        /// <summary>
        /// Gives the element that stands for an image, or null to leave the image out.
        /// </summary>
        public Func<ImageInfo, XElement> ImageHandler { get; set; }
    }

    public class ImageInfo
    {
        public string ContentType { get; set; }
        /// <summary>
        /// Valid only while the ImageHandler runs.
        /// </summary>
        public Bitmap Bitmap { get; set; }
        /// <summary>
        /// The image's size in the document as a style attribute, or null.
        /// </summary>
        public XAttribute ImgStyleAttribute { get; set; }
        public string AltText { get; set; }
    }

    public static class Xhtml
    {
        internal static readonly XNamespace Namespace = "http://www.w3.org/1999/xhtml";
        public static readonly XName img = Namespace + "img";
    }

    public static class NoNamespace
    {
        public static readonly XName src = "src";
        public static readonly XName alt = "alt";
    }

    public static class HtmlConverter
    {
        private static readonly XNamespace X = Xhtml.Namespace;

        public static XElement ConvertToHtml(WordprocessingDocument wordDoc, HtmlConverterSettings settings)
        {
            var mainPart = wordDoc.MainDocumentPart;
            return new XElement(X + "html",
                new XElement(X + "head",
                    new XElement(X + "meta", new XAttribute("charset", "UTF-8")),
                    new XElement(X + "title", settings.PageTitle)),
                new XElement(X + "body", Blocks(mainPart, mainPart.Document.Body, settings).ToList()));
        }

        private static IEnumerable<object> Blocks(MainDocumentPart part, OpenXmlElement container, HtmlConverterSettings settings)
        {
            foreach (var element in container.Elements())
            {
                if (element is Paragraph paragraph)
                {
                    var style = paragraph.ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? string.Empty;
                    var heading = style.Length == 8 && style.StartsWith("Heading") && style[7] >= '1' && style[7] <= '6';
                    yield return new XElement(X + (heading ? "h" + style[7] : "p"), Inline(part, paragraph, settings).ToList());
                }
                else if (element is Table table)
                {
                    yield return new XElement(X + "table", table.Elements<TableRow>().Select(row =>
                        new XElement(X + "tr", row.Elements<TableCell>().Select(cell =>
                            new XElement(X + "td", Blocks(part, cell, settings).ToList())))));
                }
                else if (element is SdtBlock block && block.SdtContentBlock != null)
                {
                    foreach (var inner in Blocks(part, block.SdtContentBlock, settings))
                    {
                        yield return inner;
                    }
                }
            }
        }

        private static IEnumerable<object> Inline(MainDocumentPart part, Paragraph paragraph, HtmlConverterSettings settings)
        {
            // Text is gathered from every descendant, so the runs inside a hyperlink come out as
            // plain text. OpenXmlPowerTools, by contrast, wraps them in an a element with the
            // link's target.
            foreach (var element in paragraph.Descendants())
            {
                if (element is Text text)
                {
                    yield return text.Text;
                }
                else if (element is TabChar)
                {
                    yield return "\t";
                }
                else if (element is Break)
                {
                    yield return new XElement(X + "br");
                }
                else if (element is Drawing drawing && settings.ImageHandler != null)
                {
                    var image = Image(part, drawing, settings);
                    if (image != null)
                    {
                        yield return image;
                    }
                }
            }
        }

        private static XElement Image(MainDocumentPart part, Drawing drawing, HtmlConverterSettings settings)
        {
            var blip = drawing.Descendants<A.Blip>().FirstOrDefault();
            if (blip?.Embed == null || !(part.GetPartById(blip.Embed.Value) is ImagePart imagePart))
            {
                return null;
            }
            var extent = drawing.Descendants<DW.Extent>().FirstOrDefault();
            var properties = drawing.Descendants<DW.DocProperties>().FirstOrDefault();
            using (var stream = imagePart.GetStream())
            using (var bitmap = new Bitmap(stream))
            {
                return settings.ImageHandler(new ImageInfo
                {
                    ContentType = imagePart.ContentType,
                    Bitmap = bitmap,
                    // Sizes in the document are in EMU, 914400 to the inch.
                    ImgStyleAttribute = extent == null ? null : new XAttribute("style", string.Format(CultureInfo.InvariantCulture,
                        "width: {0}in; height: {1}in", extent.Cx.Value / 914400.0, extent.Cy.Value / 914400.0)),
                    AltText = properties?.Description?.Value ?? properties?.Name?.Value
                });
            }
        }
    }

    public static class XElementExtensions
    {
        /// <summary>
        /// The element as indented text with each attribute on its own line.
        /// </summary>
        public static string ToStringNewLineOnAttributes(this XElement element)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true, NewLineOnAttributes = true }))
            {
                element.WriteTo(writer);
            }
            return text.ToString();
        }
    }
}
