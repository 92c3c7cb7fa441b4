/*
 * Manages the rooms assigned to an exam: looks them up by exam, exam center, room id or id list,
 * counts them, and creates them. Each lookup builds a Filter_ExamRoom with one field set, converts
 * it to a query, and passes it to a static data access instance shared by all callers. The
 * overloads that return Enum_Result wrap the rows in a DataList with its count and report success.
 * CreateExamRooms makes one exam room per classroom of a center's school.
 * ImportExamCentersAndRooms reads an .xlsx sheet and creates schools, exam centers, classrooms and
 * exam rooms row by row.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Framework.SQL;

using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;

using DataAdapter;
using Framework.Model;
using BELDARIO.Exam.Enum;
using System.Collections;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
namespace BELDARIO.Exam.BLL
{
    public class ExamRoomBLL : BLL_Root<ExamRoomBLL>
    {
        /// <summary>
        /// 考试考场信息数据接口实例
        /// </summary>
        private static ExamRoomDAL examRoomDal = new ExamRoomDAL();

        /// <summary>
        /// 根据考试ID获取对应的考场集合
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <param name="examRooms">输出的考场集合</param>
        /// <returns>操作状态码</returns>
        public Enum_Result RetrieveExamRoomsByExamId(int examId, out DataList<ExamRoom> examRooms)
        {
            // Fills the DataList from the plain overload below and copies the row count into
            // count, so callers get both the rows and their number.
            examRooms = new DataList<ExamRoom>();
            examRooms.data.rows = RetrieveExamRoomsByExamId(examId).ToList();
            examRooms.count = examRooms.data.rows.Count;
            
            return Enum_Result.success;
        }
        /// <summary>
        /// 根据考试ID获取对应的考场集合
        /// </summary>
        /// <param name="examId">考试编号</param>
        /// <returns>考场集合</returns>
        public IEnumerable<ExamRoom> RetrieveExamRoomsByExamId(int examId)
        {
           Filter_ExamRoom filter = new Filter_ExamRoom()
            {
                ExamId = examId
            };
            return examRoomDal.FindBy(filter.ConvertToQuery());
        }

        public Enum_Result RetrieveExamRoomsByExamIds(List<int> examIds, out DataList<ExamRoom> examRooms)
        {
            // Only ExamIds is set, so the query matches rooms belonging to any of the listed
            // exams.
            Filter_ExamRoom filter = new Filter_ExamRoom()
            {
                ExamIds = examIds
            };
            examRooms = new DataList<ExamRoom>();
            examRooms.data.rows = examRoomDal.FindBy(filter.ConvertToQuery())as List<ExamRoom>;
            examRooms.count = examRooms.data.rows.Count;

            return Enum_Result.success;
        }


        public Enum_Result RetrieveExamRoomsByExamCenterId(int examCenterId, out DataList<ExamRoom> examRooms)
        {
            // Wraps the rows like the exam-id overload, but matches rooms by exam center.
            Filter_ExamRoom filter = new Filter_ExamRoom()
            {
                ExamCenterId = examCenterId
            };
            examRooms = new DataList<ExamRoom>();
            examRooms.data.rows = examRoomDal.FindBy(filter.ConvertToQuery()) as List<ExamRoom>;
            examRooms.count = examRooms.data.rows.Count;

            return Enum_Result.success;
        }
        public List<ExamRoom> RetrieveExamRoomsByExamCenterId(int examCenterId)
        {

            
                Filter_ExamRoom filter = new Filter_ExamRoom()
                 {
                     ExamCenterId = examCenterId
                 };
            return  examRoomDal.FindBy(filter.ConvertToQuery()) as List<ExamRoom>;
           
        }



        internal IEnumerable<ExamRoom> RetrieveExamRoomsByExamCenters(IEnumerable<ExamCenter> examCenterIds)
        {
            // Projects each center to Id.Value, so each center passed in needs an Id; a null Id
            // throws InvalidOperationException.
            var szIds = examCenterIds.ToList().ConvertAll<int>(item => item.Id.Value);
           return this.RetrieveExamRoomsByExamCenterIds(szIds);
        }

        internal IEnumerable<ExamRoom> RetrieveExamRoomsByExamCenterIds(IEnumerable<int> examCenterIds)
        {
            // The ids are copied into an array for the filter, so the incoming sequence is
            // enumerated here, once.
            var filter = new Filter_ExamRoom()
            {
                ExamCenterIds = examCenterIds.ToArray()
            };
            return examRoomDal.FindBy(filter.ConvertToQuery())as List<ExamRoom>;
        }

        internal List<ExamRoom> RetrieveExamRoomsByFilter(Filter_ExamRoom fiter)
        {
            return examRoomDal.FindBy(fiter.ConvertToQuery()) as List<ExamRoom>;
        }

        /// <summary>
        /// 根据考场Id获取考场实体
        /// </summary>
        /// <param name="examRoomId">考场Id</param>
        /// <param name="examRoom">考场实体输出</param>
        /// <returns>操作状态码</returns>
        public Enum_Result RetrieveExamRoomById(int examRoomId, out ExamRoom examRoom)
        {
            // Always reports success; examRoom holds whatever FindBy returns for the id.
            examRoom = RetrieveExamRoomById(examRoomId);
            return Enum_Result.success;
        }
        /// <summary>
        /// 根据考场Id获取考场实体
        /// </summary>
        /// <param name="examRoomId">考场Id</param>
        /// <returns>考场</returns>
        public ExamRoom RetrieveExamRoomById(int examRoomId)
        {
            return examRoomDal.FindBy(examRoomId);
        }

        /// <summary>
        /// 根据考场ID集合获取考场列表
        /// </summary>
        /// <param name="examRoomIds">考场ID集合</param>
        /// <param name="examRooms">考场列表输出</param>
        /// <returns>操作状态码</returns>
        public Enum_Result RetrieveExamRoomByIds(List<int> examRoomIds, out DataList<ExamRoom> examRooms)
        {
            Filter_ExamRoom filter = new Filter_ExamRoom();
            // Only Ids is set, so rooms are matched by their own ids rather than by exam or
            // center.
            filter.Ids = examRoomIds;
            examRooms = new DataList<ExamRoom>();
            examRooms.data.rows = examRoomDal.FindBy(filter.ConvertToQuery()).ToList();
            examRooms.count = examRooms.data.rows.Count;
            return Enum_Result.success;
        }

        /// <summary>
        /// 根据考点的教室新建对应的考试考场
        /// </summary>
        /// <param name="examCenterId">考点ID</param>
        /// <returns>操作状态码</returns>
        public Enum_Result CreateExamRooms(int examCenterId)
        {
            //获取考点实体，以获取相应的信息
            ExamCenter examCenter = ExamCenterBLL.GetInstance.RetrieveExamCenterByID(examCenterId);

            //获取考点所在的学校的所有教室
            ClassRoomBLL roomBLL = new ClassRoomBLL();
            // SchoolId.Value here and ExamId.Value below throw InvalidOperationException when
            // null, so the center must be linked to a school and an exam.
            List<ClassRoom> rooms = roomBLL.RetrieveRoomsBySchoolID(examCenter.SchoolId.Value);

            // One ExamRoom instance is filled once with the center and exam ids; the loop then
            // overwrites its room id, code and computer count for each classroom before each Add.
            ExamRoom examRoom = new ExamRoom()
            {
                ExamCenterId=examCenterId,
                ExamId = examCenter.ExamId.Value
            };
            int roomNumber = 1;

            rooms.ForEach(classroom =>
            {
                examRoom.RoomId = classroom.Id.Value;
                // Room numbers start at 1 and rise by one per classroom in list order: the first
                // classroom gets the center code followed by GetCodeFromInt(1, 3), the second uses
                // 2, and so on.
                examRoom.Code = examCenter.Code + Common.GetCodeFromInt(roomNumber++, 3);
                //考试考场的机器数量从教室中获取
                examRoom.ComputersForExamingCount = classroom.ComputerCount;

                //创建考试考场任务
                examRoomDal.Add(examRoom);

            });
            // Returns success whatever the number of classrooms; a school with none adds no exam
            // room.
            return Enum_Result.success;
        }

        /// <summary>
        /// 创建单个考试考场
        /// </summary>
        /// <param name="examRoom">考试考场实体</param>
        private void CreateExamRoom(ExamRoom examRoom)
        {
            // The import uses this to add each exam room built from a spreadsheet group.
            examRoomDal.Add(examRoom);
        }

        /// <summary>
        /// 获取指定考试的考场数量
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <returns>考场数量</returns>
        public int RetrieveExamRoomCount(int examId)
        {
            Filter_ExamRoom filter = new Filter_ExamRoom()
            {
                ExamId = examId
            };

            return examRoomDal.Count(filter.ConvertToQuery());
        }

        /// <summary>
        /// 导入考点和考场
        /// </summary>
        /// <param name="examId">考试编号</param>
        ///<param name="areaCode">行政区划编码</param>
        ///<param name="parentId">上级学校ID</param> 
        /// <param name="file">Excel文件</param>
        public void ImportExamCentersAndRooms(int examId,string areaCode,int parentId, string file)
        {

            IWorkbook hssfworkbook;
            // Opens the file as an .xlsx workbook (XSSF) and reads only its first sheet.
            hssfworkbook = new XSSFWorkbook(file);
            ISheet sheet = hssfworkbook.GetSheetAt(0);
            IEnumerator rows = sheet.GetRowEnumerator();
            List<string>schoolNames=new List<string>();
            string examCenterName;
            string examCenterNumber;
            string adminName;
            string phone;
            string linkQQ;
            string email;
            int computerNum;
            
            ExamCenterBLL examCenterBLL = new ExamCenterBLL();
            ExamRoomBLL examRoomBLL = new ExamRoomBLL();
            int schoolId;
            ClassRoomBLL roomBLL = new ClassRoomBLL();//教室bll 直接调用教室添加room，使成绩管理的教室也能看到
            // Rows are ignored until one whose first cell reads 考点名称; after that, each row whose
            // first cell is present and is not that header becomes one exam center.
            bool BeginImport = false;
            int schoolid;
            int classRoomId;
            while (rows.MoveNext())
            {
                IRow row = (IRow)rows.Current;

                // Rows that are missing or have no first cell are skipped, both before and after
                // the header.
                if (row != null && row.GetCell(0) != null)
                {
                    if (row.GetCell(0).ToString() == "考点名称")
                    {
                        BeginImport = true;
                    }
                    else
                    {
                        if (BeginImport)
                        {
                            examCenterName = row.GetCell(0).ToString();
                            examCenterNumber = row.GetCell(1).ToString();
                            
                            #region 创建考点
                            SchoolBLL schoolBLL = new SchoolBLL();
                            // The school code is examId joined with the center number as text:
                            // exam 12 and center number "05" give "1205". A school with that code
                            // is reused; otherwise a new one is created under parentId in
                            // areaCode.
                            School scl = schoolBLL.RetrieveByCode(examId + examCenterNumber);

                            if (scl == null)
                            {
                                schoolid = schoolBLL.CreateSchool(areaCode, examId + examCenterNumber, examCenterName, parentId, null);
                            }
                            else
                            {
                                schoolid = scl.Id.Value;
                            }
                            // CreateExamCenter writes an id into its out argument schoolId, which
                            // becomes each exam room's ExamCenterId below; schoolid, the school's
                            // own id, goes to the center and to the classrooms.
                            examCenterBLL.CreateExamCenter(new ExamCenter()
                            {
                                Code = examCenterNumber,
                                ExamId = examId,
                                Name = examCenterName,
                                SchoolId = schoolid,
                                SchoolParentId = parentId
                               
                            }, out schoolId);
                            #endregion
                            #region 创建考场
                            //考场数据从第7列起，每5列为1组
                            int startColumn = 6;
                            int step = 5;

                            //循环检测每组的数据
                            int groupIndex = 0;

                            // Each group of five cells holds, in order, computer count, admin
                            // name, phone, QQ and email; group 0 spans indexes 6 to 10 and group 1
                            // spans 11 to 15.
                            int index_col = startColumn + step * groupIndex;
                            int roomNumber = 1;//第几个考场
                            // LastCellNum is one past the last cell the row defines, so trailing
                            // empty columns end the loop.
                            while ((row.LastCellNum - 1) >= index_col)
                            {
                                // A group is read only when its first cell exists. For a row with
                                // LastCellNum 16, groups start at 6 and 11, and the loop stops at
                                // 16 because 15 < 16.
                                if (row.GetCell(index_col) != null)
                                {
                                    // NumericCellValue is truncated to int, so 30.7 gives 30, and
                                    // is later narrowed to short for the classroom's
                                    // ComputerCount.
                                    computerNum = (int)row.GetCell(index_col++).NumericCellValue;
                                    // Each of the four text fields falls back to an empty string
                                    // when its cell is missing; index_col advances after every
                                    // read, so a full group leaves it at the next group's first
                                    // column.
                                    adminName = row.GetCell(index_col)!=null? row.GetCell(index_col).ToString():"";
                                    index_col++;
                                    phone = row.GetCell(index_col)!=null ? row.GetCell(index_col).ToString():"";
                                    index_col++;
                                    linkQQ = row.GetCell(index_col)!=null?row.GetCell(index_col).ToString():"";
                                    index_col++;
                                    email = row.GetCell(index_col)!=null ? row.GetCell(index_col).ToString():"";
                                    index_col++;
                                

                                    //创建教学考场
                                    roomBLL.Create(new ClassRoom()
                                    {
                                        ComputerCount = (short)computerNum,
                                        RoomName = examCenterName + "教室" + roomNumber.ToString(),
                                        Location = "x",
                                        SchoolID = schoolid
                                    }, out classRoomId);
                                    //创建考试考场
                                    CreateExamRoom(new ExamRoom()
                                    {
                                        Code = examCenterNumber + roomNumber.ToString(),
                                        ComputersForExamingCount = computerNum,
                                        ExamCenterId = schoolId,
                                        ExamId = examId,
                                        RoomId = classRoomId,
                                        QQ = linkQQ,
                                        Email = email,
                                        Phone = phone,
                                        AdminName = adminName
                                    });
                                }
                                else
                                {
                                    // A missing first cell skips the whole group of five without
                                    // creating anything.
                                    index_col += step;
                                }
                                // The room number also rises for skipped groups, so numbering
                                // follows group position: if group 0 is empty, the room from group
                                // 1 is named with 教室2, and with center number "05" its code is
                                // "052".
                                roomNumber++;
                            }
                            #endregion

                        }
                      
                    }

                }
            }

        }

    }
}
