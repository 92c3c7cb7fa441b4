using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ClassRoom : Framework.Model.Filter
    {
        public List<int> IDs { get; set; }
        public string RoomName { get; set; }
        public int? SchoolID { get; set; }
    }
}
