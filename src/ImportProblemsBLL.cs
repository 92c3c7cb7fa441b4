/*
 * Keeps the link rows between an import record and the problems it touched, with each row tagged
 * by a change type. Rows are created one at a time and read back as problem-id lists for one or
 * many import records. They can also be split by the add, update and delete change types, or
 * looked up by an import and problem pair. Deletion works by import id, by import id plus problem
 * ids, or by several import ids. Every method goes through one static data-access object, and only
 * the first Create is an instance method.
 */
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using Framework.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 导入问题业务逻辑
    /// </summary>
    public class ImportProblemsBLL : BLL_Root
    {
        private static ImportProblemsDAL dal = new ImportProblemsDAL();
        /// <summary>
        /// 创建
        /// </summary>
        public int Create(ImportProblem importProblem)
        {
            // Returns the id from Add without writing it back onto importProblem, unlike the
            // static overload below.
            return dal.Add(importProblem, true);
        }
        /// <summary>
        /// 创建
        /// </summary>
        public static ImportProblem Create(int importInfoId, int problemId, Enum_ChangeType changetype)
        {
            ImportProblem entity = new ImportProblem()
            {
                ChangeType=changetype,
                ImportInfoId = importInfoId,
                ProblemId = problemId
            };
            // The new id is copied onto the entity so that the returned object matches the stored
            // row.
            entity.Id = dal.Add(entity, true);
            return entity;
        }

        /// <summary>
        /// 检索未确认的问题Id
        /// </summary>
        public static IEnumerable<int> RetrieveUnconfirmedProblemIds(IList<ImportInfo> importInfos)
        {
            IEnumerable<int> problemIds = new List<int>();

            // An empty list skips the query and returns an empty list. importInfos must not be
            // null, and every record must have an Id because .Value is read.
            if (importInfos.Count > 0)
            {
                IEnumerable<int> importInfoIds = importInfos.ToList().ConvertAll<int>(item => item.Id.Value);
                Filter_ImportProblem filter = new Filter_ImportProblem()
                {
                    ImportInfoIds = importInfoIds
                };
                // Every matching row must have a ProblemId. If a problem is linked to several of
                // the given import records, its id appears once for each of them.
                problemIds = dal.FindBy(filter.ConvertToQuery()).ToList().ConvertAll<int>(item => item.ProblemId.Value);
            }

            return problemIds;
        }

        /// <summary>
        /// 检索未确认的问题Id
        /// </summary>
        public static IEnumerable<int> RetrieveUnconfirmedProblemIds(ImportInfo importInfo)
        {
            IEnumerable<int> problemIds = new List<int>();

            // A null record returns an empty list instead of querying.
            if (importInfo != null)
            {
                Filter_ImportProblem filter = new Filter_ImportProblem()
                {
                    ImportInfoId = importInfo.Id.Value
                };
                problemIds = dal.FindBy(filter.ConvertToQuery()).ToList().ConvertAll<int>(item => item.ProblemId.Value);
            }

            return problemIds;
        }

        /// <summary>
        /// 按新增/更新/删除检索未确认的问题Id
        /// </summary>
        public static void RetrieveUnconfirmedProblemIdsGroupByChangeType(int importInfoId, int currentUserId, out IEnumerable<int> addProblemIds, out IEnumerable<int> updateProblemIds, out IEnumerable<int> deleteProblemIds)
        {
            // C# requires all three out parameters to be assigned, and each one is replaced below
            // by its own list.
            updateProblemIds = addProblemIds = deleteProblemIds = new List<int>();

            //获取该次导入中的所有涉及的试题
            Filter_ImportProblem filter = new Filter_ImportProblem()
            {
                ImportInfoId = importInfoId
            };
            // One query loads every row of this import, and the three lists below are filtered
            // from it in memory. A row with a change type other than the three checked appears in
            // none of the lists.
            List<ImportProblem> entities = dal.FindBy(filter.ConvertToQuery()).ToList();

            //新增试题
            addProblemIds = entities.FindAll(item => item.ChangeType == Enum_ChangeType.AddWithInfoIdNew).ConvertAll<int>(item => item.ProblemId.Value);

            //更新试题
            updateProblemIds = entities.FindAll(item => item.ChangeType == Enum_ChangeType.UpdateWithInfoIdNew).ConvertAll<int>(item => item.ProblemId.Value);

            //删除试题
            deleteProblemIds = entities.FindAll(item => item.ChangeType == Enum_ChangeType.DeleteWithInfoIdNew).ConvertAll<int>(item => item.ProblemId.Value);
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

        public static void Delete(int importInfoId, IEnumerable<int> problemIds)
        {
            // Both conditions are set, so only the listed problems under this one import are
            // targeted.
            Filter_ImportProblem filter = new Filter_ImportProblem()
            {
                ImportInfoId = importInfoId,
                ProblemIds = problemIds
            };

            dal.Remove(filter.ConvertToQuery());
        }

        public static void Delete(IEnumerable<int> importInfoIds)
        {
            Filter_ImportProblem filter = new Filter_ImportProblem()
            {
                ImportInfoIds = importInfoIds
            };

            dal.Remove(filter.ConvertToQuery());
        }

        public static ImportProblem RetrieveByImportInfoIdAndProblemId(int importInfoId, int problemId)
        {
            // Null is returned when nothing matches. With several matches the first row is
            // returned.
            ImportProblem importProblem = null;
            Filter_ImportProblem filter = new Filter_ImportProblem()
            {
                ImportInfoId = importInfoId,
                ProblemId = problemId
            };

            IList<ImportProblem> query = dal.FindBy(filter.ConvertToQuery());
            if (query.Count > 0)
            {
                importProblem = query[0];
            }

            return importProblem;
        }
    }
}
