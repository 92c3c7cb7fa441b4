using System.ComponentModel;

namespace BELDARIO.Exam.Enum
{
    /// <summary>Generation and import state of an exam or result package.</summary>
    public enum Enum_DataPackageState
    {
        [Description("未导入")]
        Default,
        no = Default,
        NotImport = Default,
        [Description("待生成")]
        ToCreat,
        [Description("无数据包")]
        NoPackage,
        [Description("正在生成")]
        Generating,
        [Description("正在生成")]
        GeneratingUnEncrypt,
        [Description("正在压缩")]
        CompressingCache,
        [Description("已生成")]
        Generated,
        generated = Generated,
        GeneratedUnBackup = Generated,
        [Description("正在导入")]
        Importing,
        [Description("已导入")]
        Imported,
        PackageImported = Imported,
        Import_Completed = Imported,
        [Description("出错")]
        Error
    }
}
