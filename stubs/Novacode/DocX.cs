// Replacement of the Novacode DocX library (outside code): the members this project calls, on DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Novacode
{
    public enum DocumentTypes { Document, Template }

    public enum Alignment { left, center, right, both }

    public enum TableDesign { TableNormal, TableGrid }

    /// <summary>
    /// A .docx held in memory; Save/SaveAs write it to disk.
    /// </summary>
    public class DocX : IDisposable
    {
        private const int TextWidth = 11906 - 2 * 1800; // A4 width minus the side margins, in twips

        private readonly MemoryStream stream;
        private readonly WordprocessingDocument package;
        private readonly string fileName;

        private DocX(MemoryStream stream, WordprocessingDocument package, string fileName)
        {
            this.stream = stream;
            this.package = package;
            this.fileName = fileName;
        }

        private W.Body Body => package.MainDocumentPart.Document.Body;

        public static DocX Create(string filename, DocumentTypes documentType = DocumentTypes.Document)
        {
            var ms = new MemoryStream();
            var package = WordprocessingDocument.Create(ms, documentType == DocumentTypes.Template
                ? WordprocessingDocumentType.Template : WordprocessingDocumentType.Document);
            package.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.SectionProperties(
                new W.PageSize { Width = 11906U, Height = 16838U },
                new W.PageMargin { Top = 1440, Bottom = 1440, Left = 1800U, Right = 1800U, Header = 851U, Footer = 992U, Gutter = 0U })));
            return new DocX(ms, package, filename);
        }

        public static DocX Load(string filename)
        {
            var bytes = File.ReadAllBytes(filename);
            var ms = new MemoryStream();
            ms.Write(bytes, 0, bytes.Length);
            return new DocX(ms, WordprocessingDocument.Open(ms, true), filename);
        }

        /// <summary>
        /// Every paragraph of the body in reading order, table cells included (text boxes not).
        /// A fresh list on each call, so callers may remove paragraphs while they walk it.
        /// </summary>
        public List<Paragraph> Paragraphs => Body.Descendants<W.Paragraph>()
            .Where(p => !p.Ancestors<W.TextBoxContent>().Any()).Select(p => new Paragraph(p)).ToList();

        public Paragraph InsertParagraph() => InsertParagraph("");

        public Paragraph InsertParagraph(string text)
        {
            var p = new Paragraph(new W.Paragraph());
            AppendBlock(p.Xml);
            p.InsertText(text);
            return p;
        }

        public Table InsertTable(int rowCount, int columnCount)
        {
            var grid = new W.TableGrid();
            for (int i = 0; i < columnCount; i++)
                grid.Append(new W.GridColumn { Width = (TextWidth / columnCount).ToString() });
            var xml = new W.Table(new W.TableProperties(new W.TableWidth { Type = W.TableWidthUnitValues.Pct, Width = "5000" }), grid);
            var table = new Table(xml) { Design = TableDesign.TableGrid };
            for (int i = 0; i < rowCount; i++)
                table.InsertRow();
            AppendBlock(xml);
            return table;
        }

        public void Save() => SaveAs(fileName);

        public void SaveAs(string filename)
        {
            // A cell must hold at least one paragraph (RemoveParagraphAt may have left it empty).
            foreach (var cell in Body.Descendants<W.TableCell>().Where(c => !c.Elements<W.Paragraph>().Any()).ToList())
                cell.Append(new W.Paragraph());
            package.MainDocumentPart.Document.Save();
            using (var file = File.Create(filename))
            using (package.Clone(file)) { }
        }

        public void Dispose()
        {
            package.Dispose();
            stream.Dispose();
        }

        private void AppendBlock(OpenXmlElement block)
        {
            var sectPr = Body.Elements<W.SectionProperties>().LastOrDefault();
            if (sectPr != null)
                Body.InsertBefore(block, sectPr);
            else
                Body.Append(block);
        }
    }

    public class Table
    {
        internal readonly W.Table Xml;

        internal Table(W.Table xml) { Xml = xml; }

        private W.TableProperties Props => Xml.GetFirstChild<W.TableProperties>() ?? Xml.PrependChild(new W.TableProperties());

        public List<Row> Rows => Xml.Elements<W.TableRow>().Select(r => new Row(r)).ToList();

        public int RowCount => Xml.Elements<W.TableRow>().Count();

        /// <summary>TableGrid draws single lines round every cell; TableNormal draws none.</summary>
        public TableDesign Design
        {
            get => Props.TableBorders != null ? TableDesign.TableGrid : TableDesign.TableNormal;
            set
            {
                Props.TableBorders = value != TableDesign.TableGrid ? null : new W.TableBorders(
                    new W.TopBorder { Val = W.BorderValues.Single, Size = 4U },
                    new W.LeftBorder { Val = W.BorderValues.Single, Size = 4U },
                    new W.BottomBorder { Val = W.BorderValues.Single, Size = 4U },
                    new W.RightBorder { Val = W.BorderValues.Single, Size = 4U },
                    new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4U },
                    new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4U });
            }
        }

        public Alignment Alignment
        {
            get => Align.From(Props.TableJustification?.Val);
            set => Props.TableJustification = new W.TableJustification { Val = Align.ToTable(value) };
        }

        /// <summary>Appends a row with one empty cell per grid column.</summary>
        public Row InsertRow()
        {
            var row = new W.TableRow();
            foreach (var col in Xml.GetFirstChild<W.TableGrid>().Elements<W.GridColumn>())
                row.Append(new W.TableCell(
                    new W.TableCellProperties(new W.TableCellWidth { Type = W.TableWidthUnitValues.Dxa, Width = col.Width?.Value }),
                    new W.Paragraph()));
            Xml.Append(row);
            return new Row(row);
        }
    }

    public class Row
    {
        internal readonly W.TableRow Xml;

        internal Row(W.TableRow xml) { Xml = xml; }

        public List<Cell> Cells => Xml.Elements<W.TableCell>().Select(c => new Cell(c)).ToList();

        /// <summary>
        /// Joins the cells startIndex..endIndex into the first of them; their paragraphs move into it.
        /// </summary>
        public void MergeCells(int startIndex, int endIndex)
        {
            var cells = Xml.Elements<W.TableCell>().ToList();
            var first = new Cell(cells[startIndex]);
            int span = first.Span;
            double width = first.Width;
            foreach (var cell in cells.Skip(startIndex + 1).Take(endIndex - startIndex).Select(c => new Cell(c)))
            {
                span += cell.Span;
                width += cell.Width;
                foreach (var p in cell.Xml.Elements<W.Paragraph>().ToList())
                {
                    p.Remove();
                    first.Xml.Append(p);
                }
                cell.Xml.Remove();
            }
            first.Props.GridSpan = span > 1 ? new W.GridSpan { Val = span } : null;
            first.Width = width;
        }
    }

    public class Cell
    {
        internal readonly W.TableCell Xml;

        internal Cell(W.TableCell xml) { Xml = xml; }

        internal W.TableCellProperties Props => Xml.TableCellProperties ?? Xml.PrependChild(new W.TableCellProperties());

        internal int Span => Xml.TableCellProperties?.GridSpan?.Val?.Value ?? 1;

        public List<Paragraph> Paragraphs => Xml.Elements<W.Paragraph>().Select(p => new Paragraph(p)).ToList();

        /// <summary>Cell width in pixels (1/96 inch).</summary>
        public double Width
        {
            get => int.TryParse(Props.TableCellWidth?.Width?.Value, out int twips) ? twips / 15.0 : 0;
            set => Props.TableCellWidth = new W.TableCellWidth { Type = W.TableWidthUnitValues.Dxa, Width = ((int)(value * 15)).ToString() };
        }

        /// <summary>Appends a paragraph holding text to the cell.</summary>
        public Paragraph InsertParagraph(string text)
        {
            var p = new Paragraph(Xml.AppendChild(new W.Paragraph()));
            p.InsertText(text);
            return p;
        }

        public void RemoveParagraphAt(int index) => Xml.Elements<W.Paragraph>().ElementAt(index).Remove();
    }

    public class Paragraph
    {
        internal readonly W.Paragraph Xml;

        internal Paragraph(W.Paragraph xml) { Xml = xml; }

        /// <summary>The paragraph's text; tabs as '\t', line breaks as '\n'.</summary>
        public string Text => string.Concat(Xml.Descendants()
            .Where(e => (e is W.Text || e is W.TabChar || e is W.Break || e is W.CarriageReturn) && !e.Ancestors<W.TextBoxContent>().Any())
            .Select(e => e is W.Text t ? t.Text : e is W.TabChar ? "\t" : "\n"));

        public Alignment Alignment
        {
            get => Align.From(Xml.ParagraphProperties?.Justification?.Val);
            set => (Xml.ParagraphProperties ?? (Xml.ParagraphProperties = new W.ParagraphProperties()))
                .Justification = new W.Justification { Val = Align.ToParagraph(value) };
        }

        /// <summary>Appends text as a new run at the end; '\n' becomes a line break.</summary>
        public void InsertText(string value)
        {
            var run = new W.Run();
            var lines = (value ?? "").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    run.Append(new W.Break());
                run.Append(new W.Text(lines[i].TrimEnd('\r')) { Space = SpaceProcessingModeValues.Preserve });
            }
            Xml.Append(run);
        }

        /// <summary>Makes the text already in the paragraph bold.</summary>
        public Paragraph Bold()
        {
            foreach (var props in RunProps())
                props.Bold = new W.Bold();
            return this;
        }

        /// <summary>Colours the text already in the paragraph.</summary>
        public Paragraph Color(System.Drawing.Color c)
        {
            foreach (var props in RunProps())
                props.Color = new W.Color { Val = $"{c.R:X2}{c.G:X2}{c.B:X2}" };
            return this;
        }

        /// <summary>Removes the paragraph from the document (trackChanges is not supported: always removed).</summary>
        public void Remove(bool trackChanges) => Xml.Remove();

        private IEnumerable<W.RunProperties> RunProps() =>
            Xml.Descendants<W.Run>().ToList().Select(r => r.RunProperties ?? (r.RunProperties = new W.RunProperties()));
    }

    internal static class Align
    {
        internal static Alignment From(EnumValue<W.JustificationValues> val) =>
            val == null ? Alignment.left
            : val.Value == W.JustificationValues.Center ? Alignment.center
            : val.Value == W.JustificationValues.Right || val.Value == W.JustificationValues.End ? Alignment.right
            : val.Value == W.JustificationValues.Both ? Alignment.both : Alignment.left;

        internal static Alignment From(EnumValue<W.TableRowAlignmentValues> val) =>
            val == null ? Alignment.left
            : val.Value == W.TableRowAlignmentValues.Center ? Alignment.center
            : val.Value == W.TableRowAlignmentValues.Right ? Alignment.right : Alignment.left;

        internal static W.JustificationValues ToParagraph(Alignment a) =>
            a == Alignment.center ? W.JustificationValues.Center
            : a == Alignment.right ? W.JustificationValues.Right
            : a == Alignment.both ? W.JustificationValues.Both : W.JustificationValues.Left;

        internal static W.TableRowAlignmentValues ToTable(Alignment a) =>
            a == Alignment.center ? W.TableRowAlignmentValues.Center
            : a == Alignment.right ? W.TableRowAlignmentValues.Right : W.TableRowAlignmentValues.Left;
    }
}
