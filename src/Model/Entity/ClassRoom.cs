using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 机房
    /// </summary>
    [Serializable]
    public class ClassRoom
    {
        public int? Id { get; set; }
        public int? SchoolID { get; set; }
        public string RoomName { get; set; }
        public string Location { get; set; }
        public string IPRange { get; set; }
        public int? ComputerCount { get; set; }
    }
}
