/*
 * Sends plain-text mail through System.Net.Mail, using a sender identity and SMTP account fixed at
 * construction. Each Sendmail call builds one message and may attach one file. It creates a fresh
 * SmtpClient per call, sends, and disposes the attachments and the message in a finally block
 * whether or not sending threw. The method returns true on success. Failures reach the caller as
 * the original exception and never as false.
 */
using System.Net;
using System.Net.Mail;
using System.Text;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    public class Mail
    {
        /// <summary>
        /// Set once by the constructor and read on every Sendmail call. Nothing is validated here,
        /// so a bad host or credential only surfaces when a send is attempted.
        /// </summary>
        private string sfrom,            //缺省外发邮件地址
                       sfromer,          //发件人名称
                       smtpHost,         //邮件服务器名
                       smtpUser,         //邮件服务器登录名
                       smtpPassword;     //邮件服务器登录密码


        /// <summary>
        /// 构造函数       
        /// </summary>
        /// <param name="sfrom">外发邮箱地址</param>
        /// <param name="sfromer">发件人名称</param>
        /// <param name="smtpHost">邮件服务器名称</param>
        /// <param name="smtpUser">邮件服务器登录名</param>
        /// <param name="smtpPassword">邮件服务器登录名密码</param>
        public Mail(string sfrom, string sfromer, string smtpHost, string smtpUser, string smtpPassword)
        {
            //邮件服务器配置
            this.sfrom = sfrom;
            this.sfromer = sfromer;
            this.smtpHost = smtpHost;
            this.smtpUser = smtpUser;
            this.smtpPassword = smtpPassword;
        }


        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="sto">收件人</param>
        /// <param name="stoer">收件人姓名</param>
        /// <param name="sSubject">主题</param>
        /// <param name="sBody">内容</param>
        /// <param name="sfile">附件全路径</param>
        /// <returns></returns>
        public bool Sendmail(string sto, string stoer, string sSubject,
                             string sBody, string sfile)
        {
            //邮件的内容及格式参数设置
            MailAddress fromAddress = new MailAddress(sfrom, sfromer);
            MailAddress toAddress = new MailAddress(sto, stoer);
            MailMessage mailMessage = new MailMessage(fromAddress, toAddress);

            // Only the exact empty string skips the attachment. Any other value is treated as a
            // file path and opened by Attachment.
            if (sfile != "")
            {
                mailMessage.Attachments.Add(new Attachment(sfile));
            }
            mailMessage.Subject = sSubject;
            mailMessage.Body = sBody;
            mailMessage.IsBodyHtml = false;
            // The body is encoded as GB2312, so characters outside that charset cannot be carried
            // as-is.
            mailMessage.BodyEncoding = Encoding.GetEncoding("GB2312");
            mailMessage.Priority = MailPriority.High;

            // No port or EnableSsl is set, so SmtpClient's defaults apply: port 25 and no SSL.
            SmtpClient _smtpServer = new SmtpClient();
            _smtpServer.Host = smtpHost;
            _smtpServer.Credentials = new NetworkCredential(smtpUser, smtpPassword);
            _smtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;

            try
            {
                _smtpServer.Send(mailMessage);             //发送
                return true;
            }
            catch
            {
                // The bare throw rethrows with the original stack trace. The try exists so the
                // finally cleanup runs on both paths.
                throw;
            }
            finally
            {
                // Mono's MailMessage.Dispose leaves the attachments (and their files) open.
                mailMessage.Attachments.Dispose();
                // Disposed after the attachment collection, and only once Send has returned or
                // thrown.
                mailMessage.Dispose();
            }
        }
    }
}
