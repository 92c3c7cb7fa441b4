/*
 * Turns a DataTable into a legacy .xls (HSSF) workbook. The first row holds the column names, and
 * each table row follows as text cells. One overload returns the workbook in a MemoryStream, and
 * the other writes those bytes to a file, creating or overwriting it.
 */
using NPOI.HSSF.UserModel;
using System.Data;
using System.IO;

namespace BELDARIO.Exam.BLL
{
    public class WriteExcel
    {
        public static MemoryStream ExportToExcel(DataTable dateTable, string sheetName = "sheet1")
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet(sheetName);
            sheet.ForceFormulaRecalculation = true;
            FillData(sheet, dateTable);
            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            // After Write the stream position is at the end, so a caller must reset Position
            // before reading from it.
            return ms;
        }

        public static void ExportToExcel(DataTable dateTable, string excelFileName, string sheetName = "sheet1")
        {
            MemoryStream ms = ExportToExcel(dateTable, sheetName);
            using (FileStream fileStream = new FileStream(excelFileName, FileMode.Create))
            {
                // ToArray copies all bytes regardless of the stream's position.
                byte[] buf = ms.ToArray();
                fileStream.Write(buf, 0, buf.Length);
                fileStream.Close();
            }
        }

        private static void FillData(HSSFSheet sheet, DataTable dataTable)
        {
            int rowsCount = dataTable.Rows.Count;
            int columnsCount = dataTable.Columns.Count;
            int i;
            HSSFRow row = (HSSFRow)sheet.CreateRow(0);
            for (int j = 0; j < dataTable.Columns.Count; j++)
            {
                row.CreateCell(j).SetCellValue(dataTable.Columns[j].ColumnName.ToString());
            }

            for (i = 0; i < rowsCount; i++)
            {
                // Data rows start at sheet row 1 because row 0 holds the header; .xls sheets are
                // capped at 65,536 rows.
                row = (HSSFRow)sheet.CreateRow(i + 1);
                for (int j = 0; j < columnsCount; j++)
                {
                    // Every value is written as text through ToString, so numbers and dates lose
                    // their type and DBNull becomes an empty string.
                    row.CreateCell(j).SetCellValue(dataTable.Rows[i][j].ToString());
                }
            }
        }
    }
}
