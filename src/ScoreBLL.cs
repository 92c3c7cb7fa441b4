/*
 * Retrieves, ranks, exports and imports exam scores. Retrieve and ExportScores follow the same
 * path. Answer sheets are queried by filter, and each one gets TotalScore from its objective score
 * plus a ScoreLevel. PersonNumber and TestCardNum are then copied from exam-student records, and
 * Ranking assigns competition ranks by TotalScore. ExportScores writes the result to an .xls
 * through ExportExcel, while ExportCertificate builds a sheet of passing students, copies their
 * photos and compresses the folder. ImportTheoryScore and ImportSubScore read the first sheet of a
 * workbook row by row into answer sheets and SubScore records. Helper BLLs are created per
 * instance for the current user, while three DAL objects are static and shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Model.Entity;
using System.IO;
using System.Data;
using BELDARIO.Exam.Model.Filter;
using Framework.Model;
using Framework.SQL;
using DataAdapter;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.Util;
using SevenZip;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Business layer for score queries and score files; each instance works on behalf of the user
    /// ID passed to the constructor.
    /// </summary>
    public class ScoreBLL : BLL_Root
    {
        /// <summary>
        /// Shared by every method of this instance; RetriveDetails uses it to fill extended
        /// properties on answer-sheet details.
        /// </summary>
        ScoreStaticsBLL scoreStaticsBLL;
        ExamBLL examBLL;
        private AnswerSheetDetailsBLL answerSheetDetailsBLL;
        /// <summary>
        /// Used by RetriveDetails for paged detail queries.
        /// </summary>
        private BELDARIO.Exam.SQLServerDAL.AnswerSheetDetailDAL answerSheetDetailDAL = new AnswerSheetDetailDAL();
        /// <summary>
        /// Builds every helper BLL with the same user ID. The statistics BLL also gets a false
        /// flag, whose meaning lies in its own class.
        /// </summary>
        public ScoreBLL(int curUserID)
            : base(curUserID)
        {
            this.CurrentUserId = curUserID;
            scoreStaticsBLL = new ScoreStaticsBLL(curUserID, false);
            this.examBLL = new ExamBLL(CurrentUserId);
            answerSheetDetailsBLL = new AnswerSheetDetailsBLL(CurrentUserId);
        }

        /// <summary>
        /// Gives competition ranks by TotalScore, highest first: tied sheets share a rank, and the
        /// next rank skips past them, so totals 90, 90, 80 get 1, 1, 3. Ranks are written onto the
        /// sheet objects themselves. The sorted list is only a local copy, so the caller's list
        /// keeps its own order.
        /// </summary>
        void Ranking(List<AnswerSheet> probScores)
        {
            // 这里有可能考试成绩和实际得分不一致
            var compare = new AnswerSheetActualScoreIEqualityComparer();

            NullableDoubleComparer nullComparer = new NullableDoubleComparer();

            // Distinct is deferred and uses the comparer above; its count picks one of three
            // branches. An empty list falls into the second branch because 0 equals 0, and nothing
            // gets ranked.
            var distinct = probScores.Distinct(compare);

            // 降序排列
            probScores = probScores.OrderByDescending(x => x.TotalScore,nullComparer).ToList();

            //如果只有一个独立的分数
            if (distinct.Count() == 1)
            {
                // All sheets count as one distinct score, so every sheet is ranked 1.
                probScores.ForEach(x => x.Ranking = 1);
            }
            //如果两个分数都不一样
            else if (distinct.Count() == probScores.Count)
            {
                int FirstRank = 1;
                // No ties: ranks run 1, 2, 3 in the descending order of TotalScore.
                probScores.ForEach(x => x.Ranking = FirstRank++);
            }
            else
            {
                // GroupBy keeps groups in order of first appearance, so the groups follow the
                // descending sort. Each group's rank is the previous group's rank plus that
                // group's size: groups [95], [88, 88], [70] get 1, 2, 4. The loop must go forward,
                // because it reads the rank just set on group i - 1.
                var ScoresGroupBy = probScores.GroupBy(x => x.TotalScore).ToList();

                ScoresGroupBy[0].ToList().ForEach(x => x.Ranking = 1);

                for (int i = 1; i < ScoresGroupBy.Count; i++)
                {
                    ScoresGroupBy[i].ToList().ForEach(x => x.Ranking = ScoresGroupBy[i - 1].ToList().First().Ranking + ScoresGroupBy[i - 1].Count());
                }

            }
        }

        /// <summary>
        /// Loads the exam through ExamBLL and returns its name.
        /// </summary>
        private string GetExamName(int? examID)
        {
            Exams exam = null;
            if (examID.HasValue)
            {
                this.examBLL.RetrieveDetails(examID.Value, out exam);
            }
            return exam.ExamName;
        }

        /// <summary>
        /// Static DAL objects, shared by every ScoreBLL instance.
        /// </summary>
        private static BELDARIO.Exam.SQLServerDAL.ExamDAL examDAL = new ExamDAL();
        private static BELDARIO.Exam.SQLServerDAL.ClasseDAL cclassDAL = new ClasseDAL();
        private static BELDARIO.Exam.SQLServerDAL.ExamSessionDAL examSessionDal = new ExamSessionDAL();

        /// <summary>
        /// Builds the base export name from the exam's name, or from its ID when no exam row is
        /// found. It then appends a class name, or the class ID when no class row is found, when
        /// the filter holds exactly one class. ExamID must have a value.
        /// </summary>
        private string getFilename(Filter_AnswerSheet fAnswersheet)
        {
            string filename = null;
            var exam = examDAL.FindBy(fAnswersheet.ExamID.Value);
            if(exam!=null)
                filename = exam.ExamName;
            else
                filename = fAnswersheet.ExamID.Value.ToString();
            // The else belongs to the inner Count check. A null StudentClass keeps only the exam
            // part, while a list with zero or several classes throws.
            if (fAnswersheet.StudentClass != null)
                if (fAnswersheet.StudentClass.Count == 1)
                {
                    var cclass = cclassDAL.FindBy(fAnswersheet.StudentClass.Single());
                    if (cclass != null)
                        filename += cclass.ClassName;
                    else
                        filename += fAnswersheet.StudentClass.Single();
                }
                else
                {
                    throw new ApplicationException("数据库数据出现异常");
                }
            return filename;
        }

        /// <summary>
        /// 将给定的成绩导出
        /// </summary>
        private void ExportScoresToFile(int examId, Filter_AnswerSheet fAnswersheet, List<AnswerSheet> scores, string filepath, out string FullFileName)
        {
            // getFilename is called twice: once with a suffix for the workbook name and once bare
            // for the worksheet name.
            string sheetName = getFilename(fAnswersheet) + "的学生成绩";

            ExportExcel excel = new ExportExcel();

            // ExportExcel picks the final path and extension and returns it through FullFileName.
            excel.WriteStartWorkbook(sheetName, filepath, out FullFileName, ExportExcel.FileExtensionName._xls);

            excel.WriteStartWorksheet(getFilename(fAnswersheet), "20", (scores.Count + 10).ToString());

            excel.WriteStartRow();

            // Title
            foreach (var t in new string[] { "身份证号", "姓名", "考点", "考场", "单位", "客观题", "实操成绩", "总分", "排名", "成绩等级", "备注" })
            {
                excel.WriteStartCell(t, ExportExcel.CellType.String);
                excel.WriteEndCell();
            }

            // Sessions, rooms and centres are loaded once per export; the lookups in the row loop
            // scan these in memory.
            var examSession = from t in new ExamSessionBLL().RetrieveExamSessionsByExamId(examId)
                              select t;

            var examRoom = from t in new ExamRoomBLL().RetrieveExamRoomsByExamId(examId)
                           select t;


            var examCenter = from t in new ExamCenterBLL().RetrieveExamCentersByExamID(examId)
                             select t;

            excel.WriteEndRow();

            foreach (var item in scores)
            {

                excel.WriteStartRow();
                excel.WriteStartCell(item.PersonNumber, ExportExcel.CellType.String);
                excel.WriteEndCell();
                excel.WriteStartCell(item.StudentName, ExportExcel.CellType.String);
                excel.WriteEndCell();

                // Each sheet's location is resolved as session, then room, then centre. Each
                // FirstOrDefault result is dereferenced, so every sheet needs an ExamSessionID
                // whose session, room and centre belong to this exam.
                var del = examSession.FirstOrDefault(t =>
                {
                    return t.Id == item.ExamSessionID.Value;
                });



                var delete = examRoom.FirstOrDefault(t =>
                {
                    return t.Id == del.ExamRoomId.Value;
                });



                var watch = examCenter.FirstOrDefault(t =>
                {
                    return t.Id == delete.ExamCenterId.Value;
                });



                // Centre name goes first, then room name, matching the 考点 and 考场 headings.
                excel.WriteStartCell(watch.Name, ExportExcel.CellType.String);
                excel.WriteEndCell();

                excel.WriteStartCell(delete.RoomName, ExportExcel.CellType.String);
                excel.WriteEndCell();

                excel.WriteStartCell(item.SchoolName, ExportExcel.CellType.String);
                excel.WriteEndCell();

                // Missing objective, subjective and total scores are written as the number 0; a
                // missing Ranking, further down, is written as an empty string instead.
                if (item.ObjectiveScore.HasValue)
                {
                    excel.WriteStartCell(item.ObjectiveScore.Value.ToString(), ExportExcel.CellType.Number);
                    excel.WriteEndCell();
                }
                else
                {
                    excel.WriteStartCell("0", ExportExcel.CellType.Number);
                    excel.WriteEndCell();
                }

                if (item.SubjectiveScore.HasValue)
                {
                    excel.WriteStartCell(item.SubjectiveScore.Value.ToString(), ExportExcel.CellType.Number);
                    excel.WriteEndCell();
                }
                else
                {
                    excel.WriteStartCell("0", ExportExcel.CellType.Number);
                    excel.WriteEndCell();
                }

                if (item.TotalScore.HasValue)
                {
                    excel.WriteStartCell(item.TotalScore.Value.ToString(), ExportExcel.CellType.Number);
                    excel.WriteEndCell();
                }
                else
                {
                    excel.WriteStartCell("0", ExportExcel.CellType.Number);
                    excel.WriteEndCell();
                }

                if (item.Ranking.HasValue)
                {
                    excel.WriteStartCell(item.Ranking.Value.ToString(), ExportExcel.CellType.Number);
                    excel.WriteEndCell();
                }
                else
                {
                    excel.WriteStartCell("", ExportExcel.CellType.String);
                    excel.WriteEndCell();
                }

                if (item.ScoreLevel.HasValue)
                {
                    // Levels map to labels as follows: 优秀 to "优秀", 及格 to "良好", 合格 to "一般" and 不合格
                    // to "不及格".
                    switch (item.ScoreLevel.Value)
                    {
                        case Enum_ScoreLevels.优秀:
                            excel.WriteStartCell("优秀", ExportExcel.CellType.String);
                            excel.WriteEndCell();
                            break;
                        case Enum_ScoreLevels.及格:
                            excel.WriteStartCell("良好", ExportExcel.CellType.String);
                            excel.WriteEndCell();
                            break;
                        case Enum_ScoreLevels.合格:
                            excel.WriteStartCell("一般", ExportExcel.CellType.String);
                            excel.WriteEndCell();
                            break;
                        case Enum_ScoreLevels.不合格:
                            excel.WriteStartCell("不及格", ExportExcel.CellType.String);
                            excel.WriteEndCell();
                            break;
                    }
                }
                else
                {
                    excel.WriteStartCell("-", ExportExcel.CellType.String);
                    excel.WriteEndCell();
                }

                // The remarks column comes from GetComment, which returns "-" when there is
                // nothing to note.
                excel.WriteStartCell(GetComment(item), ExportExcel.CellType.String);
                excel.WriteEndCell();

                excel.WriteEndRow();
            }

            excel.WriteEndWorksheet();
            excel.WriteEndWorkbook();
        }

        /// <summary>
        /// Collects remarks for one sheet. A missing ExamEndTime adds 缺考, a cheating state adds 舞弊,
        /// and a positive TimeDelay adds the delay in minutes. For example, no end time plus a
        /// delay of 15 gives two remarks, 缺考 and 延时15分钟, which GetString combines.
        /// </summary>
        private string GetComment(AnswerSheet asheet)
        {
            List<String> comments = new List<string>();
            if (asheet.ExamEndTime == null)
            {
                comments.Add("缺考");
            }
            // CenterStudentState takes precedence over StudentState; when both are null, the sheet
            // counts as handed in on time.
            if ((asheet.CenterStudentState ?? asheet.StudentState ?? Enum_StudentState.按时交卷) == Enum_StudentState.舞弊)
            {
                comments.Add("舞弊");
            }
            if (asheet.TimeDelay != null)
            {
                if (asheet.TimeDelay.Value > 0)
                {
                    comments.Add("延时" + asheet.TimeDelay.Value + "分钟");
                }
            }
            if (comments.Count > 0)
            {
                return comments.GetString();
            }
            else
            {
                return "-";
            }
        }

        /// <summary>
        /// Selects the ordering for Retrieve. Rank_Asc lists the highest objective score first, and
        /// Rank_Desc lists the lowest first.
        /// </summary>
        public enum Enum_Sort
        {
            Rank_Asc,
            Rank_Desc
        }

        /// <summary>
        /// Returns one page of answer sheets. Each sheet carries its exam name and start time, a
        /// TotalScore equal to its objective score, a pass level, its person number and a rank. The
        /// out list's count is the total number of matches, not the page size.
        /// </summary>
        public Enum_Result Retrieve(Filter_AnswerSheet filter_AnswerSheet, int RowsPerPage, int RequestedPageNo, Enum_Sort sort, out DataList<AnswerSheet> sheets)
        {
            sheets = new DataList<AnswerSheet>();
            Query query = new Query();

            if (filter_AnswerSheet.ExamID != null)
            {
                var exam = new ExamDAL().FindBy(filter_AnswerSheet.ExamID.Value);
            }

            // Students get an ID ordering ahead of the score orderings added below.
            if (this.currentUserType == Enum_UserType.学生)
            {
                query.AddOrderByClause(new OrderByClause("ID", false));
            }
            
            // These two settings exclude sheets whose UserID is -1 or null. They are written onto
            // the caller's filter object.
            filter_AnswerSheet.UserID_NE = -1;
            filter_AnswerSheet.UserId_IsNull = false;
            query.AddAndCriterion(filter_AnswerSheet.GetCriterions());
            query.AddOrderByClause(new OrderByClause("SubjectiveScore", false));
            query.AddOrderByClause(new OrderByClause("ObjectiveScore", false));

            int count = 0;
            var _fields = new string[] { "Id", "UserID", "ExamID", "StudentName", "ObjectiveScore", "SubjectiveScore", "ExamState", "PaperScore", "SubPassed", "StudentState", "CenterStudentState" };
            // The DAL takes a 1-based start row: page 3 with 20 rows per page starts at row 41.
            // count receives the total number of matching rows.
            var _AnswerSheets = AnswerSheetBLL.answerSheetDAL.FindBy(query, (RequestedPageNo - 1) * RowsPerPage + 1, RowsPerPage, ref count, _fields).ToList();

            List<AnswerSheet> temp = null;
            IList<Exams> _exams = null;

            try
            {
                var ExamIDs = _AnswerSheets.Select(x => x.ExamID.Value).ToList();

                ExamDAL dalExam = new ExamDAL();

                Filter_Exam filter = new Filter_Exam()
                {
                    IDs = ExamIDs
                };

                Query _examQuery = filter.ConvertToQuery();

                 // Only these four exam fields are loaded; PassScore is needed later for the pass
                 // level.
                 _exams = dalExam.FindBy(_examQuery, new string[] { "Id", "ExamName", "ExamStartTime","PassScore" });

                //这里循环结构将_AnswerSheets套入_exams

                Exams temp_exam = null;

                // Copies the exam name and start time onto each sheet, matching by ExamID.
                foreach (var item in _AnswerSheets)
                {
                    temp_exam = _exams.Where(x => x.Id.Value == item.ExamID.Value).First();

                    item.ExamName = temp_exam.ExamName;
                    item.ExamStartTime = temp_exam.ExamStartTime;
                }
            }
            catch { }


            // The page is re-sorted in memory by objective score, then by subjective score,
            // whatever order the database returned.
            switch (sort)
            {
                case Enum_Sort.Rank_Asc:
                    {
                        temp= _AnswerSheets.OrderByDescending(x => x.ObjectiveScore)
                        .ThenByDescending(x => x.SubjectiveScore).ToList();
                    }
                    break;
                case Enum_Sort.Rank_Desc:
                    {
                        temp= _AnswerSheets.OrderBy(x => x.ObjectiveScore)
                        .ThenBy(x => x.SubjectiveScore).ToList();
                    }
                    break;
                default:
                    break;
            }

            if (temp.Count == 0)
            {
                sheets.count = 0;
                return Enum_Result.得到空列表;
            }

            // The result list follows the sort asked for.
            List<AnswerSheet> _AnswserSheets = temp.ToList();

            // TotalScore is the objective score, or 0 when it is missing. The level is 合格 only
            // when TotalScore reaches the exam's PassScore and SubPassed is true. For example,
            // PassScore 60 with objective score 72 gives 合格, but the same score with SubPassed
            // null gives 不合格.
            var action = new Action<AnswerSheet>(a =>
                {
                    a.TotalScore = a.ObjectiveScore ?? 0;
                    var _exam = _exams.FirstOrDefault(item => item.Id == a.ExamID);
                    a.ScoreLevel = (_exam.PassScore.GetValueOrDefault() <= a.TotalScore.GetValueOrDefault() && a.SubPassed == true) ? Enum_ScoreLevels.合格 : Enum_ScoreLevels.不合格;
                });

            _AnswserSheets.ForEach(x => action.Invoke(x));

            // With no ExamID in the filter, a null exam list is passed on to the exam-student
            // lookup.
            List<int> exanIDs = null;
            if (filter_AnswerSheet.ExamID != null)
            {
                exanIDs = new List<int>();
                exanIDs.Add(filter_AnswerSheet.ExamID.Value);
            }
            this.GetPersonNumberFromExamStudent(exanIDs, ref _AnswserSheets);
            
            // Ranks are computed over this page only, by TotalScore. Ranking does not reorder the
            // list, so the rows keep the sort order requested.
            Ranking(_AnswserSheets);
            sheets.data.rows = _AnswserSheets;

            sheets.count = count;
            return Enum_Result.得到实体列表;
        }

        /// <summary>
        /// Fills PersonNumber from StudentNum and TestCardNum from the exam-student record with the
        /// same UserID. Sheets without a match keep their current values, and an empty list is left
        /// untouched. Every sheet must have a UserID.
        /// </summary>
        private void GetPersonNumberFromExamStudent(List<int> ExamIDs , ref List<AnswerSheet> AS)
        {
            if (AS.Count > 0)
            {
                //条件查询获取实践考生

                var UserIDS = AS.Select(x => x.UserID.Value);

                int count = 0;
                // Asks for all rows by using page 1 with int.MaxValue rows, and loads only the
                // three fields used below.
                var examStus = new ExamStudentBLL().Retrieve(new Filter_ExamStudent() { ExamIDs = ExamIDs }, int.MaxValue, 1, out count, "TestCardNum", "StudentNum", "UserID");


                
                
                Action<AnswerSheet> PérsonNumberAction = new Action<AnswerSheet>(

                    s =>
                    {
                        // When several records share a UserID, the first one is used.
                        if (examStus.Count(x => s.UserID.Value == x.UserID.Value) > 0)
                        {
                            var sss = examStus.First(x => s.UserID.Value == x.UserID.Value);
                            s.PersonNumber = sss.StudentNum;
                            s.TestCardNum = sss.TestCardNum;

                        }
                    }

                    );
                //绑定委托到列表
                AS.ForEach(PérsonNumberAction);
            }
            

        }

        /// <summary>
        /// Loads every sheet matching the filter without paging. It scores and levels each sheet,
        /// fills person numbers, ranks the sheets and writes them to a file under filepath. It
        /// returns 得到空列表 and writes no file when nothing matches. The loaded sheets are returned
        /// through AnswerSheets.
        /// </summary>
        public Enum_Result ExportScores(int examId, Filter_AnswerSheet f_answersheet, out List<AnswerSheet> AnswerSheets, string filepath, out string FullFileName)
        {
            FullFileName = "";
            var result = Enum_Result.得到空列表;
            if (f_answersheet.ExamID == null)
            {
                throw new Framework.Model.PropertyException("考试ID不能为空");
            }
            if (filepath.Length == 0)
            {
                throw new Framework.Model.PropertyException("目标位置未指定");
            }

            //导出文件

            var fields = new string[] { "UserID", "StudentName", "ExamSessionID","ObjectiveScore", "SubjectiveScore", "PaperScore", "SchoolName", "ExamEndTime", "StudentState", "CenterStudentState", "TimeDelay" };
            
            Query query = new Query();
            query.AddAndCriterion(f_answersheet.GetCriterions());
            // fields[2] is ExamSessionID and fields[3] is ObjectiveScore, so reordering the fields
            // array changes the sort.
            query.AddOrderByClause(new OrderByClause(fields[2],false)); 
            query.AddOrderByClause(new OrderByClause(fields[3],false));

            AnswerSheets = AnswerSheetBLL.answerSheetDAL.FindBy(query, fields).ToList();

            if (AnswerSheets.Count > 0)
            {
                var action = new Action<AnswerSheet>(a =>
                {
                    a.TotalScore = a.ObjectiveScore ?? 0;

                    // The level comes from SystemSettingsBLL, based on the total and the paper's
                    // full score; PaperScore must have a value.
                    a.ScoreLevel = SystemSettingsBLL.GetScoreLevels(a.TotalScore ?? 0, a.PaperScore.Value);
                });

                AnswerSheets.ForEach(x => action.Invoke(x));

                var ExamIDs = new List<int>();

                ExamIDs.Add(f_answersheet.ExamID.Value);

                GetPersonNumberFromExamStudent(ExamIDs, ref AnswerSheets);
                
                // Ranking sets each sheet's rank without reordering the list, so the file rows
                // stay in query order.
                Ranking(AnswerSheets);
                ExportScoresToFile(examId, f_answersheet, AnswerSheets, filepath, out FullFileName);

                result = Enum_Result.得到实体列表;
            }
            else
            {
                result = Enum_Result.得到空列表;
            }

            return result;
        }

        /// <summary>
        /// Reads an .xlsx workbook's first sheet and, for each data row, stores a subjective score
        /// and pass flag on the matching student's answer sheet. It also adds one
        /// SubScoreExportInfo record per row. Column 2 holds the test card number, column 4 the
        /// numeric score, and column 6 the pass text.
        /// </summary>
        public void ImportTheoryScore(int examId,string fileNamme)
        {
            IWorkbook book = new NPOI.XSSF.UserModel.XSSFWorkbook(fileNamme);

            var Sheet = book.GetSheetAt(0);

            var rowEnumerator = Sheet.GetRowEnumerator();
            var _filter = new Filter_AnswerSheet() { ExamID = examId };
            var dalAnswerSheet = new AnswerSheetDAL();
            // One entity is reused for every row; both of its fields are overwritten before each
            // Save.
            var entAnswerSheet = new AnswerSheet();
            ExamStudentBLL examStudentBLL = new ExamStudentBLL();
            ExamStudent student;
            SubScoreExportDAL DALSubScoreExport = new SubScoreExportDAL();

            while (rowEnumerator.MoveNext())
            {
                var current = (IRow)rowEnumerator.Current;
                // Skips empty rows and rows whose column 2 is blank, is "考号", or contains "实操成绩",
                // which excludes heading rows.
                if (current != null && current.GetCell(2) != null && !string.IsNullOrWhiteSpace(current.GetCell(2).ToString()) && current.GetCell(2).ToString() != "考号" && !current.GetCell(2).ToString().Contains("实操成绩"))
                {
                    var idcard = current.GetCell(2).ToString();
                    // The student is looked up by exam and test card number; the UserID found
                    // scopes the save below.
                    student = examStudentBLL.RetrieveStudentByExamIdAndTestCardName(examId, idcard);
                    _filter.UserID = student.UserID;
                    entAnswerSheet.SubjectiveScore = current.GetCell(4).NumericCellValue;
                    // Only the exact text "合格" in column 6 counts as passed; an empty cell or any
                    // other text stores false.
                    entAnswerSheet.SubPassed = (current.GetCell(6) != null && current.GetCell(6).ToString() == "合格") ? true : false;
                    // The query built from ExamID and UserID selects which answer sheet the score
                    // is written to.
                    dalAnswerSheet.Save(entAnswerSheet, _filter.ConvertToQuery());
                    //导入考试成绩
                    DALSubScoreExport.Add(new SubScoreExportInfo() { ExportTime = DateTime.Now, IDCard = idcard, SubPassTime = DateTime.Now }, true);
                }
            }
        }

        /// <summary>
        /// Reads an .xls workbook's first sheet into SubScore records for the given organisation.
        /// The first row must be the exact headings 身份证号, 姓名, 实操成绩 and 实操合格线. Each later row with
        /// an ID card and both score cells becomes one record.
        /// </summary>
        public void ImportSubScore(int orgId,string fileNamme)
        {
            using (FileStream s = File.OpenRead(fileNamme))
            {
                HSSFWorkbook hssfworkbook = new HSSFWorkbook(s);
                NPOI.SS.UserModel.ISheet sheet1 = hssfworkbook.GetSheetAt(0);
                var rowEnumerator = sheet1.GetRowEnumerator();

                var dalSubScore = new SubScoreDAL();
                var bllStudentUser = new StudentUserBLL();
                int rows = 0;
                while (rowEnumerator.MoveNext())
                {
                    var current = (IRow)rowEnumerator.Current;
                    // Post-increment: the heading row sees 0 and leaves rows at 1, so rows holds
                    // the 1-based position of the current row when the catch below reports a
                    // failure.
                    if (rows++ == 0)
                    {
                        if (current == null || current.GetCell(0) == null || current.GetCell(0).ToString() != "身份证号")
                            throw new ApplicationException("第一列必须是身份证号");
                        if (current == null || current.GetCell(1) == null || current.GetCell(1).ToString() != "姓名")
                            throw new ApplicationException("第二列必须是姓名");
                        if (current == null || current.GetCell(2) == null || current.GetCell(2).ToString() != "实操成绩")
                            throw new ApplicationException("第三列必须是实操成绩");
                        if (current == null || current.GetCell(3) == null || current.GetCell(3).ToString() != "实操合格线")
                            throw new ApplicationException("第四列必须是实操合格线");
                    }
                    else
                    {
                        // Rows without an ID card, score cell or pass-line cell are skipped
                        // silently.
                        if (current != null && current.GetCell(0) != null && !string.IsNullOrWhiteSpace(current.GetCell(0).ToString()) && current.GetCell(2) != null && current.GetCell(3) != null)
                        {
                            try
                            {
                                // Passed needs the score to reach the pass line and the line to be
                                // positive: 75 against 60 passes, while 75 against 0 does not.
                                var name = current.GetCell(1).ToString();
                                var idcard = current.GetCell(0).ToString();
                                var item = new SubScore()
                                {
                                    Score = current.GetCell(2).NumericCellValue,
                                    PassScore = current.GetCell(3).NumericCellValue,
                                    Passed = current.GetCell(2).NumericCellValue >= current.GetCell(3).NumericCellValue && current.GetCell(3).NumericCellValue > 0,
                                    DateTime = DateTime.Now,
                                    IdCardNumber = idcard,
                                    OrgId = orgId,
                                    Name = name
                                };
                                // A row that fails to read or save stops the import with its row
                                // number; the rows before it stay imported.
                                dalSubScore.Add(item, true);
                            }
                            catch (Exception ex)
                            {
                                // The message names the row position counted as above and keeps
                                // the original exception as the inner exception.
                                throw new ApplicationException("第" + rows + "行导入失败：" + ex.Message, ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 计算合格率
        /// </summary>
        public double CalculatePassRate(int examid, double passScore, bool exceptAbsent)
        {
            // Returns the percentage of this exam's answer sheets whose objective score reaches
            // passScore. With exceptAbsent set, only sheets at or above the 考试答卷未通过审核 exam state
            // are counted.
            Filter_AnswerSheet filter = new Filter_AnswerSheet() { ExamID = examid };
            if (exceptAbsent)
            {
                filter.ExamState_GE = Enum_ExamState.考试答卷未通过审核;
            }
            var exam = examBLL.RetrieveExamById(examid);
            var examList = (new AnswerSheetDAL()).FindBy(
                filter.ConvertToQuery(), new string[] { "ObjectiveScore", "ExamID", "SubjectiveScore", "SubPassed" }).ToList();

            // Only the objective score is compared with the pass score given; SubPassed is fetched
            // but not used here.
            var PassAnswerSheet = examList.Count(item => item.ExamID == examid
                && item.ObjectiveScore.GetValueOrDefault() >= passScore);
            // For example, 7 passing out of 9 gives 0.7778 after rounding, then about 77.78. With
            // no sheets, the division is 0.0 / 0, and the result is NaN.
            var TotalAnswerSHeet = examList.Count(item => item.ExamID == examid);

            return (Math.Round((PassAnswerSheet * 1.0) / TotalAnswerSHeet, 4)) * 100;
        }

        /// <summary>
        /// Builds a certificate package for students who passed and did not cheat. It writes an
        /// .xls listing them and copies their photos into a folder named after the exam under
        /// filepath. It then compresses that folder and returns the archive path through
        /// FullFileName. When nothing matches the filter, no files are written.
        /// </summary>
        public Enum_Result ExportCertificate(Filter_AnswerSheet f_answersheet, out List<AnswerSheet> AnswerSheets, string filepath, out string FullFileName)
        {
            FullFileName = "";
            var result = Enum_Result.得到空列表;
            if (f_answersheet.ExamID == null)
            {
                throw new Framework.Model.PropertyException("考试ID不能为空");
            }
            if (filepath.Length == 0)
            {
                throw new Framework.Model.PropertyException("目标位置未指定");
            }

            //导出文件

            var fields = new string[] { "UserID", "StudentName", "ObjectiveScore", "SubjectiveScore", "PaperScore", "SubPassed", "ExamSessionID", "StudentState", "CenterStudentState" };

            Query query = new Query();
            query.AddAndCriterion(f_answersheet.GetCriterions());
            query.AddOrderByClause(new OrderByClause(fields[2], false));
            query.AddOrderByClause(new OrderByClause(fields[3], false));

            ExamBLL bll = new ExamBLL();
            var exam = bll.RetrieveExamById(f_answersheet.ExamID.Value);


            AnswerSheets = AnswerSheetBLL.answerSheetDAL.FindBy(query, fields).ToList();

            if (AnswerSheets.Count > 0)
            {
                // Passing means the objective score reaches the exam's PassScore and SubPassed is
                // true; a missing score counts as 0.
                var PaseValue = AnswerSheets.Where(item => item.ObjectiveScore.GetValueOrDefault() >= exam.PassScore.GetValueOrDefault() && item.SubPassed == true);

                ExamStudent stu;
                ExamStudentBLL examStuBLL = new ExamStudentBLL();

                // filepath is joined by plain string concatenation, so it needs its own trailing
                // separator.
                var filespath = filepath + exam.ExamName+"合格证\\";

                FullFileName = exam.ExamName + "_合格证.xls";

                FullFileName = filespath + FullFileName;
                //生成Excel文档到照片Temp目录

                //新建Temp目录
                
                var FileTempPath = filespath + "照片";
                // The photo folder is deleted recursively and created again, so photos from an
                // earlier run do not remain.
                if (Directory.Exists(FileTempPath))
                {
                    Directory.Delete(FileTempPath, true);
                }
                Directory.CreateDirectory(FileTempPath);

                //查询场次列表
                var examSession = new ExamSessionBLL().RetrieveExamSessionsByExamId(exam.Id.Value);

                //获文件革概要信息
                DataTable dtDescripton = new DataTable();

                // These column names are also the headings written into the sheet, and each row
                // below fills them by name.
                dtDescripton.Columns.Add("考生姓名", typeof(string));
                dtDescripton.Columns.Add("身份证", typeof(string));
                dtDescripton.Columns.Add("金融机构", typeof(string));
                dtDescripton.Columns.Add("人行", typeof(string));
                dtDescripton.Columns.Add("考试合格时间", typeof(string));
                dtDescripton.Columns.Add("照片", typeof(string));

                ComGroupBLL ComBLLs = new ComGroupBLL();
                ComGroup SchoolCom;
                ComGroup PeopleCom;

                foreach (var answerSheet in PaseValue)
                {
                    // Cheating is detected the same way as in GetComment: the centre state comes
                    // first, then the student state, then on time by default.
                    if ((answerSheet.CenterStudentState ?? answerSheet.StudentState ?? Enum_StudentState.按时交卷) != Enum_StudentState.舞弊)
                    {
                        stu = examStuBLL.RetrieveStudentByExamIdAndUserId(exam.Id.Value, answerSheet.UserID.Value);
                        // The 金融机构 column comes from the student's school group, and the 人行 column
                        // from that group's parent.
                        SchoolCom = ComBLLs.Retrieve(stu.SchoolID.Value);
                        PeopleCom = ComBLLs.Retrieve(SchoolCom.Parent_ID.Value);
                        var newRow = dtDescripton.NewRow();
                        newRow["考生姓名"] = answerSheet.StudentName;
                        newRow["身份证"] = stu.StudentNum;
                        newRow["金融机构"] = SchoolCom.Name;
                        newRow["人行"] = PeopleCom.Name;
                        // The pass date is the start date of the student's exam session, formatted
                        // as yyyy-MM-dd.
                        newRow["考试合格时间"] = examSession.Where(item => item.Id == answerSheet.ExamSessionID.Value).FirstOrDefault().StartTime.Value.Date.ToString("yyyy-MM-dd");
                        newRow["照片"] = stu.StudentNum + ".jpg";
                        dtDescripton.Rows.Add(newRow);

                        // A photo is copied only when a file named after the student number exists
                        // under the exam's Register folder; the sheet row is added either way.
                        var PhotoPath = GlobleVariable.RootPath + "/Register/" + exam.Id.Value + "/" + stu.StudentNum + ".jpg";
                        if (File.Exists(PhotoPath))
                        {
                            File.Copy(PhotoPath, FileTempPath + "/" + stu.StudentNum + ".jpg");
                        }
                    }
                }
                WriteExcel.ExportToExcel(dtDescripton, FullFileName, "合格证");

                // FullFileName is replaced with the archive path, which is what the caller
                // receives.
                FullFileName = filepath + exam.ExamName + "合格证.zip";

                // Compresses the whole certificate folder, with the sheet and the photo subfolder,
                // into the archive beside it.
                Compressor.CompressDirectory(filespath, FullFileName, OutArchiveFormat.SevenZip, CompressionLevel.Normal);


                result = Enum_Result.得到实体列表;
            }
            else
            {
                result = Enum_Result.得到空列表;
            }

            return result;
        }

        /// <summary>
        /// Returns one page of an answer sheet's details in InnerIndex order, each with its problem
        /// loaded from fileDirectoryPath and its extended properties filled. sheet is always
        /// returned as null.
        /// </summary>
        public Enum_Result RetriveDetails(int AnswerSheetID, int RowsPerPage, int CurrentPageNO, out DataList<AnswerSheetDetail> answerSheetDetail, out AnswerSheet sheet, string fileDirectoryPath = "~/tmp")
        {
            answerSheetDetail = new DataList<AnswerSheetDetail>();
            sheet = null;
            List<AnswerSheetDetail> details = null;

            Filter_AnswerSheetDetail filter = new Filter_AnswerSheetDetail();

            ProblemBLL problemBLL = new ProblemBLL(this.CurrentUserId);


            List<int> _ids = new List<int>();
            _ids.Add(AnswerSheetID);

            filter.AnswerSheetIds = _ids;
            Query query = new Query();
            query.AddOrderByClause(new OrderByClause("InnerIndex", true));
            query.AddAndCriterion(filter.GetCriterions());
            int count = 0;
            // Same 1-based start row as Retrieve; count receives the total number of details for
            // the sheet.
            details = answerSheetDetailDAL.FindBy(query, (CurrentPageNO - 1) * RowsPerPage + 1, RowsPerPage, ref count).ToList();

            foreach (var item in details)
            {
                Problem problem = null;
                // Problems are loaded one at a time, one call per detail on the page.
                problemBLL.RetrieveDetail(item.ProbID.Value, out problem, fileDirectoryPath);
                item.ProblemInfo = problem;
            }

            //取得附属属性
            scoreStaticsBLL.InitExtendProperty(details);

            answerSheetDetail.data.rows = details;
            answerSheetDetail.count = count;

            return Enum_Result.得到实体列表;
        }

        /// <summary>
        /// Collects the distinct classes listed on an exam's sessions. The session class lists are
        /// joined into one comma-separated string and parsed into IDs. Those classes are then
        /// loaded. classs stays null when none are found, yet the result is still 得到实体列表.
        /// </summary>
        public Enum_Result GetClassesFromExamSession(int ExamID, out List<Classe> classs)
        {
            classs = null;
            Filter_ExamSession filter_examSession = new Filter_ExamSession();
            filter_examSession.ExamId = ExamID;
            var sessions = examSessionDal.FindBy(filter_examSession.ConvertToQuery()).ToList();

            string classes = "";

            // Each session's list gets a trailing comma so the lists join cleanly; the last comma
            // is removed afterwards.
            var action = new Action<ExamSession>(s => { classes += s.ExamClassList.AppendLastComma(); });
            sessions.ForEach(action);
            classes = classes.RemoveLastComma();

            var tmp = classes.GetIntList();
            var NewTmp = new List<int>();

            // Removes duplicates while keeping first-seen order: [1, 2, 2, 3] becomes [1, 2, 3].
            var action_New = new Action<int>(i =>
            {
                if (!NewTmp.Contains(i))
                {
                    NewTmp.Add(i);
                }
            });

            tmp.ForEach(action_New);

            Filter_Class filter_entityClass = new Filter_Class();
            filter_entityClass.IDs = NewTmp;

            var _classs = cclassDAL.FindBy(filter_entityClass.ConvertToQuery()).ToList();
            if (_classs != null && _classs.Count > 0)
            {
                classs = _classs;
            }



            return Enum_Result.得到实体列表;
        }

        /// <summary>
        /// Returns a student's answer for one detail: file bytes, type and name for
        /// file-programming problems, or the text answer for other types. It returns 得到空的答卷 when
        /// the relevant answer is null, and throws when the detail or the problem types cannot be
        /// loaded.
        /// </summary>
        public Enum_Result GetStudentAnswer(int AnswerSheetDetailID, out string StringAnswer, out byte[] FileAnswer, out string FileType, out string FileName)
        {
            StringAnswer = null;
            FileAnswer = null;
            FileType = "";
            FileName = "";

            AnswerSheetDetail theDetail;
            this.answerSheetDetailsBLL.Retrive(AnswerSheetDetailID, out theDetail);
            if (theDetail == null)
            {
                throw new ApplicationException("数据库数据错误");
            }

            //得到类型
            ProblemTypeBLL theProblemTypeBLL = new ProblemTypeBLL(this.CurrentUserId);
            DataList<ProblemType> theProblemTypes;
            theProblemTypeBLL.RetrieveAll(out theProblemTypes);
            if (theProblemTypes == null)
            {
                throw new ApplicationException("数据库数据错误");
            }
            // All problem types are loaded and the detail's type is picked out; Single throws
            // unless exactly one type matches.
            Enum_InputType? _examInputType = theProblemTypes.data.rows.Where(p => p.Id.Value == theDetail.ProblemTypeID).Single().InputType;

            //如果题目类型是文件，那么
            if (_examInputType == Enum_InputType.文件编程)
            {
                // Only the file fields are read for this input type; StringAnswer stays null.
                if (theDetail.StudentSubjectAnswer != null)
                {
                    FileAnswer = theDetail.StudentSubjectAnswer;
                    FileType = theDetail.StudentSubjectFileType;
                    FileName = theDetail.StudentSubjectFileName;
                }
                else
                {
                    return Enum_Result.得到空的答卷;
                }
            }
            else
            {
                if (theDetail.StudentObjectAnswer != null)
                {
                    StringAnswer = theDetail.StudentObjectAnswer;
                }
                else
                {
                    return Enum_Result.得到空的答卷;
                }
            }
            return Enum_Result.得到实体列表;
        }

        /// <summary>
        /// Lists exams whose results are finished, by forcing the end-time and judge-state
        /// conditions onto the caller's filter and delegating to ExamBLL.RetrieveBrief. It always
        /// returns 得到实体列表.
        /// </summary>
        public Enum_Result Retrieve(Filter_Exam f_exam, int rowsPerPage, int pageNum, ExamBLL.SortOrder sortOrder, out DataAdapter.DataList<Exams> result, string studentid = "")
        {
            var now = DateTime.Now;
            var examBll = new ExamBLL(this.CurrentUserId);
            // The end time is set to the current time; how RetrieveBrief compares it lies in
            // ExamBLL.
            f_exam.ExamEndTime = now;
            f_exam.JudgeState = Enum_ExamJudgeState.已结束;
            examBll.RetrieveBrief(f_exam, rowsPerPage, pageNum, sortOrder, out result,true);
            return Enum_Result.得到实体列表;
        }
    }
}
