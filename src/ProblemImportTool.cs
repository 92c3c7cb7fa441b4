/*
 * Carries out question import, paper import and Word export through the IGZYCalralixDLLHelper
 * created in Init, using the server, database and credentials parsed by the base class. The
 * helper's work path is set to tempPath before any other call. When an import returns a non-zero
 * code, the message is read from ProbToDB.txt or Papertodb.txt in tempPath and decoded as GB2312.
 * An empty result string means the import returned zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BELDARIO.Exam.Common;

namespace BELDARIO.Exam.BLL
{
    public class ProblemImportTool : ProblemImportToolBase,IProblemImport
    {
        private IGZYCalralixDLLHelper dllHelper;
        public ProblemImportTool(string tempPath, string connectionString, string currentUserName) 
            : base(tempPath, connectionString, currentUserName)
        {
            this.Init();
        }

        private void Init()
        {
            // The COM-based helper is chosen here. The P/Invoke class implements the same
            // interface but is not used by this tool.
            this.dllHelper = new BELDARIOCalralixDLLHelper_COM();
            this.dllHelper.workpath(this.tempPath);
        }

        public string ImportProblem(string currentIP, int currentUserId, string filePath)
        {
            string message=string.Empty;
            try
            {
                if (dllHelper.ProbToDB(currentIP, currentUserId.ToString(), filePath, author, username, password, dataSource, database) != 0)
                {
                    message = FileOperation.ReadFromFile(tempPath + "\\ProbToDB.txt", Encoding.GetEncoding("GB2312"));
                }
            }
            catch (Exception e)
            {
                // Exceptions from the helper or from reading the message file come back as the
                // returned message instead of being thrown.
                message = e.Message;
            }
            return message;
        }

        public string ImportPaper(string currentIP, int currentUserId, string filePath)
        {
            string message = string.Empty;
            try
            {
                if (dllHelper.Papertodb(currentIP, currentUserId.ToString(), filePath, author, username, password, dataSource, database) != 0)
                {
                    message = FileOperation.ReadFromFile(tempPath + "\\Papertodb.txt", Encoding.GetEncoding("GB2312"));
                }
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            return message;
        }

        public void ExportProblemsToWord(IEnumerable<int>problemIds, string exportFileName)
        {
            // Problem IDs are joined with commas, so 3, 7 and 9 become "3,7,9".
            dllHelper.ProbToWord(this.dataSource, this.username, this.password, this.database, string.Join(",", problemIds), exportFileName);           //将试题导出到 Word
        }
    }
}
