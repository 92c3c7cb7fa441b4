/*
 * Looks up sub-score records for a set of ID card numbers, limited to recent ones, by building a
 * Filter_SubScore and passing its converted query to one static DAL shared by every instance.
 */
using System;
using System.Collections.Generic;
using DataAdapter;
using Framework.Model;
using Framework.SQL;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    public class SubScoreBLL : BLL_Root
    {
        private static SubScoreDAL dal = new SubScoreDAL();

        public IEnumerable<SubScore> RetrieveStudentByIDCards(IEnumerable<string> idCards)
        {
            Filter_SubScore filter = new Filter_SubScore()
            {

                IDcards = idCards,//身份证号想要匹配的一串记录
                TimeGreaterThan = DateTime.Now.Date.AddYears(-2),//最近两年内的数据中匹配

            };
            return dal.FindBy(filter.ConvertToQuery());
        }
    }
}
