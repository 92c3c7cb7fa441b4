namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 题型在各难度下的题数与每题分值
    /// </summary>
    public class ProblemTypeAndDifficulty
    {
        public ProblemTypeAndDifficulty()
        {
        }

        public ProblemTypeAndDifficulty(int problemTypeId, int easyProblemCount, int generalProblemCount, int hardProblemsCount, int value)
        {
            ProblemTypeId = problemTypeId;
            EasyProblemCount = easyProblemCount;
            GeneralProblemCount = generalProblemCount;
            HardProblemsCount = hardProblemsCount;
            Value = value;
        }

        public int ProblemTypeId { get; set; }
        public int EasyProblemCount { get; set; }
        public int GeneralProblemCount { get; set; }
        public int HardProblemsCount { get; set; }
        public int Value { get; set; }
    }
}
