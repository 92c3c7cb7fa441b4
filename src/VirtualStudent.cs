using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.Model.Entity;
using QRCoder;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 考场的虚拟考生：为考场的场次生成二维码图片
    /// </summary>
    public class VirtualStudent
    {
        private static readonly VirtualStudent instance = new VirtualStudent();

        public static VirtualStudent GetInstance
        {
            get { return instance; }
        }

        /// <summary>
        /// 生成记有考试与场次的二维码图片，返回临时文件夹下的文件名
        /// </summary>
        public string GetQRCodeFilename(List<ExamSession> examSessions)
        {
            string text = "ExamID=" + examSessions.Select(item => item.ExamId).FirstOrDefault()
                + ";ExamSessionIDs=" + string.Join(",", examSessions.Select(item => item.Id));
            string fileName = "qr_" + Security.MD5.Encrypt(text) + ".png";
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M))
            {
                File.WriteAllBytes(Path.Combine(GlobleVariable.TempPath, fileName), new PngByteQRCode(data).GetGraphic(5));
            }
            return fileName;
        }
    }
}
