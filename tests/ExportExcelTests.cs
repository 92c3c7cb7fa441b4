using System.IO;
using BELDARIO.Exam.BLL;
using Xunit;

namespace Tests
{
    public class ExportExcelTests
    {
        [Fact]
        public void WritesSpreadsheetMLWorkbookWithHeaderStyleOnFirstRowOnly()
        {
            string dir = Path.Combine(Path.GetTempPath(), "export-excel-test");
            Directory.CreateDirectory(dir);
            var excel = new ExportExcel();
            excel.WriteStartWorkbook("名单", dir, out string file, ExportExcel.FileExtensionName._xls);
            excel.WriteStartWorksheet("Sheet1");
            foreach (var name in new[] { "姓名", "张三" })
            {
                excel.WriteStartRow();
                excel.WriteStartCell(name);
                excel.WriteEndCell();
                excel.WriteEndRow();
            }
            excel.WriteEndWorksheet();
            excel.WriteEndWorkbook();

            Assert.EndsWith(".xls", file);
            string text = File.ReadAllText(file);
            Assert.Matches("StyleID=\"sHead\">\\s*<Data ss:Type=\"String\">姓名</Data>", text);
            Assert.Matches("StyleID=\"sAlterItem\">\\s*<Data ss:Type=\"String\">张三</Data>", text);
        }
    }
}
