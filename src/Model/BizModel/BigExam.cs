using System;
using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>
    /// 统考：考试信息及其考点、场次时间
    /// </summary>
    [Serializable]
    public class BigExam : Exams
    {
        public List<ExamCenter> ExamCenters { get; set; }
        public List<BigExamSessionsTime> ExamSessionsTime { get; set; }

        /// <summary>
        /// 统考考点
        /// </summary>
        [Serializable]
        public class ExamCenter
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string Code { get; set; }
            /// <summary>
            /// 考点所在学校的机构ID
            /// </summary>
            public int ExamCenterSchoolID { get; set; }
            public int TotalStudents { get; set; }
            public List<ExamSchool> ExamSchools { get; set; }
            public List<ExamRoom> ExamRooms { get; set; }
        }

        /// <summary>
        /// 绑定到考点的学校
        /// </summary>
        [Serializable]
        public class ExamSchool
        {
            public int SchoolID { get; set; }
            public string SchoolName { get; set; }
            public int StudentsCount { get; set; }
            public int SessionTimeId { get; set; }
        }

        /// <summary>
        /// 统考场次时间
        /// </summary>
        [Serializable]
        public class BigExamSessionsTime
        {
            public int Id { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
        }
    }
}
