using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 数据库备份记录
    /// </summary>
    [Serializable]
    public class DBBackUp
    {
        public DBBackUp()
        {
        }

        public DBBackUp(int id)
        {
            Id = id;
        }

        public int? Id { get; set; }
        public string Name { get; set; }
        public Enum_DBBackUpType? BackUpType { get; set; }
        public Enum_DBBackUpState? BackUpState { get; set; }
        public DateTime? BackUpTime { get; set; }
        public string BackUpFilePath { get; set; }
        public string FullBackUpFilePath { get; set; }
        public string Remarks { get; set; }
    }
}
