using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 导入考生时判断是否同一班级：学校代码、年级名、班级名都相同
    /// </summary>
    public class ClassNameEqualityComparer : IEqualityComparer<ImportStudent_Center0827>
    {
        public bool Equals(ImportStudent_Center0827 x, ImportStudent_Center0827 y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return x.SchoolCode == y.SchoolCode && x.GradeName == y.GradeName && x.ClassName == y.ClassName;
        }

        public int GetHashCode(ImportStudent_Center0827 obj)
        {
            return (obj.SchoolCode + "\u001F" + obj.GradeName + "\u001F" + obj.ClassName).GetHashCode();
        }
    }
}
