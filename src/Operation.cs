using System.Collections.Generic;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public class Operations
    {
        /// <summary>
        /// 功能权限ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 功能权限
        /// </summary>
        public Enum_AllOperaion Enum_AllOperaion { get; set; }

        /// <summary>
        /// 是前台显示
        /// </summary>
        public bool DisplayFore { get; set; }
    }
    /// <summary>
    /// 功能组，权限
    /// </summary>
    public class OperationGroup
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public List<Enum_AllOperaion> Operations { get; set; }
    }
    /// <summary>
    /// Static holder for operation groups and operations, filled once by the static constructor.
    /// </summary>
    public static class Permisions
    {

        static Permisions()
        {
            // The two lists are built in this order before any property is read.
            Init_operationGroups();
            Init_operations();
        }

        private static void Init_operationGroups()
        {
        }

        private static void Init_operations()
        {
        }

        private static List<OperationGroup> operationGroups;
        /// <summary>
        /// 功能组
        /// </summary>
        public static List<OperationGroup> OperationGroups
        {
            // Both init methods have empty bodies, so this getter and Operations return null until
            // they assign the fields.
            get { return Permisions.operationGroups; }
        }

        private static List<Operations> operations;
        public static List<Operations> Operations
        {
            get { return Permisions.operations; }
        }
    }
}
