using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 成绩导出的一行：证件号、姓名、考试、单位、理论成绩、实操成绩与及格分、答卷
    /// </summary>
    [Serializable]
    public class o<T1, T2, T3, T4, T5, T6, T7, T8>
    {
        public o(T1 idCardNo, T2 name, T3 examName, T4 companyName, T5 objScore, T6 subScore, T7 subPassCore, T8 answerSheet)
        {
            this.idCardNo = idCardNo;
            this.name = name;
            this.examName = examName;
            this.companyName = companyName;
            this.objScore = objScore;
            this.subScore = subScore;
            this.subPassCore = subPassCore;
            this.answerSheet = answerSheet;
        }

        public T1 idCardNo { get; set; }
        public T2 name { get; set; }
        public T3 examName { get; set; }
        public T4 companyName { get; set; }
        public T5 objScore { get; set; }
        public T6 subScore { get; set; }
        public T7 subPassCore { get; set; }
        public T8 answerSheet { get; set; }
    }
}
