/*
 * Business logic for problems imported from Word documents. It saves each imported problem through
 * a shared WordImportDAL, lists the problems of one importer, and deletes problems by ID. It also
 * parses the short key:value extra-information text of an import into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Word导入试题业务逻辑类
    /// </summary>
    public class WordImportBLL : BLL_Root
    {
        #region 属性
        /// <summary>
        /// The DAL is static, so every WordImportBLL instance uses the same one.
        /// </summary>
        private static WordImportDAL dal = new WordImportDAL();
        #endregion ;

        #region 增加word导入试题
        /// <summary>
        /// 新增word导入的试题
        /// </summary>
        /// <param name="wordProblem">要新增的试题</param>
        public void Create(WordProblem wordProblem)
        {
            dal.Add(wordProblem, true);
        }
        #endregion

        #region 其他导入相关业务
        public IEnumerable<WordProblem> RetrieveAllProblems(int importerId)
        {
            Filter_WordProblem filter = new Filter_WordProblem
            {
                Importer = importerId
            };
            // Filters only on the importer, so all of that importer's problems are returned.
            return dal.FindBy(filter.ConvertToQuery());
        }

        #region 获得擦文件的额外信息并加入字典表
        public static Dictionary<string,string> GetExtendInfo(string extendInfo)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(extendInfo)&&extendInfo.Length>2)
            {
                // Drops the first and last characters (for example surrounding braces), then
                // splits on ',' and ':'. For example "{a:1,b:2}" gives a → 1 and b → 2, while
                // input of 2 characters or fewer gives an empty dictionary.
                extendInfo = extendInfo.Substring(1, extendInfo.Length - 2);
                string[] detailInfo;
                foreach (string item in extendInfo.Split(','))
                {
                    detailInfo = item.Split(':');
                    // An item without ':' throws IndexOutOfRangeException, a repeated key throws
                    // ArgumentException, and any text after a second ':' is dropped.
                    dic.Add(detailInfo[0], detailInfo[1]);
                }
            }
            return dic;
        } 
        #endregion

        #region 删除题目
        /// <summary>
        /// 删除指定的试题 如果要删除的试题列表无效，那么不删除
        /// </summary>
        /// <param name="wordProblemIds">指定的试题列表</param>
        public void Delete(IEnumerable<int> wordProblemIds)
        {
            // An empty sequence returns without calling Remove, so nothing is deleted.
            if (wordProblemIds.Count() > 0)
            {
                Filter_WordProblem filter = new Filter_WordProblem(){ Ids = wordProblemIds };
                dal.Remove(filter.ConvertToQuery());
            }
        } 
        public void Delete(IEnumerable<WordProblem> wordProblems)
        {
            List<WordProblem> list = wordProblems.ToList();
            // Every problem must have an Id, since Id.Value throws on null.
            this.Delete(list.ConvertAll<int>(item => item.Id.Value));
        }
        #endregion  

        #endregion
    }
}
