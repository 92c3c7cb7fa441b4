namespace BELDARIO.Exam.Enum
{
    /// <summary>Kind of user account.</summary>
    public enum Enum_UserType
    {
        Student,
        学生 = Student,
        StudentUser = Student,
        学生用户 = Student,
        Teacher,
        TeacherUser = Teacher,
        教师用户 = Teacher,
        省厅人员,
        Inviligator,
        AnswerTeacher = Inviligator,
        ExamAdministration,
        SchoolLeader,
        ExamSite
    }
}
