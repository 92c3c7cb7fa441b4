/*
 * Stores and fetches the paper data linked to an import record. Create inserts one row and returns
 * its new id, RetrieveByImportInfoId returns the first match for an import id, and Delete removes
 * rows by import id, all through one shared static data-access object.
 */
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using Framework.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 导入试卷业务逻辑
    /// </summary>
    public class ImportPaperBLL : BLL_Root
    {
        private static ImportPaperDAL dal = new ImportPaperDAL();
        /// <summary>
        /// 检索
        /// </summary>
        public static ImportPaper RetrieveByImportInfoId(int importInfoId)
        {
            Filter_ImportPaper filter = new Filter_ImportPaper()
            {
                ImportInfoId = importInfoId
            };

            IList<ImportPaper> query = dal.FindBy(filter.ConvertToQuery());
            // No match yields null, so callers must check for it. With several matches only the
            // first row in query order is returned.
            if (query.Count <= 0)
            {
                return null;
            }

            return query[0];
        }

        /// <summary>
        /// 创建
        /// </summary>
        public static int Create(ImportPaper importPaper)
        {
            return dal.Add(importPaper, true);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public static void Delete(int importInfoId)
        {
            Filter_ImportProblem filter = new Filter_ImportProblem()
            {
                ImportInfoId = importInfoId
            };

            dal.Remove(filter.ConvertToQuery());
        }
    }
}
