/*
 * Maps problem-type Ids to their input types, built from the problem types the DAL returns once,
 * when the class is first used. It offers two lazily built views, a plain Dictionary and a
 * ConcurrentDictionary, each filled from probTypes on first get and replaceable through its
 * setter.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    public static class ProblemTypeDic
    {
        private static Dictionary<int, Enum_InputType> problemTypeDIC = null;

        /// <summary>
        /// Marked volatile so the null check outside the lock sees a dictionary that another thread
        /// has fully built and published.
        /// </summary>
        private static volatile ConcurrentDictionary<int, Enum_InputType> problemTypeDIC_ConCurrent = null;

        /// <summary>
        /// Loaded once at type initialization, and both dictionaries are built from this snapshot,
        /// so later database changes do not appear unless a setter replaces a dictionary.
        /// </summary>
        public static List<ProblemType> probTypes = new ProblemTypeDAL().FindAll().ToList();

        private static object obj = new object();
        /// <summary>
        /// 题目类型的key-value字典，为了避免重复创建，声明为静态的
        /// </summary>
        public static Dictionary<int, Enum_InputType> ProblemTypeDIC
        {
            get
            {
                if (problemTypeDIC == null)
                {
                    problemTypeDIC = new Dictionary<int, Enum_InputType>();
                    foreach (var item in probTypes)
                    {
                        problemTypeDIC.Add(item.Id.Value, item.InputType.Value);
                    }
                }
                return problemTypeDIC;
            }

            set { problemTypeDIC = value; }
        }

        public static ConcurrentDictionary<int, Enum_InputType> ProblemTypeDIC_ConCurrent
        {
            get
            {

                if (problemTypeDIC_ConCurrent == null)
                {
                    // The second null test inside the lock stops two threads that both saw null
                    // from building the dictionary twice.
                    lock (obj)
                    {
                        if (problemTypeDIC_ConCurrent == null)
                        {
                            var dic = new ConcurrentDictionary<int, Enum_InputType>();
                            foreach (var item in probTypes)
                            {
                                // When Ids repeat, TryAdd keeps the first entry.
                                dic.TryAdd(item.Id.Value, item.InputType.Value);
                            }
                            // Assigned only after the loop fills it, so readers never see a partly
                            // filled dictionary.
                            problemTypeDIC_ConCurrent = dic;
                        }
                    }
                }
                return problemTypeDIC_ConCurrent;
            }

            set { problemTypeDIC_ConCurrent = value; }
        }
    }
}
