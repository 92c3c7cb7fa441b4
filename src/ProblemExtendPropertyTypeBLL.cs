/*
 * Manages ProblemExtendPropertyType records through one static DAL shared by all instances. Create
 * and update reject blank names and names already in use, deletes work by single id or by an id
 * filter, and reads return all rows, one page or one row. Name uniqueness is checked by a count
 * query before the write, so the check and the write are separate DAL calls.
 */
using System.Collections.Generic;
using DataAdapter;
using Framework.Model;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    public class ProblemExtendPropertyTypeBLL : BLL_Root
    {
        static ProblemExtendPropertyTypeDAL extendDal = new ProblemExtendPropertyTypeDAL();
        
        public int CreateType(ProblemExtendPropertyType extendType)
        {
            // Whitespace-only names are rejected too, through the Trim check.
            if (extendType.ExtendPropertyName.IsNullOrEmpty() || extendType.ExtendPropertyName.Trim().IsNullOrEmpty())
            {
                throw new PropertyException("扩展属性类型名称不能为空");
            }
            if (GetExtendNameSameCount(extendType.ExtendPropertyName) > 0)
            {
                throw new DuplicateException("存在同名扩展属性类型");
            }
            return extendDal.Add(extendType, true);
        }
        
        public void UpdateType(ProblemExtendPropertyType extendType)
        {
            if (extendType.ExtendPropertyName.IsNullOrEmpty() || extendType.ExtendPropertyName.Trim().IsNullOrEmpty())
            {
                throw new PropertyException("扩展属性类型名称不能为空");
            }
            // The record's own id is excluded, so saving it with an unchanged name is not a
            // duplicate; Id.Value throws if Id has no value.
            if (GetExtendNameSameCount(extendType.ExtendPropertyName, new int[] { extendType.Id.Value }) > 0)
            {
                throw new DuplicateException("已存在同名属性");
            }
            extendDal.Save(extendType);
        }
        
        public void DeleteType(int id)
        {
            extendDal.Remove(id);
        }
        
        public void DelteType(IEnumerable<int> ids)
        {
            Filter_ProblemExtendPropertyType filter = new Filter_ProblemExtendPropertyType
            {
                Ids = ids
            };
            extendDal.Remove(filter.ConvertToQuery());
        }
        
        public List<ProblemExtendPropertyType> RetrieveAllTypes()
        {
            // The as cast yields null if the DAL hands back an enumerable that is not a List.
            return extendDal.FindAll() as List<ProblemExtendPropertyType>;
        }
        
        public DataList<ProblemExtendPropertyType> RetrieveAllTypes(int pageNum, int rowsPerPage)
        {
            DataList<ProblemExtendPropertyType> result = new DataList<ProblemExtendPropertyType>();
            int count = 0;
            // The start row is 1-based: page 3 with 20 rows per page starts at 20*(3-1)+1 = 41,
            // and result.count takes whatever the DAL reports through count.
            result.data.rows = extendDal.FindAll(rowsPerPage * (pageNum - 1) + 1, rowsPerPage, out count) as List<ProblemExtendPropertyType>;
            result.count = count;
            return result;
        }
        
        public ProblemExtendPropertyType RetrieveById(int id)
        {
            return extendDal.FindBy(id);
        }
        
        /// <summary>
        /// Counts rows the DAL matches for this name while leaving out excludeIds; CreateType
        /// passes none, and UpdateType passes the record's own id.
        /// </summary>
        private int GetExtendNameSameCount(string name, IEnumerable<int> excludeIds = null)
        {
            Filter_ProblemExtendPropertyType filter = new Filter_ProblemExtendPropertyType
            {
                ExtendPropertyName = name,
                ExcludeIds = excludeIds
            };
            return extendDal.Count(filter.ConvertToQuery());
        }
    }
}
