using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 试卷包列表项
    /// </summary>
    [Serializable]
    public class ExamPackageList
    {
        public int id { get; set; }
        public int examId { get; set; }
        public int roomId { get; set; }
        public string roomName { get; set; }
        public string roomCode { get; set; }
        public string centerName { get; set; }
        public string district { get; set; }
        public int sessionsCount { get; set; }
        public string startTime { get; set; }
        public bool isOpen { get; set; }
        public string importeState { get; set; }
        public string downLoadstate { get; set; }
        public string examPackageCreated { get; set; }
        public string ResultPackageUploaded { get; set; }
        public string QRCode { get; set; }
    }
}
