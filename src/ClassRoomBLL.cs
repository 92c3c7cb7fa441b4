/*
 * Business-logic layer for computer rooms that forwards create, query, paged query, update and
 * delete requests to a single `ClassRoomDAL` instance shared by every `ClassRoomBLL` object.
 * Filters are turned into queries either through `ConvertToQuery` or by adding `GetCriterions` to
 * a new `Query`. The paged query converts the page number and page size into a starting row plus a
 * row count, and reports the total number of matches alongside the page of rooms. Each method that
 * returns `Enum_Result` returns `_SUCCESS`, and failures surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using Framework.Model;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 机房业务逻辑类
    /// </summary>
    public class ClassRoomBLL :BLL_Root
    {
        #region 字段
        /// <summary>
        /// 机房DAL
        /// </summary>
        static ClassRoomDAL cRoomDAL = new ClassRoomDAL();
        #endregion

        /// <summary>
        /// 无参数构造
        /// </summary>
        public ClassRoomBLL()
        {
        }

        /// <summary>
        /// 带当前用户ID构造
        /// </summary>
        /// <param name="CurrentUserID"> 当前用户ID</param>
        public ClassRoomBLL(int CurrentUserID): base(CurrentUserID)
        {
            this.CurrentUserId = CurrentUserID;
        }

        /// <summary>
        /// 创建机房
        /// </summary>
        /// <param name="room">机房实体</param>
        /// <param name="id">机房Id</param>
        /// <returns>是否创建成功</returns>
        public Enum_Result Create(ClassRoom room, out int id)
        {
            id = 0;
            // The id returned by the DAL's `Add` replaces the zero set above; if `Add` throws, the
            // out value stays 0 and the exception propagates.
            id = cRoomDAL.Add(room);
            return Enum_Result._SUCCESS;
        }

        public void Create(ClassRoom room)
        {
            cRoomDAL.Add(room);
        }

        /// <summary>
        /// 按条件分页检索教室信息
        /// </summary>
        /// <param name="fRoom">筛选条件</param>
        /// <param name="RowsPerPage">每页行数</param>
        /// <param name="CurrentPageNo">当前页码</param>
        /// <param name="result">结果集</param>
        /// <returns>是否检索成功</returns>
        public Enum_Result Retrive(Filter_ClassRoom fRoom, int RowsPerPage, int CurrentPageNo, out DataList<ClassRoom> result)
        {
            try
            {
                result = new DataList<ClassRoom>();
                Query q = new Query();
                q.AddAndCriterion(fRoom.GetCriterions());
                int total = 0;
                // The start row is 1-based: with RowsPerPage 10 and CurrentPageNo 3 it is
                // (3-1)*10+1 = 21, so rows 21–30 are requested. `total` is passed by ref and
                // receives the full match count, not just the size of this page.
                List<ClassRoom> rooms = cRoomDAL.FindBy(q, (CurrentPageNo - 1) * RowsPerPage + 1, RowsPerPage, ref total, null, false).ToList();

                result.data.rows = rooms;
                result.count = total;
                return Enum_Result._SUCCESS;
            }
            catch (Exception e)
            {
                // Only the original message is kept; the inner exception and its stack trace are
                // not attached to the new `ApplicationException`.
                throw new ApplicationException(e.Message);
            }
        }

        /// <summary>
        /// 按条件检索教室信息
        /// </summary>
        /// <param name="f_room">筛选条件</param>
        /// <param name="rooms">结果集</param>
        /// <returns>是否检索成功</returns>
        public Enum_Result Retrieve(Filter_ClassRoom f_room, out List<ClassRoom> rooms)
        {
            rooms = new List<ClassRoom>();
            // `ToList` materialises the DAL result before it is handed back through the out
            // parameter.
            var temp = cRoomDAL.FindBy(f_room.ConvertToQuery()).ToList();
            rooms = temp;

            return Enum_Result._SUCCESS;
        }

        /// <summary>
        /// 按条件检索教室信息
        /// </summary>
        /// <param name="f_room">筛选条件</param>
        /// <returns>教室列表</returns>
        public IEnumerable<ClassRoom> Retrieve(Filter_ClassRoom f_room)
        {
            return cRoomDAL.FindBy(f_room.ConvertToQuery()).ToList();
        }

        /// <summary>
        /// 检索教室信息
        /// </summary>
        /// <returns>教室信息列表</returns>
        public IEnumerable<ClassRoom> Retrieve()
        {
            // Takes no filter, so `FindAll` receives only the two names "Id" and "ComputerCount".
            return cRoomDAL.FindAll(new string[] { "Id","ComputerCount" });
        }

        /// <summary>
        /// 检索初始化组卷设置下拉列表子项事件
        /// 根据学校ID检索其下属教室
        /// </summary>
        /// <param name="shoolId">学校Id</param>
        /// <returns>教室列表</returns>
        internal List<ClassRoom> RetrieveRoomsBySchoolID(int shoolId)
        {
            Filter_ClassRoom f = new Filter_ClassRoom();
            f.SchoolID = shoolId;
            // The `as` cast yields null rather than throwing when the DAL result is not a
            // `List<ClassRoom>`, so callers must handle a null return.
            return cRoomDAL.FindBy(f.ConvertToQuery()) as List<ClassRoom>;
        }

        internal ClassRoom RetrieveRoomsByID(int roomId)
        {
            return cRoomDAL.FindBy(roomId);
        }

        /// <summary>
        /// 更新教室信息
        /// </summary>
        /// <param name="room">教室信息</param>
        /// <returns>是否更新成功</returns>
        public Enum_Result Update(ClassRoom room)
        {
            cRoomDAL.Save(room);
            return Enum_Result._SUCCESS;
        }

        /// <summary>
        /// 删除教室信息
        /// </summary>
        /// <param name="roomIDs">教室ID</param>
        /// <returns>是否删除成功</returns>
        public Enum_Result Delete(int[] roomIDs)
        {
            // Each room is removed with its own DAL call and no transaction is opened here, so a
            // failure partway through leaves the earlier removals in place. An empty array makes
            // no calls and still returns success.
            foreach (var id in roomIDs)
            {
                cRoomDAL.Remove(id);
            }
            return Enum_Result._SUCCESS;
        }

        /// <summary>
        /// 检查特定教室名是否有重复
        /// </summary>
        /// <param name="name">教室名</param>
        /// <returns>是否有重复</returns>
        private bool RoomNameWasExisted(string name)
        {
            Filter_ClassRoom f = new Filter_ClassRoom();
            f.RoomName = name;
            Query q = new Query();
            q.AddAndCriterion(f.GetCriterions());
            var lists = cRoomDAL.FindBy(q);
            // Returns true only when exactly one room has this name; zero matches, or more than
            // one, give false.
            if (lists.Count == 1)
            {
                return true;
            }
            return false;
        }
    }
}
