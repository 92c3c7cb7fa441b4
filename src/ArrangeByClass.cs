/*
 * Spreads the students of one exam centre over its exam rooms class by class. Each class is split
 * across every room in proportion to the room's computers and gets its own session index, so
 * classes follow one another in the same rooms. For every class and room it creates a session, a
 * random invigilator and the students' answer sheets, and it adds room admins only while placing
 * the first class. It ends by creating the centre admin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model.Entity;
using ExamCenter = BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter;
using BigExamSessionsTime = BELDARIO.Exam.Model.BizModel.BigExam.BigExamSessionsTime;
using BELDARIO.Exam.Model;

namespace BELDARIO.Exam.BLL
{
    public class ArrangeByClass : AutoArrangeBase,IAutoArrangement
    {
        /// <summary>
        /// Returns the number of students placed. answerSheets gains their sheets, and
        /// examSessionCount rises by one for each room of each class.
        /// </summary>
        public int AutoArrange(ExamCenter examCenter, Exams exam, IList<ExamBLLBase.PaperScoreAndId> paperScoreAndIds, List<BigExamSessionsTime> examSessionTime, ref List<AnswerSheet> answerSheets, ref int examSessionCount, AsyncResult asyncResult)
        {
            int studentCount = 0;
            int examSessionIndex = 0;

            int totalStudent = examCenter.TotalStudents;

            var studentGroups = GetStudentsFromBigExamCenter(exam.Id.Value, examCenter).GroupBy(item => item.ClassID.Value);
            foreach (var bll in studentGroups) // 循环每个班级
            {
                var students = bll.ToList();
                // Only one class sits in a session, so each class is checked on its own against
                // the centre's total computers rather than against all students.
                if (students.Count > examCenter.ExamRooms.Sum(item => item.ComputerCount.Value))
                {
                    throw new ComputersNotEnoughException($" {examCenter.Name}机位数不够，至少需要{students.Count}个机位");
                }

                studentCount += students.Count;

                int index = 0, count;
                int i = 0;
          
                foreach (ExamRoom er in examCenter.ExamRooms) // 循环该班级的每个考场
                {
                    i++;
                    // Example: 30 students and rooms of 20 and 40 computers (60 in all) give the
                    // first room ceil(30*20/60)=10, and the last room takes the remaining 20.
                    count = (int)Math.Ceiling(students.Count * 1.0 * ((er.ComputerCount.Value * 1.0) / examCenter.ExamRooms.Sum(item => item.ComputerCount.Value)));//算出应该分配的学生数
                    count = Math.Min(count, students.Count - index);
                    //判断是否是最后一个考场
                    if (i==examCenter.ExamRooms.Count)
                    {
                        count = students.Count - index;
                    }                    

                    List<ExamStudent> subStudents = students.GetSubList(index, index + count - 1);
                    ExamSession session = CreateExamSession(exam, er.Id.Value, er.RoomName, examSessionIndex, examSessionTime, count);
                    examSessionCount++;
                    ArrangeRandomInviligator(exam.Id.Value, examCenter.ID, session.Id.Value, session.ExamRoomId.Value);
                    answerSheets.AddRange(GetAnswerSheetByStudents(exam.Id.Value, session.Id.Value, examCenter.ID, er.Id.Value, subStudents, paperScoreAndIds,exam.ArrangeMentMode??0));

                    // Room admins are created only during the first class, so each room gets one
                    // admin.
                    if (examSessionIndex == 0)
                    {
                        CreateExamRoomAdmin(exam.Id.Value, examCenter.ID, er.Id.Value);
                    }
                    
                    index += count;
                }

                // The next class is given the next session index.
                examSessionIndex++;
            }

            CreateExamCenterAdmin(exam.Id.Value, examCenter.ID);

            return studentCount;
        }
    }
}
