namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamOpenInfo : Framework.Model.Filter
    {
        public int? ExamRoomId { get; set; }
    }
}
