using System.Runtime.Serialization.Formatters.Binary;
using System.Transactions;
using System.Xml.Serialization;
using BELDARIO.Exam.Common;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Adds a lazily created shared instance per concrete type T.
    /// </summary>
    public abstract class BLL_Root<T> : BLL_Root where T : new()
    {
        /// <summary>
        /// One field per closed generic type, so each T has its own instance.
        /// </summary>
        private static T _t;

        public static object obj = new object();

        public BLL_Root()
        {
        }

        public BLL_Root(int curUserId)
        {
            CurrentUserId = curUserId;
        }

        public static T GetInstance
        {
            get
            {
                // Double-checked locking: the second test stops two threads that both passed the
                // first from creating two instances.
                if (_t == null)
                {
                    // One lock object is shared by every T, since it is declared public and static
                    // here.
                    lock (obj)
                    {
                        if (_t == null)
                        {
                            _t = new T();
                        }
                    }
                }
                return _t;
            }
        }
    }
}
