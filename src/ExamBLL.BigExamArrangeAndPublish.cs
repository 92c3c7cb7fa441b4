/*
 * Arranges and publishes a large, multi-center exam. Auto-arrangement loads the exam's centers,
 * schools, rooms and session times, clears any earlier arrangement, has a provider chosen by the
 * arrangement mode fill answer sheets, and moves the exam state through OnArrange to Arranged. If
 * that fails, it rolls back to NotCreatedYet. Publishing pages through those answer sheets,
 * generates papers and answer-sheet details, updates exam problems and scoring data, and moves the
 * state through OnPublish to PublishFinished. If publishing fails, it returns to Arranged. Test
 * cards are generated afterwards in either case. Helpers build exams, sessions and centers and
 * check that session times fall inside the exam window without overlapping.
 */
using DataAdapter;
using Framework.Model;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.BizModel;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace BELDARIO.Exam.BLL
{
    public partial class ExamBLL : ExamBLLBase
    {
        /// <summary>
        /// Returns true when at least one Normal-state exam has this name. When an id is passed,
        /// that exam is left out of the match through IdNotEqual, so an exam being edited does not
        /// clash with its own name.
        /// </summary>
        private bool CheckExamNameExist(string examName, int? examId = null)
        {
            var filter = new Filter_Exam
            {
                ExamName = examName,
                IdNotEqual = examId,
                State = Enum_State.Normal
            };

            return examDAL.Count(filter.ConvertToQuery()) > 0;
        }

        /// <summary>
        /// Builds an unsaved session that spans the whole exam window, with both counters at zero.
        /// For example, class ids [3, 5, 8] are stored as the list "3,5,8".
        /// </summary>
        private ExamSession GetDefaultExamSession(Exams exam, IEnumerable<int> examClassesIds)
        {
            var classIdsString = string.Join(",", examClassesIds);
            return new ExamSession
            {
                StartTime = exam.ExamStartTime,
                EndTime = exam.ExamEndTime,
                Name = "默认场次",
                State = Enum_ExamSessionState.Available,
                ExamClassList = classIdsString,
                ExamName = exam.ExamName,
                ExamId = exam.Id,
                CompleteCount = 0,
                ActualStudentCount = 0,
            };
        }

        private int AddExamSession(ExamSession examSession)
        {
            var examSessionDAL = new ExamSessionDAL();
            return examSessionDAL.Add(examSession, true);
        }

        /// <summary>
        /// Fills in the creation fields and resets the judging and progress counters. UseExistRoom
        /// is set to false only when it is null, so a caller's explicit choice is kept. The
        /// separate-create mode starts the exam as NotCreatedYet instead of Created.
        /// </summary>
        private void GetDefaultExamProperty(Exams exam, bool isSepCreateMode = false)
        {
            exam.CreatedTime = DateTime.Now;
            exam.CreaterID = CurrentUserId;
            if (!exam.UseExistRoom.HasValue)
                exam.UseExistRoom = false;
            exam.State = Enum_State.Normal;
            exam.JudgedSheetCount = 0;
            exam.ActualStudentCount = 0;
            exam.CompletedCount = 0;
            exam.JudgeState = Enum_ExamJudgeState.NotJudge;
            if (isSepCreateMode)
            {
                exam.ExamState = Enum_ExamState.NotCreatedYet;
            }
            else
            {
                exam.ExamState = Enum_ExamState.Created;
            }
        }

        private void GetDefaultBigExamProperty(Exams bigExam)
        {
            GetDefaultExamProperty(bigExam);
            // This must come after the defaults, because the defaults would otherwise leave a null
            // value as false. Big exams always use existing rooms.
            bigExam.UseExistRoom = true;
        }

        private Enum_Result Create(Exams exam, IEnumerable<int> classIds, params ExamSession[] examSessions)
        {
            // Always reports Success; any failure inside CreateExam reaches the caller as an
            // exception rather than as a result code.
            CreateExam(exam, classIds, examSessions); 
            return Enum_Result.Success; 
        }

        private List<ExamRoom> GetRoomsByExamCenterID(int examCenterId)
        {
            return ExamRoomBLL.GetInstance.RetrieveExamRoomsByExamCenterId(examCenterId);
        }

        private Exams GetExamInfoFromBigExam(BigExam bigExam)
        {
            // Copies only the scheduling, paper and scoring settings from the big exam. Identity,
            // state and counters come from GetDefaultExamProperty below, in the non-separate mode,
            // so the copy starts as Created.
            var exam = new Exams
            {
                ExamPassword = bigExam.ExamPassword,
                ExamMode = bigExam.ExamMode,
                ExamStartTime = bigExam.ExamStartTime,
                ExamEndTime = bigExam.ExamEndTime,
                ExamTime = bigExam.ExamTime,
                MinTime = bigExam.MinTime,
                ExamName = bigExam.ExamName,
                PaperSolution = bigExam.PaperSolution,
                LatestEnterTime = bigExam.LatestEnterTime,
                MultiNotAllRightScore = bigExam.MultiNotAllRightScore,
                PaperType = bigExam.PaperType,
                ExamNote = bigExam.ExamNote,
                JudgeType = bigExam.JudgeType
            };
            GetDefaultExamProperty(exam);
            return exam;
        }

        /// <summary>
        /// Takes an object so it can be started as a thread or callback with an AutoArrangeParams
        /// payload. Callers learn the outcome through Result: IsCompleted is set on both paths, and
        /// Errors is filled only on failure.
        /// </summary>
        private void AutoArrangeStudents(object autoArrangeParams)
        {
            var arrangeParams = (AutoArrangeParams)autoArrangeParams;
            SystemBiz.GetThreadPermission();
            var examId = arrangeParams.ExamId;
            var asynResult = arrangeParams.Result;
            var totalStudents = 0;
            var examSessionCount = 0;
            var answerSheets = new List<AnswerSheet>();
            try
            {
                var exam = examDAL.FindBy(examId);
                var bigExam = GetBigExamFromExam(exam);
                bigExam.ExamCenters = GetExamCenters(examId);
                bigExam.ExamSessionsTime = GetBigExamSessionTime(examId);
                // The state is marked OnArrange before any data is removed, and the previous
                // arrangement is cleared, so re-running the arrangement starts from an empty set
                // of admins, sessions, packages and answer sheets.
                SetState(examId, Enum_ExamState.OnArrange);
                ClearArrangedData(examId);
                var paperScoreAndIds = GetPaperScoreAndPaperId(bigExam); //获取不同type的试卷集合
                var mobileOptionalQuestinFullScore = (int)new AnswerSheetDetailsBLL(CurrentUserId).GetMRQFullScore(bigExam.Id.Value, 1);
                // The allowance for a partly right multiple-choice answer is the configured rate
                // times the full score, truncated to an int. For example, rate 0.5 with full score
                // 7 gives 3.5, stored as 3.
                var totalMobileOptionalQuestinNotExactlyRightFullScore = (int)(Convert.ToDouble(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.MCQ_NotExactlyRight_ScoreRateKey)) *
                                                                               mobileOptionalQuestinFullScore);

                IAutoArrangement autoArrangeProvider = null;
                // A null mode falls back to RandomMode, so exams without a stored mode are
                // arranged randomly.
                if (exam.ArrangeMentMode.GetValueOrDefault(Enum_ArrangeMentMode.RandomMode) ==
                    Enum_ArrangeMentMode.RandomMode)
                {
                    autoArrangeProvider = new ArrangeByRandom();
                }
                else if (exam.ArrangeMentMode.GetValueOrDefault(Enum_ArrangeMentMode.RandomMode) ==
                    Enum_ArrangeMentMode.ArrangeWithClassInConjunction)
                {
                    autoArrangeProvider = new ArrangeByClass();
                }
                else if (exam.ArrangeMentMode.GetValueOrDefault(Enum_ArrangeMentMode.RandomMode) ==
                         Enum_ArrangeMentMode.ByNewMode)
                {
                    autoArrangeProvider = new ArrangeByNewClassMode();
                }

                // Every center appends to the same answer-sheet list and the same session counter,
                // passed by ref, and returns its student count, which is summed here. All sheets
                // are then saved in one bulk call after the last center.
                bigExam.ExamCenters.ForEach((examCenter) =>
                {
                    totalStudents += autoArrangeProvider.AutoArrange(examCenter, bigExam, paperScoreAndIds, bigExam.ExamSessionsTime, ref answerSheets, ref examSessionCount,asynResult);
                });
                new AnswerSheetBLL().AddAnswerSheets(answerSheets);
                CompleteExamInfo(bigExam.Id.Value, totalStudents, totalMobileOptionalQuestinNotExactlyRightFullScore, examSessionCount);
                SetState(examId, Enum_ExamState.Arranged);
                WriteLog(Enum_AllOperaion.BigExamAdmin, "自动编排成功");
            }
            catch (Exception ex)
            {
                // Rollback order: the partial arrangement is removed first, then the exam goes
                // back to NotCreatedYet, so it can be arranged again.
                ClearArrangedData(examId);
                SetState(examId, Enum_ExamState.NotCreatedYet);
                WriteLog(Enum_AllOperaion.BigExamAdmin, ex.Message);
                asynResult.Errors = new string[] { ex.Message };
            }
            finally
            {
                asynResult.IsCompleted = true;
            }
        }

        /// <summary>
        /// Removes the exam's big-exam admin users along with their user accounts, marks the
        /// sessions as deleted, and removes the packages and the answer sheets.
        /// </summary>
        private void ClearArrangedData(int examId)
        {
            // The admins are read before they are deleted, because their UserID values are needed
            // afterwards to delete the matching user accounts.
            var bigAdminBLL = new BigExamAdminBLL();
            var bigAdminFilter = new Filter_BigAdmin
            {
                ExamID = examId
            };
            var userIdList = bigAdminBLL.RetrieveByExamId(examId);
            var userBLL = new UserBLL();
            var userIdToDelete = userIdList.ConvertAll((admin) => admin.UserID.Value);
            bigAdminBLL.Delete(bigAdminFilter);
            userBLL.Delete(userIdToDelete.ToArray());

            var examSessionBLL = new ExamSessionBLL();
            var examSessionFilter = new Filter_ExamSession
            {
                ExamId = examId
            };
            // Sessions are only marked deleted, while packages and answer sheets are removed
            // outright.
            examSessionBLL.DeleteLogically(examSessionFilter);

            var packageFilter = new Filter_Package
            {
                ExamID = examId
            };
            var packageBLL = new PackageBLL();
            packageBLL.Delete(packageFilter);
            new AnswerSheetDAL().Remove(new Filter_AnswerSheet { ExamID = examId }.ConvertToQuery());
        }

        /// <summary>
        /// Takes a boxed int exam id so it can run as a thread or callback. Answer sheets are read
        /// in batches of up to 2000, with only their id, school id and student id columns.
        /// </summary>
        private void DistributePapersForBigExam(object examid)
        {
            var examId = (int)examid;
            var exam = examDAL.FindBy(examId);
            PaperParamDAL paperParamDAL = new PaperParamDAL();
            PaperGenerating paperGnerating = null;
            var pageRecord = 2000;
            AnswerSheetDAL answerSheetDAL = new AnswerSheetDAL();
            var answerSheetDetailQuery = new Filter_AnswerSheet { ExamID = examId }.ConvertToQuery();
            var totalRecord = 0;
            var pageIndex = 1;
            // The test-card link is the configured CurrentUrl setting followed by
            // "/testCard.html?".
            var urlWithParam = ConfigurationManager.AppSettings["CurrentUrl"] + $"/testCard.html?";
            try
            {
                List<PaperProblem>[] papersInAnswerSheet;
                IList<int> selectedProblemIds = new List<int>();

                do
                {
                    // The state is set to OnPublish on every pass of the loop, not just once
                    // before it.
                    SetState(examId, Enum_ExamState.OnPublish);
                    var answerSheets = answerSheetDAL.FindBy(answerSheetDetailQuery, pageIndex, pageRecord,
                             ref totalRecord, new string[] { "id", "schoolId", "StudentId" }).ToList();
                    var pageCount = answerSheets.Count;
                    // Simple papers are generated from the exam's paper parameters, one per sheet
                    // in this batch. Any other paper type loads the unified paper and also records
                    // its problem ids.
                    if (exam.PaperType == Enum_PaperType.SimplePaper)
                    {
                        paperGnerating = new PaperGenerating(paperParamDAL.FindBy(exam.PaperSolution.Value));
                        papersInAnswerSheet = CreatePapers(exam.PaperSolution.Value, pageCount, paperGnerating);  
                    }
                    else
                    {
                        var uniPaperSolutionBLL = new UniPaperSolutionBLL(CurrentUserId);
                        UniPaper uniPaper;
                        uniPaperSolutionBLL.RetrieveDetails(exam.PaperSolution.Value, out uniPaper);
                        exam.UniPaper = uniPaper;
                        papersInAnswerSheet = CreatePapers(exam.UniPaper, pageCount); 
                        // PapersCollection is a comma-separated list of problem ids: "12,40,7"
                        // becomes [12, 40, 7]. An entry that is not a number makes int.Parse
                        // throw, which sends control to the rollback below.
                        selectedProblemIds = exam.UniPaper.PapersCollection.Split(',').ToList()
                                                                   .ConvertAll((item) => int.Parse(item));
                    }



                    // The id list and school id list come from the same answer-sheet list, so
                    // position i in each refers to the same sheet and to the i-th generated paper.
                    var answerSheetIds = answerSheets.ConvertAll((item) => item.Id.Value);
                    var answerSheetSchoolIds = answerSheets.ConvertAll((item) => item.SchoolId.Value);
                    AddAnswerSheetDetails(exam.Id.Value, answerSheetIds,
                                          papersInAnswerSheet,
                                          selectedProblemIds,
                                          answerSheetSchoolIds);

                    // pageIndex advances by the number of rows just fetched. For example, with
                    // 4500 sheets, fetching 2000 moves it from 1 to 2001, and the loop continues
                    // while it is not past totalRecord.
                    pageIndex += pageCount;



                } while (pageIndex <= totalRecord);

                // Only the unified-paper path fills selectedProblemIds, so exam paper, problem and
                // knowledge-point setup runs only for that path. InitExamKP uses the score item
                // ids that UpdateExamProblems returns.
                if (selectedProblemIds.Count > 0)
                {
                    var examPaperBLL = new ExamPaperBLL();
                    examPaperBLL.UpdateExamPaper(examId, selectedProblemIds);
                    var examProbemsBLL = new ExamProblemsBLL();
                    var examScoreItemIds = examProbemsBLL.UpdateExamProblems(examId, selectedProblemIds);
                    var schoolIds = RetrieveSchoolIdInExam(examId);
                    var examKpBLL = new ExamKPBLL();
                    examKpBLL.InitExamKP(examId, schoolIds, examScoreItemIds);
                }

                var schoolExamScoreInfoBLL = new SchoolExamScoreInfoBLL();
                schoolExamScoreInfoBLL.Init(examId);
                SetState(examId, Enum_ExamState.PublishFinished);
                AddCurrentUserAsCurrentExamManager(examId);
                WriteLog(Enum_AllOperaion.BigExamAdmin, "发布考试成功");
            }
            catch (Exception ex)
            {
                // On failure, the exam goes back to Arranged and the answer-sheet details written
                // so far are removed, using the same per-exam answer-sheet filter. The answer
                // sheets themselves are kept.
                SetState(examId, Enum_ExamState.Arranged);

                var answerSheetDetailDAO = new AnswerSheetDetailDAL();
                answerSheetDetailDAO.Remove(answerSheetDetailQuery);
                WriteLog(Enum_AllOperaion.BigExamAdmin, ex.Message);
            }

            // Test cards are created even when publishing failed. Their errors are only logged and
            // never change the exam state.
            try
            {
                CreateTestCards(exam, urlWithParam);
            }
            catch (Exception ex)
            {
                WriteLog(Enum_AllOperaion.BigExamAdmin, ex.Message);
            }
        }

        /// <summary>
        /// Writes one test card per student of the exam into the directory "testcards/{examId}"
        /// under the root path, creating that directory if needed.
        /// </summary>
        public void CreateTestCards(Exams exam, string url)
        {
            var examId = exam.Id.Value;
            var students = new ExamStudentBLL().RetrieveStudentsByExamID(examId);
            var testcardPath = GlobleVariable.RootPath + "/testcards/" + examId;
            if (!Directory.Exists(testcardPath))
            {
                Directory.CreateDirectory(testcardPath);
            }
            foreach (var item in students)
            {
                // An exception for one student is discarded, so the remaining students still get
                // their cards.
                try
                {
                    TestCardCreater.ExportTestCard(exam, item, testcardPath, url);
                }
                catch (Exception)
                { }
            }
        }

        private ExamCenter GetExamCenterFromBigExamCenter(BigExam.ExamCenter bigExamCenter, int examId)
        {
            return new ExamCenter
            {
                ExamId = examId,
                SchoolId = bigExamCenter.ExamCenterSchoolID
            };
        }

        private SchoolAttachToExamcenter GetSchoolFromExamSchool(BigExam.ExamSchool examSchool, int examCenterId, int examId)
        {
            return new SchoolAttachToExamcenter
            {
                ExamCenterId = examCenterId,
                SchoolId = examSchool.SchoolID,
                StudentsCount = examSchool.StudentsCount,
                ExamId = examId,
                SessionTimeId = examSchool.SessionTimeId
            };
        }

        /// <summary>
        /// For each center, its existing school attachments are removed and replaced with the given
        /// schools. The center's StudentCount is then saved as the sum of those schools'
        /// StudentsCount values. One ExamCenter object is reused for every save, with only Id and
        /// StudentCount set. If at least one center is processed, the exam goes back to
        /// NotCreatedYet so it has to be arranged again; an empty list leaves the state unchanged.
        /// </summary>
        private void CreateExamCenters(List<BigExam.ExamCenter> examCenters, int examId)
        {
            var examCenterDal = new ExamCentersDAL();
            var schoolAttachToExamCenterDal = new SchoolAttachToExamcenterDAL();
            var filter = new Filter_SchoolAttachToExamcenter();
            var totalStudent = 0;
            var updateCenter = new ExamCenter();
            bool changed = false;
            examCenters.ForEach((bigExamCenter) =>
            {
                totalStudent = 0;
                filter.ExamcenterId = bigExamCenter.ID;
                schoolAttachToExamCenterDal.Remove(filter.ConvertToQuery());

                bigExamCenter.ExamSchools.ForEach((school) =>
                {
                    var schoolAttachToExamCenter = GetSchoolFromExamSchool(school, bigExamCenter.ID, examId);
                    schoolAttachToExamCenterDal.Add(schoolAttachToExamCenter);
                    // StudentsCount.Value throws when a school has no count, which stops the loop
                    // part way through.
                    totalStudent += schoolAttachToExamCenter.StudentsCount.Value;
                });
                updateCenter.Id = bigExamCenter.ID;
                updateCenter.StudentCount = totalStudent;
                examCenterDal.Save(updateCenter);
                changed = true;

            });
            if (changed)
            {
                SetState(examId, Enum_ExamState.NotCreatedYet);
            }
        }

        /// <summary>
        /// Converts the exam's stored session times into plain id, start and end values. Any row
        /// with a null id or time makes .Value throw.
        /// </summary>
        private List<BigExam.BigExamSessionsTime> GetBigExamSessionTime(int examID)
        {
            var bigExamSessionTimes = new List<BigExam.BigExamSessionsTime>();
            RetrieveSessionTime(examID, out DataList<SessionTime> sessionTimes);
            sessionTimes.data.rows.ForEach((sessionTime) =>
            {
                bigExamSessionTimes.Add(new BigExam.BigExamSessionsTime
                {
                    Id = sessionTime.Id.Value,
                    StartTime = sessionTime.StartTime.Value,
                    EndTime = sessionTime.EndTime.Value
                });
            });
            return bigExamSessionTimes;
        }

        /// <summary>
        /// Builds the arrangement view of every center in the exam: its school attachments with
        /// their total student count, its rooms and its name. The DAL result is cast with as, so it
        /// must be a List&lt;ExamCenter&gt;.
        /// </summary>
        private List<BigExam.ExamCenter> GetExamCenters(int bigExamID)
        {
            var filter = new Filter_ExamCenter();
            filter.ExamId = bigExamID;
            var examCenters = new ExamCentersDAL().FindBy(filter.ConvertToQuery()) as
                                  List<ExamCenter>;
            var bigexamCenters = new List<BigExam.ExamCenter>();

            examCenters.ForEach((examCenter) =>
            {
                var bigexampCenter = new BigExam.ExamCenter();
                bigexampCenter.ID = examCenter.Id.Value;
                bigexampCenter.ExamCenterSchoolID = examCenter.SchoolId.Value;
                bigexampCenter.ExamSchools = GetSchoolAttachToExamCenter(examCenter.Id.Value,
                                                                          out int totalStudentCount);
                bigexampCenter.TotalStudents = totalStudentCount;
                bigexampCenter.ExamRooms = GetRoomsByExamCenterID(examCenter.Id.Value);
                bigexampCenter.Name = examCenter.Name;
                bigexamCenters.Add(bigexampCenter);
            });
            return bigexamCenters;
        }

        /// <summary>
        /// The total is built up as a side effect inside ConvertAll, so it is final only after the
        /// conversion finishes. A null SessionTimeId becomes 0.
        /// </summary>
        private List<BigExam.ExamSchool> GetSchoolAttachToExamCenter(int examCenterID, out int totalStudentCount)
        {
            var filter = new Filter_SchoolAttachToExamcenter();
            filter.ExamcenterId = examCenterID;
            var schoolAttachToExamCenters = new SchoolAttachToExamcenterDAL().FindBy(filter.ConvertToQuery()).ToList();
            var total = 0;
            var result = schoolAttachToExamCenters.ConvertAll(attachschool =>
            {
                total += attachschool.StudentsCount.Value;
                return new BigExam.ExamSchool
                {
                    SchoolID = attachschool.SchoolId.Value,
                    StudentsCount = attachschool.StudentsCount.Value,
                    SessionTimeId = attachschool.SessionTimeId.GetValueOrDefault()
                };
            });
            totalStudentCount = total;
            return result;
        }

        /// <summary>
        /// Checks new session times against the exam window and against each other. The exam is
        /// taken from the first item's ExamID. Each start must be at or after the exam start, and
        /// each end at or before the exam end. An empty list passes with no checks.
        /// </summary>
        private void CheckSessionTimeProperties(List<SessionTime> sessionTimes)
        {
            if (sessionTimes.Count > 0)
            {
                var exam = examDAL.FindBy(sessionTimes[0].ExamID.Value);
                sessionTimes.ForEach((sessionTime) =>
                {
                    if (!sessionTime.ExamID.HasValue)
                        throw new PropertyException($"存在对象未指定考试编号");
                    if (!sessionTime.StartTime.HasValue)
                        throw new PropertyException($"存在对象未指定开始时间");
                    if (sessionTime.StartTime < exam.ExamStartTime)
                        throw new PropertyException($"场次时间开始时间必须大于考试开始时间({exam.ExamStartTime.Value.ToString("yyyy-MM-dd HH:mm:ss")})");
                    if (sessionTime.EndTime > exam.ExamEndTime)
                        throw new PropertyException($"场次时间结束时间必须小于考试结束时间({exam.ExamEndTime.Value.ToString("yyyy-MM-dd HH:mm:ss")})");
                });
                CheckSessinoTimeLegal(sessionTimes, sessionTimes[0].ExamID.Value);
            }
        }

        /// <summary>
        /// Overlap check at minute granularity. The exam's stored session times and the new ones
        /// are laid on one array, one slot per minute from the earliest start to the latest end.
        /// Each session marks the minutes in [start, end), and a minute that is already marked
        /// throws. For example, 9:00–10:00 and 10:00–11:00 give 121 slots and mark 0–59 and 60–119,
        /// so they pass. Changing the second to 9:30–11:00 hits minute 30 and throws.
        /// </summary>
        private void CheckSessinoTimeLegal(List<SessionTime> sessionTimes, int examid)
        {
            var bll = new SessionTimeBLL();
            bll.RetrieveSessionTimesByExamID(examid, out DataList<SessionTime> originSessionTimes);
            var allSessionTimes = originSessionTimes.data.rows;
            // The new sessions are added to the loaded list, so a new session that repeats a
            // stored one is reported as an overlap.
            allSessionTimes.AddRange(sessionTimes);
            var maxTime = allSessionTimes.Max((sessionTime) => sessionTime.EndTime.Value);
            var minTime = allSessionTimes.Min((sessionTime) => sessionTime.StartTime.Value);
            var count = (int)Math.Ceiling((maxTime - minTime).TotalMinutes) + 1;
            var timeSpan = new int[count];
            allSessionTimes.ForEach((sessionTime) =>
            {
                int start = (int)((sessionTime.StartTime.Value - minTime).TotalMinutes);
                int end = (int)((sessionTime.EndTime.Value - minTime).TotalMinutes);
                for (var i = start; i < end; i++)
                {
                    if (timeSpan[i] == 1) throw new PropertyException("设置的时间有重合");
                    timeSpan[i]++;
                }

            });
        }
    }
}
