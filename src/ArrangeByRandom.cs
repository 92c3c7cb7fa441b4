/*
 * Assigns one exam center's students to rooms and time slots in a single pass, filling every room
 * in the first slot before moving to the next slot. The student list is fetched once, and
 * optionally reordered. The loop then takes one room's capacity at a time from the front. For each
 * room visit it creates a session record, an invigilator, and answer sheets for the students
 * placed there. A room admin is created only on a room's first visit, and a center admin is
 * created once at the end.
 */
using BELDARIO.Exam.Enum;
using ExamCenter = BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter;
using BigExamSessionsTime = BELDARIO.Exam.Model.BizModel.BigExam.BigExamSessionsTime;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using System;
using System.Collections.Generic;
using BELDARIO.Exam.Model;

using System.Linq;

namespace BELDARIO.Exam.BLL
{
    public class ArrangeByRandom : AutoArrangeBase , IAutoArrangement
    {


        public int AutoArrange(ExamCenter examCenter, Model.Entity.Exams exam, IList<ExamBLLBase.PaperScoreAndId> paperScoreAndIds, List<BigExamSessionsTime> examSessionTimes, ref List<AnswerSheet> answerSheets, ref int examSessionCount, AsyncResult asyncResult)
        {
            // The first school's SessionTimeId marks where this center's slots begin, or 0 if the
            // center has no schools; only slots with an equal or larger Id are used below.
            int startSessionTimeId = examCenter.ExamSchools.Select(item => item.SessionTimeId).FirstOrDefault();
            List<BigExamSessionsTime> centerExamSessionTimes = examSessionTimes.Where(item => item.Id >= startSessionTimeId).ToList();
            List<ExamStudent> students;
            int totalCount, studentCount;
            int roomCount = 0;
            int arrangeStudent = 0;
            int examSessionIndex;
            totalCount = studentCount = examCenter.TotalStudents;
            students = GetStudentsFromBigExamCenter(exam.Id.Value, examCenter).ToList();
            if (exam.RandomArrange.GetValueOrDefault())
            {
                // When RandomArrange is set, the order comes from sorting by ExamPassWord rather
                // than by fetch order.
                students = students.OrderBy(item => item.ExamPassWord).ToList();
            }
            // The counts come from the students actually fetched, not from TotalStudents; with no
            // students the loop body never runs, so the progress division below never sees a zero
            // total.
            studentCount = totalCount = students.Count;
            while (studentCount > 0)
            {
                asyncResult.Progress = Math.Round(arrangeStudent * 1.0 / totalCount, 3);

                // With R rooms, the k-th visit (0-based) uses slot k / R and room k % R. For
                // example, with 3 rooms the fifth visit (k = 4) goes to slot 1, room 1.
                examSessionIndex = roomCount++ / examCenter.ExamRooms.Count;
                ExamRoom examRoom = examCenter.ExamRooms[(roomCount - 1) % examCenter.ExamRooms.Count];
                // Takes up to the room's computer count, starting after the students already
                // placed, so the last room may get fewer.
                List<ExamStudent> arrangedStudents = students.GetSubListByLength(arrangeStudent, examRoom.ComputersForExamingCount.Value);// 已编排考生列表
                ExamSession session = CreateExamSession(exam, examRoom.Id.Value, examRoom.RoomName, examSessionIndex, centerExamSessionTimes, arrangedStudents.Count);
                examSessionCount++;
                //随机创建监考老师
                ArrangeRandomInviligator(exam.Id.Value, examCenter.ID, session.Id.Value, session.ExamRoomId.Value);

                answerSheets.AddRange(GetAnswerSheetByStudents(exam.Id.Value, session.Id.Value, examCenter.ID, examRoom.Id.Value, arrangedStudents, paperScoreAndIds, exam.ArrangeMentMode.GetValueOrDefault()));

                arrangeStudent += arrangedStudents.Count;
                studentCount -= arrangedStudents.Count;
                // Slot index 0 is each room's first visit, so one admin is created per room.
                if (examSessionIndex == 0)
                {
                    //创建考场管理员
                    CreateExamRoomAdmin(exam.Id.Value, examCenter.ID, examRoom.Id.Value);
                }
            }
            //创建考点管理员
            CreateExamCenterAdmin(exam.Id.Value, examCenter.ID);

            // Returns the number of students fetched, which equals the number placed once the loop
            // ends.
            return totalCount;
        }
    }
}
