/*
 * Declares RoleBLL as a BLL_Root subclass with no members of its own.
 */
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    public class RoleBLL : BLL_Root
    {
    }
}
