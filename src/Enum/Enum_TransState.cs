using System.ComponentModel;

namespace BELDARIO.Exam.Enum
{
    /// <summary>Download or upload state of a package.</summary>
    public enum Enum_TransState
    {
        [Description("未传输")]
        NotTransfer,
        noAction = NotTransfer,
        ToTrans = NotTransfer,
        WaitDown = NotTransfer,
        BeginDownload = NotTransfer,
        BeginUpload = NotTransfer,
        [Description("正在下载")]
        Downloading,
        Transfering = Downloading,
        [Description("下载完成")]
        TransferCompleted,
        [Description("正在上传")]
        Uploading,
        上传成功,
        success = 上传成功,
        Import_Completed = 上传成功,
        [Description("已暂停")]
        Paused,
        [Description("已下载")]
        downloaded,
        [Description("失败")]
        failed
    }
}
