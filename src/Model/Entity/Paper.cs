using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试卷
    /// </summary>
    [Serializable]
    public class Paper
    {
        public Paper()
        {
        }

        public Paper(int id)
        {
            Id = id;
        }

        public int? Id { get; set; }
        public string AuditorName { get; set; }
        public DateTime? AuditTime { get; set; }
        public string Author { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int? CreaterID { get; set; }
        public double? Difficulty { get; set; }
        public double? Discrimination { get; set; }
        public int? LastEditorID { get; set; }
        public string LastEditorName { get; set; }
        public DateTime? LastEditTime { get; set; }
        public int? MetaID { get; set; }
        public string PaperName { get; set; }
        public int? PaperParamID { get; set; }
        public double? PaperScore { get; set; }
        public Enum_UniPaperType? PaperType { get; set; }
        public List<PaperDetails> ProbsCollection { get; set; }
        public Enum_State? State { get; set; }
        public int? UsedTimes { get; set; }

        /// <summary>
        /// 把组卷得到的试题依次转为试卷明细（ProbsCollection）
        /// </summary>
        public void ConvertToProbsCollectionFromPaperProblems(List<PaperProblem> paperProblems)
        {
            ProbsCollection = new List<PaperDetails>();
            int innerIndex = 1;
            foreach (PaperProblem item in paperProblems)
            {
                ProbsCollection.Add(new PaperDetails
                {
                    InnerIndex = innerIndex++,
                    ProblemId = item.ProblemID,
                    ProblemScore = item.Score,
                    ProbTypeID = item.ProblemTypeId,
                    Difficulty = item.Difficulty,
                    IsObject = item.DefaultJudgeType == Enum_JudgeType.Objective,
                    ObjectProbAnswer = item.ObjectAnswer
                });
            }
        }
    }
}
