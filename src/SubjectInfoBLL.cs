/*
 * Exposes the full subject list through one static DAL instance shared by every caller, returning
 * FindAll's result without extra filtering or ordering.
 */
using Framework.Model;
using Framework.SQL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using System.Collections.Generic;

namespace BELDARIO.Exam.BLL
{
    public static class SubjectInfoBLL
    {
        private static SubjectDAL subjectDal = new SubjectDAL();

        public static IEnumerable<SubjectInfo> GetAllSubjects()
        {
            return subjectDal.FindAll();
        }
    }
}
