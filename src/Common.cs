/*
 * Left-pads a number's decimal text with a chosen character until it reaches a requested length.
 */
using BELDARIO.Exam.Common;

namespace BELDARIO.Exam.BLL
{
    public static class Common
    {
        /// <summary>
        /// 通过不足N位的数字生成编号
        /// </summary>
        /// <param name="oriNum">不足N位的数字</param>
        /// <param name="expectLength">要生成的编号长度</param>
        /// <param name="character">要生成的前导字符</param>
        /// <returns>编号</returns>
        public static string GetCodeFromInt(int oriNum, int expectLength, char character = '0')
        {
            string value = oriNum.ToString();
            // For example, (7, 3) gives "007", and (1234, 3) returns "1234" unchanged because the
            // text is already long enough.
            while (value.Length < expectLength)
            {
                value = character + value;
            }
            return value;
        }
    }
}
