/*
 * Builds the score statistics for one exam and can draw them as PNG charts. Retrieve is the main
 * path: it loads the exam and its answer sheets, narrows the sheets to a school or a class
 * depending on SystemInfo.Version, derives counts, rates, average, variance, per-problem error
 * details and knowledge point rates into one ScoreStatistics, and, when a picture folder is given,
 * hands the result to GetneratePic. GetneratePic draws the selected charts with System.Drawing,
 * saves them under one Guid prefix and writes the file paths back into the statistics. The
 * data-access objects and the knowledge point name cache are static, so every instance shares
 * them. The problem type list is loaded per instance in the constructor, and InitExtendProperty
 * depends on it.
 */
using BELDARIO.Exam.Common;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using Framework.Model;
using Framework.SQL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.ServiceModel;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 成绩统计类
    /// </summary>
    public class ScoreStaticsBLL: BLL_Root
    {
        /// <summary>
        /// 是否统计缺考成绩
        /// </summary>
        readonly bool WetherContainAbsentScore;
        /// <summary>
        /// Loads all problem types into allType once per instance, so InitExtendProperty can map
        /// each ProblemTypeID to an InputType without another query. WetherContainAbsentScore is
        /// assigned only when the argument is true; otherwise it keeps the default false.
        /// </summary>
        public ScoreStaticsBLL(int CurrentUserID, bool ContainAbsentScore = false):base(CurrentUserID)
        {
            // CurrentUserId is passed on to the ExamBLL, CClassBLL, GradeBLL and ProblemBLL
            // objects that later methods create.
            CurrentUserId = CurrentUserID;
            if (ContainAbsentScore)
            {
                this.WetherContainAbsentScore = ContainAbsentScore;
            }
            allType = problemTypeDAL.FindAll().ToList();
        }

        /// <summary>
        /// These fields are static, so one instance of each DAL serves every ScoreStaticsBLL
        /// object.
        /// </summary>
        static BELDARIO.Exam.SQLServerDAL.ProblemDAL problemDAL = new BELDARIO.Exam.SQLServerDAL.ProblemDAL();
        static BELDARIO.Exam.SQLServerDAL.ProblemTypeDAL problemTypeDAL = new BELDARIO.Exam.SQLServerDAL.ProblemTypeDAL();
        static BELDARIO.Exam.SQLServerDAL.KPDAL kpDAL = new BELDARIO.Exam.SQLServerDAL.KPDAL();
        static BELDARIO.Exam.SQLServerDAL.AnswerSheetDAL answerSheetDAL = new BELDARIO.Exam.SQLServerDAL.AnswerSheetDAL();
        static BELDARIO.Exam.SQLServerDAL.AnswerSheetDetailDAL answerSheetDetailDAL = new BELDARIO.Exam.SQLServerDAL.AnswerSheetDetailDAL();

        /// <summary>
        /// 所有知识点组成的字典
        /// </summary>
        static Dictionary<int, string> _KPs;
        /// <summary>
        /// This is built on first use and built again when knowledge points have been added or
        /// removed. It is not guarded against two threads building it at once.
        /// </summary>
        static Dictionary<int, string> KPs
        {
            get
            {
                // The rebuild test calls kpDAL.Count() on every read, so each lookup through KPs
                // costs one count query. If a knowledge point Id came back twice, Dictionary.Add
                // would throw ArgumentException.
                if (_KPs == null || _KPs.Count != kpDAL.Count())
                {
                    _KPs = new Dictionary<int, string>();
                    kpDAL.FindAll().ToList().ForEach(x =>
                    {
                        _KPs.Add(x.Id.Value, x.KPName);
                    });
                }
                return _KPs;
            }
        }

        /// <summary>
        /// Nothing is cached here: every read queries all problem types and builds a new
        /// dictionary. A repeated Id makes Add throw.
        /// </summary>
        static Dictionary<int, string> _probType
        {
            get
            {
                var res = new Dictionary<int, string>();
                problemTypeDAL.FindAll().ToList().ForEach(x =>
                {
                    res.Add(x.Id.Value, x.Name);
                });
                return res;
            }
        }

        /// <summary>
        /// Unlike the static DALs above, each instance gets its own copy of this DAL.
        /// </summary>
        TestedProblemIDAndHardRateInfoDAL testedProblemIDAndHardRateInfoDAL = new TestedProblemIDAndHardRateInfoDAL();

        /// <summary>
        /// 判断得分是否及格（得分率不低于0.6）
        /// </summary>
        Func<double?, double?, bool> passed = (score, problemScore) =>
        {
            // A missing full mark is treated as incomplete data and throws. A missing score only
            // counts as a fail.
            if (problemScore == null)
            {
                throw new PropertyException("答题分值无数据，数据库数据不完整");
            }
            if (score == null)
            {
                return false;
            }
            // Passing means at least 60 percent of the full mark. For example, 6 of 10 gives 0.6
            // and passes, while 5.5 of 10 gives 0.55 and fails.
            return score / problemScore >= 0.6;
        };

        Exams CurrentExam;
        /// <summary>
        /// Filled by the constructor. InitExtendProperty searches it by Id.
        /// </summary>
        List<ProblemType> allType;

        /// <summary>
        /// 按题型统计知识点下的得分率
        /// </summary>
        /// <param name="detailsOfTheKP">该知识点下的答题详情</param>
        /// <returns></returns>
        private List<ProblemType> GetProblemTypeRateByKPID(List<AnswerSheetDetail> detailsOfTheKP)
        {
            var res = new List<ProblemType>();
            // Marks input types that already have an entry, so each type yields one ProblemType.
            // Entries come out in the order in which each type first appears in detailsOfTheKP.
            var counted = new Dictionary<Enum_InputType, bool>();
            foreach (AnswerSheetDetail detail in detailsOfTheKP)
            {
                if (detail.InputType.HasValue)
                {
                    ProblemType problemType = new ProblemType();
                    Enum_InputType type = detail.InputType.Value;
                    problemType.InputType = type;
                    // Input types outside these five cases leave Name null, but they still get an
                    // entry and a rate.
                    switch (type)
                    {
                        case Enum_InputType.Radio:
                            problemType.Name = "单选题";
                            break;
                        case Enum_InputType.Mrq:
                            problemType.Name = "多选题";
                            break;
                        case Enum_InputType.Completion:
                            problemType.Name = "填空题";
                            break;
                        case Enum_InputType.Resume:
                            problemType.Name = "简述题";
                            break;
                        case Enum_InputType.Operate:
                            problemType.Name = "操作题";
                            break;
                    }
                    if (!counted.ContainsKey(detail.InputType.Value))
                    {
                        // The rate is computed over every detail of this type in the list, not
                        // only the current one. So the count is at least 1 and the division cannot
                        // be by zero.
                        var detailsOfType = detailsOfTheKP.Where(x => x.InputType == type).ToList();
                        // A detail counts as passing when it has a score and GetScoreLevels does
                        // not rate it None_pass. ProblemScore.Value is read for each scored
                        // detail, so a scored detail without a full mark throws
                        // InvalidOperationException. For example, 4 radio details with 3 above
                        // None_pass give 3 / 4 = 0.75; the cast to double keeps the fraction from
                        // being truncated to 0.
                        problemType.RateOfProblemType = (double)detailsOfType.FindAll(x =>
                            x.Score.HasValue &&
                            SystemSettingsBLL.GetScoreLevels(x.Score.Value, x.ProblemScore.Value) != Enum_ScoreLevels.None_pass).Count / detailsOfType.Count;
                        res.Add(problemType);
                        counted.Add(detail.InputType.Value, true);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// 获取年级下的所有班级
        /// </summary>
        /// <param name="GradeID"></param>
        /// <returns></returns>
        private List<Classe> GetCClassesByGrade(int GradeID)
        {
            Filter_Class filter = new Filter_Class();
            int schoolID = 0;
            // A single GetGradeCode call supplies both the grade code (its return value) and the
            // school (its out parameter), and the filter needs both.
            filter.GradeCode = new GradeBLL().GetGradeCode(GradeID, out schoolID);
            filter.SchoolID = schoolID;
            CClassBLL classBLL = new CClassBLL(CurrentUserId);
            List<Classe> classes;
            classBLL.Retrieve(filter, out classes, Enum_AcademicYearRange.All, true, true);
            return classes;
        }

        /// <summary>
        /// 获取学校下的所有年级
        /// </summary>
        /// <param name="SchoolID"></param>
        /// <returns></returns>
        private List<Grade> GetGradesBySchool(int SchoolID)
        {
            Filter_Grade filter = new Filter_Grade();
            filter.SchoolID = SchoolID;
            GradeBLL gradeBLL = new GradeBLL(CurrentUserId);
            List<Grade> grades;
            gradeBLL.Retrieve(filter, out grades);
            return grades;
        }

        /// <summary>
        /// 获取指定班级参与统计的答题卡
        /// </summary>
        /// <param name="ExamID"></param>
        /// <param name="KlassID"></param>
        /// <returns></returns>
        private List<AnswerSheet> GetAnswerSheetWillStaticsByKlass(int ExamID, List<int> KlassID)
        {
            Filter_AnswerSheet filter = new Filter_AnswerSheet();
            // The sheets are narrowed to the given exam and to the students of the listed classes
            // together.
            filter.StudentClass = KlassID;
            filter.ExamID = ExamID;
            return answerSheetDAL.FindBy(filter.ConvertToQuery(), null).ToList();
        }

        /// <summary>
        /// 根据答题卡ID获取答题详情
        /// </summary>
        /// <param name="SheetID"></param>
        /// <returns></returns>
        private List<AnswerSheetDetail> GetDetailsByAnswerSheetID(List<int> SheetID)
        {
            Filter_AnswerSheetDetail filter = new Filter_AnswerSheetDetail();
            filter.AnswerSheetIds = SheetID;
            Query query = new Query(false, null);
            // The detail filter's criteria are added to an otherwise empty query, so only the
            // sheet Id list constrains the result.
            query.AddAndCriterion(filter.GetCriterions());
            return answerSheetDetailDAL.FindBy(query, null, false).ToList();
        }

        /// <summary>
        /// 获取本試卷中最難題的ProblemID
        /// </summary>
        /// <returns>ProblemID</returns>
        public int[] GetHardestProblemID(int n,int ExamID)
        {
            var result = new List<int>();
            var rateInfo = GetInfos(ExamID);
            return result.ToArray<int>();
        }

        /// <summary>
        /// 获取统计需要的信息
        /// </summary>
        public IList<TestedProblemIDAndHardRateInfo> GetInfos(int ExamID)
        {
            return testedProblemIDAndHardRateInfoDAL.GetInfos(ExamID);
        }


        /// <summary>
        /// 获取本試卷中簡單題的ProblemID
        /// </summary>
        /// <returns>ProblemID</returns>
        public int[] GetEasyestProblemID(int n, int ExamID)
        {
            var result = new List<int>();
            // Statistics are refused until TheExamIsJudgeEnd reports that judging has finished.
            if (!TheExamIsJudgeEnd(ExamID))
            {
                throw new ApplicationException("阅卷为结束，暂不能统计");
            }
            return result.ToArray<int>();
        }

        /// <summary>
        /// 輔助方法：阅卷是否结束
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        private bool TheExamIsJudgeEnd(int ExamID)
        {
            var TheExam = new BELDARIO.Exam.SQLServerDAL.ExamDAL().FindBy(ExamID);
            Enum_ExamJudgeState JudgeState;
            var res = false;
            // A null JudgeState counts as not finished. Only the 已完成 state makes the result true.
            if (TheExam.JudgeState != null)
            {
                JudgeState = (Enum_ExamJudgeState)(TheExam.JudgeState);
                if (JudgeState == Enum_ExamJudgeState.已完成)
                {
                    res = true;
                }
            }
            return res;
        }



        /// <summary>
        /// 获取完整成绩统计
        /// </summary>
        /// <param name="f_ResultStatistics">统计结果筛选条件（如是否有机房等）</param>
        public Enum_Result Retrieve(Filter_ResultStatistics f_ResultStatistics, 
            out ScoreStatistics scoreStatistics,
            out List<float> Scores,
            out List<string> ProblemTypeNames
            , string FileDirectoryPath, string PicDir = "",
            GeneratePicOptions generatePicOptions = GeneratePicOptions.Bar| GeneratePicOptions.Pie|GeneratePicOptions.StarndardDistribution)
        {
            // The out values are set first, so the early return for no sheets leaves Scores and
            // ProblemTypeNames null and the statistics empty.
            Scores = null;
            scoreStatistics = new ScoreStatistics();
            ProblemTypeNames = null;
            Exams theExam = null;

            ExamBLL exambll = new ExamBLL(CurrentUserId);
            // The exam is loaded up front. Its times, name, duration and paper type are copied
            // into the result further down.
            exambll.RetrieveDetails(f_ResultStatistics.examID.Value, out theExam);
            ScoreStaticsDAL ScoreStaticsdal = new ScoreStaticsDAL();
            DetailsEqualityComparer detailequalityComparer = new DetailsEqualityComparer();
            SheetEqualityComparer sheetEqualityComparer = new SheetEqualityComparer();
            Filter_AnswerSheetWithUserInfo filter_AS = new Filter_AnswerSheetWithUserInfo() { ExamID = f_ResultStatistics.examID.Value };

            // Scope depends on the deployment. The Center version narrows by the school's group id
            // when one is given. The School version narrows by class when one is given. Otherwise
            // the whole exam is counted.
            if (SystemInfo.Version == SystemInfo.VersionType.Center && f_ResultStatistics.SchoolID.HasValue)
            {
                filter_AS.GroupID = f_ResultStatistics.SchoolID.Value;
            }
            else if (SystemInfo.Version == SystemInfo.VersionType.School)
            {
                if (f_ResultStatistics.ClassID.HasValue)
                {
                    filter_AS.ClassID = f_ResultStatistics.ClassID.Value;
                }
            }

            List<AnswerSheetWithUserInfo> answerSheet = GetSheetWithUserInfo(filter_AS).Distinct().ToList();

            // Without any sheet none of the statistics can be derived (Max, Min and First below
            // would throw on an empty list), so the method stops with this result code.
            if (answerSheet.Count == 0)//从这里是无答题卡的数据了
            {
                    return Enum_Result.AnswerSheetNoDataError;//由于组织类型不可知，返回这个
            }
            //answerSheet 包括所有学生。学生只应有一份试卷，但存储过程返回的数据中却产生了多份，以下会进行筛选×
            var scoreList = answerSheet.Select(a => (float)(a.ObjScore ?? 0) + (float)(a.SubScore ?? 0));
            var scores = scoreList.ToList(); //所有分数

            // The sample size is a runtime setting read as text and converted. If it cannot be
            // parsed as an integer, Convert.ToInt32 throws.
            int SampleSize = Convert.ToInt32(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.SampleSizeKey));
            int length = scores.Count;
            // Above the sample size, each score gets a random key from rand.Next(1, length), which
            // lies between 1 and length − 1, and the list is sorted by that key. This reorders the
            // scores but keeps all of them. For example, with 5 scores the keys are drawn from 1
            // to 4, and equal keys keep their input order because OrderBy is stable.
            if (length > SampleSize)
            {
                var rand = new Random();
                Scores = scores
                    .OrderBy(x =>
                    {
                        int iRan = rand.Next(1, length);
                        return iRan;
                    }).ToList();//超过抽样界限，进行随机拆样
            }
            else
            {
                Scores = scores;//享受无抽样的科研美大虾
            }

            // FileDirectoryPath is only passed through to ProblemBLL.RetrieveDetail, which loads
            // each problem's details.
            scoreStatistics.ErrorDetails = GetErrorDetails(f_ResultStatistics.examID.Value, FileDirectoryPath);

            // Sheets with ExamState 3 or lower feed the absent list and the absent rate. Sheets
            // above 3 count as arrived.
            var ASAll = answerSheet.Where(r => r.ExamState.Value <= 3).ToList();
            scoreStatistics.ActualArriveStudents = answerSheet.Where(r => r.ExamState.Value > 3 ).Distinct().ToList().Count;
            // Manual and automatic hand-ins split on IsManulSubmit. A missing flag counts as
            // automatic.
            scoreStatistics.ActiveHandInStudents = answerSheet.Where(r => r.IsManulSubmit.HasValue && r.IsManulSubmit.Value).Count();
            scoreStatistics.AutoHandInStudents = answerSheet.Where(r => !r.IsManulSubmit.HasValue || r.IsManulSubmit.Value == false).Distinct().Count();
            scoreStatistics.AbsentStudentUserID = ASAll.Select(x => x.StudentId.Value).ToList();
            //由于枚舉沒有人數，這裡要自己算一下
            //从希望的统计中筛选缺考的
            scoreStatistics.RateOfAbsent = ((double)ASAll.Count / (double)answerSheet.Count);
            // Average and variance use every sheet's total, not the reordered Scores list.
            // GetAverageScore returns 0 for an empty list.
            scoreStatistics.AverageScore = (double)GetAverageScore(scoreList.ToList());
            scoreStatistics.VarianceOfClass = (double)GetVarianceOfClass(scoreList.ToList());

            if(SystemInfo.Version == SystemInfo.VersionType.School)
            {
                if(f_ResultStatistics.ClassID.HasValue)
                {
                    scoreStatistics.ClassID = f_ResultStatistics.ClassID.Value;
                }
            }

            scoreStatistics.ExamStartTime = theExam.ExamStartTime;
            scoreStatistics.ExamEndTime = theExam.ExamEndTime;
            scoreStatistics.ExamName = theExam.ExamName;
            // ExamTime is in minutes and must be set. For example, 90 becomes 1:30:00.
            scoreStatistics.ExamSessionTimeSpan = new TimeSpan(0, theExam.ExamTime.Value, 0);

            // Only random papers look up a paper parameter set by PaperSolution, and it supplies
            // ExamSolution when it is found.
            if (theExam.PaperType == Enum_PaperType.随机卷)
            {
                scoreStatistics.PaperType = "随机卷";
                PaperParamDAL paraDAL = new PaperParamDAL();
                PaperParamBasic paran = null;

                paran = paraDAL.FindBy(theExam.PaperSolution.Value);
                if (paran != null)
                {
                    scoreStatistics.ExamSolution = paran.Name;
                }
            }
            // Whatever the branch above did, the displayed paper type ends up as the description
            // text of the PaperType enum.
            scoreStatistics.PaperType = EnumDescription.ToDescription(theExam.PaperType);

            // Each sheet's total is rated against that sheet's own full mark, so PaperScore must
            // be set on every sheet. GetScoreLevels decides which of the four bands a total falls
            // in.
            scoreStatistics.ExceptionalStudents = answerSheet.Where(x =>
            SystemSettingsBLL.GetScoreLevels((x.ObjScore ?? 0) + (x.SubScore ?? 0), x.PaperScore.Value) == Enum_ScoreLevels.Exceptional).Count();

            scoreStatistics.WellStudents = answerSheet.Where(x =>
            SystemSettingsBLL.GetScoreLevels((x.ObjScore ?? 0) + (x.SubScore ?? 0), x.PaperScore.Value) == Enum_ScoreLevels.Well).Count();

            scoreStatistics.GeneralStudents = answerSheet.Where(x =>
            SystemSettingsBLL.GetScoreLevels((x.ObjScore ?? 0) + (x.SubScore ?? 0), x.PaperScore.Value) == Enum_ScoreLevels.General).Count();

            scoreStatistics.FailStudents = answerSheet.Where(x =>
            SystemSettingsBLL.GetScoreLevels((x.ObjScore ?? 0) + (x.SubScore ?? 0), x.PaperScore.Value) == Enum_ScoreLevels.None_pass).Count();

            int gradeID = 0;
            ExamBLL examBLL = new ExamBLL();
            examBLL.GetAcademicStartYearByExamID(f_ResultStatistics.examID.Value, out gradeID);

            // Max and Min are safe here because the earlier check ensures at least one sheet.
            scoreStatistics.MaxScore = answerSheet.Max(x => (x.ObjScore ?? 0) + (x.SubScore ?? 0));
            scoreStatistics.MinScore = answerSheet.Min(x => (x.ObjScore ?? 0) + (x.SubScore ?? 0));

            // The full mark is taken from the first sheet, so all sheets in scope are expected to
            // share one paper score.
            scoreStatistics.PaperScore = answerSheet.First().PaperScore.Value;
            // Each band rate divides its count by all sheets in scope. For example, 10 exceptional
            // students out of 40 sheets give 0.25.
            scoreStatistics.RateOfExceptional = (double)scoreStatistics.ExceptionalStudents / answerSheet.Count;
            scoreStatistics.RateOfWell = (double)scoreStatistics.WellStudents / answerSheet.Count;
            scoreStatistics.RateOfGeneral = (double)scoreStatistics.GeneralStudents / answerSheet.Count;
            scoreStatistics.RateOfNonePass = (double)scoreStatistics.FailStudents / answerSheet.Count;
            scoreStatistics.ShouldArriveStudents = answerSheet.Distinct().Count();

            // The same scoping rule as the sheet filter. SaID holds the school id in the Center
            // version and the class id in the School version, or stays null for the whole exam.
            int? SaID = null;
            if (SystemInfo.Version == SystemInfo.VersionType.Center && f_ResultStatistics.SchoolID.HasValue)
            {
                SaID = f_ResultStatistics.SchoolID.Value;
            }
            else if (SystemInfo.Version == SystemInfo.VersionType.School)
            {
                if (f_ResultStatistics.ClassID.HasValue)
                {
                    SaID = f_ResultStatistics.ClassID.Value;
                }
            }

            // The knowledge point rates are read back from stored statistics for this exam and
            // scope. They are not recomputed from the sheets above.
            scoreStatistics.KnowledgePointOfRate = GetKpRate(f_ResultStatistics.examID.Value,  SaID);

            List<int> AbsentStudentUserIDs = null;
            GetAbsentStudent(f_ResultStatistics.examID.Value, out AbsentStudentUserIDs, SaID);

            // Charts are drawn only when a folder is given. The method receives the statistics by
            // ref and writes the chart file paths into them.
            if (!string.IsNullOrEmpty(PicDir))//如果要生成图片
            {
                GetneratePic(ref scoreStatistics, Scores, PicDir, generatePicOptions);
            }
            return Enum_Result.CommonSuccess;

        }

        private void GetneratePic(ref ScoreStatistics scoreStatistics, List<float> Scores, string PicDir,
            GeneratePicOptions generatePicOptions)
        {


            // An empty PicDir is rejected before any file work starts.
            if (string.IsNullOrEmpty(PicDir))
            {
                throw new ApplicationException("图片路径未指定");
            }
            if (Directory.Exists(PicDir) == false)
            {
                // The existence check is repeated after creation so that a folder which still
                // cannot be found stops the method before any chart is drawn.
                Directory.CreateDirectory(PicDir);
                if (Directory.Exists(PicDir) == false)
                {
                    throw new ApplicationException("指定的图片路径不存在");
                }
            }
            // The file names below are joined to the folder by plain string concatenation. So the
            // folder must end with the directory separator (the charts are saved by the native
            // GDI+, which takes the path as it is).
            if (PicDir.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
            {
                PicDir += Path.DirectorySeparatorChar;
            }

            // One Guid prefixes every file written by this call. The charts of one run therefore
            // share a name stem, and runs into the same folder do not overwrite each other.
            Guid g = Guid.NewGuid();

            if ((generatePicOptions & GeneratePicOptions.Bar) == GeneratePicOptions.Bar)
            {
                // The bar chart uses every score in Scores and the paper's full mark.
                StatisticsGraph sg = new StatisticsGraph(Scores, 10, scoreStatistics.PaperScore.Value);
                Bitmap barGraph = sg.GetBargraph(800, 480, "分", "人数", "宋体");
                string BarFile = PicDir + g + "Bar.png";
                barGraph.Save(BarFile, System.Drawing.Imaging.ImageFormat.Png);
                scoreStatistics.BarGraphFilePath = BarFile;
            }

            //生成圖片
            if ((generatePicOptions & GeneratePicOptions.Pie) == GeneratePicOptions.Pie)
            {
                // The pie slices are the four band counts computed in Retrieve. Each of those
                // counts must already be set, because .Value is read.
                Dictionary<string, double> fourRateValue = GetFourRateValue(scoreStatistics.ExceptionalStudents.Value
                    , scoreStatistics.WellStudents.Value
                    , scoreStatistics.GeneralStudents.Value
                    , scoreStatistics.FailStudents.Value);
                string pieFile = PicDir + g + "Pie.png";

                Bitmap bitmap = GetPieGraph(495, 280, fourRateValue, 100);
                bitmap.Save(pieFile, System.Drawing.Imaging.ImageFormat.Png);
                scoreStatistics.PieGraphFilePath = pieFile;
            }

            // Retrieve's default options do not include Broken, so this chart appears only when a
            // caller asks for it.
            if ((generatePicOptions & GeneratePicOptions.Broken) == GeneratePicOptions.Broken)
            {
                //生成折线图
                string broken = PicDir + g + "Broken.png";

                Bitmap brokenBitmap = GetBrokenLineGraph(800, 480, Scores, scoreStatistics.PaperScore.Value);
                brokenBitmap.Save(broken, System.Drawing.Imaging.ImageFormat.Png);
                scoreStatistics.BrokenGraphFilePath = broken;
            }

            if((generatePicOptions& GeneratePicOptions.StarndardDistribution)== GeneratePicOptions.StarndardDistribution)
            {
                string standardDistribution = PicDir + g + "StarndardDistribution.png";


                try
                {
                    // Any exception while building or saving the distribution chart is swallowed.
                    // StandardDistributionGraphFilePath then stays unset, while the other charts
                    // are already saved.
                    MathX mx = new MathX(Scores.ConvertAll<double>(x => x));
                    Bitmap standardDistributionBitmap = mx.GetGaussianDistributionGraph(800, 480, scoreStatistics.PaperScore.Value);
                    standardDistributionBitmap.Save(standardDistribution, System.Drawing.Imaging.ImageFormat.Png);
                    scoreStatistics.StandardDistributionGraphFilePath = standardDistribution;
                }
                catch (Exception)
                {

                    
                }
            }
        }



        /// <summary>
        /// 获取缺考的学生ID集
        /// </summary>
        /// <param name="examid"></param>
        /// <param name="absentUserIDs"></param>
        /// <returns></returns>
        public Enum_Result GetAbsentStudent(int examid, out List<int> absentUserIDs, int? classid = null)
        {
            // The list starts empty, so callers get an empty list rather than null on both return
            // paths.
            absentUserIDs = new List<int>();
            Exams theExam = null;
            ExamBLL ebll = new ExamBLL(CurrentUserId);
            ebll.RetrieveDetails(examid, out theExam);
            // An exam that cannot be found is reported with the same code that Retrieve uses when
            // no sheets are found.
            if (theExam == null)
                return Enum_Result.AnswerSheetNoDataError;

            // Absent students are collected only for exams in 正常考试 mode. Other modes return
            // success with the empty list.
            if (theExam.ExamMode == Enum_ExamMode.正常考试)
            {
                Filter_AnswerSheet f_as = new Filter_AnswerSheet();
                f_as.ExamID = examid;
                // Absence is selected by exam state, with ZXMakeup as the filter's bound. When a
                // class is given, the same query is also narrowed to that class.
                f_as.ExamState_LE = Enum_ExamState.ZXMakeup;
                if (classid != null)
                {
                    f_as.StudentClass = new List<int>() { classid.Value };
                }
                IList<AnswerSheet> notEnterWrongs = answerSheetDAL.FindBy(f_as.ConvertToQuery(), null);
                if (notEnterWrongs.Count > 0)
                {
                    // A sheet with no UserID contributes 0, so the list keeps one entry per
                    // matching sheet.
                    absentUserIDs = notEnterWrongs.Select(x =>
                    {
                        if (x.UserID == null)
                        {
                            return 0;
                        }
                        else
                        {
                            return x.UserID.Value;
                        }
                    }).ToList();
                }
            }
            return Enum_Result.CommonSuccess;
        }



        /// <summary>
        /// 获取知识点之得分率列表[good]  扩充：根据不同组织架构返回不同得分率
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        List<KPRate> GetKpRate(int ExamID,int? GroupID=null)
        {
            var res = new List<KPRate>();
            Filter_ScoreStatisticsResult filter = new Filter_ScoreStatisticsResult();
            filter.ExamId = ExamID;
            filter.GroupID = GroupID;
            // With no group, GroupIDIsNull is also set on the filter, so the query is built for
            // the null-group case instead of only leaving GroupID empty.
            if(GroupID==null)
            {
                filter.GroupIDIsNull = true;
            }

            var kpscorestatisticsresults = new ScoreStaticsDAL().FindBy(filter.ConvertToQuery());
            if (kpscorestatisticsresults.Count>0)
            {
                //得分率算法 （平均分之和）/总分 [rate]
                
                kpscorestatisticsresults.ToList().ForEach(x =>
                {
                    // Knowledge point names come from the shared KPs cache. A KpID that is missing
                    // from the knowledge point table throws KeyNotFoundException. The averages are
                    // copied straight from the stored row without any recalculation.
                    res.Add(new KPRate
                    {
                        KPID=x.KpID.Value,
                        KPName = KPs[x.KpID.Value],
                        ScoreOfKP = x.KpTotalScore,
                        RateOfKP = x.KpScoringAvg,
                        RateOfHard = x.KpHardScoringAvg,
                        RateOfGenerate = x.KpGeneralScoringAvg,
                        RateOfEasy = x.KpEasyScoringAvg,
                        KpRadioScoringAvg = x.KpRadioScoringAvg,
                        KpMrqScoringAvg = x.KpMrqScoringAvg,
                        KpOperateScoringAvg = x.KpOperateScoringAvg,
                        KpCompletionScoringAvg = x.KpCompletionScoringAvg,
                        KpJudgeScoringAvg = x.KpJudgeScoringAvg,
                        KpResumeScoringAvg = x.KpResumeScoringAvg,
                        KpTypeScoring = x.KpTypeScoring
                    });
                }
                );
            }

            return res;
        }

        /// <summary>
        /// 获取[完整的答题卡]数据 根据过滤器Filter_AnswerSheetWithUserInfo
        /// </summary>
        /// <param name="filter_AS"></param>
        /// <returns></returns>
        List<AnswerSheetWithUserInfo> GetSheetWithUserInfo(Filter_AnswerSheetWithUserInfo filter_AS)
        {
            // The whole filtered result is materialised at once. Retrieve then removes duplicates
            // with Distinct, which relies on the element type's equality.
            return new AnswerSheetWithUserInfoDAL().FindBy(filter_AS.ConvertToQuery()).ToList();
        }




        #region 生成图表
        /// <summary>
        /// 生成折线图
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="Scores">学生分数GID集合</param>
        /// <param name="TotalScore">试卷总分</param>
        /// <param name="Title">图表名称</param>
        /// <param name="familyName">字体名称</param>
        /// <param name="space">margin为物理空间，padding为逻辑空间</param>
        /// <returns></returns>
        public Bitmap GetBrokenLineGraph(int Width, int Height, List<float> Scores, int TotalScore, string Title = "", string familyName = "宋体", float margin = 30, float padding = 8)
        {
            Bitmap BrokenLineGraph = new Bitmap(Width, Height);
            Graphics graph = Graphics.FromImage(BrokenLineGraph);
            graph.Clear(Color.White);
            graph.SmoothingMode = SmoothingMode.HighQuality;
            graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            graph.PixelOffsetMode = PixelOffsetMode.HighQuality;

            //物理空间的宽和高
            float physicalWidth = Width - margin * 2;
            float physicalHeight = Height - margin * 2;

            //逻辑空间的宽和高
            float logicalWidth = physicalWidth - padding * 2;
            // With the defaults (800×480, margin 30, padding 8), the physical area is 740×420 and
            // the logical plotting area is 724×404, with its top-left corner at (38, 38).
            float logicalHeight = physicalHeight - padding * 2;
            PointF left = new PointF(margin + padding, margin + padding); //逻辑空间左上角
            PointF leftBottom = new PointF(margin + padding, margin + padding + logicalHeight); //逻辑空间左下角
            PointF bottom = new PointF(margin + padding + logicalWidth, margin + padding + logicalHeight); //逻辑空间右下角

            graph.DrawLine(Pens.Black, left, leftBottom);
            graph.DrawLine(Pens.Black, leftBottom, bottom);

            // Each axis gets a small arrowhead drawn as two short lines from its end point: 4 px
            // to each side and 7 px back along the axis.
            PointF arrow = new PointF(left.X - 4, left.Y + 7);//坐标轴左箭头顶点
            PointF arrow1 = new PointF(left.X + 4, left.Y + 7);//坐标轴左箭头顶点
            PointF arrow2 = new PointF(bottom.X - 7, bottom.Y - 4);//坐标轴右箭头顶点
            PointF arrow3 = new PointF(bottom.X - 7, bottom.Y + 4);//坐标轴右箭头顶点
            graph.DrawLine(Pens.Black, left, arrow);
            graph.DrawLine(Pens.Black, left, arrow1);
            graph.DrawLine(Pens.Black, bottom, arrow2);
            graph.DrawLine(Pens.Black, bottom, arrow3);


            PointF f = new PointF(left.X - 23, left.Y - 17);
            PointF f1 = new PointF(bottom.X - 17, bottom.Y + 10);
            graph.DrawString("分数(分)", new Font(familyName, 11), Brushes.Black, f);
            graph.DrawString("学生", new Font(familyName, 11), Brushes.Black, f1);

            // Each score gets one equal step along the x axis, and the first point sits one step
            // right of the y axis. For example, 724 px and 10 scores give 72.4 px per point, and
            // the last point lands on the right end of the axis.
            float divX = logicalWidth / Scores.Count;  //横坐标X的刻度间隔
            float x = leftBottom.X;//在X轴上自增的变量
            List<PointF> points = new List<PointF>(); //折点集合

            foreach (var i in Scores)
            {
                x += divX;
                float xReal = x;
                // Scores map linearly so that the full mark reaches 90 percent of the logical
                // height. For example, a score of 50 out of 100 with a height of 404 sits 404 ×
                // 0.9 × 0.5 = 181.8 px above the x axis.
                float yReal = leftBottom.Y - i * logicalHeight*0.9f / TotalScore;
                var HeightOfPoint = new PointF(xReal, yReal);

                graph.DrawEllipse(Pens.Black, xReal, yReal, 2, 2);
                // A score of exactly 0 is plotted without a value label.
                if (i != 0)
                    graph.DrawString(i.ToString("f2"), new Font(familyName, 9), Brushes.Black, HeightOfPoint);
                points.Add(HeightOfPoint);
            }
            for (int k = 0; k < points.Count - 1; k++)
            {
                // A segment is skipped only when both of its end points lie on the x axis, so runs
                // of zero scores leave a gap in the line.
                if (points[k].Y == leftBottom.Y && points[k + 1].Y == leftBottom.Y)//如果连续两个分数点是0，一额那就不再画线了
                {
                    continue;
                }
                graph.DrawLine(Pens.LightGray, points[k], points[k + 1]);
            }

            //平均分
            float avgScore = (float)Scores.Average();
            float avgScore_X = left.X;
            float avgScore_Y = leftBottom.Y - (float)avgScore * logicalHeight*0.9f / TotalScore;
            var avgLeft = new PointF(avgScore_X, avgScore_Y);
            var avgRight = new PointF(avgScore_X + logicalWidth, avgScore_Y);
            // A zero average draws no line, but its label is still written at the axis.
            if (avgScore != 0)//快乐的小判断
            {
                graph.DrawLine(Pens.DarkOrange, avgLeft, avgRight);
            }//结束了快乐不了的小判断

            //这是满分线
            var fullScore = new PointF(left.X, leftBottom.Y - TotalScore * logicalHeight*0.9f / TotalScore);
            // The full-mark point always sits at 90 percent of the logical height, whatever
            // TotalScore is, because the score and the divisor cancel out.
            graph.DrawEllipse(Pens.Black, fullScore.X, fullScore.Y, 2, 2);
            fullScore.X -= 30;
            fullScore.Y -= 7;
            graph.DrawString(TotalScore.ToString(), new Font(familyName, 12, FontStyle.Bold), Brushes.Black, fullScore);

            //平均分
            PointF avgScoreTxt = new PointF(avgLeft.X - 36, avgLeft.Y - 7);
            graph.DrawString(avgScore.ToString("f2"), new Font(familyName, 12, FontStyle.Bold), Brushes.Black, avgScoreTxt);

            float variance = ExtendMethod.GetVariance(Scores);
            // The summary row sits 8 px below the x axis and starts 30 percent of the way along
            // it. The fixed x offsets of 40 to 240 px leave room for each label and number at
            // these font sizes.
            PointF resultF = new PointF(leftBottom.X + logicalWidth * 0.3f, leftBottom.Y + 8);
            graph.DrawString("满分：", new Font(familyName, 11), Brushes.Black, resultF);
            graph.DrawString(TotalScore.ToString(), new Font(familyName, 12, FontStyle.Bold), Brushes.Black, resultF.X + 40, resultF.Y);
            graph.DrawString("；平均分：", new Font(familyName, 11), Brushes.Black, resultF.X + 70, resultF.Y);
            graph.DrawString(avgScore.ToString("f2"), new Font(familyName, 12, FontStyle.Bold), Brushes.Black, resultF.X + 140, resultF.Y);
            graph.DrawString("；方差：", new Font(familyName, 11), Brushes.Black, resultF.X + 183, resultF.Y);
            graph.DrawString(variance.ToString("f2"), new Font(familyName, 12, FontStyle.Bold), Brushes.Black, resultF.X + 240, resultF.Y);

            //上标题
            PointF f2 = new PointF(left.X + logicalWidth * 0.4f, left.Y - 15);
            graph.DrawString(Title, new Font(familyName, 13, FontStyle.Bold), Brushes.Black, f2);

            return BrokenLineGraph;
        }

        /// <summary>
        /// 获取成绩分布比直方图[班级、年级、学校分析--班级、年级、平均分 右侧饼图 下面成绩分布的直方图]
        /// </summary>
        /// <param name="width"></param>
        /// <param name="heigh"></param>
        /// <param name="familyName"></param>
        /// <param name="data"></param>
        /// <param name="PaperScore"></param>
        /// <returns></returns>
        public Bitmap GetBarGraph(int width, int heigh, string familyName, Dictionary<string, double> data, int PaperScore)
        {


            // A null data dictionary returns null instead of a bitmap.
            if (data != null)
            {
                Bitmap bitmap = new Bitmap(width, heigh);
                Graphics graph = Graphics.FromImage(bitmap);
                graph.Clear(Color.White);
                graph.SmoothingMode = SmoothingMode.HighQuality;
                graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                graph.PixelOffsetMode = PixelOffsetMode.Half;

                // The largest value sets the scale for every bar.
                double maxHeight = 0;
                foreach (var item in data)
                {
                    if (Convert.ToDouble(item.Value.ToString()) > maxHeight)
                    {
                        maxHeight = Convert.ToDouble(item.Value.ToString());
                    }
                }
                var startPointOfX = new PointF(width * 0.15f / 2, heigh - 25);//x轴线起点
                var endPointOfX = new PointF(startPointOfX.X + width * 0.85f, startPointOfX.Y);//x轴线终点

                graph.DrawLine(Pens.Black, startPointOfX, endPointOfX);

                // The 85 percent wide axis is split into 9 equal slots, and the first bar starts
                // one slot in from the left end. Each item uses one slot for its bar and one as a
                // gap, so four items fill slots 1 to 8. For example, a width of 800 gives slots of
                // about 75.6 px.
                var f_X1 = width * 0.85f * (1f / 9) + width * 0.15f / 2;
                var barSize_width = width * 0.85f * (1f / 9);//上一步的1/9，主要原因是分9个区，结果是一个bar的宽度

                foreach (var item in data)
                {
                    // Bars scale so that the largest value reaches 85 percent of the bitmap
                    // height. For example, with a height of 480 the tallest bar is 408 px and a
                    // value half as large is 204 px.
                    var bar_heigh = ((float)item.Value * 0.85f * heigh / (float)maxHeight);
                    //左x轴的值
                    graph.FillRectangle(new SolidBrush(Color.FromArgb(70, 161, 187)),
                    f_X1, heigh - 25 - bar_heigh - 1, barSize_width, (float)item.Value * 0.85f * heigh / (float)maxHeight);
                    //左x轴的刻度
                    graph.DrawLine(Pens.Black, f_X1, startPointOfX.Y, f_X1, startPointOfX.Y + 3);

                    // The count label sits 18 px above the top of its bar, and the key is written
                    // under the axis at the bar's left edge.
                    graph.DrawString(item.Value.ToString() + "（人）", new Font(familyName, 11), Brushes.Black, f_X1 - 4, heigh - 25 - bar_heigh - 1 - 18);
                    //x轴上的字符串
                    graph.DrawString(item.Key.ToString(), new Font(familyName, 11), Brushes.Black, f_X1, startPointOfX.Y + 3);
                    // The x position moves forward twice per item: once past the bar to draw its
                    // right tick, and once past the gap to reach the next bar.
                    f_X1 = f_X1 + barSize_width;
                    //右x轴的刻度
                    graph.DrawLine(Pens.Black, f_X1, startPointOfX.Y, f_X1, startPointOfX.Y + 3);
                    f_X1 = f_X1 + barSize_width;
                }
                // After the loop, the x position is one slot past the last gap. Moving back one
                // slot puts the axis caption in that gap.
                graph.DrawString("（等级）", new Font(familyName, 11), Brushes.Black, f_X1 - barSize_width + 3, startPointOfX.Y + 3);
                return bitmap;
            }
            return null;
        }
        /// <summary>
        /// 生成饼状图
        /// </summary>
        /// <param name="width"></param>
        /// <param name="heigh"></param>
        /// <param name="familyName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Bitmap GetPieGraph(int width, int heigh, Dictionary<string, double> data, int radius = 100, string familyName = "宋体")
        {
            Bitmap bitmap = new Bitmap(width, heigh);
            Graphics graph = Graphics.FromImage(bitmap);//画布
            graph.Clear(Color.White);
            graph.SmoothingMode = SmoothingMode.HighQuality;
            graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            graph.PixelOffsetMode = PixelOffsetMode.Half;

            // Legend entries are drawn top to bottom, starting at (10, 20), each one 30 px below
            // the last. Each entry is a 45×16 colour box with its key 50 px to the right.
            var RectLegendF = new PointF(10, 20);
            var RecLegendSize = new SizeF(45, 16);
            var TextLegendF = new PointF(RectLegendF.X + 50, RectLegendF.Y);
            foreach (var item in data)
            {
                RectangleF r = new RectangleF(RectLegendF, RecLegendSize);
                graph.FillRectangle(new SolidBrush(getColor(item.Key.ToString())), r);  //图例

                graph.DrawString(item.Key.ToString(), new Font(familyName, 11), Brushes.Black, TextLegendF);
                RectLegendF.Y += 30;
                TextLegendF.Y += 30;
            }
            // The pie's bounding box starts 90 px to the right of the legend text column (x = 150
            // with the default legend) and 35 px from the top. Its size is 2 × radius on each
            // side.
            var f = new Point(Convert.ToInt32(TextLegendF.X + 90), 35);//饼坐标

            // Despite the names, startAngle collects the sum of all values and serves as the
            // divisor, while HeightOffset is the angle each slice starts from. HeightOffset begins
            // at 30 degrees and grows by each sweep.
            float startAngle = 0;//各项数值之和
            float HeightOffset = 30;//扇形的起始角度
            float scanAngle = 0;//扇形扫过的角度（B的值 由A的值算出 计算公式是 B=A*360/Total）
            var ps = new Size(radius * 2, radius * 2);

            var bounds = new Rectangle(f, ps);
            foreach (var item in data)
            {
                startAngle += float.Parse(item.Value.ToString());
            }

            foreach (var item in data)
            {

                // Each slice sweeps its share of 360 degrees. For example, counts of 5, 10, 15 and
                // 10 (total 40) give 45, 90, 135 and 90 degrees. The first slice then runs from 30
                // to 75 degrees.
                scanAngle = float.Parse(item.Value.ToString()) / startAngle * 360;
                graph.DrawPie(Pens.White, bounds, HeightOffset, scanAngle);
                // The white outline is drawn first and the fill goes over it.
                graph.FillPie(new SolidBrush(getColor(item.Key.ToString())), bounds, HeightOffset, scanAngle);
                PointF center = new PointF(f.X + radius, f.Y + radius);  //中点 固定点

                //放置文字的地方
                double r1 = radius + 25;//最大半径
                // The label is placed at radius + 25 on the slice's middle angle. GDI+ measures
                // angles clockwise with y pointing down, so the angle is turned into 360 − angle
                // and the y offset is subtracted from the centre.
                double x2 = r1 * Math.Cos((360 - HeightOffset - scanAngle / 2) * Math.PI / 180);
                double y2 = r1 * Math.Sin((360 - HeightOffset - scanAngle / 2) * Math.PI / 180);
                double x3 = x2 + center.X;
                double y5 = center.Y - y2;

                var mainF = new PointF(float.Parse(x3.ToString()), float.Parse(y5.ToString()));
                // These shifts test the signs of the absolute label coordinates x3 and y5, and
                // nudge the text left or down by fixed pixel amounts.
                if (x3 >= 0 && y5 >= 0) { mainF.X -= 35; }//系统绘图坐标与数学坐标不同，因而需要重新计算位置
                if (x3 <= 0 && y5<= 0) { mainF.Y += 30; }
                if (x3 >= 0 && y5 <= 0) { mainF.X -= 15; }
                // Slices with no students draw no label.
                if (scanAngle != 0)
                {
                    // The percentage is the slice's share of the full circle. For example, a 90
                    // degree sweep shows as 25.00% under the "p2" format.
                    graph.DrawString(item.Key.ToString() + " " + (scanAngle / 360).ToString("p2") + "（" + item.Value.ToString() + "人）", new Font(familyName, 11), Brushes.Black, mainF);
                }
                HeightOffset += scanAngle;
            }
            return bitmap;

        }

        /// <summary>
        /// Keys are matched by substring and checked in this order, so a later match replaces an
        /// earlier one. A key that matches none of them is drawn white.
        /// </summary>
        private Color getColor(string scoreLevel)
        {
            Color c = Color.White;

            if (scoreLevel.Contains("优秀"))//#39869B,#46A1B9,#7CBBCF,#B5D4E0
            {
                c = Color.FromArgb(57, 134, 155);
            }
            if (scoreLevel.Contains("良好"))
            {
                c = Color.FromArgb(70, 161, 185);
            }
            if (scoreLevel.Contains("一般"))
            {
                c = Color.FromArgb(124, 187, 207);
            }
            if (scoreLevel.Contains("不及格"))
            {
                c = Color.FromArgb(181, 212, 224);
            }
            return c;
        }

        /// <summary>
        ///  返回成绩等级的数量集合<优秀、良好、一般、不及格>
        /// </summary>
        /// <param name="ExceptionalStudentsCount"></param>
        /// <param name="WellStudentsCount"></param>
        /// <param name="GeneralStudentsCount"></param>
        /// <param name="FailStudentsCount"></param>
        /// <returns></returns>
        Dictionary<string, double> GetFourRateValue(int ExceptionalStudentsCount, int WellStudentsCount, int GeneralStudentsCount, int FailStudentsCount)
        {
            // These four keys are the ones getColor recognises, so every legend box and slice gets
            // its band colour.
            Dictionary<string, double> keyValuePairs = new Dictionary<string, double>()
            {
                {"优秀",ExceptionalStudentsCount },
                {"良好" ,WellStudentsCount},
                {"一般" ,GeneralStudentsCount},
                {"不及格" , FailStudentsCount }
            };
            return keyValuePairs;
        }

        #endregion

        #region 成绩统计吧啦信息

        /// <summary>
        /// 计算包含每个试卷考生的成绩方差
        /// </summary>
        /// <param name="StudentScores"></param>
        /// <returns></returns>
        float GetVarianceOfClass(List<float> StudentScores)
        {
            // GetVariance is an extension method on List<float>, and the same helper is used when
            // the line chart prints its variance.
            return StudentScores.GetVariance();
        }
        /// <summary>
        /// 计算包含每个试卷考生的平均分
        /// </summary>
        /// <param name="StudentScores"></param>
        /// <returns></returns>
        float GetAverageScore(List<float> StudentScores)
        {
            // The guard returns 0 because Average would throw on an empty list.
            if(StudentScores.Count==0)
            {
                return 0;
            }

            return StudentScores.Average();
        }

        /// <summary>
        /// 获取试卷所有题的错误详情
        /// </summary>
        /// <param name="ExamID"></param>
        /// <returns></returns>
        List<ErrorDetail> GetErrorDetails(int ExamID, string FileDirectoryPath)
        {
            // Each row links an answer detail to a knowledge point id, and the rows are grouped
            // per problem below.
            var list = new AnswerSheetDetailWithKpIdDAL().GetASDWithKPID(ExamID).ToList();
            var res = new List<ErrorDetail>();
            foreach (var item in list.GroupBy(x => x.ProID.Value))//全部分组
            {

                ErrorDetail model = new ErrorDetail();
                model.ProbID = item.Key;
                // Only the first row of each group supplies the knowledge point, so a problem is
                // listed under a single knowledge point here. A KpId missing from KPs throws.
                foreach (AnswerSheetDetailWithKpId problem in item)//只循环第一次（能还有其他方法呢）
                {
                    model.KpID = problem.KpId.Value;
                    model.KpName = KPs[problem.KpId.Value];
                    break;
                }
                model.DetailCount = item.Count();
                model.SubmitCount = item.Where(x => x.HasSubmit == true).Count();
                // A missing score counts as 0, so any row scoring below its full mark is an error,
                // whether or not it was submitted.
                model.ErrorCount = item.Where(x => (x.Score ?? 0) < x.ProblemScore.Value).Count();
                res.Add(model);
            }
            res.ForEach(x =>
            {
                // A problem that nobody submitted gets ErrorRate −1 and CurrentDifficulty 1. The
                // −1 places it last in the descending sort at the end.
                if (x.SubmitCount == 0)
                {
                    x.ErrorRate = -1;
                    x.CurrentDifficulty = 1;
                }
                else
                {
                    // For example, 2 errors with 8 submissions give an ErrorRate of 0.25 and a
                    // CurrentDifficulty of 0.75.
                    x.ErrorRate = (double)x.ErrorCount / (double)x.SubmitCount;
                    x.CurrentDifficulty = 1 - x.ErrorRate;
                }
            });
            
            ProblemBLL ProbBLL = new ProblemBLL(CurrentUserId);
            Model.Entity.Problem probInfo = null;
            res.ForEach(x =>
            {
                probInfo = null;
                // RetrieveDetail runs once per problem. Its result is expected to be non-null,
                // because its counters are read straight after.
                ProbBLL.RetrieveDetail(x.ProbID, out probInfo, FileDirectoryPath);
                x.ProbInfo = probInfo;
                int wrongCount = probInfo.WrongCount.GetValueOrDefault();
                int rightCount = probInfo.RightCount.GetValueOrDefault();
                // TotalDifficulty is the problem's stored right share over all recorded answers,
                // with 1 when none are recorded. For example, 30 right and 10 wrong give 0.75.
                if (wrongCount + rightCount == 0)
                {
                    x.TotalDifficulty = 1;
                }
                else
                {
                    x.TotalDifficulty = (double)rightCount / (double)(wrongCount + rightCount);
                }
                x.ExpectedDifficulty = probInfo.Difficulty.GetValueOrDefault();
            });


            // Problems come back ordered from the highest error rate down.
            return res.OrderByDescending(x => x.ErrorRate).ToList();
        }

        /// <summary>
        /// 初始化答题详情的题型、难度和知识点信息
        /// </summary>
        /// <param name="details"></param>
        public void InitExtendProperty(List<AnswerSheetDetail> details)
        {
            // An empty list is only traced. The method still runs, queries for no problems and
            // changes nothing.
            Trace.WriteLineIf(details.Count == 0, "答题列表为空");


            // A null ProbID becomes 0 for the query. Duplicates are removed, so each problem is
            // fetched once.
            var probs = GetProblem(details.ConvertAll(x => x.ProbID ?? 0).Distinct().ToList());

            details.ForEach(x =>
            {
                // First throws if a detail's problem was not returned by the query.
                var p = probs.Where(_p => _p.Id == x.ProbID).First();
                try
                {
                    // A detail whose ProblemTypeID matches no entry in allType makes First throw.
                    // The exception is swallowed and InputType stays as it was.
                    x.InputType = allType.Where(_ptype => _ptype.Id == x.ProblemTypeID).First().InputType;
                }
                catch (Exception)
                {
                    //无答题
                }

                // Difficulty must be set on the problem, because .Value is read. The level enum
                // comes from SystemSettingsBLL.
                x.DifficultyLevel =SystemSettingsBLL.GetDegreeEnum(p.Difficulty.Value); //难度信息
                // KPIDs is taken from the problem, so every detail of the same problem gets the
                // same knowledge point ids.
                x.KPIDs = p.KPIDs; //知识点信息

            });
        }

        /// <summary>
        /// 从题库数据库获取传入ProID数组的所有题目，用于统计、详情等
        /// </summary>
        /// <param name="ProbID"></param>
        /// <returns></returns>
        private List<Problem> GetProblem(List<int> ProbID)
        {
            var filter = new Filter_Problem();
            filter.ProblemIds = ProbID;

            Query query = new Query(false, null);
            query.AddAndCriterion(filter.GetCriterions());
            // Only the problem id list constrains the query, so the result has one entry per
            // stored problem that matches an id.
            return problemDAL.FindBy(query).ToList();
        }

        /// <summary>
        /// 生成图表选项
        /// </summary>
        [Flags]
        public enum GeneratePicOptions
        {
            /// <summary>
            /// Each option is a distinct bit (1, 2, 4, 8), so options combine with |. Retrieve's
            /// default of Bar | Pie | StarndardDistribution is 13.
            /// </summary>
            Bar=1,
            Broken=1<<1,
            Pie=1<<2,
            StarndardDistribution=1<<3
        }
        #endregion

    }
}
