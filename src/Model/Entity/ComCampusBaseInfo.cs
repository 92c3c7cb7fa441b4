using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 校区基本信息
    /// </summary>
    [Serializable]
    public class ComCampusBaseInfo
    {
        public int? Id { get; set; }
        public int? SchoolID { get; set; }
    }
}
