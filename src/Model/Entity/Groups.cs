using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 机构明细（学校、单位）的基类，ComGroup&lt;T&gt; 的 T 受它约束
    /// </summary>
    [Serializable]
    public class Groups
    {
    }
}
