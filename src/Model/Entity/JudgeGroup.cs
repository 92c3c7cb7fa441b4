using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 阅卷组
    /// </summary>
    [Serializable]
    public class JudgeGroup
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? GroupLeaderUserID { get; set; }
        public string GroupLeaderUserNameAndRealName { get; set; }
        public List<int> KpIDs { get; set; }
        public List<KPInfo_JG> KpInfos { get; set; }
        public string Name { get; set; }
        public List<int> UserIDs { get; set; }
        public List<UserInfo_JG> UserInfos { get; set; }
    }
}
