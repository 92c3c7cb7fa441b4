// Stand-in for Microsoft Word (a host program; Microsoft.Office.Interop.Word): the members this project calls. It keeps the text typed into the document body and SaveAs writes it as a minimal .docx (text paragraphs only).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    public enum WdParagraphAlignment { wdAlignParagraphLeft, wdAlignParagraphCenter, wdAlignParagraphDistribute }
    public enum WdSeekView { wdSeekMainDocument, wdSeekPrimaryHeader, wdSeekPrimaryFooter, wdSeekCurrentPageHeader }
    public enum WdSaveOptions { wdDoNotSaveChanges }
    public enum WdSaveFormat { wdFormatDocument, wdFormatDocumentDefault }
    public enum WdColor { wdColorAutomatic }
    public enum WdUnderline { wdUnderlineNone }
    public enum WdPageNumberAlignment { wdAlignPageNumberRight }
    public enum WdGoToItem { wdGoToPage }
    public enum WdGoToDirection { wdGoToNext }
    public enum WdStatistic { wdStatisticPages }
    public enum WdLineSpacing { wdLineSpaceSingle }
    public enum WdRelativeVerticalPosition { wdRelativeVerticalPositionPage }
    public enum WdTextOrientation { wdTextOrientationUpward }
    public enum WdReplace { wdReplaceAll }

    public abstract class _Application
    {
        protected _Application()
        {
            Documents = new Documents((Application)this);
            Selection = new Selection(this);
        }

        public Documents Documents { get; }
        public Selection Selection { get; }
        public bool Visible { get; set; }
        public Document ActiveDocument => Documents.Active;

        public float CentimetersToPoints(float centimeters) => centimeters * 72f / 2.54f;

        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument) => Documents.Clear();
    }

    public class Application : _Application { }

    public class ApplicationClass : Application { }

    public class Documents : IEnumerable
    {
        private readonly List<Document> list = new List<Document>();
        private readonly Application app;

        internal Documents(Application app) { this.app = app; }

        internal Document Active => list.LastOrDefault();

        public Document Add(ref object template, ref object newTemplate, ref object documentType, ref object visible) => Keep(new Document(app, ""));

        /// <summary>Reads the text of a .docx file, or of a plain text file.</summary>
        public Document Open(ref object fileName, ref object confirmConversions, ref object readOnly, ref object addToRecentFiles,
            ref object passwordDocument, ref object passwordTemplate, ref object revert, ref object writePasswordDocument,
            ref object writePasswordTemplate, ref object format, ref object encoding, ref object visible,
            ref object openAndRepair, ref object documentDirection, ref object noEncodingDialog, ref object xmlTransform)
            => Keep(new Document(app, Document.Read((string)fileName)));

        internal Document Keep(Document document)
        {
            list.Remove(document);
            list.Add(document);
            return document;
        }

        internal void Remove(_Document document) => list.Remove((Document)document);

        internal void Clear() => list.Clear();

        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public abstract class _Document
    {
        /// <summary>The body text: paragraphs end with '\r', line breaks are '\v'. Headers, footers, text boxes and pictures are not kept.</summary>
        internal readonly StringBuilder Body;

        internal _Document(Application application, string text)
        {
            Application = application;
            Body = new StringBuilder(text);
            ActiveWindow = new Window(application);
        }

        public Application Application { get; }
        public Window ActiveWindow { get; }
        public PageSetup PageSetup { get; } = new PageSetup();

        public void Activate() => Application.Documents.Keep((Document)this);

        /// <summary>Find works on the whole body anyway.</summary>
        public void Select() { }

        public int ComputeStatistics(WdStatistic statistic, ref object includeFootnotesAndEndnotes) => 1;

        public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument) => Application.Documents.Remove(this);

        public void SaveAs(object fileName) => Write((string)fileName);

        public void SaveAs(ref object fileName, ref object fileFormat, ref object lockComments, ref object password,
            ref object addToRecentFiles, ref object writePassword, ref object readOnlyRecommended, ref object embedTrueTypeFonts,
            ref object saveNativePictureFormat, ref object saveFormsData, ref object saveAsAOCELetter, ref object encoding,
            ref object insertLineBreaks, ref object allowSubstitutions, ref object lineEnding, ref object addBiDiMarks)
            => Write((string)fileName);

        internal static string Read(string fileName)
        {
            byte[] head = new byte[2];
            using (var fs = File.OpenRead(fileName))
            {
                fs.Read(head, 0, 2);
            }
            if (head[0] != 'P' || head[1] != 'K')
            {
                return File.ReadAllText(fileName).Replace("\r\n", "\r").Replace('\n', '\r');
            }
            using (var doc = WordprocessingDocument.Open(fileName, false))
            {
                return string.Concat(doc.MainDocumentPart.Document.Body.Descendants<W.Paragraph>().Select(p =>
                    string.Concat(p.Descendants().Select(e => e is W.Text t ? t.Text : e is W.Break ? "\v" : e is W.TabChar ? "\t" : "")) + "\r"));
            }
        }

        private void Write(string fileName)
        {
            string text = Body.ToString();
            var body = new W.Body();
            foreach (string paragraph in (text.EndsWith("\r") ? text.Remove(text.Length - 1) : text).Split('\r'))
            {
                var run = new W.Run();
                string[] lines = Regex.Replace(paragraph, @"[\x00-\x08\x0C\x0E-\x1F]", "").Split('\v');
                for (int i = 0; i < lines.Length; i++)
                {
                    if (i > 0)
                    {
                        run.Append(new W.Break());
                    }
                    run.Append(new W.Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
                }
                body.Append(new W.Paragraph(run));
            }
            using (var doc = WordprocessingDocument.Create(fileName, WordprocessingDocumentType.Document))
            {
                doc.AddMainDocumentPart().Document = new W.Document(body);
            }
        }
    }

    public class Document : _Document
    {
        internal Document(Application application, string text) : base(application, text) { }
    }

    public class Window
    {
        private readonly Application app;

        internal Window(Application app) { this.app = app; }

        public Pane ActivePane { get; } = new Pane();
        public Selection Selection => app.Selection;
    }

    public class Pane
    {
        public View View { get; } = new View();
    }

    public class View
    {
        public WdSeekView SeekView { get; set; }
    }

    public class PageSetup
    {
        public float TopMargin { get; set; } = 72f;
        public float BottomMargin { get; set; } = 72f;
        public float LeftMargin { get; set; } = 90f;
        public float RightMargin { get; set; } = 90f;
        public float PageWidth { get; set; } = 595.3f;
        public int OddAndEvenPagesHeaderFooter { get; set; }
        public int DifferentFirstPageHeaderFooter { get; set; }
    }

    /// <summary>Typing goes to the end of the active document's body while its view is the main document.</summary>
    public class Selection
    {
        private readonly _Application app;

        internal Selection(_Application app)
        {
            this.app = app;
            Find = new Find(app);
        }

        public Font Font { get; } = new Font();
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();
        public InlineShapes InlineShapes { get; } = new InlineShapes();
        public HeaderFooter HeaderFooter { get; } = new HeaderFooter();
        public Find Find { get; }
        public WdTextOrientation Orientation { get; set; }

        private StringBuilder Body
        {
            get
            {
                var doc = app.ActiveDocument;
                return doc.ActiveWindow.ActivePane.View.SeekView == WdSeekView.wdSeekMainDocument ? doc.Body : new StringBuilder();
            }
        }

        public void TypeText(string text) => Body.Append(text.Replace("\r\n", "\r").Replace('\n', '\r'));

        public void TypeParagraph() => Body.Append('\r');

        /// <summary>The selection of a document just opened is its start.</summary>
        public void InsertParagraphBefore() => Body.Insert(0, '\r');

        public void Collapse(ref object direction) { }

        public void GoTo(ref object what, ref object which, ref object count, ref object name) { }
    }

    public class Font
    {
        public string Name { get; set; }
        public float Size { get; set; }
        public WdColor UnderlineColor { get; set; }
        public WdUnderline Underline { get; set; }
    }

    public class ParagraphFormat
    {
        public WdParagraphAlignment Alignment { get; set; }
        public WdLineSpacing LineSpacingRule { get; set; }
    }

    public class InlineShapes
    {
        public void AddPicture(string fileName, object linkToFile, object saveWithDocument, object range) { }
    }

    public class HeaderFooter
    {
        public PageNumbers PageNumbers { get; } = new PageNumbers();
        public Shapes Shapes { get; } = new Shapes();
    }

    public class PageNumbers
    {
        public void Add(ref object pageNumberAlignment, ref object firstPage) { }
    }

    public class Shapes
    {
        public Shape AddTextbox(MsoTextOrientation orientation, float left, float top, float width, float height, ref object anchor) => new Shape();
    }

    public class Shape
    {
        public WdRelativeVerticalPosition RelativeVerticalPosition { get; set; }
        public TextFrame TextFrame { get; } = new TextFrame();

        public void Select(ref object replace) { }
    }

    public class TextFrame
    {
        public float MarginLeft { get; set; }
        public float MarginRight { get; set; }
        public float MarginTop { get; set; }
        public float MarginBottom { get; set; }
        public MsoVerticalAnchor VerticalAnchor { get; set; }
        public Range TextRange { get; } = new Range();
    }

    public class Range
    {
        public void Select() { }
    }

    public class Replacement
    {
        public string Text { get; set; }

        public void ClearFormatting() { }
    }

    /// <summary>Find and replace on the active document's body, with Word's ^ codes and, when MatchWildcards is set, its wildcards.</summary>
    public class Find
    {
        private readonly _Application app;

        internal Find(_Application app) { this.app = app; }

        public string Text { get; set; }
        public bool MatchWildcards { get; set; }
        public Replacement Replacement { get; } = new Replacement();

        public void ClearFormatting() { }

        public bool Execute(ref object findText, ref object matchCase, ref object matchWholeWord, ref object matchWildcards,
            ref object matchSoundsLike, ref object matchAllWordForms, ref object forward, ref object wrap, ref object format,
            ref object replaceWith, ref object replace, ref object matchKashida, ref object matchDiacritics,
            ref object matchAlefHamza, ref object matchControl)
        {
            var body = app.ActiveDocument.Body;
            var regex = new Regex(Pattern(Text));
            string text = body.ToString();
            if (!regex.IsMatch(text))
            {
                return false;
            }
            if (replace is WdReplace how && how == WdReplace.wdReplaceAll)
            {
                string to = Regex.Replace((Replacement.Text ?? "").Replace("$", "$$"), @"\^(\d+|.)|\\(\d)", m =>
                    m.Groups[2].Success && MatchWildcards ? "$" + m.Groups[2].Value : m.Value == "^&" ? "$0" : m.Value[0] == '^' ? Code(m.Groups[1].Value) : m.Value);
                body.Clear().Append(regex.Replace(text, to));
            }
            return true;
        }

        /// <summary>Word's search text as a .NET pattern: ^ codes always; ? * @ &lt; &gt; \x and [!...] only with wildcards.</summary>
        private string Pattern(string find)
        {
            var pattern = new StringBuilder();
            for (int i = 0; i < find.Length; i++)
            {
                char c = find[i];
                if (c == '^' && i + 1 < find.Length)
                {
                    var code = Regex.Match(find.Substring(i + 1), @"^(\d+|.)").Value;
                    pattern.Append(Regex.Escape(Code(code)));
                    i += code.Length;
                }
                else if (!MatchWildcards)
                {
                    pattern.Append(Regex.Escape(c.ToString()));
                }
                else if (c == '\\' && i + 1 < find.Length)
                {
                    pattern.Append(Regex.Escape(find[++i].ToString()));
                }
                else if (c == '[' && i + 1 < find.Length && find[i + 1] == '!')
                {
                    pattern.Append("[^");
                    i++;
                }
                else if ("()[]{},-0123456789".IndexOf(c) >= 0)
                {
                    pattern.Append(c);
                }
                else
                {
                    pattern.Append(c == '?' ? "." : c == '*' ? ".*?" : c == '@' ? "+" : c == '<' || c == '>' ? @"\b" : Regex.Escape(c.ToString()));
                }
            }
            return pattern.ToString();
        }

        /// <summary>^p and ^13 paragraph, ^l and ^11 line break, ^t tab, ^n a character code, ^x the character x.</summary>
        private static string Code(string code)
        {
            switch (code)
            {
                case "p": return "\r";
                case "l": return "\v";
                case "t": return "\t";
            }
            return char.IsDigit(code[0]) ? ((char)int.Parse(code)).ToString() : code;
        }
    }
}
