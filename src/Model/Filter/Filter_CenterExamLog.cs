namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_CenterExamLog : Framework.Model.Filter
    {
        public int? ExamId { get; set; }
        public int? ExamRoomId { get; set; }
        public int? OperatorID { get; set; }
        public int? ReceiverID { get; set; }
    }
}
