using System.ComponentModel;

namespace BELDARIO.Exam.Enum
{
    /// <summary>Role of an exam-centre administrator account.</summary>
    public enum Enum_AdminType
    {
        考点管理员,
        ExamCenterAdmin = 考点管理员,
        CenterAdmin = 考点管理员,
        usher = 考点管理员,
        [Description("考场管理员")]
        ExamRoomAdmin,
        Room = ExamRoomAdmin,
        ExamRoom = ExamRoomAdmin,
        督考老师 = ExamRoomAdmin,
        主考 = ExamRoomAdmin,
        BigExamAdmin = ExamRoomAdmin,
        监考老师,
        监考 = 监考老师,
        Invignlator = 监考老师,
        invigilator = 监考老师,
        Session = 监考老师
    }
}
