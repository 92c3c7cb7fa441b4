namespace BELDARIO.Exam.Model.Assist
{
    /// <summary>
    /// 拼接字段时使用的分隔字符
    /// </summary>
    public static class CommonCharacter
    {
        /// <summary>
        /// 单元分隔符 0x1F
        /// </summary>
        public const char IndentitySplitter_1F = '\u001F';
    }
}
