/*
 * Reads and writes exam fee records through one static ExamFeeDAL. The lookups build a
 * Filter_ExamFee and turn it into a query. Import walks an .xls workbook and updates or inserts
 * one fee record per data row, matching rows by exam, company and organization.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
using Framework;
using BELDARIO.Exam.Model.Filter;
using NPOI.HSSF.UserModel;

namespace BELDARIO.Exam.BLL
{
    public class ExamFeesBLL : BLL_Root
    {
        /// <summary>
        /// Static, so every ExamFeesBLL instance shares this one data-access object.
        /// </summary>
        static ExamFeeDAL dal = new ExamFeeDAL();

        public ExamFee Retrieve(int examId, int companyId)
        {
            var filter = new Filter_ExamFee() { ExamId = examId, CompanyId = companyId };
            // Only the first match is returned, or null when no fee record exists for the exam and
            // company.
            return dal.FindBy(filter.ConvertToQuery()).FirstOrDefault();
        }

        public IEnumerable<ExamFee> RetrieveByOrg(int examId, int orgId, bool? payed = null)
        {
            // Payed is passed to the filter as given, so the caller decides whether it narrows the
            // result.
            var filter = new Filter_ExamFee() { ExamId = examId, OrgId = orgId, Payed = payed };
            return dal.FindBy(filter.ConvertToQuery());
        }

        /// <summary>
        /// 客户端使用。使用Excel模板导入费用信息。
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="fileName"></param>
        public void Import(int examId, string fileName)
        {
            var comGroupBLL = new ComGroupBLL();

            // The stream stays open for the whole import and is closed when the using block ends,
            // even if a row throws.
            using (var fs = File.OpenRead(fileName))
            {
                // HSSFWorkbook reads the binary .xls format, not .xlsx.
                var workbook = new HSSFWorkbook(fs);
                // Every sheet is read with the same column layout.
                for (int sheetId = 0; sheetId < workbook.NumberOfSheets; sheetId++)
                {
                    var sheet = workbook.GetSheetAt(sheetId);
                    // Row 0 is skipped as the header row; LastRowNum is the zero-based index of
                    // the last row, hence the <=.
                    for (int rowId = 1; rowId <= sheet.LastRowNum; rowId++)
                    {
                        // A physically empty row inside the range comes back as null and is
                        // skipped.
                        var row = sheet.GetRow(rowId);
                        if (row == null) continue;
                        // Column 1 holds the organization name and column 3 the company name, and
                        // both are read as string cells.
                        var org = row.GetCell(1).StringCellValue;
                        var company = row.GetCell(3).StringCellValue;
                        // == 1则payed == true，否则为false
                        var payed = (row.GetCell(5).NumericCellValue == 1);

                        // Both names go through the same ComGroupBLL lookup, and their Id values
                        // are unwrapped with .Value in the filter below.
                        var orgEntity = comGroupBLL.Retrieve(org);
                        var companyEntity = comGroupBLL.Retrieve(company);

                        // When several records match this exam, company and organization, only the
                        // first one is updated.
                        var filter = new Filter_ExamFee() { CompanyId = companyEntity.Id.Value, OrgId = orgEntity.Id.Value, ExamId = examId };
                        var examFeeEntity = dal.FindBy(filter.ConvertToQuery()).FirstOrDefault();
                        // 如果已经存在记录则更新记录，否则插入一条记录
                        if (examFeeEntity != null)
                        {
                            // The update entity carries only Id and Payed, so those are the only
                            // values handed to Save.
                            dal.Save(new ExamFee() { Id = examFeeEntity.Id.Value, Payed = payed });
                        }
                        else
                        {
                            // A new record takes the nullable Ids of the looked-up entities
                            // directly.
                            dal.Add(new ExamFee() { CompanyId = companyEntity.Id, OrgId = orgEntity.Id, ExamId = examId, Payed = payed });
                        }
                    }
                }
            }
        }
    }
}
