/*
 * Writes an Excel workbook as SpreadsheetML, the XML spreadsheet format Excel opens, by streaming
 * elements through one XmlTextWriter. The calls must nest in this order. First comes
 * WriteStartWorkbook. Then, for each sheet, WriteStartWorksheet, followed by rows built from
 * WriteStartRow, pairs of WriteStartCell and WriteEndCell, and WriteEndRow, and then
 * WriteEndWorksheet. WriteEndWorkbook comes last. Every Start method leaves elements open that
 * only its End partner closes. The writer is created once and kept in _xml, and a per-sheet row
 * counter picks the header or banded style for each cell.
 */
using System;
using System.Xml;
using System.Text;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 导出Excel类
    /// </summary>
    public class ExportExcel
    {
        /// <summary>
        /// This is null until WriteStartWorkbook runs. Every other method writes through it, so
        /// calling them earlier throws NullReferenceException.
        /// </summary>
        private XmlTextWriter _xml;

        /// <summary>
        /// Exposes the live writer so callers can add markup that the helper methods do not
        /// produce, between the helper calls.
        /// </summary>
        public XmlTextWriter xml { get { return _xml; } }

        //地址
        public void WriteStartWorkbook(string filename, string path, out string FullFileName, FileExtensionName fileExtensionName = FileExtensionName._xml)
        {
            // A backslash is added when the folder lacks one. For example, path C:\out and
            // filename report with the default extension give C:\out\report.xml.
            if (!path.ToString().EndsWith("\\"))
            {
                path = path.ToString() + "\\";
            }
            FullFileName = path + filename;
            // Only the file name changes between the two options; the XML written is the same
            // either way.
            switch (fileExtensionName)
            {
                case FileExtensionName._xml:
                    FullFileName += ".xml";
                    break;
                case FileExtensionName._xls:
                    FullFileName += ".xls";
                    break;
                default:
                    break;
            }
            // The writer creates or overwrites the file at once and encodes it as UTF-8. The file
            // stays open until WriteEndWorkbook closes it.
            XmlTextWriter xml = new XmlTextWriter(FullFileName, Encoding.UTF8);
            xml.Formatting = Formatting.Indented;//格式化XmL

            //创建工作簿
            xml.WriteStartDocument(true);
            // This processing instruction marks the file as an Excel sheet, so it opens in Excel
            // rather than as plain XML.
            xml.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
            xml.WriteStartElement("Workbook", "urn:schemas-microsoft-com:office:spreadsheet");
            // These attributes must be written while the Workbook start tag is still open, which
            // XmlWriter requires. Each pairs a prefix and an empty local name with one of the
            // namespaces that later elements and ss and x attributes use.
            xml.WriteStartAttribute("o", "", "urn:schemas-microsoft-com:office:office");
            xml.WriteEndAttribute();
            xml.WriteStartAttribute("x", "", "urn:schemas-microsoft-com:office:excel");
            xml.WriteEndAttribute();
            xml.WriteStartAttribute("ss", "", "urn:schemas-microsoft-com:office:spreadsheet");
            xml.WriteEndAttribute();
            xml.WriteStartAttribute("html", "", "http://www.w3.org/TR/REC-html40");
            xml.WriteEndAttribute();
            // An empty prefix with the office namespace makes that namespace the default for
            // DocumentProperties, and likewise for OfficeDocumentSettings below.
            xml.WriteStartElement("", "DocumentProperties", "urn:schemas-microsoft-com:office:office");
            xml.WriteEndElement();
            xml.WriteStartElement("", "OfficeDocumentSettings", "urn:schemas-microsoft-com:office:office");
            xml.WriteStartElement("AllowPNG");
            xml.WriteEndElement();
            xml.WriteEndElement();
            xml.WriteStartElement("ExcelWorkbook", "urn:schemas-microsoft-com:office:excel");
            xml.WriteStartElement("WindowHeight");
            xml.WriteValue(11085);
            xml.WriteEndElement();
            xml.WriteStartElement("WindowWidth");
            xml.WriteValue(12615);
            xml.WriteEndElement();
            xml.WriteStartElement("WindowTopX");
            xml.WriteValue(600);
            xml.WriteEndElement();
            xml.WriteStartElement("WindowTopY");
            xml.WriteValue(390);
            xml.WriteEndElement();
            xml.WriteStartElement("ProtectStructure");
            xml.WriteValue(false);
            xml.WriteEndElement();
            xml.WriteStartElement("ProtectWindows");
            xml.WriteValue(false);
            xml.WriteEndElement();
            xml.WriteEndElement();
            //样式
            xml.WriteStartElement("Styles");

            // The style with ID Default is the one Excel applies to cells that name no other
            // style. Here it gives vertical centring and an 11-point black font.
            xml.WriteStartElement("Style");
            xml.WriteAttributeString("ss", "ID", "urn:schemas-microsoft-com:office:spreadsheet", "Default");
            xml.WriteAttributeString("ss", "Name", "urn:schemas-microsoft-com:office:spreadsheet", "Normal");
            xml.WriteStartElement("Alignment");
            xml.WriteAttributeString("ss", "Vertical", "urn:schemas-microsoft-com:office:spreadsheet", "Center");
            xml.WriteEndElement();
            xml.WriteStartElement("Borders");
            xml.WriteEndElement();
            xml.WriteStartElement("Font");
            xml.WriteAttributeString("ss", "FontName", "urn:schemas-microsoft-com:office:spreadsheet", "宋体");
            xml.WriteAttributeString("ss", "CharSet", "urn:schemas-microsoft-com:office:spreadsheet", "134");
            xml.WriteAttributeString("ss", "Size", "urn:schemas-microsoft-com:office:spreadsheet", "11");
            xml.WriteAttributeString("ss", "Color", "urn:schemas-microsoft-com:office:spreadsheet", "#000000");
            xml.WriteEndElement();
            xml.WriteStartElement("Interior");
            xml.WriteEndElement();
            xml.WriteStartElement("NumberFormat");
            xml.WriteEndElement();
            xml.WriteStartElement("Protection");
            xml.WriteEndElement();
            xml.WriteEndElement();

            //表头样式
            xml.WriteStartElement("Style");
            // sHead, sItem and sAlterItem are the three IDs that WriteStartCell chooses from, so
            // renaming one here means renaming it there too.
            xml.WriteAttributeString("ss", "ID", "urn:schemas-microsoft-com:office:spreadsheet", "sHead");
            xml.WriteStartElement("Font");
            xml.WriteAttributeString("ss", "FontName", "urn:schemas-microsoft-com:office:spreadsheet", "宋体");
            xml.WriteAttributeString("ss", "CharSet", "urn:schemas-microsoft-com:office:spreadsheet", "134");
            xml.WriteAttributeString("ss", "Size", "urn:schemas-microsoft-com:office:spreadsheet", "14");
            xml.WriteAttributeString("ss", "Color", "urn:schemas-microsoft-com:office:spreadsheet", "#FFFFFF");
            xml.WriteEndElement();
            xml.WriteStartElement("Interior");
            xml.WriteAttributeString("ss", "Color", "urn:schemas-microsoft-com:office:spreadsheet", "#31869B");
            xml.WriteAttributeString("ss", "Pattern", "urn:schemas-microsoft-com:office:spreadsheet", "Solid");
            xml.WriteEndElement();
            xml.WriteEndElement();

            //表正常样式
            xml.WriteStartElement("Style");
            xml.WriteAttributeString("ss", "ID", "urn:schemas-microsoft-com:office:spreadsheet", "sItem");
            xml.WriteStartElement("Font");
            xml.WriteAttributeString("ss", "FontName", "urn:schemas-microsoft-com:office:spreadsheet", "宋体");
            xml.WriteAttributeString("ss", "CharSet", "urn:schemas-microsoft-com:office:spreadsheet", "134");
            xml.WriteAttributeString("ss", "Size", "urn:schemas-microsoft-com:office:spreadsheet", "11");
            xml.WriteAttributeString("ss", "Color", "urn:schemas-microsoft-com:office:spreadsheet", "#000000");
            xml.WriteEndElement();
            xml.WriteStartElement("Interior");
            xml.WriteAttributeString("ss", "Color", "urn:schemas-microsoft-com:office:spreadsheet", "#E8F5F8");
            xml.WriteAttributeString("ss", "Pattern", "urn:schemas-microsoft-com:office:spreadsheet", "Solid");
            xml.WriteEndElement();
            xml.WriteEndElement();

            //隔行正常样式
            xml.WriteStartElement("Style");
            xml.WriteAttributeString("ss", "ID", "urn:schemas-microsoft-com:office:spreadsheet", "sAlterItem");
            xml.WriteStartElement("Font");
            xml.WriteAttributeString("ss", "FontName", "urn:schemas-microsoft-com:office:spreadsheet", "宋体");
            xml.WriteAttributeString("ss", "CharSet", "urn:schemas-microsoft-com:office:spreadsheet", "134");
            xml.WriteAttributeString("ss", "Size", "urn:schemas-microsoft-com:office:spreadsheet", "11");
            xml.WriteAttributeString("ss", "Color", "urn:schemas-microsoft-com:office:spreadsheet", "#000000");
            xml.WriteEndElement();
            xml.WriteStartElement("Interior");
            xml.WriteAttributeString("ss", "Color", "urn:schemas-microsoft-com:office:spreadsheet", "#CDE8EF");
            xml.WriteAttributeString("ss", "Pattern", "urn:schemas-microsoft-com:office:spreadsheet", "Solid");
            xml.WriteEndElement();
            xml.WriteEndElement();

            // This closes Styles. The Workbook element stays open for the worksheets and is only
            // closed by WriteEndDocument in WriteEndWorkbook.
            xml.WriteEndElement();

            // The writer is stored only after the whole header is written, so if writing throws
            // partway through, _xml keeps its previous value.
            this._xml = xml;
        }

        //结束WorkBook
        public void WriteEndWorkbook()
        {
            // WriteEndDocument closes every element still open, including Workbook, and then Close
            // flushes and releases the file.
            _xml.WriteEndDocument();
            _xml.Close();
        }

        /// <summary>
        /// 写入worksheet标记，需要指定一个工作表名称
        /// </summary>
        /// <param name="sheetName">工作表名称，可以用来指定使用哪个worksheet</param>
        /// <param name="ColumnCount">总列数</param>
        /// <param name="RowCount">总行数</param>
        public void WriteStartWorksheet(string sheetName, string ColumnCount = "10", string RowCount = "100")
        {
            // The row counter restarts for every sheet, so each sheet's first row gets the header
            // style.
            _WritingRowIndex = 0;

            _xml.WriteStartElement("Worksheet");
            _xml.WriteAttributeString("ss", "Name", "urn:schemas-microsoft-com:office:spreadsheet", sheetName);
            _xml.WriteStartElement("Table");
            // The column and row counts are strings written exactly as given; the defaults are 10
            // columns and 100 rows.
            _xml.WriteAttributeString("ss", "ExpandedColumnCount", "urn:schemas-microsoft-com:office:spreadsheet", ColumnCount);
            _xml.WriteAttributeString("ss", "ExpandedRowCount", "urn:schemas-microsoft-com:office:spreadsheet", RowCount);
            _xml.WriteAttributeString("ss", "DefaultColumnWidth", "urn:schemas-microsoft-com:office:spreadsheet", "54");
            _xml.WriteAttributeString("ss", "DefaultRowHeight", "urn:schemas-microsoft-com:office:spreadsheet", "13.5");
            _xml.WriteAttributeString("x", "FullRows", "urn:schemas-microsoft-com:office:excel", "1");
            _xml.WriteAttributeString("x", "FullColumns", "urn:schemas-microsoft-com:office:excel", "1");
        }

        //结束Worksheet
        public void WriteEndWorksheet()
        {
            // This closes Table and then Worksheet, the two elements WriteStartWorksheet opened.
            // Any row or cell still open would be closed in their place, so rows must be ended
            // first.
            _xml.WriteEndElement();
            _xml.WriteEndElement();

        }

        //文件后缀
        public enum FileExtensionName
        {
            _xml = 1,
            _xls = 2,
        }


        private int _WritingRowIndex;//当前正在写入的行索引（最大行数为65535）

        //开始写入行
        public void WriteStartRow()
        {
            _xml.WriteStartElement("Row");
            // Every row gets a fixed height of 18, with automatic height fitting turned off.
            _xml.WriteAttributeString("ss", "AutoFitHeight", "urn:schemas-microsoft-com:office:spreadsheet", "0");
            _xml.WriteAttributeString("ss", "Height", "urn:schemas-microsoft-com:office:spreadsheet", "18");
        }

        //结束写入行
        public void WriteEndRow()
        {
            // The counter is advanced only after the row is finished, so every cell in a row gets
            // its style from the same index.
            _WritingRowIndex++;
            _xml.WriteEndElement();
        }

        //单元格类型
        public enum CellType
        {
            String,
            Number
        }

        /// <summary>
        /// 写入一个单元格
        /// </summary>
        /// <param name="cellData">单元格内数据</param>
        /// <param name="cellType">单元格内数据类型</param>
        public void WriteStartCell(string cellData, CellType cellType = CellType.String)
        {
            string styleId = "Default";


            // Traced through: row 0 gets sHead, row 1 sAlterItem, row 2 sItem, row 3 sAlterItem,
            // and so on, so data rows alternate after the header. The initial Default value is
            // always replaced.
            if (_WritingRowIndex == 0)
            {
                styleId = "sHead";
            }
            else if (_WritingRowIndex % 2 == 0)
            {
                styleId = "sItem";
            }
            else
            {
                styleId = "sAlterItem";
            }

            _xml.WriteStartElement("Cell");
            _xml.WriteAttributeString("ss", "StyleID", "urn:schemas-microsoft-com:office:spreadsheet", styleId);
            _xml.WriteStartElement("Data");
            // The enum name itself is written as the type, giving String or Number, which are the
            // names SpreadsheetML uses for these data types.
            _xml.WriteAttributeString("ss", "Type", "urn:schemas-microsoft-com:office:spreadsheet", cellType.ToString());
            // Cell and Data are both left open after the value so that WriteEndCell can close
            // them. Nothing else should be written in between.
            _xml.WriteValue(cellData);

        }

        //结束写入单元格
        public void WriteEndCell()
        {

            // Data is closed first and then Cell, the reverse of the order in which WriteStartCell
            // opened them.
            _xml.WriteEndElement();
            _xml.WriteEndElement();

        }
    }
}
