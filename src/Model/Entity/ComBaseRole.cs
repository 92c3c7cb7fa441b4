using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 机构管理员
    /// </summary>
    [Serializable]
    public class ComBaseRole
    {
        public int? Id { get; set; }
        public int? Group_id { get; set; }
        public int? User_id { get; set; }
        public string UserName { get; set; }
        public string RealName { get; set; }
    }
}
