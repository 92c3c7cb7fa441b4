/*
 * Provides the business rules for exam schools. Writes are checked against existing rows before
 * they run: a region code must be present, name plus region must not already exist, and a code
 * must not belong to another school. Schools with classrooms are wrapped as a ComGroup detail and
 * saved through ComGroupBLL, and their classrooms are written through ClassRoomBLL inside one
 * TransactionScope. Most lookups, paging and deletes go through a single static SchoolDAL shared
 * by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using DataAdapter;
using Framework.Model;
using System.Transactions;
using Framework.SQL;
using System.Data.SqlClient;
using System.Data;
using System.Web;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 考试学校业务逻辑组件
    /// </summary>
    public class SchoolBLL:BLL_Root
    {
        /// <summary>
        /// 初始化 BLL组件对象
        /// </summary>
        public SchoolBLL() { }
        public SchoolBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
        }
        /// <summary>
        /// Static, so every SchoolBLL instance shares this one DAL object for queries, saves and
        /// removals.
        /// </summary>
        private static SchoolDAL schoolDAL = new SchoolDAL();

        #region Create

        /// <summary>
        /// 判断学校是否已经存在（名称和行政区）
        /// </summary>
        /// <param name="school"></param>
        /// <returns></returns>
        private bool IsExisted(School school)
        {
            // A school counts as existing when at least one row matches both its name and its
            // region code.
            Filter_School filter = new Filter_School();
            filter.Name = school.Name;
            filter.RegionCode = school.RegionCode;

            if (schoolDAL.FindBy(filter.ConvertToQuery()).Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 创建考试学校
        /// </summary>
        private Enum_Result Create(School school, out int id)
        {
            // The out value is set to 0 first, so callers get 0 both when a duplicate is found and
            // when an exception is thrown.
            id = 0;
            // The check order is region code, then name-plus-region duplicate, then code
            // uniqueness, and only then the insert. Null or "" throws here, but a whitespace-only
            // region passes.
            if (school.RegionCode == null || (school.RegionCode != null && school.RegionCode.Length == 0))
            {
                throw new PropertyException("学校所在行政区域不能为空");
            }

            if (IsExisted(school))
            {
                // A duplicate is reported through the return value rather than an exception, and
                // nothing is inserted.
                return Enum_Result.Failure_Exist;
            }
            else
            {
                if (!school.Code.IsNullOrEmpty())
                {
                    CheckSchoolCodeOnCreate(school.Code);
                }
                id = schoolDAL.Add(school, true);
                return Enum_Result.Success;
            }
        }

        public int CreateSchool(string areaCode, string code, string name, int parentId, string address = null)
        {
            // Builds a group flagged School whose detail holds fixed literal values for hold type,
            // phone, home page and email. The school code is reused as PrincipalName. Unlike the
            // other Create overloads, it runs none of this class's region, duplicate or code
            // checks before calling ComGroupBLL.
            ComGroup<Model.Entity.School> org = new ComGroup<Model.Entity.School>()
            {
                Detail = new Model.Entity.School()
                {
                    HoldTypeCode = "3",
                    Phone = "123",
                    HomePage = "xxx",
                    CompenentAuthoritiesCode = parentId.ToString(),
                    RegionCode = areaCode,
                    PrincipalName = code,
                    Email = "asdf@sf.com",
                    Address = address==null?"default":address,
                    Code = code
                },
                Group_Flag = Enum_GroupFlags.School,
                Name = name,
                AreaCode = areaCode,
                Code = code,
                Parent_ID = parentId
            };

            ComGroupBLL comGroupBLL = new ComGroupBLL();
            int id = 0;
            comGroupBLL.Create<Model.Entity.School>(org, out id);
            return id;
        }

        /// <summary>
        /// Creates a school group flagged Control and its classrooms. If the name-plus-region pair
        /// already exists, it returns without writing anything, throwing nothing and reporting
        /// nothing.
        /// </summary>
        public void Create(School school, IEnumerable<ClassRoom> classRooms, int parentId)
        {
            if (school.RegionCode == null || (school.RegionCode != null && school.RegionCode.Length == 0))
            {
                throw new PropertyException("学校所在行政区域不能为空");
            }

            if (!IsExisted(school))
            {
                if (!school.Code.IsNullOrEmpty())
                {
                    CheckSchoolCodeOnCreate(school.Code);
                }

                ComGroup<School> ctrl = new ComGroup<School>()
                {
                    Detail = school,
                    Group_Flag = Enum_GroupFlags.Control,
                    Name = school.Name,
                    AreaCode = school.RegionCode,
                    Code = school.Code,
                    Contact = school.PrincipalName,
                    Email = school.Email,
                    QQ = school.QQ,
                    Phone = school.Phone,
                    Parent_ID = parentId
                };

                ComGroupBLL comGroupBLL = new ComGroupBLL();
                int id = 0;

                // The group insert and every classroom insert share one ambient transaction. If
                // any Create throws, Complete is never reached and disposing the scope rolls back
                // the enlisted work.
                using (TransactionScope tran = new TransactionScope())
                {
                    comGroupBLL.Create<School>(ctrl, out id);

                    ClassRoomBLL classRoomBLL = new ClassRoomBLL();
                    foreach (var item in classRooms)
                    {
                        // Each classroom gets the group id produced by the insert above, so the
                        // rooms can only be written after the group exists.
                        item.SchoolID = id;
                        classRoomBLL.Create(item);
                    }

                    tran.Complete();
                }
            }
        }

        /// <summary>
        /// Updates the school group and syncs its classrooms. No name-plus-region duplicate check
        /// is made here. school.Id must have a value, or .Value throws before anything is written.
        /// </summary>
        public void Update(School school, IEnumerable<ClassRoom> classRooms, int parentId)
        {
            if (school.RegionCode == null || (school.RegionCode != null && school.RegionCode.Length == 0))
            {
                throw new PropertyException("学校所在行政区域不能为空");
            }

            if (!school.Code.IsNullOrEmpty())
            {
                // CheckSchoolCodeOnUpdate ignores this school's own row, so keeping the same code
                // passes.
                CheckSchoolCodeOnUpdate(school.Id.Value, school.Code);
            }

            ComGroup<School> ctrl = new ComGroup<School>()
            {
                Id = school.Id,
                Detail = school,
                Group_Flag = Enum_GroupFlags.Control,
                Name = school.Name,
                AreaCode = school.RegionCode,
                Code = school.Code,
                Contact = school.PrincipalName,
                Email = school.Email,
                QQ = school.QQ,
                Phone = school.Phone,
                Parent_ID = parentId
            };

            ComGroupBLL comGroupBLL = new ComGroupBLL();
            int schoolId = school.Id.Value;

            using (TransactionScope tran = new TransactionScope())
            {
                comGroupBLL.Update<School>(ctrl);

                ClassRoomBLL classRoomBll = new ClassRoomBLL();
                var oldRooms = classRoomBll.RetrieveRoomsBySchoolID(schoolId);
                var allNewRoomIds = classRooms.Select(item => item.Id.Value);                           // 获取所有全部修改后的教室id
                // Rooms to delete are the stored rooms whose ids are absent from the incoming
                // list. For example, stored {1,2,3} and incoming {1,3} gives {2}. This LINQ query
                // is lazy and is only evaluated by ToArray at the delete step.
                var toDeleteIds = oldRooms.Where(item => !allNewRoomIds.Contains(item.Id.Value)).                 // 过滤出被删除的id
                    Select(item => item.Id.Value);
                foreach (var item in classRooms)                                                        // 创建或者更新
                {
                    item.SchoolID = schoolId;
                    // Rooms with an id are updated and rooms without one are inserted. Each room
                    // is first bound to this school's id.
                    if (item.Id.HasValue)
                    {
                        classRoomBll.Update(item);
                    }
                    else
                    {
                        classRoomBll.Create(item);
                    }
                }

                // Deletion runs after the upserts and before Complete, so it rolls back together
                // with them if it fails.
                classRoomBll.Delete(toDeleteIds.ToArray());                                             // 删除标记移除的教室

                tran.Complete();
            }
        }

        #endregion

        #region Check methods

        /// <summary>
        /// 检查学校Code是否合法
        /// 合法性验证内容：1、Code是否已经被使用
        /// </summary>
        /// <returns></returns>
        public void CheckSchoolCodeOnCreate(string code)
        {
            // Any existing school with this exact code throws, with no self-exclusion. For an
            // existing school, use CheckSchoolCodeOnUpdate instead.
            Filter_School filter = new Filter_School()
            {
                Code = code
            };
            if (schoolDAL.FindBy(filter.ConvertToQuery()).Count > 0)
            {
                throw new PropertyException("所指定的code已经被别的学校使用");
            }
        }
        #endregion

        /// <summary>
        /// 获取学校
        /// </summary>
        /// <param name="f_school">筛选条件</param>
        /// <param name="RowsPerPage">每页显示记录数</param>
        /// <param name="CurrentPageNo">当前页码</param>
        /// <param name="result">结果</param>
        /// <returns>是否成功执行方法</returns>
        public Enum_Result Retrieve(Filter_School f_school, int RowsPerPage, int CurrentPageNo, out DataList<School> result)
        {
            try
            {
                result = new DataList<School>();
                int count = 0;
                // The start row is 1-based: for 10 rows per page and page 3, it is 10*(3-1)+1 =
                // 21. The total matching count comes back through count for paging.
                result.data.rows = schoolDAL.FindBy(f_school.ConvertToQuery(), RowsPerPage * (CurrentPageNo - 1) + 1, RowsPerPage, ref count);
                result.count = count;
                return Enum_Result.Success;
            }
            catch (Exception ex)
            {
                // Only the message is carried into the new ApplicationException; the original
                // exception is not attached as an inner exception.
                throw new ApplicationException(ex.Message);
            }
        }

        /// <summary>
        /// 根据code获取学校对象（code是唯一的）
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public School RetrieveByCode(string code)
        {
            // A null, empty or whitespace code returns null without querying. Otherwise it returns
            // the first match, or null if none exists.
            if (!string.IsNullOrWhiteSpace(code))
            {
                Filter_School f_school = new Filter_School();
                f_school.Code = code;
                return schoolDAL.FindBy(f_school.ConvertToQuery()).FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取学校
        /// </summary>
        /// <param name="f_school">筛选条件</param>
        /// <param name="shools">结果</param>
        /// <returns>是否成功执行方法</returns>
        public Enum_Result Retrieve(Filter_School f_school, out List<School> shools) {
            shools = new List<School>();
            // The initial empty list is replaced by the query result. The method returns Success
            // unless the query throws.
            shools = schoolDAL.FindBy(f_school.ConvertToQuery()).ToList();
            return Enum_Result.Success;
        }

        #region Retrieve methods

        public IEnumerable<School> Retrieve(Filter_School f_school)
        {
            return schoolDAL.FindBy(f_school.ConvertToQuery()).ToList();
        }

        public School Retrieve(int schoolId)
        {
            return schoolDAL.FindBy(schoolId);
        }

        /// <summary>
        /// 根据学校Code查询对应的学校ID
        /// </summary>
        /// <param name="SchoolCodes"></param>
        /// <returns></returns>
        public Dictionary<int, string> Retrieve(List<string> SchoolCodes, bool ContainEmptyCode = false)
        {
            Dictionary<int, string> dicSchool = new Dictionary<int, string>();
            // An empty code list returns an empty dictionary without a query; a null list throws
            // on Count. Only the Id and Code columns are requested, so other School properties are
            // not filled.
            if (SchoolCodes.Count > 0)
            {
                Filter_School filter_School = new Filter_School();
                filter_School.Codes = SchoolCodes;

                IList<School> scools = schoolDAL.FindBy(filter_School.ConvertToQuery(),
                                        new string[] { "Id", "Code" });
                if (scools.Count > 0)
                {
                    foreach (var item in scools)
                    {
                        // When ContainEmptyCode is false, rows whose code is null or empty are
                        // left out of the dictionary.
                        if (ContainEmptyCode)               // 如果包含空字符串的情况下，则直接添加
                        {
                            dicSchool.Add(item.Id.Value, item.Code);
                        }
                        else
                        {
                            if (!item.Code.IsNullOrEmpty())
                            {
                                dicSchool.Add(item.Id.Value, item.Code);
                            }
                        }
                    }
                }
            }
            return dicSchool;
        }

        /// <summary>
        /// 查询所有的学校的返回三个数据，分别是学校Id，学校Code和学校名称
        /// </summary>
        /// <returns></returns>
        public List<Tuple<int, string, string>> GetSchoolID_Code_Name() 
        {
            List<Tuple<int, string, string>> res = new List<Tuple<int, string, string>>();
            Dictionary<int, string> dic = new Dictionary<int, string>();
             // Loads every school through a new SchoolDAL rather than the shared one. It keeps
             // only schools with a non-empty code, as (Id, Code, Name) tuples.
             new SchoolDAL().FindAll().ToList().ForEach(x =>
                {
                    if (!x.Code.IsNullOrEmpty())
                    {
                        res.Add(Tuple.Create(x.Id.Value, x.Code, x.Name));
                    } 
                });
             return res;
        }

        #endregion

        /// <summary>
        /// 添加或者更新考试学校
        /// </summary>
        /// <param name="school">考试学校对象</param>
        /// <returns></returns>
        public Enum_Result Update(School school)
        {
            Enum_Result res = Enum_Result.Failure;
            // A null Id throws. An Id of 0 is routed to Create, a positive Id is validated and
            // saved, and a negative Id returns Failure.
            if (school.Id == null)
                throw new PropertyException("学校ID不能为空");
            
            if (school.Id == 0)
            {
                int id;
                // The result and out id of Create are not used. After it, the method continues and
                // returns Success only if school.Id is now greater than zero.
                Create(school,out id);
            }

            if (school.Id > 0)
            {
                // Only null is rejected here; an empty name or region passes this check.
                if(school.Name==null||school.RegionCode==null)
                    throw new PropertyException("学校名称或者区域不能为空");

                Filter_School filter_school = new Filter_School();
                filter_school.Name = school.Name;
                filter_school.RegionCode = school.RegionCode;

                var existSchools = schoolDAL.FindBy(filter_school.ConvertToQuery());
                // A conflict is raised only when exactly one school matches and it is a different
                // row. For example, renaming school 5 to match school 8 in the same region throws.
                if (existSchools.Count == 1)
                {
                    if (existSchools.Single().Id != school.Id.Value)
                    {
                        throw new PropertyException("在指定区域，已经存在另外一所同名学校");
                    }
                }

                if (!school.Code.IsNullOrEmpty())
                {
                    CheckSchoolCodeOnUpdate(school.Id.Value, school.Code);
                }
                // Name, region and code have all been validated before the row is written.
                schoolDAL.Save(school);
                res = Enum_Result.Success;
            }
            else
            {
                res = Enum_Result.Failure;
            }
            return res;
        }

        /// <summary>
        /// 检查学校Code是否合法
        /// 合法性验证内容：1、Code是否已经被使用
        /// </summary>
        /// <returns></returns>
        public void CheckSchoolCodeOnUpdate(int id, string code)
        {
            // Id_NE excludes the school being updated, so only another school holding the same
            // code counts as a conflict.
            Filter_School filter = new Filter_School()
            {
                Id_NE = id,
                Code = code
            };
            if (schoolDAL.FindBy(filter.ConvertToQuery()).Count > 0)
            {
                throw new PropertyException("所指定的code已经被别的学校使用");
            }
        }

        /// <summary>
        /// 删除考试学校
        /// </summary>
        /// <param name="schoolIDs"></param>
        /// <returns></returns>
        public Enum_Result Delete(int[] schoolIDs)
        {
            // Each id is removed in its own DAL call with no transaction around the loop. An empty
            // array does nothing, and Success is returned whenever no Remove throws.
            foreach (var item in schoolIDs)
            {
                schoolDAL.Remove(item);
            }
            return Enum_Result.Success;
        }



        #region 命令模式接口
        /// <summary>
        /// 考试学校校验
        /// </summary>
        /// <param name="SchoolID"></param>
        /// <returns></returns>
        public bool SchoolIdIsExisted(int SchoolID)
        {
            Filter_School filter_school = new Filter_School();
            filter_school.ID = SchoolID;
            // The Query is built directly from the filter's criterions and passed to Count, which
            // returns true for any non-zero count.
            Query q = new Query();
            q.AddAndCriterion(filter_school.GetCriterions());

            if (schoolDAL.Count(q) != 0)
                return true;
            else
                return false;
        }

        #endregion
    }

}
