/*
 * Reads a Word document of questions and stores each one as a WordProblem through WordImportBLL.
 * Import converts the file to .docx, reads the author and auditor header lines, then loops over
 * paragraph indexes. Each pass hands analyseProblem a start index and gets back the index where
 * the next question starts. analyseProblem reloads the file, turns one question's marker lines
 * into fields, deletes every other paragraph, and saves what is left under workPath. It then
 * converts that slice to HTML and turns it, with its image folder, into bytes. Answer and scoring
 * blocks get their own slice in the same way.
 */
using BELDARIO.Exam.Common;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
using Novacode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 试题导入工具类包装
    /// </summary>
    internal class ProblemImport : IProblemImport
    {
        /// <summary>
        /// workPath is the folder where each question's temporary .doc and .html slices are written
        /// and later deleted. Paths are joined to it with a backslash.
        /// </summary>
        public ProblemImport(string workPath)
        {
            this.workPath = workPath;
        }

        private string workPath;
        /// <summary>
        /// Import sets this from the converted document's folder before the first analyseProblem
        /// call. getAttach resolves attachment names against it and refuses names that resolve
        /// outside it.
        /// </summary>
        private string wordFileDirectory;

        /// <summary>
        /// Runs the same pipeline as ImportProblem, except that IsPaper is set to true on every
        /// stored problem.
        /// </summary>
        public string ImportPaper(string currentIP, int currentUserId, string filePath)
        {
            return Import(currentIP, currentUserId, filePath, true);
        }

        public void ExportProblemsToWord(IEnumerable<int> problemIds, string exportFileName)
        {
            throw new NotSupportedException();
        }

        public string ImportProblem(string currentIP, int currentUserId, string filePath)
        {
            return Import(currentIP, currentUserId, filePath);
        }

        /// <summary>
        /// Returns null when it completes. Failures arrive as exceptions, and those raised while
        /// parsing a question carry the last question number read.
        /// </summary>
        private string Import(string currentIP, int currentUserId, string documentFileName, bool isPaper = false)
        {
            int currentParagraphIndex = 0;
            int endIndex;
            int lastProblemNumber = 1;
            // From here on, documentFileName points at the converted .docx, and every later
            // DocX.Load reads that file.
            documentFileName = adjustDocument(documentFileName);
            string author, auditor;
            double? totalScore;
            WordProblem wordProblem;
            WordImportBLL importer = new WordImportBLL();
            // Whatever RetrieveAllProblems returns for this user is deleted before reading starts.
            // An import that fails partway therefore leaves only the questions created before the
            // failure.
            importer.Delete(importer.RetrieveAllProblems(currentUserId));
            getBasicInfo(documentFileName, out author, out auditor, out totalScore);
            // The count is taken once. Each analyseProblem call removes paragraphs only from its
            // own loaded copy and saves under a different name, so this total stays valid.
            int paragraphsCount = getTotalParagraphsCount(documentFileName);
            wordFileDirectory = new FileInfo(documentFileName).DirectoryName;
            // Progress comes from endIndex, which is the index of the next start line, or the
            // paragraph count when no start line follows. Example: with start lines at paragraphs
            // 2 and 9 of 15, the first pass runs from 0 and returns 9. The second pass runs from 9
            // and returns 15, and the loop stops.
            while (currentParagraphIndex < paragraphsCount)
            {
                using (var doc = DocX.Load(documentFileName))
                {
                    // lastProblemNumber is passed by ref so that it carries over between passes,
                    // letting error messages name the last question number read.
                    wordProblem = analyseProblem(documentFileName, currentParagraphIndex, out endIndex, ref lastProblemNumber);
                    currentParagraphIndex = endIndex;
                    setBasicInfo(wordProblem, currentUserId, isPaper, author, auditor);
                    importer.Create(wordProblem);
                }
            }
            return null;
        }

        private string adjustDocument(string filePath)
        {
            using (var helper = new WordHelper(filePath))
            {
                // In Word's find syntax, ^l is a manual line break and ^p a paragraph mark. In
                // wildcard patterns, ^13 is a paragraph mark and ^& stands for the whole match.
                helper.ConvertToDocX();
                helper.InsertParagraph();
                //replace all vertical tabulations
                helper.Replace("^l", "^p", false);
                //ensure that the '#' letter is at the beginning of the line
                helper.Replace("^13#([0-9]{1,10}).", "^&^p", true);
                // Collapses every run of two or more paragraph marks into one, removing the blank
                // paragraphs left by the previous replacements.
                helper.Replace("(^13){2,}", "^p", true);

                // The result sits beside the input with a .docx extension, for example "q\a.doc"
                // becomes "q\a.docx". A path with no dot makes Remove(-1) throw.
                var path = filePath.Remove(filePath.LastIndexOf('.')) + ".docx";
                helper.Save(path);
                return path;
            }
        }

        /// <summary>
        /// 获取指定的 Word 文档中所有段落的总量
        /// </summary>
        /// <param name="fileName">指定的 Word 文档路径，该文档必须是 .Docx 格式</param>
        /// <returns>Word 文档中所有段落的总量</returns>
        private int getTotalParagraphsCount(string fileName)
        {
            int count = 0;
            using (var doc = DocX.Load(fileName))
            {
                count = doc.Paragraphs.Count;
            }
            return count;
        }

        /// <summary>
        /// Stamps the same importer, paper flag, author and auditor onto every problem of one
        /// import.
        /// </summary>
        private void setBasicInfo(WordProblem wordProblem, int? importerId, bool isPaper, string author, string auditor)
        {
            wordProblem.ImporterId = importerId;
            wordProblem.IsPaper = isPaper;
            wordProblem.Auditor = auditor;
            wordProblem.Author = author;
        }

        private void getBasicInfo(string fileName, out string author, out string auditor, out double? totalScore)
        {
            string text;
            //判断顺序作者、审核人
            string[] conditions = { "作者:", "审核人:"};
            // Both values stay null when their header line is missing or its value cannot be split
            // out.
            author = auditor = null;
            totalScore = null;
            int index = 0;
            using (var doc = DocX.Load(fileName))
            {
                foreach (var item in doc.Paragraphs)
                {
                    // Spaces are dropped and the full-width colon becomes ':', so "作者： X" and
                    // "作者:X" both read as "作者:X".
                    text = item.Text.Trim().Replace(" ", "").Replace("：", ":");
                    // The index is reset for each paragraph so that conditions[0] and then
                    // conditions[1] are tested on every line. The two header lines may therefore
                    // appear in either order.
                    index = 0;
                    if (string.IsNullOrEmpty(text)){
                        continue;
                    }
                    // A value is taken only when the line holds exactly one colon. "作者:X" gives X,
                    // while "作者:X:Y" gives null.
                    var spliters = text.Split(':');
                    if (text.StartsWith(conditions[index++]))
                    {
                        author = spliters.Length == 2 ? spliters[1] : null;
                    }
                    else if (text.StartsWith(conditions[index++]))
                    {
                        auditor = spliters.Length == 2 ? spliters[1] : null;
                    }
                    else
                    {
                        // Reading stops at the first non-blank line that is neither header line,
                        // so the headers must come before any question text. A header line placed
                        // later is ignored.
                        break;
                    }
                }
            }
        }

        private enum ContentType { Content, JudgeStandard }

        /// <summary>
        /// 检查并清理directory
        /// </summary>
        /// <param name="directory"></param>
        private void checkAndCleanDir(string directory)
        {
            // Deletes the directory with its contents and creates it again, empty. Any exception
            // from either step is caught and dropped, so afterwards the directory may or may not
            // exist.
            try
            {
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
                Directory.CreateDirectory(directory);
            }
            catch
            {
            }
        }

        private string clearAllWhiteSpace(string text)
        {
            // Removes ASCII spaces and the ideographic space U+3000 only. Tabs and other white
            // space stay.
            return text.Replace(" ", "").Replace("　", "");
        }

        /// <summary>
        /// 一句一句地读取并获取一道试题(这个地方比较饶，真蛋疼)
        /// </summary>
        /// <param name="fileName">文档名称</param>
        /// <param name="startParagraphIndex">开始读取文档段落起始序列</param>
        /// <param name="endIndex">来指示这道题最后一行的位置</param>
        /// <param name="lastProNumber">最近读取到的题号</param>
        /// <returns></returns>
        private WordProblem analyseProblem(string fileName, int startParagraphIndex, out int endIndex, ref int lastProNumber)
        {
            endIndex = 0;
            int index = 0;
            WordProblem wordProblem = null;
            string text = null;
            bool removed;
            bool isStart = false;
            bool isReaded = false;
            Novacode.DocX doc = null;
            bool hasNewProblem = false;
            try
            {
                doc = DocX.Load(fileName);
                foreach (var p in doc.Paragraphs)
                {
                    // Every paragraph is removed by default. Only plain body lines of the current
                    // question are kept, so the saved slice holds that question's text without its
                    // marker lines.
                    removed = true;
                    text = null;
                    // Paragraphs before the start index, and all paragraphs from the next start
                    // line on, are skipped and so get removed. index still counts them, so
                    // endIndex uses the full document's numbering.
                    if (index >= startParagraphIndex && !hasNewProblem)   //这句话已经读取过
                    {
                        text = p.Text.Trim();
                        if (checkIsStart(text))
                        {
                            text = clearAllWhiteSpace(text);
                            // The first start line opens the question. A second one marks the next
                            // question, so its index becomes endIndex and nothing after it is
                            // read.
                            if (!isStart)
                            {
                                isStart = true;
                                getProblemNumber(text, ref lastProNumber);
                                isReaded = true;
                                wordProblem = new WordProblem();
                            }
                            else
                            {
                                hasNewProblem = true;
                                endIndex = index;
                            }
                        }
                        else if (isStart && checkIsPreperty(text))
                        {
                            text = clearAllWhiteSpace(text);
                            getProperties(wordProblem, text);
                        }
                        else if (isStart && checkIsAttach(text))
                        {
                            text = clearAllWhiteSpace(text);
                            getAttach(wordProblem, text);
                        }
                        else if (isStart && checkIsRichContent(text))
                        {
                            // Lines after a bracketed heading belong to that block, which
                            // GetRichContent extracts separately. Clearing isReaded keeps all of
                            // this question's remaining plain lines out of the main content.
                            isReaded = false;
                            // startParagraphIndex, not the heading's own index, is passed, because
                            // GetRichContent finds the question's start line and the heading again
                            // by itself.
                            getRichContent(wordProblem, fileName, startParagraphIndex, text);
                        }
                        else if (isStart && isReaded)
                        {
                            // Plain lines are kept only after the start line and before any
                            // bracketed heading.
                            removed = false;
                        }
                    }
                    index++;
                    if (removed)
                    {
                        p.Remove(false);
                    }
                }
                // Only the paragraphs that survived the loop are saved. The slice is named after
                // the current time down to millionths of a second, and it is deleted once its HTML
                // has been read.
                if (isStart)
                {
                    var fileNameAppend = DateTime.Now.ToString("yyMMddHHmmssffffff");
                    string fullContentName = workPath + "\\" + fileNameAppend + "_content.doc";
                    string contentPath = workPath + "\\" + fileNameAppend + "_content.html";
                    doc.SaveAs(fullContentName);
                    WordHelper.ConvertWordToHTML(fullContentName, contentPath);
                    getContent(wordProblem, contentPath);
                    // An endIndex still at 0 means no later start line was found. The rest of the
                    // document belonged to this question, so returning the paragraph count ends
                    // Import's loop.
                    if (endIndex == 0)
                    {
                        endIndex = index;
                    }
                    File.Delete(fullContentName);
                    File.Delete(contentPath);

                }
                else if (index >= startParagraphIndex)
                {
                    // No start line was found at or after startParagraphIndex. Returning the
                    // paragraph count ends Import's loop, and wordProblem stays null.
                    endIndex = index;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a ProblemImportException from a helper method, is
                // rethrown with the last question number placed before its message. Only the
                // message text of the original exception is kept.
                throw new ProblemImportException(lastProNumber, e.Message);
            }
            finally
            {
                // doc is still null here when DocX.Load itself threw.
                if (doc != null)
                {
                    doc.Dispose();
                }
            }
            return wordProblem;
        }

        private void getRichContent(WordProblem wordProblem, string fileName, int startParagraphIndex, string paragraphText)
        {
            // Only these two heading names are recognised; any other bracketed heading throws.
            string[] contentTypes = { "评分细则", "答案" };
            string richContentName = getRichContentNameInFile(paragraphText);
            if (contentTypes.Contains(richContentName))
            {
                string text;
                byte[] bData;
                GetRichContent(fileName, startParagraphIndex, richContentName, out text, out bData);
                // A scoring block stores both its bytes and its plain text. An answer block stores
                // its bytes and sets AnswerText to null, wiping any answer text set from the
                // properties line before it.
                if (contentTypes[0] == richContentName)
                {
                    wordProblem.JudgeStandard = bData;
                    wordProblem.JudgeStandardText = text;
                }
                else if (contentTypes[1] == richContentName)
                {
                    wordProblem.Answer = bData;
                    wordProblem.AnswerText = null;
                }
            }
            else
            {
                throw new ProblemImportException("未能识别[" + richContentName + "]");
            }
        }

        /// <summary>
        /// 试题开始行判断
        /// 不考虑试题矢量图的存在 20160108
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private bool checkIsStart(string text)
        {
            bool isStart = false;
            if (!string.IsNullOrWhiteSpace(text))
            {
                text = clearAllWhiteSpace(text);
                // Spaces are removed before the test, so "# 12 ." counts as "#12.". A "##" line
                // fails because its second character is '#'. EndsWith runs before text[1] is read,
                // so a lone "#" is rejected safely.
                isStart = text.StartsWith("#") && text.EndsWith(".") && text[1] != '#';
            }
            return isStart;
        }

        /// <summary>
        /// 试题属性行判断
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private bool checkIsPreperty(string text)
        {
            bool isProperty = false;
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Any line starting with "##" qualifies. Such lines have already failed
                // checkIsStart in the callers, so the two tests do not overlap.
                isProperty = text.StartsWith("##");
            }
            return isProperty;
        }
        /// <summary>
        /// 是否附件属性
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private bool checkIsAttach(string text)
        {
            bool isAttrtch = false;
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Only the opening "==[" is tested here; getAttach checks for the closing "]=="
                // and throws if it is missing.
                isAttrtch = text.StartsWith("==[");
            }
            return isAttrtch;
        }

        /// <summary>
        /// 是否富文本类型
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private bool checkIsRichContent(string text)
        {
            bool isRichContent = false;
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Any bracketed line qualifies. A body line such as "[1]" is therefore taken as a
                // heading, and getRichContent then rejects it as an unknown name.
                isRichContent = text.StartsWith("[") && text.EndsWith("]");
            }
            return isRichContent;
        }

        /// <summary>
        /// 获取在文件中标记的富文本类型名
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string getRichContentNameInFile(string text)
        {
            // Spaces are dropped before the brackets are cut off, so "[ 答 案 ]" gives "答案". Callers
            // have already checked that the text starts with '[' and ends with ']'.
            text = clearAllWhiteSpace(text);
            text = text.Substring(1, text.Length - 2);
            return text;
        }

        /// <summary>
        /// 获取富文本类型
        /// </summary>
        /// <param name="fileName">文档名</param>
        /// <param name="startParagraphIndex">起始索引</param>
        /// <param name="richContentName">要获取的富文本类型</param>
        /// <param name="contentText">返回纯文本类型</param>
        /// <param name="binaryData">返回二进制类型</param>
        private void GetRichContent(string fileName, int startParagraphIndex, string richContentName, out string contentText, out byte[] binaryData)
        {
            contentText = null;
            binaryData = null;
            bool removed;
            string text;
            bool isRichContent = false;
            bool isStart = false;
            bool isReaded = false;
            int index = 0;
            // The file is loaded before the try block, so a failed load leaves nothing to dispose.
            // Exceptions from this method reach analyseProblem, which rewraps them.
            Novacode.DocX doc = DocX.Load(fileName);
            try
            {
                foreach (var p in doc.Paragraphs)
                {
                    removed = true;
                    text = null;
                    // Runs the same pass as analyseProblem, except that the only lines kept are
                    // those following the heading named richContentName within this question.
                    if (index >= startParagraphIndex && !isReaded)   //这句话已经读取过
                    {
                        text = p.Text.Trim();
                        if (checkIsStart(text))
                        {
                            if (!isStart)
                            {
                                isStart = true;
                            }
                            else
                            {
                                // A second start line ends this question. Later paragraphs are no
                                // longer examined and get removed.
                                isReaded = true;
                            }
                        }
                        else if (isStart && checkIsRichContent(text))
                        {
                            // Every bracketed heading resets the flag, so a block ends at the next
                            // heading that has a different name.
                            isRichContent = getRichContentNameInFile(text) == richContentName;
                        }
                        else if (isStart && isRichContent)
                        {
                            removed = false;
                        }
                    }
                    index++;
                    if (removed)
                    {
                        p.Remove(false);
                    }
                }
                if (isStart)
                {
                    var fileNameAppend = DateTime.Now.ToString("yyMMddHHmmssffffff");
                    // The slice file name carries the block name, for example "…_答案.doc",
                    // alongside the same time stamp pattern as the content slice.
                    string fullContentName = workPath + "\\" + fileNameAppend + "_" + richContentName + ".doc";
                    string contentPath = workPath + "\\" + fileNameAppend + "_" + richContentName + ".html";
                    doc.SaveAs(fullContentName);
                    WordHelper.ConvertWordToHTML(fullContentName, contentPath);
                    getBinaryContent(contentPath, out contentText, out binaryData);
                    File.Delete(fullContentName);
                    File.Delete(contentPath);
                }
            }
            finally
            {
                if (doc != null)
                {
                    doc.Dispose();
                }
            }
        }
        /// <summary>
        /// 获取试题内容
        /// </summary>
        /// <param name="wordProblem">问题对象</param>
        /// <param name="fileName">文件名</param>
        private void getContent(WordProblem wordProblem, string fileName)
        {
            string content;
            byte[] binaryData;
            getBinaryContent(fileName, out content, out binaryData);
            wordProblem.ProContentText = content;
            wordProblem.ProContent = binaryData;
            // The fingerprint is computed from the plain text only, not from the HTML bytes.
            wordProblem.FingerPrintCode = new ProblemBLL().GetProblemFingerPrintCode(content);
        }

        /// <summary>
        /// 通过 Html 网页及DIR获取二进制文件
        /// </summary>
        /// <param name="htmlFileName">HTML 文件名</param>
        /// <param name="contentText">返回纯文本内容</param>
        /// <param name="binaryData">返回二进制内容(含里面的图片)</param>
        private void getBinaryContent(string htmlFileName, out string contentText, out byte[] binaryData)
        {
            TransferToFiles tf = new TransferToFiles();
            // Images are looked for in a sibling folder with the HTML file's base name and a
            // .files suffix, so x_content.html maps to x_content.files. When that folder is
            // missing, attachFiles stays null.
            string htmlImageFolder = htmlFileName.Remove(htmlFileName.LastIndexOf('.')) + ".files";
            FileInfo[] attachFiles = null;
            var fi = new FileInfo(htmlFileName);
            if (Directory.Exists(htmlImageFolder))
            {
                var htmlDi = new DirectoryInfo(htmlImageFolder);
                attachFiles = htmlDi.GetFiles();
            }
            binaryData = tf.ToBinaryFromFile(htmlFileName, fi.Name, attachFiles);
            // GetPrueText is called without keepNewLine, so closing paragraph tags do not become
            // newlines in ProContentText.
            contentText = ProblemContentHtmlHelper.GetPrueText(FileOperation.ReadFromFile(htmlFileName));
        }

        /// <summary>
        /// 试题附件属性解析
        /// </summary>
        /// <param name="wordProblem"></param>
        /// <param name="text"></param>
        private void getAttach(WordProblem wordProblem, string text)
        {
            // The caller has already removed all spaces from text, so attachment names are looked
            // up without them.
            if (!text.EndsWith("]=="))
            {
                throw new ProblemImportException("附件名称缺少结束标志");
            }
            // Cuts the three-character markers off both ends. "==[d/a.xlsx]==" has 14 characters,
            // so Substring(3, 8) gives "d/a.xlsx".
            string workRelativeName = text.Substring(3, text.Length - 6);   //附件名称
            string absoluteFileName = Path.GetFullPath(Path.Combine(wordFileDirectory, workRelativeName));    //绝对路径
            // The base path ends in a separator so that a sibling folder whose name merely starts
            // with the same text, such as q2 next to q, fails the StartsWith test. Names like
            // "..\x.txt" that resolve outside the folder get the not-found message.
            string baseDirectory = Path.GetFullPath(wordFileDirectory).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            if (!absoluteFileName.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase) || !File.Exists(absoluteFileName))
            {
                throw new ProblemImportException("未找到附件【" + workRelativeName + "】");
            }
            else
            {
                TransferToFiles tf = new TransferToFiles();
                wordProblem.ProAttach = tf.GetFileBytes(absoluteFileName);
                wordProblem.AttachFileName = workRelativeName;
                // The extension is everything after the last dot, so "a.xlsx" gives "xlsx". A name
                // with no dot yields the whole name, because LastIndexOf returns -1.
                wordProblem.DownloadFileEx = workRelativeName.Substring(workRelativeName.LastIndexOf('.') + 1);   //获取扩展名
            }
        }

        /// <summary>
        /// 试题属性解析
        /// 必选属性列表格式:
        /// ##答案##难度##知识点编码##
        /// ##答案##难度##知识点编码##选项是否乱序##
        /// 可选属性列表格式:
        /// ##答案##难度##知识点编码##选项是否乱序##{v:1;j:False;k: false;s: String;}##
        /// ##答案##难度##知识点编码##选项是否乱序##上传文件扩展名,是否相同##附件的操作扩展名##{v:1;j:False;k: false;s: String;}##
        /// </summary>
        /// <param name="wordProblem"></param>
        /// <param name="text"></param>
        private void getProperties(WordProblem wordProblem, string text)
        {
            // Fields are separated by single '#' characters between the opening and closing "##".
            // For example, "##AC#多选#0.6#K1#{v:1}##" gives AC, 多选, 0.6, K1 and {v:1}. The type is
            // read before the answer because answer parsing depends on it.
            checkFormat(text);
            IEnumerable<string> properties = getAllPropertiesFromText(text);
            getProbType(properties, wordProblem);
            getAnswer(properties, wordProblem, wordProblem.ProTypeName);
            getDifficulty(properties, wordProblem);
            getKPCodes(properties, wordProblem);
            getExtendProperties(properties, wordProblem);
            if (wordProblem.ProTypeName == "操作题")
            {
                getAttachInfo(properties, wordProblem);
            }
        }

        private IEnumerable<string> getAllPropertiesFromText(string text)
        {
            // Removes two characters from each end. A line shorter than four characters, such as
            // "##", makes Substring throw ArgumentOutOfRangeException, which analyseProblem
            // rewraps.
            text = text.Substring(2, text.Length - 4);
            var properties = text.Split('#');
            if (properties.Count() < 4)
            {
                throw new ProblemImportException("试题属性格式错误，属性项至少有4项");
            }
            return properties;
        }

        private void checkFormat(string text)
        {
            if (!text.EndsWith("##"))
            {
                throw new ProblemImportException("试题属性格式错误，缺少结束标记");
            }
        }

        private void getAttachInfo(IEnumerable<string> properties, WordProblem wordProblem)
        {
            if (properties.Count() < 5)
            {
                throw new ProblemImportException("未填写附件相关信息，必须包含【附件上传文件扩展名】及【操作文件和上传文件是否同】两项");
            }
            // Field 4 must have the form extension;flag. For example, "zip;相同" sets UploadFileEx
            // to zip and FileDownUpSame to true, and any second part other than exactly 相同 gives
            // false.
            string[] attachInfo = properties.ElementAt(4).Trim().Split(';');
            if (attachInfo.Length == 2)
            {
                wordProblem.UploadFileEx = attachInfo[0];
                wordProblem.FileDownUpSame = attachInfo[1] == "相同";
            }
            else
            {
                throw new ProblemImportException("附件信息格式有误，必须包含【附件上传文件扩展名】及【操作文件和上传文件是否同】两项");
            }
        }

        private void getExtendProperties(IEnumerable<string> properties, WordProblem wordProblem)
        {
            // Only the last field is checked, and only for a '{'. With exactly four fields, the
            // KPCodes field is the one tested.
            string lastText = properties.Last();
            if (!string.IsNullOrEmpty(lastText) && lastText.Contains("{"))
            {
                string extendProperty = properties.Last().Trim();
                wordProblem.ExtendInfo = extendProperty;
            }
            else
            {
                wordProblem.ExtendInfo = null;
            }
        }

        private void getKPCodes(IEnumerable<string> properties, WordProblem wordProblem)
        {
            string kpCodes = properties.ElementAt(3).Trim();
            if (string.IsNullOrEmpty(kpCodes))
            {
                throw new ProblemImportException("知识点编码不能为空");
            }
            wordProblem.KPCodes = kpCodes;
        }

        private void getDifficulty(IEnumerable<string> properties, WordProblem wordProblem)
        {
            // A number must lie in (0, 1], so 1 is accepted and 0 throws. Words map to fixed
            // values: 难, 较难 and 难题 give 0.2; 中, 中等 and 一般 give 0.6; 易, 容易, 较易 and 简单 give 0.9.
            string diff = properties.ElementAt(2).Trim();
            var diffTypes1 = new string[] { "难", "较难", "难题" };
            var diffTypes2 = new string[] { "中", "中等", "一般" };
            var diffTypes3 = new string[] { "易", "容易", "较易", "简单" };
            var allSupportedDiffTypes = diffTypes1.Concat(diffTypes3).Concat(diffTypes2);
            try
            {
                // double.Parse follows the current culture. The ProblemImportException from the
                // range check is not caught by the handlers below and propagates unchanged.
                double difficulty = double.Parse(diff);
                if (difficulty > 1 || difficulty <= 0)
                {
                    throw new ProblemImportException("试题难度值必须在0~1范围内");
                }
                wordProblem.Difficulty = difficulty;
            }
            catch (FormatException)
            {
                if (allSupportedDiffTypes.Contains(diff))
                {
                    if (diffTypes1.Contains(diff))
                    {
                        wordProblem.Difficulty = 0.2;
                    }
                    else if (diffTypes2.Contains(diff))
                    {
                        wordProblem.Difficulty = 0.6;
                    }
                    else
                    {
                        wordProblem.Difficulty = 0.9;
                    }
                }
                else
                {
                    throw new ProblemImportException("试题难度格式错误");
                }
            }
            catch (OverflowException)
            {
                throw new ProblemImportException("试题难度值过大");
            }
        }

        private void getProbType(IEnumerable<string> properties, WordProblem wordProblem)
        {
            string[] probTypesAvaliable = { "单选题", "多选题", "操作题", "判断题", "填空题", "简述题", "打字题", "案例分析题" };
            // The field is used without Trim, but the caller has already removed spaces. A missing
            // 题 suffix is appended, so 单选 becomes 单选题.
            string type = properties.ElementAt(1);
            if (!type.EndsWith("题"))
            {
                type = type + "题";
            }
            if (!probTypesAvaliable.Contains(type))
            {
                throw new ProblemImportException("【" + type + "】不是系统可识别的类型");
            }
            wordProblem.ProTypeName = type;
        }

        private void getAnswer(IEnumerable<string> properties, WordProblem wordProblem, string typeName)
        {
            string answer = properties.ElementAt(0).Trim();
            if (answer != "M")
            {
                if (typeName == "多选题" || typeName == "案例分析题")
                {
                    //多选答案逐字排序后以分隔符连接
                    wordProblem.AnswerText = string.Join('\u001F'.ToString(), answer.ToUpper().ToArray().OrderBy(item => item));      //确认答案与'\u001F'分隔
                }
                else if (typeName == "判断题")
                {
                    wordProblem.AnswerText = answer.Contains("对") || answer.Contains("正确") ? "1" : "0";
                }
                else
                {
                    wordProblem.AnswerText = answer.Replace("$$", '\u001F'.ToString());
                }
            }
        }

        private void getProblemNumber(string text, ref int lastProNumber)
        {
            try
            {
                // "#12." yields Substring(1, 2) = "12". On FormatException, lastProNumber still
                // holds the previous number, which the message names. A number too large for int
                // raises OverflowException, which analyseProblem wraps.
                lastProNumber = int.Parse(text.Substring(1, text.Length - 2));
            }
            catch (FormatException)
            {
                throw new ProblemImportException(string.Format("第{0}题后有语法错误。题号格式不正确。", lastProNumber));
            }
        }

    }

    /// <summary>
    /// Raised for format errors in the source document. The (int, string) constructor prefixes the
    /// question number, and analyseProblem uses it to rewrap every failure from one question.
    /// </summary>
    public class ProblemImportException : ApplicationException
    {
        /// <summary>
        /// 试题导入过程中产生的异常
        /// </summary>
        /// <param name="message">异常信息描述</param>
        public ProblemImportException(string message) : base(message) { }

        /// <summary>
        /// 试题导入过程中产生的异常
        /// </summary>
        /// <param name="problemNumber">出现错误的题目编号</param>
        /// <param name="message">异常信息描述</param>
        public ProblemImportException(int problemNumber, string message) : base("第" + problemNumber + "附近有错误," + message) { }

        public ProblemImportException() { }
    }
}
