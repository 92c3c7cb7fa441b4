/*
 * User kinds Teacher and Student as values 1 and 2, so the default value 0 names none.
 */
namespace BELDARIO.Exam.BLL.OtherComponents
{
    public enum UserType
    {
        Teacher = 1,
        Student
    }
}
