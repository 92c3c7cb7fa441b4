/*
 * Gives access to one lazily created shared instance through GetInstance, built under a
 * double-checked lock on the public static obj field. RetrieveAll returns every ProblemType
 * wrapped in a DataList with its row count.
 */
using System.Collections.Generic;
using DataAdapter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    public class ProblemTypeBLL2 : BLL_Root
    {
        #region fields
        private static ProblemTypeDAL probTypeDal = new ProblemTypeDAL();
        private static ProblemTypeBLL2 _problemTypeBLL2;
        private ProblemTypeBLL2()
            : base()
        { }
        public static object obj=new object();
        /// <summary>
        /// The outer null test skips locking once the instance exists; the inner test stops two
        /// threads that both saw null from each creating an instance.
        /// </summary>
        public static ProblemTypeBLL2 GetInstance
        {
            get
            {
                if (_problemTypeBLL2 == null)
                {
                    lock (ProblemTypeBLL2.obj)
                    {
                        if (_problemTypeBLL2 == null)
                        {
                            _problemTypeBLL2 = new ProblemTypeBLL2();
                        }
                    }
                }
                return _problemTypeBLL2;
            }
        }
        #endregion
        #region ctor
        /// <summary>
        /// Callers can still create separate instances with a user id through this constructor,
        /// independent of GetInstance.
        /// </summary>
        public ProblemTypeBLL2(int currentUserId)
            : base(currentUserId)
        { }
        #endregion
        #region methods

        public Enum_Result RetrieveAll(out DataList<ProblemType> result)
        {
            result = new DataList<ProblemType>();
            result.data.rows = probTypeDal.FindAll() as List<ProblemType>;
            result.count = result.data.rows.Count;
            return Enum_Result.Success;
        }

        #endregion
    }
}
