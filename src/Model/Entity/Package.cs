using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 考场的考试数据包与结果包
    /// </summary>
    [Serializable]
    public class Package
    {
        public Package()
        {
        }

        public Package(int id)
        {
            Id = id;
        }

        public int? Id { get; set; }
        public byte[] DESIV { get; set; }
        public string DESKey { get; set; }
        public Enum_TransState? DownloadState { get; set; }
        public DateTime? DownLoadTime { get; set; }
        public int? ExamID { get; set; }
        public string ExamPackageHashCode { get; set; }
        public string ExamPackageName { get; set; }
        public int? ExamPackageSize { get; set; }
        public string ExamPassword { get; set; }
        public string ExamResultPackageHashCode { get; set; }
        public string ExamResultPackageName { get; set; }
        public int? ExamRoomID { get; set; }
        public Enum_DataPackageState? GenerateState { get; set; }
        public Enum_DataPackageState? ImportState { get; set; }
        public bool? IsOpen { get; set; }
        public string LocalPriKey { get; set; }
        public string LocalPubKey { get; set; }
        public string RemotePubKey { get; set; }
        public long? ResultPackageSize { get; set; }
        public Enum_TransState? UploadState { get; set; }
        public DateTime? UpLoadTime { get; set; }
        public int? UserID { get; set; }
        public string UserPassWord { get; set; }
    }
}
