/*
 * Manages organisation groups (schools, organisations and the like) that form a tree: each group's
 * Path is its parent's Path plus the parent's Id and ">". Reads mostly go through AllComGroups, a
 * static cache of every group loaded once and dropped after each create, update or delete. Create
 * and Update save the group row and its School or ComOrganization detail in one TransactionScope.
 * The paged Retrieve first narrows the filter to groups the current user manages, then widens it
 * by path or area code, and finally copies admin names onto each row. The manager methods rewrite
 * ComBaseRole rows that link a user to groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using BELDARIO.Exam.Model;
using Framework.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.BLL.Security;
using BELDARIO.Exam.Enum;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    public class ComGroupBLL : BLL_Root
    {
        #region 定义

        #region DAL
        /// <summary>
        /// Static DAL instances, shared by every ComGroupBLL instance.
        /// </summary>
        static ComGroupDAL comGroupDAL = new ComGroupDAL();
        static SchoolDAL schoolDAL = new SchoolDAL();
        static ComOrganizationDAL comOrganizationDAL = new ComOrganizationDAL();
        static ComBaseRoleDAL comBaseRoleDAL = new ComBaseRoleDAL();
        static UserInfoDAL<UserInfo> userInfoDAL = new UserInfoDAL<UserInfo>();
        static BaseCodeDAL baseCodeDAL = new BaseCodeDAL();
        #endregion

        /// <summary>
        /// Built with the current user id in the constructor; used only to check school codes
        /// during Create and Update.
        /// </summary>
        private SchoolBLL schoolBLL;

        /// <summary>
        /// Chains to the other constructor with user id 0.
        /// </summary>
        public ComGroupBLL()
            : this(0)
        {
        }

        //获取指定组织机构的所有后代
        List<int> AllDescendant = new List<int>();

        public ComGroupBLL(int CurrentUserID)
            : base(CurrentUserID)
        {
            // CurrentUserId is assigned before schoolBLL is built, because schoolBLL is given that
            // id.
            this.CurrentUserId = CurrentUserID;
            schoolBLL = new SchoolBLL(this.CurrentUserId);
        }

        #endregion
        /// <summary>
        /// Shared by all instances. Null means the next read of AllComGroups loads every group
        /// again from the database.
        /// </summary>
        static IEnumerable<ComGroup> _allComGroups = null;
        /// <summary>
        /// Loads every group on first use and then returns the same collection, and the same
        /// ComGroup objects, to every caller until the cache is cleared.
        /// </summary>
        private static IEnumerable<ComGroup> AllComGroups
        {
            get
            {
                if (_allComGroups == null)
                {
                    BELDARIO.Exam.SQLServerDAL.ComGroupDAL comGroupDAL = new ComGroupDAL();
                    _allComGroups = comGroupDAL.FindAll();
                }
                return _allComGroups;
            }
        }
        /// <summary>
        /// Called after each write in Create, Update and Delete, so the next AllComGroups read
        /// reloads from the database.
        /// </summary>
        void ClearAllComGroupsCache()
        {
            _allComGroups = null;
        }

        /// <summary>
        /// Finds the role rows for the given groups, then loads the users named in those rows, and
        /// joins the two on user id. The join copies UserName and RealName onto each role object.
        /// Returns null when no role or no user is found. It is an inner join, so a role whose user
        /// is not found is dropped. The join is deferred: the copying runs each time the result is
        /// enumerated. Every role is expected to have a User_id.
        /// </summary>
        private IEnumerable<ComBaseRole> getBaseRolesWithExtendValue(List<int> groupIds)
        {
            IEnumerable<ComBaseRole> roleswithusername = null;
            Filter_ComBaseRole filter_comBaseRole = new Filter_ComBaseRole();
            filter_comBaseRole.Group_Ids = groupIds;
            IList<ComBaseRole> roles = comBaseRoleDAL.FindBy(filter_comBaseRole.ConvertToQuery());
            if (roles.Count != 0)
            {
                List<int> userIDs = roles.ToList().ConvertAll(
                    new Converter<ComBaseRole, int>(b => b.User_id.Value));

                Filter_UserInfo filter_UserInfo = new Filter_UserInfo();
                filter_UserInfo.Ids = userIDs;
                IList<UserInfo> userInfos = userInfoDAL.FindBy(filter_UserInfo.ConvertToQuery());

                if (userInfos.Count != 0)
                {
                    roleswithusername = roles.Join(userInfos,
                        cbr => cbr.User_id,
                        uInfo => uInfo.Id,
                        (rol, usr) =>
                        {
                            rol.UserName = usr.UserName;
                            rol.RealName = usr.RealName;
                            return rol;
                        });
                }
            }

            if (roleswithusername == null)
                return null;

            return roleswithusername;
        }

        #region 增

        /// <summary>
        /// Validates a new group before it is inserted and works out its Path. Throws
        /// PropertyException on the first rule broken. The area code must exist. Group_Flag must be
        /// present and must agree with T. The detail, when given, must pass the school or
        /// organisation checks below.
        /// </summary>
        void CheckGroupOnCreate<T>(ComGroup<T> group, T detail, out string Path) where T : Groups
        {
            if (string.IsNullOrEmpty(group.AreaCode))
            {
                throw new PropertyException("必须提供学校所在区域编码");
            }

            Path = null;

            #region 区域设置检查
            BaseCodeBLL bll = new BaseCodeBLL();
            BaseCode areaBaseCode = null;
            // GetAreaItem leaves areaBaseCode null when the code is not a known area, and that
            // case is rejected next.
            bll.GetAreaItem(group.AreaCode, out areaBaseCode);

            if (areaBaseCode == null)
            {
                throw new PropertyException("为单位或学校指定的所属区域不存在");
            }
            #endregion

            #region 路径检查
            ComGroup fatherGroup = null;
            // Path cases: parent 5 whose Path is ">0>" gives ">0>5>". An explicit Parent_ID of 0
            // gives ">0>0>". A missing Parent_ID is set to 0 and gives ">0>".
            if (group.Parent_ID.HasValue)
            {
                if (group.Parent_ID.Value != 0)
                {
                    // The parent is looked up in the cache, not in the database.
                    fatherGroup = AllComGroups.FirstOrDefault(item => item.Id == group.Parent_ID);
                    if (fatherGroup == null)
                    {
                        throw new PropertyException("指定的从属机构不存在");
                    }
                    Path = fatherGroup.Path + fatherGroup.Id.Value + ">";
                }
                else
                {
                    Path = ">0>" + group.Parent_ID.Value + ">";
                }
            }
            else
            {
                group.Parent_ID = 0;
                Path = ">" + group.Parent_ID.Value + ">";
            }
            #endregion

            #region 机构标识检查
            if (!group.Group_Flag.HasValue)
            {
                throw new PropertyException("必须指定机构标识");
            }

            // Only the Organization and School flags are tied to a type. Any other flag is
            // accepted with any T.
            if ((group.Group_Flag == Enum_GroupFlags.Organization && typeof(T) != typeof(ComOrganization))
                || (group.Group_Flag == Enum_GroupFlags.School && typeof(T) != typeof(School)))
            {
                throw new PropertyException("指定的机构标识与泛型T类型不匹配");
            }
            #endregion

            // With no detail, none of the school or organisation checks run.
            if (detail != null)
            {
                if (typeof(T) == typeof(School))
                {
                    // A school may not carry a governed area. Its name, when given both here and
                    // on the group, must match. It must name its supervising authority.
                    if (group.GovernAreaCode != null)
                    {
                        throw new PropertyException("学校不能指定管理区域");
                    }
                    School school = (School)(object)detail;
                    if (school.Name != null && group.Name != null && school.Name != group.Name)
                    {
                        throw new PropertyException("如果两个意义相同的属性同时指定名称，则名称必须相同");
                    }
                    if (school.CompenentAuthoritiesCode.IsNullOrEmpty())
                    {
                        throw new PropertyException("添加学校时，必须指定学校的主管部门");
                    }
                }

                if (typeof(T) == typeof(ComOrganization))
                {
                    // An organisation's governed area is optional. When present it must be six
                    // characters long and must exist as an area code.
                    if (group.GovernAreaCode != null)
                    {
                        if (group.GovernAreaCode.Length != 6)
                        {
                            throw new PropertyException("指定的管理区域代码不合法");
                        }

                        #region 管辖区域设置检查
                        areaBaseCode = null;
                        bll.GetAreaItem(group.GovernAreaCode, out areaBaseCode);

                        if (areaBaseCode == null)
                        {
                            throw new PropertyException("为单位指定的管理区域不存在");
                        }
                        #endregion
                    }
                    ComOrganization organization = (ComOrganization)(object)detail;
                    if (organization.Name != null && group.Name != null && organization.Name != group.Name)
                    {
                        throw new PropertyException("如果两个意义相同的属性同时指定名称，则名称必须相同");
                    }
                }
            }
        }

        /// <summary>
        /// 增
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="group"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public Enum_Result Create<T>(ComGroup<T> group, out int ID)
            where T :Groups 
        {
            // The detail is taken off the group so that the group row is saved without it. The
            // detail is then saved through its own DAL, using the new id.
            T detail = default(T);
            if (group.Detail != null)
            {
                detail = group.Detail;
                group.Detail = null;
            }
            string path;
            // Validation runs before the transaction opens, so a rejected group writes nothing.
            CheckGroupOnCreate(group, detail, out path);
            group.Path = path;
            group.Password = MD5.Encrypt ("123456");
            // The group insert and the detail insert share one scope. A throw before Complete,
            // such as a duplicate school code at CheckSchoolCodeOnCreate, leaves the scope
            // uncommitted.
            using (System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope())
            {
                // The id returned for the new group row becomes the detail's Id; a school also
                // gets it as GroupId.
                ID = comGroupDAL.Add(group);
                if (typeof(T) == typeof(School))
                {
                    School school = (School)(object)detail;
                    school.Id = ID;
                    school.GroupId = ID;
                    // A detail with no name takes the group's name. CheckGroupOnCreate has already
                    // rejected names that differ.
                    if (school.Name == null && group.Name != null)
                    {
                        school.Name = group.Name;
                    }
                    if (!school.Code.IsNullOrEmpty())
                    {
                        schoolBLL.CheckSchoolCodeOnCreate(school.Code);
                    }
                    schoolDAL.Add(school, false);
                }

                if (typeof(T) == typeof(ComOrganization))
                {
                    ComOrganization organization = (ComOrganization)(object)detail;
                    organization.Id = ID;

                    if (organization.Name == null && group.Name != null)
                    {
                        organization.Name = group.Name;
                    }
                    comOrganizationDAL.Add(organization, false);
                }
                // The cache is cleared after Complete, so the next read loads the new row.
                ts.Complete();
                //最后清除缓存
                ClearAllComGroupsCache();
            }
            return Enum_Result.success;
        }

        #endregion



        #region 查
        /// <summary>
        /// 获取指定机构集合
        /// </summary>
        /// <param name="f_group"></param>
        /// <param name="RowsPerPage"></param>
        /// <param name="CurrentPageNo"></param>
        /// <param name="GetDescendantWay"></param>
        /// <param name="OnlyDirectlyUnder">如果为true，则只取直属机构</param>
        /// <param name="result"></param>
        /// <returns></returns>
        public Enum_Result Retrieve(Filter_ComGroup f_group, int RowsPerPage, int CurrentPageNo, out DataList<ComGroup> result, Enum_GetDescendantWay GetDescendantWay = Enum_GetDescendantWay.ParentID
            , bool OnlyDirectlyUnder = false , bool NeedCheckPermision = true )
        {
            // Records the action name that BLLHandle would write to the log.
            BLLAssert(Action_ComGroup.Retrieve);

            if (f_group == null)
            {
                throw new PropertyException("过滤条件未初始化");
            }

            result = new DataList<ComGroup>();

            #region 权限检查
            if (NeedCheckPermision)
            {
                // When permission checks are on, this replaces f_group.Ids with the groups the
                // current user manages. A user who manages none gets noresult and an empty list.
                if (CheckPermision(ref f_group) == Enum_Result.noresult)
                {
                    return Enum_Result.noresult;
                }
            }
            #endregion

            // Any value other than ParentAreaCode uses the parent-path expansion.
            switch (GetDescendantWay)
            {
                case Enum_GetDescendantWay.ParentAreaCode:
                    InitFilterByAreaCode(ref f_group, OnlyDirectlyUnder);
                    break;
                case Enum_GetDescendantWay.ParentID:
                default:
                    InitFilterByParentID(f_group, OnlyDirectlyUnder);
                    break;
            }

            result = new DataList<ComGroup>();
            int totalcount = 0;
            // The DAL takes a 1-based first row. For example, page 3 with 20 rows per page starts
            // at (3-1)*20+1 = 41. totalcount comes back as the match count across all pages.
            IList<ComGroup> rows = comGroupDAL.FindBy(
                f_group.ConvertToQuery(),
                (CurrentPageNo - 1) * RowsPerPage + 1,
                RowsPerPage,
                ref totalcount);

            if (rows.Count == 0)
            {
                return Enum_Result.noresult;
            }


            // Admin names are loaded only for the rows on this page.
            Converter<ComGroup, int> convertor = g => g.Id.Value;
            List<int> loadIds = rows.ToList().ConvertAll(convertor);
            IEnumerable<ComBaseRole> userroleswithusername = getBaseRolesWithExtendValue(loadIds);
            if (userroleswithusername != null)
                if (userroleswithusername.Count() > 0)
                {
                    // Roles are grouped by group id. Each group's user names and real names are
                    // joined by GetString and written onto the single row with that Id.
                    foreach (var roles in userroleswithusername.GroupBy(rol => rol.Group_id))
                    {
                        IEnumerable<string> UserNames = roles.Select(b => b.UserName);
                        IEnumerable<string> RealNames = roles.Select(b => b.RealName);
                        rows.Where(x => x.Id == roles.Key).Single().AdminUserName = UserNames.ToList().GetString();
                        rows.Where(x => x.Id == roles.Key).Single().AdminRealName = RealNames.ToList().GetString();
                    }
                }
            result.data.rows = rows.ToList();
            result.count = totalcount;
            return Enum_Result.success;
        }

        /// <summary>
        /// Widens a province-level or city-level area code into a list of codes. For example,
        /// "370000" gives Code_LtMch "37" and "370100" gives "3701". The "0000" test comes first
        /// because such codes also end in "00". Only six-character codes are kept, and the original
        /// code is added to the list. AreaCode is then cleared so that the query filters on
        /// AreaCodes. Nothing changes when OnlyDirectlyUnder is true, when AreaCode is null, when
        /// the code has neither ending, or when no codes match.
        /// </summary>
        private void InitFilterByAreaCode(ref Filter_ComGroup f_group, bool OnlyDirectlyUnder)
        {
            if (!OnlyDirectlyUnder && f_group.AreaCode != null)
            {
                if (f_group.AreaCode.EndsWith("0000") || f_group.AreaCode.EndsWith("00"))
                {
                    Filter_BaseCode filter_BaseCode = new Filter_BaseCode();
                    if (f_group.AreaCode.EndsWith("0000"))
                    {
                        filter_BaseCode.Code_LtMch = f_group.AreaCode.Substring(0, 2);
                    }
                    else if (f_group.AreaCode.EndsWith("00"))
                    {
                        filter_BaseCode.Code_LtMch = f_group.AreaCode.Substring(0, 4);
                    }

                    List<BaseCode> baseCodes = baseCodeDAL.FindBy(filter_BaseCode.ConvertToQuery())
                        .Where(x => x.Code.Length == 6).ToList();
                    if (baseCodes != null && baseCodes.Count > 0)
                    {
                        IEnumerable<string> areaCodes = from c in baseCodes
                                                        select c.Code;

                        f_group.AreaCodes = areaCodes.ToList();
                        f_group.AreaCodes.Add(f_group.AreaCode);
                        //查询区域下所有机构
                        f_group.AreaCode = null;
                    }

                }
            }
        }

        /// <summary>
        /// Turns an Id filter into a path filter. For group 5 with Path "&gt;0&gt;", the prefix is
        /// "&gt;0&gt;5&gt;". OnlyDirectlyUnder puts the prefix in Path, which matches direct
        /// children. Otherwise it goes to Path_LfMh, which is used to reach all descendants. Id is
        /// cleared, so the group itself drops out, because its own Path is shorter than the prefix.
        /// With no Id, or with a group that is missing from the cache or has no Path, the filter is
        /// left as it was.
        /// </summary>
        private void InitFilterByParentID(Filter_ComGroup f_group, bool OnlyDirectlyUnder)
        {
            string Path_LfMh = ">0";
            string Path = "";
            if (f_group.Id != null)
            {
                ComGroup comGroup = AllComGroups.FirstOrDefault(item => item.Id == f_group.Id);
                if (comGroup != null && comGroup.Path != null)
                {
                    Path = comGroup.Path;
                    Path_LfMh = Path + f_group.Id + ">";
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }

            if (OnlyDirectlyUnder)
            {
                f_group.Id = null;
                f_group.Path = Path_LfMh;
            }
            else
            {
                f_group.Id = null;
                f_group.Path_LfMh = Path_LfMh;
            }
        }

        /// <summary>
        /// 根据当前角色进行权限检查
        /// </summary>
        /// <param name="f_group"></param>
        /// <returns></returns>
        private Enum_Result CheckPermision(ref Filter_ComGroup f_group)
        {
            //检查权限，如果不直接管理任何机构，返回noresult，
            Filter_ComBaseRole filter_comBaseRole = new Filter_ComBaseRole();
            filter_comBaseRole.User_id = CurrentUserId;
            IList<ComBaseRole> baseRoles = comBaseRoleDAL.FindBy(filter_comBaseRole.ConvertToQuery());
            if (baseRoles.Count == 0)
            {
                return Enum_Result.noresult;
            }
            IEnumerable<int> groupIds = from b in baseRoles
                                        select b.Group_id.Value;

            new Filter_ComGroup().Parent_IDs = groupIds.ToList();

            List<ComGroup> pGroups = AllComGroups.Where(item => groupIds.Contains(item.Parent_ID.Value)).ToList();
            IEnumerable<int> pGroup = from c in pGroups
                                      select c.Id.Value;

            List<int> groupids = new List<int>();

            ComGroup groups = new ComGroup();
            if (pGroups.Count > 0)
            {
                groupids = groupIds.Union(pGroup).ToList();
            }
            else
            {
                groupids = groupIds.ToList();

            }

            f_group.Ids = groupids;

            return Enum_Result.success;
        }
        /// <summary>
        /// 查
        /// </summary>
        /// <param name="f_group"></param>
        /// <returns></returns>
        public IList<ComGroup> Retrieve(Filter_ComGroup f_group)
        {
            BLLAssert(Action_ComGroup.Retrieve);

            return comGroupDAL.FindBy(f_group.ConvertToQuery());
        }

        /// <summary>
        /// 根据机构ID，获取机构实体
        /// </summary>
        /// <param name="GroupID"></param>
        /// <returns></returns>
        public Enum_Result Retrieve(int GroupID, out ComGroup result)
        {
            BLLAssert(Action_ComGroup.Retrieve);

            result = new ComGroup();
            ComGroup comGroup = AllComGroups.FirstOrDefault(item => item.Id == GroupID);
            if (comGroup == null)
            {
                return Enum_Result.noresult;
            }

            result = comGroup;

            return Enum_Result.success;
        }

        /// <summary>
        /// 根据机构ID，获取机构实体
        /// </summary>
        /// <param name="GroupID"></param>
        /// <returns></returns>
        public ComGroup Retrieve(int GroupID)
        {
            BLLAssert(Action_ComGroup.Retrieve);

            ComGroup result = new ComGroup();
            ComGroup comGroup = AllComGroups.FirstOrDefault(item => item.Id == GroupID);

            return comGroup;
        }

        /// <summary>
        /// 根据机构代码标识机构
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public ComGroup Retrieve(string code)
        {
            BLLAssert(Action_ComGroup.Retrieve);

            ComGroup comGroup = AllComGroups.FirstOrDefault(item => item.Code.ToLower() == code.ToLower());

            return comGroup;
        }

        /// <summary>
        /// 获取系统中所有存在的学校机构ID
        /// </summary>
        /// <param name="schoolIDs"></param>
        /// <returns></returns>
        public Enum_Result RetrieveAllDistinctSchoolID(out List<int> schoolIDs)
        {
            Filter_ComGroup filter_comGroup = new Filter_ComGroup();
            schoolIDs = new List<int>();
            filter_comGroup.Group_Flag = Enum_GroupFlags.School;
            IList<ComGroup> groups = AllComGroups.Where(item => item.Group_Flag.Value == Enum_GroupFlags.School).ToList();
            if (groups.Count > 0)
            {
                schoolIDs = groups.Select(x => x.Id.Value).ToList();
            }
            return Enum_Result.success;

        }

        /// <summary>
        /// Copies the cached group's fields into a new typed group. It then loads the matching
        /// School or ComOrganization detail by the same id. Both the found and not-found paths
        /// write a log entry through BLLHandle with the his_ fields set here.
        /// </summary>
        public Enum_Result Retrieve<T>(int GroupID, out ComGroup<T> result)
            where T :Groups
        {
            his_OperateType = Model.Enum.Enum_OperateType.查看;
            his_OperateDescription = "在获取机构基本资料时使用机构ID进行本次查询";
            his_DataSource = "Com_group表";
            his_DataObject = GroupID.ToString();
            BLLAssert(Action_ComGroup.Retrieve);

            result = new ComGroup<T>();
            ComGroup comGroup = AllComGroups.FirstOrDefault(item => item.Id == GroupID);
            if (comGroup == null)
            {
                his_Result = Enum_Result.noresult;
                BLLHandle(null);
                return Enum_Result.noresult;
            }

            result.Id = comGroup.Id;
            result.Name = comGroup.Name;
            result.Parent_ID = comGroup.Parent_ID;
            result.Path = comGroup.Path;
            result.Status = comGroup.Status;
            result.Group_Flag = comGroup.Group_Flag;
            result.GovernAreaCode = comGroup.GovernAreaCode;
            result.AreaCode = comGroup.AreaCode;
            result.AdminDepartment = comGroup.AdminDepartment;

            if (typeof(T) == typeof(School))
            {
                School school = schoolDAL.FindBy(GroupID);
                result.Detail = (T)(object)school;
            }

            if (typeof(T) == typeof(ComOrganization))
            {
                ComOrganization organization =
                    comOrganizationDAL.FindBy(GroupID);
                result.Detail = (T)(object)organization;
            }

            his_Result = Enum_Result.success;
            BLLHandle(null);
            return Enum_Result.success;
        }
        #endregion

        #region 改
        /// <summary>
        /// Saves a group and then its detail in one transaction. Path may be null but not empty,
        /// and Id is required. With no detail, a blank School or ComOrganization is saved that
        /// carries only the Id and possibly the name.
        /// </summary>
        public Enum_Result Update<T>(ComGroup<T> group)
            where T : Groups
        {
            if (group.Path == string.Empty)
            {
                throw new PropertyException("路径不能为空字符串");
            }

            if (!group.Id.HasValue)
            {
                throw new PropertyException("没有指定ID");
            }

            T detail = default(T);
            if (group.Detail != null)
            {
                detail = group.Detail;
                group.Detail = default(T);
            }

            // The group row and its detail are saved together, so a detail refused below leaves the
            // group as it was.
            using (System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope())
            {
                comGroupDAL.Save(group);

                //同步更新详细信息
                if (typeof(T) == typeof(School))
                {
                    School school = new School();
                    if (detail != null)
                    {
                        school = (School)(object)detail;
                    }
                    school.Id = group.Id;
                    // The value "-1" is stored as "0"; this is done for both schools and
                    // organisations.
                    if (school.HoldTypeCode == "-1")
                    {
                        school.HoldTypeCode = "0";
                    }
                    // A detail with no name takes the group's name. Two different names throw
                    // inside the scope, after comGroupDAL.Save has run.
                    if (school.Name == null && group.Name != null)
                    {
                        school.Name = group.Name;
                    }
                    else if (school.Name != null && group.Name != null && school.Name != group.Name)
                    {
                        throw new PropertyException("如果两个意义相同的属性同时指定名称，则名称必须相同");
                    }
                    if (!school.Code.IsNullOrEmpty())
                    {
                        schoolBLL.CheckSchoolCodeOnUpdate(school.Id.Value, school.Code);
                    }
                    schoolDAL.Save(school);
                }

                if (typeof(T) == typeof(ComOrganization))
                {
                    ComOrganization organization = new ComOrganization();
                    if (detail != null)
                    {
                        organization = (ComOrganization)(object)detail;
                    }
                    organization.Id = group.Id;
                    if (organization.HoldTypeCode == "-1")
                    {
                        organization.HoldTypeCode = "0";
                    }
                    if (organization.Name == null && group.Name != null)
                    {
                        organization.Name = group.Name;
                    }
                    else if (organization.Name != null && group.Name != null && organization.Name != group.Name)
                    {
                        throw new PropertyException("如果两个意义相同的属性同时指定名称，则名称必须相同");
                    }
                    comOrganizationDAL.Save(organization);
                }
                ts.Complete();
                ClearAllComGroupsCache();
            }

            return Enum_Result.success;
        }
        #endregion

        #region 删
        /// <summary>
        /// Physical deletion removes the group and every group whose Path lies under it in one
        /// Remove call. Otherwise only this group is marked as a snapshot and renamed with a
        /// suffix.
        /// </summary>
        public Enum_Result Delete(int id, bool deletePhisical = true)
        {
            if (deletePhisical)
            {
                DataList<ComGroup> groups;
                // Uses the paged Retrieve with one page of int.MaxValue rows and no permission
                // check. InitFilterByParentID turns the Id into a descendant path filter, so every
                // group under id is found but not id itself.
                this.Retrieve(new Filter_ComGroup() { Id = id }, int.MaxValue, 1, out groups, Enum_GetDescendantWay.ParentID, false, false);

                List<int> ids = groups.data.rows.Select(item => item.Id.Value).ToList();
                // The group itself is added here because the path filter leaves it out. If it was
                // missing from the cache, the filter kept the Id and already returned it.
                if (!ids.Contains(id))
                {
                    ids.Add(id);
                }

                Filter_ComGroup filter_ComGroup = new Filter_ComGroup()
                {
                    Ids = ids
                };
                comGroupDAL.Remove(filter_ComGroup.ConvertToQuery());
            }
            else
            {
                ComGroup group = comGroupDAL.FindBy(id);
                ComGroup comGroup = new ComGroup()
                {
                    Id = id,
                    Status = Enum_State.snapshot
                };
                comGroup.Name = group.Name + "(快照)";
                comGroupDAL.Save(comGroup);

                // The renamed name is also saved to the school record with the same id, whatever
                // the group's flag.
                schoolDAL.Save(new School() { Id = id, Name = comGroup.Name });

            }

            //最后清除缓存
            ClearAllComGroupsCache();

            return Enum_Result.success;
        }
        #endregion

        #region 辅助
        /// <summary>
        /// Looks only at direct children in the cache. result is set to the list of children even
        /// when it is empty, in which case the method returns false.
        /// </summary>
        public bool HasDescendant(int id, out IList<ComGroup> result)
        {
            result = null;

            new Filter_ComGroup().Parent_ID = id;

            List<ComGroup> pGroups = AllComGroups.Where(item => item.Parent_ID == id).ToList();

            IList<ComGroup> comGroups =
                pGroups;

            result = pGroups;

            if (comGroups.Count <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same direct-children lookup as HasDescendant. It returns noresult for none and success
        /// otherwise, so the initial fail value is never returned.
        /// </summary>
        public Enum_Result GetDescendant(int id, out List<ComGroup> result)
        {
            Enum_Result returnResult = Enum_Result.fail;
            result = new List<ComGroup>();

            new Filter_ComGroup().Parent_ID = id;

            IList<ComGroup> comGroups = AllComGroups.Where(item => item.Parent_ID == id).ToList();

            if (comGroups.Count == 0)
            {
                returnResult = Enum_Result.noresult;
            }
            else if (comGroups.Count > 0)
            {
                result = comGroups.ToList();
                returnResult = Enum_Result.success;
            }

            return returnResult;
        }

        /// <summary>
        /// Returns a new list that holds the cached group objects themselves.
        /// </summary>
        public List<ComGroup> RetrieveAll()
        {
            return AllComGroups.ToList();
        }

        #endregion


        #region  尚未完成
        /// <summary>
        /// 设置一个用户为机构管理员
        /// </summary>
        /// <param name="UserId">负责界管的用户的Id</param>
        /// <param name="GroupIds">负责建管的机构的Id数组</param>
        /// <returns></returns> 
        public Enum_Result SetManagerOfGroup(int UserId, int[] GroupIds)
        {
            foreach (var item in GroupIds ?? new int[0])
            {
                if (AllComGroups.FirstOrDefault(t => t.Id == item) == null)
                {
                    throw new PropertyException("Id为" + item + "的机构不存在");

                }
            }

            /// 未检查指定的用户ID是否存在
            Filter_ComBaseRole filter_ComBaseRole = new Filter_ComBaseRole();
            filter_ComBaseRole.User_id = UserId;
            IList<ComBaseRole> ComBaseRoles = comBaseRoleDAL.FindBy(filter_ComBaseRole.ConvertToQuery());

            if (ComBaseRoles != null)
            {
                foreach (int ID in ComBaseRoles.Select(r => r.Id.Value))
                {
                    comBaseRoleDAL.Remove(ID);
                }
            }

            if (GroupIds != null)
            {
                // GetAllChildren accumulates into this field across its recursion, so it must
                // start empty on every call.
                AllDescendant = new List<int>();
                foreach (int item in GetAllChildren(GroupIds.ToList()))
                {
                    ComBaseRole comBaseRole = new ComBaseRole()
                    {
                        User_id = UserId,
                        Group_id = item
                    };
                    comBaseRoleDAL.Add(comBaseRole);
                }
            }
            return Enum_Result.success;
        }
        /// <summary>
        /// 获取负责指定机构的所有机构管理员
        /// </summary>
        /// <param name="GroupID">机构ID</param>
        /// <param name="UserIDs">获取机构管理员的ID的数组</param>
        /// <returns></returns>
        public Enum_Result GetAllManagerOfGroup(int GroupID, out int[] UserIDs)
        {
            ///未检查指定的组织机构ID是否存在
            UserIDs = new int[0];

            Filter_ComBaseRole filter_ComBaseRole = new Filter_ComBaseRole();
            filter_ComBaseRole.Group_id = GroupID;
            IEnumerable<int> comBaseRoles = comBaseRoleDAL.FindBy(filter_ComBaseRole.ConvertToQuery()).Select(b => b.User_id.Value);
            UserIDs = comBaseRoles.ToArray();

            return Enum_Result.success;
        }

        /// <summary>
        /// 获取指定用户管辖的所有机构
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <returns>管辖的机构数组</returns>
        public List<int> GetManagingGroupOfUserID(int UserID)
        {
            List<int> ommanage = new List<int>();
            Filter_ComBaseRole filter_ComBaseRole = new Filter_ComBaseRole();
            filter_ComBaseRole.User_id = UserID;

            return comBaseRoleDAL.FindBy(filter_ComBaseRole.ConvertToQuery()).Select(b => b.Group_id.Value).ToList();
        }

        /// <summary>
        /// 指定某个机构的机构管理员
        /// </summary>
        /// <param name="GroupID"></param>
        /// <param name="UserIDs"></param>
        /// <returns></returns>
        public Enum_Result SetManagerForGroup(int GroupID, int[] UserIDs)
        {
            if (UserIDs == null || UserIDs.Count() == 0)
            {
                return Enum_Result.inputerror;
            }

            Enum_Result result = Enum_Result.fail;
            foreach (var item in UserIDs)
            {
                result = SetManagerOfGroup(item, new int[] { GroupID });
            }

            return result;
        }
        /// <summary>
        /// 获取指定机构以及它的所有下属机构ID。
        /// </summary>
        /// <param name="GroupIds"></param>
        /// <returns></returns>
        private List<int> GetAllChildren(List<int> GroupIds)
        {
            List<int> result = new List<int>();  //用来储存查询到的所有下属机构
            Filter_ComGroup filter_comGroup = new Filter_ComGroup();
            filter_comGroup.Parent_IDs = GroupIds;
            ///查询直属下级,
            IList<ComGroup> ComGroups = AllComGroups.Where(item => GroupIds.Contains(item.Parent_ID.Value)).ToList();

            if (ComGroups.Count == 0)
            {
                return  GroupIds.Union(AllDescendant).ToList();
            }
            IEnumerable<int> groupIds = ComGroups.Select(c => c.Id.Value);

            AllDescendant = AllDescendant.Union(groupIds).ToList();

            //如果有下级的话，查下级的下级
            GetAllChildren(groupIds.ToList());

            return GroupIds.Union(AllDescendant).ToList();
        }

        /// <summary>
        /// 通过区域代码获取区域及其下属机构中的所有学校。
        /// </summary>
        /// <param name="areaCode"></param>
        /// <returns></returns>
        public Enum_Result RetrieveAllSchoolsByAreaCode(string areaCode, out DataList<ComGroup> schools)
        {
            Filter_ComGroup filter_ComGroup = new Filter_ComGroup();
            filter_ComGroup.AreaCode = areaCode;
            filter_ComGroup.Group_Flag = Enum_GroupFlags.School;

            new ComGroupBLL().Retrieve(filter_ComGroup, int.MaxValue, 1, out schools, BELDARIO.Exam.BLL.ComGroupBLL.Enum_GetDescendantWay.ParentAreaCode, false ,false );

            return Enum_Result.success;
        }
        /// <summary>
        /// 通过区域代码获取区域及其下属机构中的所有考点。
        /// </summary>
        /// <param name="areaCode"></param>
        /// <returns></returns>
        public Enum_Result RetrieveAllExamCentersByAreaCode(string areaCode, out DataList<ComGroup> schools)
        {
            ///转换为下属的所有区域
            IEnumerable<string> areaCodes = BaseCodeBLL.GetSon(areaCode).Select(item => item.Code);

            Filter_ComGroup filter_ComGroup = new Filter_ComGroup();
            filter_ComGroup.AreaCodes = areaCodes.ToList();
            filter_ComGroup.Group_Flag = Enum_GroupFlags.ExamCenter;

            new ComGroupBLL().Retrieve(filter_ComGroup, int.MaxValue, 1, out schools, BELDARIO.Exam.BLL.ComGroupBLL.Enum_GetDescendantWay.ParentAreaCode, false, false);
            return Enum_Result.success;
        }

        /// <summary>
        /// 获取学校名称（仅限于学校版调用）
        /// </summary>
        /// <param name="Schoolname">学校名称</param>
        public Enum_Result RetrieveSchoolName(out string Schoolname)
        {
            #region 检查是学校版调用
            // Both school-name methods work only when SystemInfo reports the School version, and
            // they always use group id 1.
            if (BELDARIO.Exam.BLL.SystemInfo.Version != SystemInfo.VersionType.School)
            {
                throw new PropertyException("仅限学校版调用此方法");
            }
            #endregion

            Schoolname = "";
            // Reads straight from the DAL, not the cache. When no row exists, a fixed placeholder
            // name is returned with success.
            ComGroup group = comGroupDAL.FindBy(1);
            if (group == null)
            {
                Schoolname = "测试";
                return Enum_Result.success;
            }
            Schoolname = group.Name;
            return Enum_Result.success;
        }
        /// <summary>
        /// 更改学校名称（仅限于学校版调用）
        /// </summary>
        /// <param name="Schoolname">学校名称</param>
        public Enum_Result UpdateSchoolName(string Schoolname)
        {
            #region 检查是学校版调用
            if (BELDARIO.Exam.BLL.SystemInfo.Version != SystemInfo.VersionType.School)
            {
                throw new PropertyException("仅限学校版调用此方法");
            }
            #endregion
            if (Schoolname.IsNullOrEmpty())
            {
                throw new PropertyException("名称不能为空");
            }

            // Writes the same name to group 1 and to school 1 as two separate saves.
            ComGroup group = new ComGroup() { Id = 1, Name = Schoolname };

            School school = new School() { Id = 1, Name = Schoolname };

            comGroupDAL.Save(group);
            schoolDAL.Save(school);
            return Enum_Result.success;
        }

        /// <summary>
        /// Returns every group that has a Path, with no permission check, ordered by Path length. A
        /// child's Path extends its parent's Path, so every parent comes before its children.
        /// </summary>
        public static IOrderedEnumerable<ComGroup> GetTreeviewData()
        {
            ComGroupBLL groupbll = new ComGroupBLL();
            DataList<ComGroup> comGroups;
            groupbll.Retrieve(new Filter_ComGroup() { Path_IsNull = false }, int.MaxValue, 1, out comGroups,ComGroupBLL.Enum_GetDescendantWay.ParentID , false, false );

            var root = comGroups.data.rows
                .OrderBy(x => x.Path.Length);
            return root;
        }
        #endregion

        /// <summary>
        /// Chooses how the paged Retrieve widens its filter: by parent path or by area code.
        /// </summary>
        public enum Enum_GetDescendantWay
        {
            ParentID = 1,
            ParentAreaCode = 2
        }

        #region 操作历史
        private enum Action_ComGroup { Retrieve }
        /// <summary>
        /// Per-instance log state. BLLAssert sets the action, Retrieve&lt;T&gt; fills in the rest,
        /// and BLLHandle writes the values and clears them.
        /// </summary>
        private Action_ComGroup his_Action;
        private Model.Enum.Enum_OperateType? his_OperateType;
        private string his_OperateDescription, his_DataSource, his_DataObject;
        private Enum_Result his_Result;

        /// <summary>
        /// 记下本次要做的操作
        /// </summary>
        private void BLLAssert(Action_ComGroup action)
        {
            his_Action = action;
        }

        /// <summary>
        /// 操作结束：把操作历史写入系统日志并清空
        /// </summary>
        private void BLLHandle(Exception ex)
        {
            // The fields are joined with spaces, followed by the exception message when there is
            // one. The action and result are not reset afterwards, only the type and text fields.
            WriteSystemLog(his_Action + " " + his_OperateType + " " + his_OperateDescription + " " + his_DataSource + " " + his_DataObject + " " + his_Result + (ex == null ? "" : " " + ex.Message), currentClientIP);
            his_OperateType = null;
            his_OperateDescription = his_DataSource = his_DataObject = null;
        }
        #endregion
    }
}
