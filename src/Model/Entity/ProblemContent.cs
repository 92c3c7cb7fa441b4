using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试题内容
    /// </summary>
    [Serializable]
    public class ProblemContent
    {
        public int? Id { get; set; }
        public byte[] Content { get; set; }
        public string DownLoadFileExtensionName { get; set; }
        public bool? IsUploadFileSameWithDownloadFile { get; set; }
        public int? ProblemID { get; set; }
        public string UploadFileExtensionName { get; set; }
    }
}
