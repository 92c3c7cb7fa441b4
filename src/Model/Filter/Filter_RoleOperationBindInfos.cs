using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_RoleOperationBindInfos : Framework.Model.Filter
    {
        public int? OperationID { get; set; }
        public int? RoleID { get; set; }
        public List<int> RoleIDs { get; set; }
    }
}
