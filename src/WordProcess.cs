/*
 * Builds an exam or exercise paper in a new, hidden Word document through COM automation. The
 * constructor starts Word, creates a blank document and, for some formats, sets margins.
 * AddContent then types text and pictures at the selection in the main body. Save decorates the
 * document and writes the file: StudentTest, Exercise and Edit get vertical binding-line text
 * boxes in the page headers, while Normal and Teacher get a plain header and footer. Decoration
 * happens in Save because the gutter loop needs the final page count, so all content must be added
 * first. Close quits Word and discards unsaved changes, and TestOffice only probes whether Word
 * can be created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Word = Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.IO;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Common;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Word处理类
    /// </summary>
    public class WordProcess
    {
        /// <summary>
        /// 文本格式
        /// </summary>
        public enum WordFormat
        {
            /// <summary>
            /// Only Normal and Teacher run without a gutter; every other value turns one on in the
            /// constructor.
            /// </summary>
            Normal=1,//普通文本并缩进
            StudentTest=2,//学生试卷并自动生成装订线
            Exercise=3,//练习
            Teacher=4,//老师打印模式
            Edit=5//编辑模式
        }

        /// <summary>
        /// 打印样式
        /// </summary>
        public enum PrintStyle
        {
            /// <summary>
            /// Single-sided printing puts every gutter on the left edge and right-aligns page
            /// numbers. Double-sided printing alternates the gutter between edges page by page.
            /// </summary>
            SinglePagePrint=1,//单面打印
            DoublePagePrint=2//双面打印
        }

        //定义一个object类型（引用类型）的变量oMissing，用于something被忽略
        object missing = System.Reflection.Missing.Value;

        Word.Application wordApp;
        Word.Document wordDoc;
        string headerText;
        /// <summary>
        /// footText is only ever set from WordInit, which the constructor calls with "", so
        /// SetFooter finds it empty and adds no footer text or page numbers.
        /// </summary>
        string footText;
        bool hasGutter;
        WordFormat wordFormat;
        /// <summary>
        /// Null means GetBlankText falls back to its built-in label line.
        /// </summary>
        IEnumerable<string> blankName;
        PrintStyle printStyle;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="title">docx的标题</param>
        /// <param name="wordFormat">试卷格式</param>
        /// <param name="printStyle">打印样式</param>
        /// <param name="blankName">装订线后的相关文本</param>
        public WordProcess(string title="", WordFormat wordFormat = WordFormat.StudentTest,PrintStyle printStyle=PrintStyle.DoublePagePrint,IEnumerable<string> blankName = null)
        {
            this.blankName = blankName;
            this.wordFormat = wordFormat;
            this.printStyle = printStyle;
            if (wordFormat == WordFormat.Normal || wordFormat == WordFormat.Teacher)
            {
                hasGutter = false;
            }
            else
            {
                hasGutter = true;
            }
            // The title becomes the header text, which only matters for formats without a gutter
            // or for pages where SetGutter also writes the header.
            WordInit(title, "");
            SetPageStyle();
        }

        /// <summary>
        /// 添加文本(文本均居左)
        /// </summary>
        /// <param name="text">文本内容</param>
        /// <param name="fontName">字体名称</param>
        /// <param name="fontSize">字号</param>
        public void AddContent(string text,string fontName="宋体",float fontSize=10.5f,Word.WdParagraphAlignment alignment=Word.WdParagraphAlignment.wdAlignParagraphLeft)
        {
            // Moves the cursor back to the main body in case an earlier header edit left it in a
            // header story.
            wordDoc.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekMainDocument;
            wordApp.Selection.Font.Name = fontName;
            wordApp.Selection.Font.Size = fontSize;
            wordApp.Selection.ParagraphFormat.Alignment = alignment;
            wordApp.Selection.TypeText(text);
            wordApp.Selection.TypeParagraph();
        }

        public void AddContent(string htmltext, string tempPath, string preText = "", string afterText = "", string fontName = "宋体", float fontSize = 10.5f, Word.WdParagraphAlignment alignment = Word.WdParagraphAlignment.wdAlignParagraphLeft)
        {
            wordDoc.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekMainDocument;
            wordApp.Selection.Font.Name = fontName;
            wordApp.Selection.Font.Size = fontSize;
            wordApp.Selection.ParagraphFormat.Alignment = alignment;
            wordApp.Selection.TypeText(preText);

            // Rewrites htmltext in place to plain text and returns the image paths. The loop
            // assumes the k-th imageChar in the text matches temps[k]; more markers than paths
            // makes temps[i++] throw.
            var temps = GetPrueTextWithImage(ref htmltext).ToList();

            int i = 0;
            foreach (char c in htmltext)
            {

                if (c != ProblemContentHtmlHelper.imageChar)
                {
                    // Text is typed one character at a time so each picture lands exactly where
                    // its marker sat.
                    wordApp.Selection.TypeText(c.ToString());
                }
                else
                {
                    Word.InlineShapes inlineshapes = wordApp.Selection.InlineShapes;
                    // The file name is appended to tempPath with a forward slash.
                    string filename = tempPath + "/" + temps[i++];
                    inlineshapes.AddPicture(filename, Type.Missing, Type.Missing, Type.Missing);
                }
            }
            
            // preText is always typed, but afterText and its paragraph break are only added for
            // Normal and Teacher.
            if (wordFormat == WordFormat.Normal ||wordFormat==WordFormat.Teacher)
            {
                wordApp.Selection.TypeText(afterText);
                wordApp.Selection.TypeParagraph();
            }

            // Two extra paragraph breaks separate this item from the next.
            wordApp.Selection.TypeParagraph();
            wordApp.Selection.TypeParagraph();
        }

        /// <summary>
        /// 关闭word服务
        /// </summary>
        public void Close()
        {
            if (wordApp!=null)
            {
                // wdDoNotSaveChanges discards edits, so call Close only after Save has written the
                // file.
                object yesObj=Word.WdSaveOptions.wdDoNotSaveChanges;
                if (wordApp.Documents!=null)
                {
                    // The loop variable shadows the wordDoc field and closes every open document
                    // in this Word instance.
                    foreach (Word.Document wordDoc in wordApp.Documents)
                    {
                        wordDoc.Close(ref yesObj, ref missing, ref missing);
                    }
                }
                wordApp.Quit(ref yesObj, ref missing, ref missing);
            }
        }

        /// <summary>
        /// 关闭Word应用
        /// </summary>
        /// <param name="application">Word应用</param>
        public static void Close(Word.Application application)
        {
            if (application != null)
            {
                object yesObj = Word.WdSaveOptions.wdDoNotSaveChanges;
                object missing = Type.Missing;
                if (application.Documents != null)
                {
                    foreach (Word.Document wordDoc in application.Documents)
                    {
                        wordDoc.Close(ref yesObj, ref missing, ref missing);
                    }
                }
                application.Quit(ref yesObj, ref missing, ref missing);
            }
        }

        /// <summary>
        /// 测试Office环境
        /// </summary>
        public static void TestOffice()
        {
            Word.Application application = null;
            try
            {
                application = new Word.ApplicationClass();
            }
            catch (COMException ex)
            {
                // This specific COM error code becomes NotFoundOfficeException; any other
                // COMException is rethrown unchanged.
                if (ex.ErrorCode == -2147221164)
                {
                    throw new NotFoundOfficeException();
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("12.0.0.0") && ex.Message.ToLower().Contains("office"))
                {
                    throw new NotFoundOfficeException();
                }
                else
                {
                    throw new ApplicationException("abd");
                }
            }
            finally
            {
                // Runs on success as well, quitting the probe instance; Close accepts the null
                // left when creation failed.
                WordProcess.Close(application);
            }
        }

        /// <summary>
        /// 将word另存为文件
        /// </summary>
        /// <param name="fileName">存储文件名称</param>
        public void Save(string fileName)
        {
            // The decoration choice follows hasGutter from the constructor: gutter pages get their
            // header and footer inside SetGutter, and the other formats get them here.
            if (hasGutter)
            {
                SetAllGutter(blankName);
            }
            else
            {
                SetHeader();
                SetFooter();
            }
            // Only the file name is passed, so Word picks the format.
            wordDoc.SaveAs(fileName);
        }

        /// <summary>
        /// 获取html文本中的图片(包括剔除html标签)
        /// </summary>
        /// <param name="htmlText"></param>
        /// <returns></returns>
        private IEnumerable<string> GetPrueTextWithImage(ref string htmlText)
        {
            // The order matters: cleaning first, then replacing images with marker characters,
            // then stripping the remaining tags into plain text.
            htmlText = ProblemContentHtmlHelper.Clean(htmlText, true);
            var imagePaths = ProblemContentHtmlHelper.GetHtmlImageUrlList(ref htmlText,Convert.ToString(ProblemContentHtmlHelper.imageChar)).ToList();
            htmlText = ProblemContentHtmlHelper.GetPrueText(htmlText, true);
            return imagePaths;
        }

        /// <summary>
        /// 页面边距设置
        /// </summary>
        /// <param name="top"></param>
        /// <param name="bottom"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="currentPage"></param>
        public void PageSetup(float top = 2.54f, float bottom = 2.54f, float left = 3.17f, float right = 3.17f,bool currentPage=false)
        {
            // CentimetersToPoints converts each value; the default 2.54 cm becomes 72 points.
            wordDoc.PageSetup.TopMargin = wordApp.CentimetersToPoints(top);
            wordDoc.PageSetup.BottomMargin = wordApp.CentimetersToPoints(bottom);
            wordDoc.PageSetup.LeftMargin = wordApp.CentimetersToPoints(left);
            wordDoc.PageSetup.RightMargin = wordApp.CentimetersToPoints(right);
        }

        /// <summary>
        /// Word文件初始化（拆分出来，支持直接传入Word.Document）
        /// </summary>
        /// <param name="headerText"></param>
        /// <param name="footText"></param>
        private void WordInit(string headerText, string footText)
        {
            this.headerText = headerText;
            this.footText = footText;
            try
            {
                // Word is created and a blank document added before hiding the window, so all
                // later calls target this one document.
                wordApp = new Word.ApplicationClass();
                wordDoc = wordApp.Documents.Add(ref missing, ref missing, ref missing, ref missing);
                wordApp.Visible = false;
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode == -2147221164)
                {
                    throw new NotFoundOfficeException();
                }
                else
                {
                    throw;
                }
            }
            catch (FileNotFoundException ex)
            {
                // Unlike TestOffice, this check matches "office" case-sensitively and only for
                // FileNotFoundException.
                if (ex.Message.Contains("12.0.0.0") && ex.Message.Contains("office"))
                {
                    throw new NotFoundOfficeException();
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// 设置页眉
        /// </summary>
        private void SetHeader()
        {
            // An empty title, the constructor default, leaves the header untouched.
            if (!string.IsNullOrEmpty(headerText))
            {
                wordDoc.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekPrimaryHeader;
                wordApp.Selection.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphCenter;
                wordApp.Selection.Font.Name = "华文新魏";
                wordApp.Selection.Font.Size = 10.5f;
                wordApp.Selection.Font.UnderlineColor = Word.WdColor.wdColorAutomatic;
                wordApp.Selection.TypeText(headerText);
                // Underline is switched off after the header text has already been typed, so it
                // affects text typed afterwards, not the header itself.
                wordApp.Selection.Font.Underline = Word.WdUnderline.wdUnderlineNone;
            }
        }

        /// <summary>
        /// 设置页脚
        /// </summary>
        private void SetFooter()
        {
            if (!string.IsNullOrEmpty(footText))
            {
                wordDoc.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekPrimaryFooter;
                wordApp.Selection.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphCenter;
                wordApp.Selection.Font.Name = "仿宋_GB2312";
                wordApp.Selection.Font.Size = 8;
                wordApp.Selection.TypeText(footText);
                // Double-sided printing passes missing, so Word uses its default page-number
                // alignment.
                object rightAlign =missing;
                if (printStyle==PrintStyle.SinglePagePrint)
                {
                    rightAlign = Word.WdPageNumberAlignment.wdAlignPageNumberRight;
                }
                wordApp.Selection.HeaderFooter.PageNumbers.Add(ref rightAlign,ref missing);
            }
        }

        /// <summary>
        /// 页面格式(Normal格式)||(StudentTest格式)
        /// </summary>
        private void SetPageStyle()
        {
            // Normal and Edit keep the blank document's own margins; the other three get explicit
            // ones.
            if (wordFormat == WordFormat.StudentTest || wordFormat == WordFormat.Exercise || wordFormat==WordFormat.Teacher)
            {
                //行间距默认控制在12磅
                //所以这里的行间距按默认不用设置
                PageSetup(2.54f, 2.54f, 3.17f, 3.17f, false);
            }
        }

        /// <summary>
        /// 将光标挪到页面页
        /// </summary>
        /// <param name="pageNum"></param>
        private void GotoPage(int pageNum)
        {
            object unit = Word.WdGoToItem.wdGoToPage;
            object dircetion = Word.WdGoToDirection.wdGoToNext;
            object countPage = pageNum.ToString();
            // The page number goes in as a string in the Name argument of GoTo, with Which set to
            // next.
            wordDoc.ActiveWindow.Selection.GoTo(ref unit, ref dircetion, ref missing, ref countPage);
        }

        /// <summary>
        /// 获取总页数
        /// </summary>
        /// <returns></returns>
        private int GetTotalPageCount()
        {
            // Pages are counted from the finished content, which is why gutters are drawn at save
            // time.
            return wordDoc.ComputeStatistics(Word.WdStatistic.wdStatisticPages,ref missing);
        }

        /// <summary>
        /// 设置装订线(以循环的方式对每一页装订线进行操作)
        /// </summary>
        /// <param name="blankName"></param>
        private void SetAllGutter(IEnumerable<string> blankName=null)
        {
            string lineText = "………………○………………装………………○………………订………………○………………线………………○………………";
            string blankText = GetBlankText(blankName);

            InitGutterSettings();

            int pageCount = GetTotalPageCount();
            int currentPageNum = 1;

            // Page 1 always gets the left gutter with the candidate label text and the header;
            // later pages get the warning text instead.
            if (pageCount > 0)
            {
                GotoPage(currentPageNum++);
                SetGutter(lineText, blankText,true,true);
                bool singleSide=true;
                for (; currentPageNum <= pageCount; currentPageNum++)
                {
                    GotoPage(currentPageNum);
                    bool setHeaderAndFooter;
                    if (printStyle==PrintStyle.DoublePagePrint)
                    {
                        // Odd pages get the gutter on the left and even pages on the right, so
                        // page 2 is false and page 3 is true; single-sided printing stays true for
                        // every page.
                        singleSide = currentPageNum % 2 != 0;
                        // With different first and odd/even headers, the first three pages reach
                        // the distinct header stories, and only two exist when printing
                        // single-sided.
                        setHeaderAndFooter = currentPageNum <= 3;
                    }
                    else
                    {
                        setHeaderAndFooter = currentPageNum <= 2;
                    }
                    SetGutter(lineText, "※※请※※不※※要※※在※※装※※订※※线※※内※※答※※题※※", singleSide,setHeaderAndFooter);
                }
                // Leaves the cursor on page 1 once all gutters are drawn.
                GotoPage(1);
            }
        }

        /// <summary>
        /// 获取装订线后的提示文本
        /// </summary>
        /// <param name="blankName"></param>
        /// <returns></returns>
        private string GetBlankText(IEnumerable<string> blankName)
        {
            StringBuilder blankText= new StringBuilder();
            if (blankName!=null)
            {
                // For ["班级","姓名"] the result is "班级______________    姓名______________", and Trim
                // drops the trailing spaces.
                string baseText = "______________    ";
                foreach (string text in blankName)
                {
                    blankText.Append(text + baseText);
                }
            }
            else
            {
                blankText.Append("单位______________    姓名______________    考号______________");
            }
            return blankText.ToString().Trim();
        }

        /// <summary>
        /// 初始化装订线设置(主要设置页眉页脚相关)
        /// </summary>
        private void InitGutterSettings()
        {
            // Word's integer flags take -1 as true.
            const int yesOrNo = -1;
            if (printStyle==PrintStyle.DoublePagePrint)
            {
                // Both settings are needed for double-sided printing so that the first, odd and
                // even pages each get their own header; single-sided printing only separates the
                // first page.
                wordDoc.PageSetup.OddAndEvenPagesHeaderFooter = yesOrNo;//保证奇偶页显示页眉页脚
                wordDoc.PageSetup.DifferentFirstPageHeaderFooter = yesOrNo;//保证第一页显示页眉页脚
            }
            else
            {
                wordDoc.PageSetup.DifferentFirstPageHeaderFooter = yesOrNo;//保证第一页显示页眉页脚
            }
        }

        /// <summary>
        /// 设置页面装订线
        /// </summary>
        /// <param name="lineText"></param>
        /// <param name="blankText"></param>
        /// <param name="setLeft"></param>
        private void SetGutter(string lineText, string blankText,bool setLeft=true,bool setHeaderAndFooter=true)
        {
            float left = 0;
            if (!setLeft)
            {
                // The three boxes are 0.7 + 1.1 + 0.7 = 2.5 cm wide, so starting 2.5 cm before the
                // page width puts the right-edge gutter flush against that edge.
                left = wordDoc.PageSetup.PageWidth - wordApp.CentimetersToPoints(2.5f);
            }
            AddTextArea(left, -1, 0.7f, Word.WdParagraphAlignment.wdAlignParagraphDistribute,Word.WdLineSpacing.wdLineSpaceSingle, Microsoft.Office.Core.MsoVerticalAnchor.msoAnchorTop);
            wordApp.Selection.TypeText(lineText);
            // The 0.7 cm and 1.8 cm offsets lay the label box and the second dotted line directly
            // beside the first box.
            AddTextArea(left + wordApp.CentimetersToPoints(0.7f), -1, 1.1f, Word.WdParagraphAlignment.wdAlignParagraphCenter,Word.WdLineSpacing.wdLineSpaceSingle, Microsoft.Office.Core.MsoVerticalAnchor.msoAnchorMiddle);
            wordApp.Selection.TypeText(blankText);
            AddTextArea(left + wordApp.CentimetersToPoints(1.8f), -1, 0.7f, Word.WdParagraphAlignment.wdAlignParagraphDistribute, Word.WdLineSpacing.wdLineSpaceSingle, Microsoft.Office.Core.MsoVerticalAnchor.msoAnchorBottom);
            wordApp.Selection.TypeText(lineText);
            // Returns to the main body so later typing does not land in the header.
            wordDoc.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekMainDocument;
            if (setHeaderAndFooter)
            {
                SetHeader();
                SetFooter(); 
            }
        }

        /// <summary>
        /// 在Word的页眉和页脚对象中创建新的文本区域 目前只支持左右位置设置
        /// </summary>
        /// <param name="left">位置控制(单位为磅)</param>
        /// <param name="top">位置控制(单位为磅)</param>
        /// <param name="width">宽度(单位为厘米)</param>
        /// <param name="alignment">文本水平对齐方式</param>
        /// <param name="lineSpacing">行间距样式</param>
        /// <param name="vertialAnchor">对象垂直对齐方式</param>
        private void AddTextArea(float left, float top, float width,Word.WdParagraphAlignment alignment=Word.WdParagraphAlignment.wdAlignParagraphCenter,Word.WdLineSpacing lineSpacing=Word.WdLineSpacing.wdLineSpaceSingle,
            Microsoft.Office.Core.MsoVerticalAnchor vertialAnchor=Microsoft.Office.Core.MsoVerticalAnchor.msoAnchorBottom)
        {
            wordDoc.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekMainDocument;
            // Seeking the main document and then the current page header opens the header of the
            // page the cursor was moved to by GotoPage.
            wordDoc.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekCurrentPageHeader;
            
            Word.Shapes shapes = wordApp.Selection.HeaderFooter.Shapes;

            var type = Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationVerticalFarEast;//文本竖排显示
            float pointLeft = left;
            float pointTop = top;
            float pointWidth = wordApp.CentimetersToPoints(width);
            // Every box has a fixed height of 29.8 cm regardless of the page size.
            float pointHeight = wordApp.CentimetersToPoints(29.8f);
            Word.Shape shape = shapes.AddTextbox(type, pointLeft, pointTop, pointWidth, pointHeight, ref missing);
            shape.Select(ref missing);
            shape.RelativeVerticalPosition = Word.WdRelativeVerticalPosition.wdRelativeVerticalPositionPage;//相对页面垂直位置
            // The chained assignment zeroes all four inner margins in one statement.
            shape.TextFrame.MarginLeft=shape.TextFrame.MarginRight=shape.TextFrame.MarginTop=shape.TextFrame.MarginBottom=0;//去除文本框内边距
            shape.TextFrame.VerticalAnchor = vertialAnchor;//垂直对齐方式
            wordApp.Selection.ParagraphFormat.Alignment = alignment;
            wordApp.Selection.ParagraphFormat.LineSpacingRule = lineSpacing;
            // Selecting the box text and collapsing the selection puts the cursor inside the box,
            // so the caller's TypeText fills it, running upward as set on the next line.
            shape.TextFrame.TextRange.Select();
            wordApp.Selection.Collapse(ref missing);
            wordApp.Selection.Orientation = Word.WdTextOrientation.wdTextOrientationUpward;
        }

    }
}
