/*
 * Declares the operations for importing problems and papers from a file path, each given the
 * caller's IP and user id, and for exporting chosen problem ids to one Word file.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Core;

namespace BELDARIO.Exam.BLL
{
    public interface IProblemImport
    {
        /// <summary>
        /// 导入试题
        /// </summary>
        string ImportProblem(string currentIP, int currentUserId, string filePath);

        /// <summary>
        /// 导入试卷
        /// </summary>
        string ImportPaper(string currentIP, int currentUserId, string filePath);

        /// <summary>
        /// 导出试题为Word文件
        /// </summary>
       void ExportProblemsToWord(IEnumerable<int> problemIds, string exportFileName);


    }

}
