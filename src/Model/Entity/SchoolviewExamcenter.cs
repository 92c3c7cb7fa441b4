using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考点管理员看到的考点、考场与场次信息
    /// </summary>
    [Serializable]
    public class SchoolviewExamcenter
    {
        public int examId { get; set; }
        public string examName { get; set; }
        public int examCenterId { get; set; }
        public string examCenterName { get; set; }
        public string examCenterCode { get; set; }
        public bool isAdmin { get; set; }
        public int roomsCount { get; set; }
        public int sessionCount { get; set; }
        public int stuCount { get; set; }
        public List<Rooms> rooms { get; set; }

        [Serializable]
        public class Rooms
        {
            public int roomID { get; set; }
            public string name { get; set; }
            public string roomAdmin { get; set; }
            public string roomPsw { get; set; }
            public string openPsw { get; set; }
            public string packageName { get; set; }
            public int packageSize { get; set; }
            public List<SessionInfo> sessions { get; set; }
        }

        [Serializable]
        public class SessionInfo
        {
            public string sessionCode { get; set; }
            public string date { get; set; }
            public string start { get; set; }
            public string end { get; set; }
            public int stuCount { get; set; }
            public string inviligator { get; set; }
            public string invigilatorPassword { get; set; }
            public string state { get; set; }
        }
    }
}
