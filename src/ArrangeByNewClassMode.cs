/*
 * Places all students of an exam centre into one session per exam room, filling the rooms class by
 * class. ArrangeStudentsToEachExamRoom splits each class over the rooms in proportion to the
 * computers still free in each room. It keeps a per-room count of free seats that shrinks as
 * classes are placed. CreateSessionForArrangedStudents then turns each room's list into a single
 * session with session index 0, an invigilator, answer sheets and a room admin. AutoArrange checks
 * capacity, runs both steps in that order and finishes by creating the centre admin.
 */
using BELDARIO.Exam.Model;
using ExamCenter = BELDARIO.Exam.Model.BizModel.BigExam.ExamCenter;
using BigExamSessionsTime = BELDARIO.Exam.Model.BizModel.BigExam.BigExamSessionsTime;
using BELDARIO.Exam.Model.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELDARIO.Exam.BLL
{
    public class ArrangeByNewClassMode : AutoArrangeBase, IAutoArrangement
    {
        /// <summary>
        /// Returns the student count of the centre. answerSheets and examSessionCount are extended
        /// through the ref parameters.
        /// </summary>
        public int AutoArrange(ExamCenter examCenter, Exams exam, IList<ExamBLLBase.PaperScoreAndId> paperScoreAndIds, List<BigExamSessionsTime> examSessionTime, ref List<AnswerSheet> answerSheets, ref int examSessionCount, AsyncResult asyncResult)
        {
            var studentList = GetStudentsFromBigExamCenter(exam.Id.Value, examCenter);
            // Every student sits in the one session of a room, so all must fit the centre's computers.
            if (studentList.Count() > examCenter.ExamRooms.Sum(item => item.ComputerCount.Value))
            {
                throw new ComputersNotEnoughException($" {examCenter.Name}机位数不够，至少需要{studentList.Count()}个机位");
            }
            var arrangedStudents = ArrangeStudentsToEachExamRoom(studentList, examCenter.ExamRooms);
            var answerSheet = CreateSessionForArrangedStudents(exam, examCenter, examSessionTime, paperScoreAndIds, arrangedStudents, ref examSessionCount);
            answerSheets.AddRange(answerSheet);

            //创建考点管理员
            CreateExamCenterAdmin(exam.Id.Value, examCenter.ID);
            return studentList.Count();
        }

        /// <summary>
        /// Walks the room entries in the order they were built and creates one session for each
        /// entry, including entries that received no students. It returns the collected answer
        /// sheets for the caller to append.
        /// </summary>
        private List<AnswerSheet> CreateSessionForArrangedStudents(Exams exam, ExamCenter examCenter, List<BigExamSessionsTime> examSessionTime, IList<ExamBLLBase.PaperScoreAndId> paperScoreAndIds, ArrangedStudentsInExam arrangedStudentsInExam, ref int examSessionCount)
        {
            List<AnswerSheet> answerSheets = new List<AnswerSheet>();
            List<ExamStudent> subStudents = new List<ExamStudent>();
            int studentCount = 0;

            for (int i = 0, count = arrangedStudentsInExam.ArrangedStudentsInExamRoom.Count; i < count; i++)
            {
                var examStudents = arrangedStudentsInExam.ArrangedStudentsInExamRoom[i].Students;
                var curCount = examStudents.Count;
                ExamRoom er = arrangedStudentsInExam.ArrangedStudentsInExamRoom[i].ExamRoom;
                // Every room is given session index 0, so all rooms share the same session slot.
                ExamSession session = CreateExamSession(exam, er.Id.Value, er.RoomName, 0, examSessionTime, curCount);
                examSessionCount++;
                ArrangeRandomInviligator(exam.Id.Value, examCenter.ID, session.Id.Value, session.ExamRoomId.Value);
                answerSheets.AddRange(GetAnswerSheetByStudents(exam.Id.Value, session.Id.Value, examCenter.ID, er.Id.Value, examStudents, paperScoreAndIds,exam.ArrangeMentMode??0));

                // Each room appears once here, so every room gets its admin.
                CreateExamRoomAdmin(exam.Id.Value, examCenter.ID, er.Id.Value);
                studentCount += curCount;
            }

            return answerSheets;
        }

        /// <summary>
        /// Returns one entry per room, in examRooms order, holding the students assigned to it.
        /// With no students there is no class group, so the result has no entries and no sessions
        /// are created afterwards.
        /// </summary>
        private ArrangedStudentsInExam ArrangeStudentsToEachExamRoom(IEnumerable<ExamStudent> students, IList<ExamRoom> examRooms)
        {
            ArrangedStudentsInExam arrangedStudentsInExam = new ArrangedStudentsInExam();
            // A copy of each room's computer count, reduced as classes are placed so that later
            // classes see only the seats that are left.
            int[] freeComputers = examRooms.Select(item => item.ComputerCount.Value).ToArray();
            int count, index;
            int examRoomCount = examRooms.Count;
            var studentGroups = students.GroupBy(item => item.ClassID.Value);
            // Stays false until the first class has been handled. During that first pass an entry
            // is added for each room, so entry i matches examRooms[i] for every later class.
            bool flag = false;
            foreach (var d in studentGroups)
            {
                var students_subject = d.ToList();
                index = 0;
                for (int i = 0; i < examRoomCount; i++)
                {
                    if (!flag)
                    {
                        arrangedStudentsInExam.ArrangedStudentsInExamRoom.Add(new ArrangedStudentsInExamRoom() { ExamRoom = examRooms[i] });
                    }
                    var ArrangedStuInExamRoom = arrangedStudentsInExam.ArrangedStudentsInExamRoom[i];
                    // Example: with 20 and 40 free computers and a class of 30, room 0 gets
                    // ceil(30*20/60)=10 and the last room gets the other 20, leaving 10 and 20
                    // free. A following class of 24 then gets ceil(24*10/30)=8 and 16. Math.Max(1,
                    // …) keeps the divisor above zero when the rooms from i onward have no free
                    // computers, and the share is then 0.
                    count = freeComputers[i];
                    // The students of the class still to place are split over this and the later
                    // rooms in proportion to their free computers, rounded up, so no room gets more
                    // students than it has computers.
                    int computerCountInCurrentSessionTime = (int)Math.Ceiling((students_subject.Count - index) * 1.0 * ((count * 1.0) / Math.Max(1, freeComputers.Skip(i).Sum())));//算出应该分配的学生数
                    // A share never exceeds the students left in the class, and the last room
                    // takes the remainder.
                    computerCountInCurrentSessionTime = Math.Min(computerCountInCurrentSessionTime, students_subject.Count - index);
                    if (i == examRooms.Count - 1)
                    {
                        computerCountInCurrentSessionTime = students_subject.Count - index;
                    }

                    // A zero share adds nobody, while index and the free count below change by
                    // zero.
                    if (computerCountInCurrentSessionTime > 0)
                    {
                        List<ExamStudent> subStudents = students_subject.GetSubList(index, index + computerCountInCurrentSessionTime - 1);
                        arrangedStudentsInExam.ArrangedStudentsInExamRoom[i].Students.AddRange(subStudents);
                    }
                    index += computerCountInCurrentSessionTime;
                    // Free seats shrink by what this class took, so the next class is split over
                    // what remains.
                    freeComputers[i] -= computerCountInCurrentSessionTime;
                }

                flag = true;
            }

            return arrangedStudentsInExam;
        }

        /// <summary>
        /// Pairs a room with the students placed in it. The list starts empty so that each class
        /// can be appended to it.
        /// </summary>
        class ArrangedStudentsInExamRoom
        {
            public ExamRoom ExamRoom { get; set; }

            public List<ExamStudent> Students { get; set; }

            public ArrangedStudentsInExamRoom()
            {
                Students = new List<ExamStudent>();
            }
        }

        /// <summary>
        /// Ordered room entries, one per exam room, filled by ArrangeStudentsToEachExamRoom.
        /// </summary>
        class ArrangedStudentsInExam
        {
            public List<ArrangedStudentsInExamRoom> ArrangedStudentsInExamRoom { get; set; }

            public ArrangedStudentsInExam()
            {
                ArrangedStudentsInExamRoom = new List<ArrangedStudentsInExamRoom>();
            }
        }
    }
}
