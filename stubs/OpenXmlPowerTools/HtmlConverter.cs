// Replacement of the OpenXmlPowerTools library (outside code): HtmlConverter and the types this project calls, on DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using V = DocumentFormat.OpenXml.Vml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlPowerTools
{
    public static class Xhtml
    {
        public static readonly XNamespace xhtml = "http://www.w3.org/1999/xhtml";
        public static readonly XName html = xhtml + "html", head = xhtml + "head", title = xhtml + "title", meta = xhtml + "meta",
            body = xhtml + "body", p = xhtml + "p", b = xhtml + "b", i = xhtml + "i", u = xhtml + "u", sup = xhtml + "sup",
            sub = xhtml + "sub", span = xhtml + "span", br = xhtml + "br", table = xhtml + "table", tr = xhtml + "tr",
            td = xhtml + "td", img = xhtml + "img";
    }

    public static class NoNamespace
    {
        public static readonly XName src = "src", alt = "alt", style = "style", charset = "charset",
            colspan = "colspan", rowspan = "rowspan", border = "border";
    }

    public class HtmlConverterSettings
    {
        public string PageTitle { get; set; }

        /// <summary>When true, paragraph alignment and text colour are written as style attributes.</summary>
        public bool ConvertFormatting { get; set; }
    }

    /// <summary>One picture of the document, handed to the caller's image handler.</summary>
    public class ImageInfo
    {
        public Bitmap Bitmap { get; set; }
        public string ContentType { get; set; }
        /// <summary>style="width: ..; height: .." of the picture as placed in the document.</summary>
        public XAttribute ImgStyleAttribute { get; set; }
        public string AltText { get; set; }
    }

    public static class HtmlConverter
    {
        /// <summary>
        /// The main document as an XHTML &lt;html&gt; element: paragraphs, runs (bold, italic,
        /// underline, super/subscript), tables and pictures. Each picture goes to imageHandler,
        /// whose element (null = leave it out) takes its place.
        /// </summary>
        public static XElement ConvertToHtml(WordprocessingDocument wordDoc, HtmlConverterSettings settings, Func<ImageInfo, XElement> imageHandler)
        {
            var converter = new Converter { Part = wordDoc.MainDocumentPart, Settings = settings, ImageHandler = imageHandler };
            return new XElement(Xhtml.html,
                new XElement(Xhtml.head,
                    new XElement(Xhtml.meta, new XAttribute(NoNamespace.charset, "UTF-8")),
                    new XElement(Xhtml.title, settings.PageTitle ?? "")),
                new XElement(Xhtml.body, converter.Blocks(wordDoc.MainDocumentPart.Document.Body)));
        }

        private class Converter
        {
            public MainDocumentPart Part;
            public HtmlConverterSettings Settings;
            public Func<ImageInfo, XElement> ImageHandler;

            public IEnumerable<XElement> Blocks(OpenXmlElement container)
            {
                foreach (var e in container.Elements())
                {
                    if (e is W.Paragraph p)
                        yield return Paragraph(p);
                    else if (e is W.Table t)
                        yield return Table(t);
                    else if (e is W.SdtBlock || e is W.SdtContentBlock || e is W.CustomXmlBlock)
                        foreach (var x in Blocks(e))
                            yield return x;
                }
            }

            private XElement Paragraph(W.Paragraph p)
            {
                // The leading empty text makes ToString() keep the runs on one line (no indent whitespace between them).
                var html = new XElement(Xhtml.p, new XText(""), Inline(p).ToList());
                var jc = p.ParagraphProperties?.Justification?.Val;
                if (Settings.ConvertFormatting && jc != null)
                {
                    var v = jc.Value;
                    string align = v == W.JustificationValues.Center ? "center"
                        : v == W.JustificationValues.Right || v == W.JustificationValues.End ? "right"
                        : v == W.JustificationValues.Both ? "justify" : null;
                    if (align != null)
                        html.Add(new XAttribute(NoNamespace.style, "text-align: " + align));
                }
                return html;
            }

            private IEnumerable<object> Inline(OpenXmlElement parent)
            {
                foreach (var e in parent.Elements())
                {
                    if (e is W.Run r)
                    {
                        var run = Run(r);
                        if (run != null)
                            yield return run;
                    }
                    else if (e is DocumentFormat.OpenXml.Math.OfficeMath || e is DocumentFormat.OpenXml.Math.Paragraph)
                        yield return new XElement(Xhtml.span, e.InnerText);
                    else if (e is W.Hyperlink || e is W.InsertedRun || e is W.SdtRun || e is W.SdtContentRun
                             || e is W.SimpleField || e is W.CustomXmlRun)
                        foreach (var x in Inline(e))
                            yield return x;
                }
            }

            private object Run(W.Run r)
            {
                var content = RunContent(r).ToList();
                if (content.Count == 0)
                    return null;
                object result = content;
                var props = r.RunProperties;
                if (props == null)
                    return result;
                var vert = props.VerticalTextAlignment?.Val;
                if (vert != null && vert.Value == W.VerticalPositionValues.Superscript)
                    result = new XElement(Xhtml.sup, result);
                else if (vert != null && vert.Value == W.VerticalPositionValues.Subscript)
                    result = new XElement(Xhtml.sub, result);
                if (props.Underline != null && (props.Underline.Val == null || props.Underline.Val.Value != W.UnderlineValues.None))
                    result = new XElement(Xhtml.u, result);
                if (On(props.Italic))
                    result = new XElement(Xhtml.i, result);
                if (On(props.Bold))
                    result = new XElement(Xhtml.b, result);
                var color = props.Color?.Val?.Value;
                if (Settings.ConvertFormatting && color != null && color != "auto")
                    result = new XElement(Xhtml.span, new XAttribute(NoNamespace.style, "color: #" + color), result);
                return result;
            }

            private static bool On(W.OnOffType toggle) => toggle != null && (toggle.Val == null || toggle.Val.Value);

            private IEnumerable<object> RunContent(OpenXmlElement run)
            {
                foreach (var e in run.Elements())
                {
                    if (e is W.Text t)
                        yield return t.Text;
                    else if (e is W.TabChar)
                        yield return "\u00a0\u00a0\u00a0\u00a0";
                    else if (e is W.Break || e is W.CarriageReturn)
                        yield return new XElement(Xhtml.br);
                    else if (e is W.NoBreakHyphen)
                        yield return "-";
                    else if (e is W.Drawing || e is W.Picture)
                    {
                        var img = Image(e);
                        if (img != null)
                            yield return img;
                    }
                    else if (e is AlternateContent)
                    {
                        // The first choice that holds a picture, or else the fallback.
                        var choice = e.Elements<AlternateContentChoice>().FirstOrDefault(c => c.Descendants<W.Drawing>().Any())
                            ?? (OpenXmlElement)e.GetFirstChild<AlternateContentFallback>();
                        if (choice != null)
                            foreach (var x in RunContent(choice))
                                yield return x;
                    }
                }
            }

            private XElement Image(OpenXmlElement e)
            {
                string relId, alt = null, width = null, height = null;
                if (e is W.Drawing)
                {
                    relId = e.Descendants<A.Blip>().FirstOrDefault()?.Embed?.Value;
                    alt = e.Descendants<DW.DocProperties>().FirstOrDefault()?.Description?.Value;
                    var extent = e.Descendants<DW.Extent>().FirstOrDefault();
                    if (extent?.Cx != null && extent.Cy != null)
                    {
                        width = extent.Cx.Value / 9525 + "px"; // EMU per pixel at 96 dpi
                        height = extent.Cy.Value / 9525 + "px";
                    }
                }
                else
                {
                    relId = e.Descendants<V.ImageData>().FirstOrDefault()?.RelationshipId?.Value;
                    var style = e.Descendants<V.Shape>().FirstOrDefault()?.Style?.Value ?? "";
                    foreach (var pair in style.Split(';').Select(s => s.Split(':')).Where(s => s.Length == 2))
                    {
                        if (pair[0].Trim() == "width") width = pair[1].Trim();
                        if (pair[0].Trim() == "height") height = pair[1].Trim();
                    }
                }
                if (relId == null || !(Part.TryGetPartById(relId, out var part) && part is ImagePart imagePart))
                    return null;

                Bitmap bitmap;
                try
                {
                    var bytes = new MemoryStream();
                    using (var s = imagePart.GetStream())
                        s.CopyTo(bytes);
                    bitmap = new Bitmap(bytes);
                }
                catch (Exception)
                {
                    return null; // a picture that cannot be decoded is left out
                }
                using (bitmap)
                {
                    return ImageHandler(new ImageInfo
                    {
                        Bitmap = bitmap,
                        ContentType = imagePart.ContentType,
                        AltText = alt,
                        ImgStyleAttribute = width != null && height != null
                            ? new XAttribute(NoNamespace.style, "width: " + width + "; height: " + height) : null,
                    });
                }
            }

            private XElement Table(W.Table t)
            {
                var html = new XElement(Xhtml.table);
                if (t.GetFirstChild<W.TableProperties>()?.TableBorders != null)
                    html.Add(new XAttribute(NoNamespace.border, "1"));
                var rows = t.Elements<W.TableRow>().ToList();
                for (int r = 0; r < rows.Count; r++)
                {
                    var tr = new XElement(Xhtml.tr);
                    int col = 0;
                    foreach (var cell in rows[r].Elements<W.TableCell>())
                    {
                        int span = Span(cell);
                        if (Continues(cell))
                        {
                            col += span;
                            continue; // covered by the rowspan of a cell above
                        }
                        var td = new XElement(Xhtml.td, Blocks(cell).ToList(), "");
                        if (span > 1)
                            td.Add(new XAttribute(NoNamespace.colspan, span));
                        if (cell.TableCellProperties?.VerticalMerge != null)
                        {
                            int down = r + 1;
                            while (down < rows.Count && CellAt(rows[down], col) is W.TableCell below && Continues(below))
                                down++;
                            if (down - r > 1)
                                td.Add(new XAttribute(NoNamespace.rowspan, down - r));
                        }
                        tr.Add(td);
                        col += span;
                    }
                    html.Add(tr);
                }
                return html;
            }

            private static int Span(W.TableCell cell) => cell.TableCellProperties?.GridSpan?.Val?.Value ?? 1;

            private static bool Continues(W.TableCell cell)
            {
                var merge = cell.TableCellProperties?.VerticalMerge;
                return merge != null && (merge.Val == null || merge.Val.Value == W.MergedCellValues.Continue);
            }

            private static W.TableCell CellAt(W.TableRow row, int column)
            {
                int col = 0;
                foreach (var cell in row.Elements<W.TableCell>())
                {
                    if (col == column)
                        return cell;
                    col += Span(cell);
                }
                return null;
            }
        }
    }
}
