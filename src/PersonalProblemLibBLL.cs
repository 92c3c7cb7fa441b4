/*
 * Keeps each user's personal problem collections, split by category, through one static
 * PersonalProblemLibDAL. Rows are always tied to CurrentUserId: adds stamp it on the row, and
 * lookups, removals and listings filter on it. CheckExist is the shared duplicate test: the single
 * add throws on a duplicate, while the batch add skips it.
 */
using Framework.Model;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using System;
using System.Collections.Generic;
using System.Linq;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    public class PersonalProblemLibBLL : BLL_Root
    {
        public PersonalProblemLibBLL(int currentUserId)
            : base(currentUserId)
        { }

        public PersonalProblemLibBLL()
        { }

        /// <summary>
        /// Static, so all instances share this data-access object.
        /// </summary>
        private static PersonalProblemLibDAL libDal = new PersonalProblemLibDAL();

        /// <summary>
        /// 加入题库
        /// </summary>
        /// <param name="problemId"></param>
        /// <returns></returns>
        public int AddProblemToLib(int problemId,Enum_PersonalProblemLibCategory category)
        {
            // A duplicate is any row for this user, problem and category, whatever its state.
            if (CheckExist(problemId, category))
            {
                throw new DuplicateException("该试题已经在"+ category.ToDescription() + "中");
            }
            PersonalProblemLib lib = new PersonalProblemLib()
            {
                CreatedTime = DateTime.Now,
                ProblemId = problemId,
                State = Enum_State.Enabled,
                UserId = CurrentUserId,
                Category = category
            };
            // Returns the new row's id from Add.
            return libDal.Add(lib, true);
        }
        /// <summary>
        /// 加入题库
        /// </summary>
        /// <param name="problemIds"></param>
        public void AddProblemToLib(IEnumerable<int> problemIds, Enum_PersonalProblemLibCategory category)
        {
            IList<PersonalProblemLib> rows = new List<PersonalProblemLib>();
            foreach (var item in problemIds)
            {
                // Existing problems are skipped without error; every check runs before the single
                // Add call, so an id repeated inside problemIds is not caught here.
                if (CheckExist(item, category))
                {
                    continue;
                }
                rows.Add(new PersonalProblemLib() {
                    CreatedTime = DateTime.Now,
                    ProblemId = item,
                    State = Enum_State.Enabled,
                    UserId = CurrentUserId,
                    Category = category
                });
            }
            libDal.Add(rows, true);
        }


        /// <summary>
        /// 移出试题
        /// </summary>
        /// <param name="ids"></param>
        public void RemoveFromLib(IEnumerable<int> ids)
        {
            Filter_PersonalProblemLib fliter = new Filter_PersonalProblemLib();
            fliter.Ids = ids;
            // The user filter means ids owned by other users are left alone rather than rejected.
            fliter.UserId = CurrentUserId;
            libDal.Remove(fliter.ConvertToQuery());
        }

        /// <summary>
        /// 移出试题
        /// </summary>
        /// <param name="id"></param>
        public void RemoveFromLib(int id)
        {
            var entity = libDal.FindBy(id);
            // An id that does not exist is ignored; one owned by another user throws before
            // anything is removed.
            if (entity!=null)
            {
                if (entity.UserId.Value!=CurrentUserId)
                {
                    throw new UnauthorizedException("不允许删除不属于当前用户的试题");
                }
                libDal.Remove(id);
            }
        }

        /// <summary>
        /// 获取当前用户的试题库
        /// </summary>
        /// <param name="pageNum"></param>
        /// <param name="rowsPerPage"></param>
        /// <returns></returns>
        public DataList<PersonalProblemLib> RetrieveBrief(int pageNum, int rowsPerPage,Enum_PersonalProblemLibCategory? categeory=null)
        {
            // Only enabled rows of the current user are listed; the category is passed to the
            // filter as given, including null.
            Filter_PersonalProblemLib filter = new Filter_PersonalProblemLib()
            {
                State=Enum_State.Enabled,
                UserId=CurrentUserId,
                Category=categeory,
            };
            DataList<PersonalProblemLib> result = new DataList<PersonalProblemLib>();
            int count = 0;
            // The DAL takes a 1-based start row: page 2 with 10 rows starts at 11.
            result.data.rows = libDal.FindBy(filter.ConvertToQuery(), rowsPerPage * (pageNum - 1) + 1, rowsPerPage, out count) as List<PersonalProblemLib>;
            result.count = count;
            return result;
        }

        /// <summary>
        /// 检查试题是否在当前用户的试题库中
        /// </summary>
        /// <param name="problemId"></param>
        /// <returns></returns>
        public bool CheckProblemInLib(int problemId)
        {
            // Checks only the fixed 试题栏 category, not every category.
            return CheckExist(problemId,Enum_PersonalProblemLibCategory.试题栏);
        }
        private bool CheckExist(int problemId, Enum_PersonalProblemLibCategory category)
        {
            Filter_PersonalProblemLib filter = new Filter_PersonalProblemLib()
            {
                UserId = CurrentUserId,
                ProblemId = problemId,
                Category=category,
            };
            return libDal.Count(filter.ConvertToQuery()) > 0;
        }
    }
}
