/*
 * Returns Prob_KP rows for a problem id by turning a Filter_Prob_KP into a query for the static
 * Prob_KPDAL shared by all instances.
 */
using System.Collections.Generic;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    public class Prob_KPBLL : BLL_Root
    {
        static Prob_KPDAL prob_KpDal = new Prob_KPDAL();

        public IEnumerable<Prob_KP> RetrieveByProblemId(int problemId)
        {
            Filter_Prob_KP filter = new Filter_Prob_KP { ID = problemId };
            return prob_KpDal.FindBy(filter.ConvertToQuery());
        }
    }
}
