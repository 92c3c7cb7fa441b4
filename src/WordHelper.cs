/*
 * Drives a hidden Word instance through COM to open one existing document, run find-and-replace or
 * insert paragraphs, and save it, optionally in Word's default format. The constructor starts Word
 * and then opens the file, and quits Word again if the open fails. Save closes the document and
 * clears oDoc, so it must be the last document call, and Dispose then quits Word. A separate
 * static path converts a .docx to HTML with OpenXmlPowerTools and writes the document's images
 * into a folder beside it.
 */
using BELDARIO.Exam.Common;
using BELDARIO.Exam.Model;
using OpenXmlPowerTools;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Word=Microsoft.Office.Interop.Word;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Word帮助类
    /// </summary>
    class WordHelper:IDisposable
    {
        /// <summary>
        /// oWord and oDoc are created by open and openDocument and released by close, which nulls
        /// them so that a second close does nothing.
        /// </summary>
        private Word._Application oWord;
        private Word._Document oDoc;
        /// <summary>
        /// Stays at the enum's default value until ConvertToDocX runs, and Save hands it to SaveAs.
        /// </summary>
        private Word.WdSaveFormat format;

        //定义一个object类型（引用类型）的变量oMissing，用于something被忽略
        object oMissing = System.Reflection.Missing.Value;
        /// <summary>
        /// The COM calls take these by ref, so they are boxed in object fields: isVisible goes in
        /// as the Visible argument, and readOnly false opens the file writable.
        /// </summary>
        object isVisible = true;
        object readOnly = false;

        public WordHelper(String fileName)
        {
            // Runs outside the try because, if Word cannot start, there is no process to quit.
            open();
            try
            {
                openDocument(fileName);
            }
            catch
            {
                // Quits the hidden Word process so a failed open does not leave it running, then
                // rethrows the original exception.
                close();
                throw;
            }

        }

        /// <summary>
        /// 开启word服务
        /// </summary>
        private void open()
        {
            // Makes open idempotent, so at most one Word instance exists per helper.
            if (oWord == null)
            {
                oWord = new Word.ApplicationClass();
                oWord.Visible = false;
            }
        }

        /// <summary>
        ///关闭word服务
        /// </summary>
        private void close()
        {
            if (oDoc != null)
            {
                // Closes the document before quitting Word, and nulls each reference so that
                // Dispose after Save, or after a failed constructor, does not repeat the call.
                oDoc.Close(ref oMissing, ref oMissing, ref oMissing);
                oDoc = null;
            }
            if (oWord != null)
            {
                oWord.Quit(ref oMissing, ref oMissing, ref oMissing);
                oWord = null;
            }
        }

        public static void ConvertWordToHTML(string wordFilePath,string htmlFileName)
        {
            ConvertToHTMLUsingOpenXml(wordFilePath, htmlFileName);
        }

        static void ConvertToHTMLUsingOpenXml(string documentFileName, string htmlFile)
        {
            // For "C:\a\paper.docx", images go to "C:\a\paper.files" and the img src prefix is
            // "paper.files", a relative path that resolves when the HTML sits in the same folder.
            // A path with no dot makes LastIndexOf return -1 and Remove throw.
            var imageDirectoryName = documentFileName.Remove(documentFileName.LastIndexOf(".")) + ".files";
            var imageDirectoryNamePrefix = Path.GetFileNameWithoutExtension(documentFileName) + ".files";
            int imageCounter = 0;

            // The bytes are copied into an expandable MemoryStream so the package can be opened
            // editable while the converter works on the in-memory copy, leaving the file on disk
            // unchanged.
            var documentByteArray = File.ReadAllBytes(documentFileName);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.Write(documentByteArray, 0, documentByteArray.Length);
                var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(memoryStream, true);
                HtmlConverterSettings settings = new HtmlConverterSettings()
                {
                    PageTitle = Path.GetFileNameWithoutExtension(documentFileName),
                    ConvertFormatting = false,
                };
                // The converter calls this once per image and embeds the returned img element;
                // returning null drops that image from the HTML.
                XElement htmlElement = HtmlConverter.ConvertToHtml(doc, settings, imageInfo =>
                {
                    var directoryInfo = new DirectoryInfo(imageDirectoryName);
                    if (!directoryInfo.Exists)
                    {
                        directoryInfo.Create();
                    }

                    // The counter is incremented before the format check, so a skipped image
                    // leaves a gap in the numbering, for example image1, then image3.
                    ++imageCounter;
                    // The content type "image/png" yields "png". A content type without a slash
                    // makes the index 1 access throw.
                    var extension = imageInfo.ContentType.Split('/')[1].ToLower();
                    ImageFormat imageFormat = null;

                    if (extension == "png")
                    {
                        // PNG images are re-encoded as JPEG with a .jpeg extension, so any
                        // transparency is lost.
                        extension = "jpeg";
                        imageFormat = ImageFormat.Jpeg;
                    }
                    else if (extension == "bmp")
                    {
                        imageFormat = ImageFormat.Bmp;
                    }
                    else if (extension == "jpeg")
                    {
                        imageFormat = ImageFormat.Jpeg;
                    }
                    else if (extension == "tiff")
                    {
                        imageFormat = ImageFormat.Tiff;
                    }
                    else if (extension == "gif")
                    {
                        imageFormat = ImageFormat.Gif;
                    }

                    // Any other subtype, for example "x-emf", is not saved, and the image is
                    // omitted.
                    if (imageFormat == null)
                    {
                        return null;
                    }

                    string imageFileName = imageDirectoryName + "\\image" +
                                        imageCounter + "." + extension;
                    try
                    {
                        // GDI+ save failures surface as ExternalException, and that single image
                        // is dropped instead of aborting the conversion.
                        imageInfo.Bitmap.Save(imageFileName, imageFormat);
                    }
                    catch (ExternalException)
                    {
                        return null;
                    }

                    // The file path uses a backslash and an absolute directory, while src uses a
                    // forward slash and the relative prefix.
                    string srcAttribValue = imageDirectoryNamePrefix + "/" + "image" + imageCounter + "." + extension;
                    var img = new XElement(Xhtml.img,
                    new XAttribute(NoNamespace.src, srcAttribValue),
                    imageInfo.ImgStyleAttribute,
                    imageInfo.AltText != null ? new XAttribute(NoNamespace.alt, imageInfo.AltText) : null);
                    return img;
                });

                var html = htmlElement.ToString();
                // Encoding.UTF8 makes File.WriteAllText emit a byte order mark at the start of the
                // HTML file.
                File.WriteAllText(htmlFile, html,Encoding.UTF8);
                memoryStream.Close();
            }
        }

        /// <summary>
        /// 打开文档
        /// </summary>
        /// <param name="fileName"></param>
        private void openDocument(string fileName)
        {
            object fileNameObject = fileName;
            oDoc = oWord.Documents.Open(ref fileNameObject, ref oMissing, ref readOnly, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref isVisible, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
            // Activating the document makes Application.ActiveDocument and Selection, which
            // Replace and InsertParagraph use, refer to this document.
            oDoc.Activate();
        }

        /// <summary>
        /// 另存为
        /// </summary>
        /// <param name="destinationFileName"></param>
        public void Save(string destinationFileName)
        {
            object fileName = destinationFileName;
            // The values are boxed into object locals because the SaveAs parameters are ref
            // object.
            object saveFormat = format;
            oDoc.SaveAs(ref fileName, ref saveFormat, ref oMissing, ref oMissing,
                       ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                       ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                       ref oMissing, ref oMissing, ref oMissing, ref oMissing);

            // Saving also closes the document, so Replace, InsertParagraph and Save must not be
            // called afterwards.
            oDoc.Close(ref oMissing, ref oMissing, ref oMissing);
            oDoc = null;
        }

        public void ConvertToDocX()
        {
            format = Word.WdSaveFormat.wdFormatDocumentDefault;
        }

        //oldText指定搜索内容,newText指定替换内容,matchWildCards是否使用通配符
        public void Replace(string oldText, string newText, bool matchWildCards = false)
        {
            //查找替换功能
            object replace = Word.WdReplace.wdReplaceAll;
            object missing = Type.Missing;
            // Selecting the whole document first makes Find search all of its text, and
            // wdReplaceAll in the 11th Execute argument replaces every match.
            oDoc.Application.ActiveDocument.Select();
            oDoc.Application.Selection.Find.ClearFormatting();
            oDoc.Application.Selection.Find.Text = oldText;
            oDoc.Application.Selection.Find.Replacement.ClearFormatting();
            oDoc.Application.Selection.Find.Replacement.Text = newText;
            oDoc.Application.Selection.Find.MatchWildcards = matchWildCards;
            //执行或终止查找并替换，其参数一一指定查找内容等
            oDoc.Application.Selection.Find.Execute(ref missing, ref missing, ref missing, ref missing, ref missing,
                                                    ref missing, ref missing, ref missing, ref missing,
                                                    ref missing, ref replace, ref missing, ref missing, ref missing, ref missing);

        }

        public void InsertParagraph()
        {
            // Inserts an empty paragraph before whatever the application's current selection is.
            oDoc.Application.Selection.InsertParagraphBefore();
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        public void Dispose()
        {
            // Without Dispose, the hidden Word process created by open stays alive.
            close();
        }
    }
}
