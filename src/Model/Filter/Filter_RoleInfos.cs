using System.Collections.Generic;
using BELDARIO.Exam.Enum;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_RoleInfos : Framework.Model.Filter
    {
        /// <summary>The roles' own ids: Id is one of these.</summary>
        [Field("Id")]
        public List<int> RoleIDs { get; set; }
        public string RoleName { get; set; }
        public Enum_RoleType? RoleType { get; set; }
    }
}
