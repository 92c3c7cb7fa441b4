/*
 * Business logic for ProblemType records, handing every read and write to one static
 * ProblemTypeDAL. Lookups go by id, by a list of ids, by name limited to Enum_State.正常, or over
 * the whole table. The whole-table read comes either as a raw sequence or as a DataList with a row
 * count.
 */
using System.Collections.Generic;
using System.Linq;
using DataAdapter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    public class ProblemTypeBLL : BLL_Root<ProblemTypeBLL>
    {
        #region fields
        private static ProblemTypeDAL probTypeDal = new ProblemTypeDAL(); 
        #endregion
        #region ctor
        public ProblemTypeBLL()
            : base()
        { }

        public ProblemTypeBLL(int currentUserId)
            : base(currentUserId)
        { }
        #endregion
        #region methods
        public Enum_Result AddProblemType(ProblemType problemType, bool isIdIgnore = true)
        {
            // The DAL's return value is dropped, so Success is returned whenever Add does not
            // throw.
            probTypeDal.Add(problemType, isIdIgnore);
            return Enum_Result.Success;
        }

        public ProblemType RetrieveById(int id)
        {
            return probTypeDal.FindBy(id);
        }

        public IEnumerable<ProblemType> RetrieveByIds(IEnumerable<int> ids)
        {
            // Each id gets its own FindBy through RetrieveById. ids is enumerated once for Count
            // and again by ElementAt for every position, so it should be a stable collection.
            ProblemTypeBLL probTypeBiz = new ProblemTypeBLL();
            ProblemType[] probTypes = new ProblemType[ids.Count()];
            for (int i = 0; i < probTypes.Length; i++)
            {
                probTypes[i] = probTypeBiz.RetrieveById(ids.ElementAt(i));
            }
            return probTypes;
        }

        public ProblemType RetrieveByName(string name)
        {
            Filter_ProblemType filter = new Filter_ProblemType { Name = name, State = Enum_State.正常 };
            IList<ProblemType> probTypes= probTypeDal.FindBy(filter.ConvertToQuery());
            ProblemType result = null;
            // Only the first match is returned, and the result is null when nothing matches.
            if (probTypes.Count() > 0)
                result = probTypes[0];
            return result;
        }

        public Enum_Result RetrieveAll(out DataList<ProblemType> result)
        {
            result = new DataList<ProblemType>();
            result.data.rows = probTypeDal.FindAll() as List<ProblemType>;
            // The count is simply the number of rows loaded, since nothing is paged; a null from
            // the as cast would throw here.
            result.count = result.data.rows.Count;
            return Enum_Result.Success;
        }

        public IEnumerable<ProblemType> RetrieveAll()
        {
            return probTypeDal.FindAll();
        }
        #endregion
    }
}
