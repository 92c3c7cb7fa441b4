using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 导入考生时按（学校编码，年级名）判断是否同一年级
    /// </summary>
    public class GradeNameEqualityComparer : IEqualityComparer<ImportStudent_Center0827>
    {
        public bool Equals(ImportStudent_Center0827 x, ImportStudent_Center0827 y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return x.SchoolCode == y.SchoolCode && x.GradeName == y.GradeName;
        }

        public int GetHashCode(ImportStudent_Center0827 obj)
        {
            return (obj.SchoolCode ?? "").GetHashCode() ^ (obj.GradeName ?? "").GetHashCode();
        }
    }
}
