/*
 * Supplies static extension methods for strings, ints, lists and arrays, plus a pair that turns
 * objects into bytes and back with BinaryFormatter. The methods share no state, so they can be
 * called in any order. A few call each other: GetString joins items with commas and then relies on
 * RemoveLastComma to drop the trailing one, and GetFilename runs ChechValidOfPathName before
 * handing the text to System.IO.Path. The comma helpers work as a set, building or splitting
 * comma-separated id lists such as "1,2,3".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace BELDARIO.Exam.BLL
{
    public static class ExtendMethod
    {
        /// <summary>
        /// 移除最后位置存在的“，”
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string RemoveLastComma(this string s)
        {
            if (s == null)
            {
                return null;
            }
            // TrimEnd removes every trailing comma, not just one, so "a,b,," becomes "a,b".
            return s.TrimEnd(',');
        }

        /// <summary>
        /// 将以“，”组成的“string”字符串转换为List
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static List<int> GetIntList(this string str)
        {
            List<int> result = new List<int>();
            if (str == null)
            {
                return result;
            }
            // An empty string still splits into one empty item, so "" yields a list holding a
            // single 0.
            List<string> originalList = str.Split(new char[] { ',' }).ToList();
            // int.TryParse leaves i at 0 when parsing fails, so non-numeric items become 0 instead
            // of throwing. For example "1,x,3" gives [1,0,3].
            result.AddRange(originalList.ConvertAll(
                (s) => { int i; int.TryParse(s, out i); return i; } 
            ));
            return result;        
        }

        /// <summary>
        /// 将以“，”组成的“string”字符串转换为List
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static List<string> GetStringList(this string str)
        {
            List<string> result = new List<string>();
            if (str == null)
            {
                return result;
            }
            // Items are kept exactly as split, with no trimming: "a, b" yields "a" and " b", and
            // "" yields one empty string.
            string[] originalArray = str.Split(new char[] { ',' });
            result.AddRange(originalArray.ToList());
            return result;
        }

        #region string扩展方法群

        /// <summary>
        /// 在字符串末尾追加“，”（已存在时不追加）
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string AppendLastComma(this string s)
        {
            if (s == null)
            {
                return s;
            }
            // Checking the end first keeps the result to a single trailing comma, which
            // RemoveLastComma can later strip again.
            if (s.EndsWith(","))
            {
                return s;
            }
            return s + ",";
        }

        /// <summary>
        /// 截取字符串并将汉字按两个字符位计算，如果超出会添加省略号
        /// </summary>
        /// <param name="s"></param>
        /// <param name="length">截取字符串总长度</param>
        /// <returns></returns>
        public static string SubStringThenAppendEllipsis(this string s, int length)
        {
            // The class covers the common CJK ideograph block; each matching char counts as two
            // width units and any other char counts as one.
            Regex rxChinese = new Regex("[一-龥]+", RegexOptions.Compiled);
            char[] rawChar = s.ToCharArray();
            StringBuilder resBuilder = new StringBuilder();
            int currentLength = 0;
            bool hasOutOfLengthLimit = false;//是否已经超出长度限制，若为ture表示超出长度需要加省略号
            for (int i = 0; i < rawChar.Length; i++)
            {
                if (rxChinese.IsMatch(rawChar[i].ToString()))//当前是中文
                {
                    resBuilder.Append(rawChar[i]);
                    currentLength += 2;
                }
                else//不是中文
                {
                    resBuilder.Append(rawChar[i]);
                    currentLength += 1;
                }
                // The check runs after the append, so the char that crosses the limit is kept
                // before the ellipsis. With length 3 and "ab中d", the running widths are 1, 2 and
                // then 4, so the result is "ab中…".
                if (currentLength > length)//超出长度跳出循环
                {
                    hasOutOfLengthLimit = true;
                    break;
                }
            }
            // The ellipsis is added only when the loop broke early; a string whose total width is
            // at most length comes back whole, and an empty string comes back as "".
            if (hasOutOfLengthLimit) { return resBuilder.ToString() + "…"; }
            else { return resBuilder.ToString(); }
        }

        /// <summary>
        /// 如果字符串为空，则返回"(无)"
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string AppendWUIfNothing(this string s)
        {
            // Whitespace-only text is not treated as empty and is returned unchanged.
            if (s == null || s == "")
            {
                return "(无)";
            }
            return s;
        }

        /// <summary>
        /// 获取有效的文件名
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string ChechValidOfFileName(this string s)
        {
            if (s == null)
            {
                return null;
            }
            // Each of the nine characters checked below is replaced with '_', so slashes, the
            // colon and wildcard characters cannot survive. "a/b:c?.txt" becomes "a_b_c_.txt".
            if (s.Contains("/"))
            {
                s = s.Replace("/", "_");
            }
            if (s.Contains(@"\"))
            {
                s = s.Replace(@"\", "_");
            }
            if (s.Contains(":"))
            {
                s = s.Replace(":", "_");
            }
            if (s.Contains("\""))
            {
                s = s.Replace("\"", "_");
            }
            if (s.Contains("*"))
            {
                s = s.Replace("*", "_");
            }
            if (s.Contains("?"))
            {
                s = s.Replace("?", "_");
            }
            if (s.Contains("<"))
            {
                s = s.Replace("<", "_");
            }
            if (s.Contains(">"))
            {
                s = s.Replace(">", "_");
            }
            if (s.Contains("|"))
            {
                s = s.Replace("|", "_");
            }
            return s;
        }

        /// <summary>
        /// 获取有效的文件夹名
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string ChechValidOfPathName(this string s)
        {
            if (s == null)
            {
                return null;
            }
            // Only four characters are replaced here; slashes, backslashes and the colon are kept,
            // so a full path such as "C:\dir\x" keeps its structure.
            if (s.Contains("\""))
            {
                s = s.Replace("\"", "_");
            }
            if (s.Contains("<"))
            {
                s = s.Replace("<", "_");
            }
            if (s.Contains(">"))
            {
                s = s.Replace(">", "_");
            }
            if (s.Contains("|"))
            {
                s = s.Replace("|", "_");
            }
            return s;
        }

        /// <summary>
        /// 追加不含特殊字符的GUID
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string AppendGUIDWithoutSpecialChar(this string s)
        {
            // Format "N" gives 32 hex digits with no hyphens or braces. A null s is concatenated
            // as empty, so only the GUID text is returned.
            return s + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 替换
        /// </summary>
        /// <param name="oldStr"></param>
        /// <param name="oldChar"></param>
        /// <param name="newChar"></param>
        /// <returns></returns>
        public static string Replace(this string oldStr, byte oldChar, char newChar)
        {
            // The byte is widened to a char, so only code points 0 to 255 can be targeted.
            char oldCh = (char)oldChar;
            return oldStr.Replace(oldCh, newChar);
        }

        /// <summary>
        /// 替换
        /// </summary>
        /// <param name="oldStr"></param>
        /// <param name="oldChar"></param>
        /// <param name="newStr"></param>
        /// <returns></returns>
        public static string Replace(this string oldStr, byte oldChar, string newStr)
        {
            char oldCh = (char)oldChar;
            return oldStr.Replace(oldCh.ToString(), newStr);
        }
        /// <summary>
        /// 获取不含后缀的文件名
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string GetFilename(this string filename)
        {
            if (filename == null)
            {
                return null;
            }
            // Sanitizing first turns the four characters ChechValidOfPathName handles into '_'
            // before Path parses the string. Path.GetFileName then keeps the text after the last
            // directory separator, and the extension is dropped. "C:\docs\a<b>.txt" gives "a_b_".
            filename = Path.GetFileName(filename.ChechValidOfPathName());
            return Path.GetFileNameWithoutExtension(filename);
        }

        /// <summary>
        /// 获取文件后缀
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string GetFileExtensionName(this string filename)
        {
            if (filename == null)
            {
                return string.Empty;
            }
            // Splitting on every dot means only the text after the last dot counts: "a.tar.gz"
            // gives ".gz", "readme" gives "", and "file." gives ".".
            string[] items = filename.Split('.');
            if (items.Count() >= 2)
            {
                return '.' + items[items.Count() - 1];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 检查是否为空或空白
        /// </summary>
        /// <param name="str"></param>
        public static bool IsNullOrWhiteSpace(this string str)
        {
            // Because this is an extension method, it can be called on a null reference without
            // throwing.
            return string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// 检查是否为空或者Empty
        /// </summary>
        /// <param name="str"></param>
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// 转化成全角
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToSBC(this string input)
        {
            // 半角转全角： 
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // Space (32) maps to the ideographic space 12288 rather than following the general
                // offset.
                if (c[i] == 32)
                {
                    c[i] = (char)12288;
                    continue;
                }
                // Every other char below 127 is shifted by 65248 into the full-width block, for
                // example 'A' (65) becomes 65313. Chars from 127 upward are left as they are.
                if (c[i] < 127) { c[i] = (char)(c[i] + 65248); }
            }
            return new string(c);
        }

        /// <summary>
        /// 转换为半角
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToDBC(this string input)
        {
            // 全角转半角： 

            char[] c = Encoding.GetEncoding("gb2312").GetString(Encoding.GetEncoding("gb2312").GetBytes(input)).ToCharArray();
            // The input has first been encoded to gb2312 and decoded back, so any char that
            // encoding cannot represent is replaced before the loop runs.
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                // The ideographic full stop (12290) becomes '.', and the ideographic comma (12289)
                // becomes a space. The range test below does not affect a space, so the missing
                // continue after 12289 changes nothing.
                if (c[i] == 12290) { c[i] = (char)46; continue; }
                if (c[i] == 12289) { c[i] = (char)32; }

                // Only 65281 to 65374, the full-width forms of printable ASCII, are shifted back
                // by 65248; the bounds are exclusive of 65280 and 65375.
                if (c[i] > 65280 && c[i] < 65375) c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }

        #endregion

        #region Int扩展方法群
        /// <summary>
        /// 将int转换为 0开始 一直到这个int的整数集合
        /// </summary>
        /// <param name="j"></param>
        /// <returns></returns>
        public static List<int> GetListInt(this int j)
        {
            List<int> Items = new List<int>();
            // The bound is inclusive: 3 gives [0,1,2,3] with j+1 items, and a negative j gives an
            // empty list.
            for (int i = 0; i <= j; i++)
            {
                Items.Add(i);
            }
            return Items;
        }
        #endregion

        #region List扩展方法
        /// <summary>
        /// 进行类型转换，可空类型转换
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        public static List<int?> ToCanNullable(this List<int> l)
        {
            // A null list gives null here, unlike GetIntList, which returns an empty list for null
            // input.
            if (l != null)
            {
                return l.ConvertAll((i) => { return (int?)i; });
            }
            return null;
        }

        /// <summary>
        /// 进行类型转换，将整数列表转化为字符串列表
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        public static List<string> ConvertItemToString(this List<int> l)
        {
            if (l != null)
            {
                return l.ConvertAll((i) => { return i.ToString(); });
            }
            return null;
        }

        /// <summary>
        /// 获取方差
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static double GetVariance(this List<double> src,bool IsSample=false)
        {
            // Enumerable.Average throws on an empty list. Worked example: for [1,2,3] the average
            // is 2 and the sum of squares is 2.
            double average = src.Average();
            double SumOfSquares = 0;
            src.ForEach((x) => { SumOfSquares += Math.Pow(x-average,2); });
            // The sample variance divides by n-1 and the population variance by n, so [1,2,3]
            // gives 1 and 0.667 respectively. With a single double item the sample form computes
            // 0/0, which is NaN.
            if(IsSample)
                return SumOfSquares/(src.Count-1);
            else
                return SumOfSquares/src.Count;
        }

        /// <summary>
        /// 获取方差
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static float GetVariance(this List<float> src,bool IsSample=false)
        {
            float average = src.Average();
            float SumOfSquares = 0;
            // The squares are computed in double through Math.Pow and cast back to float on each
            // step, so rounding follows float precision.
            src.ForEach((x) => { SumOfSquares += (float)Math.Pow(x - average, 2); });
            if (IsSample)
                return SumOfSquares / (src.Count - 1);
            else
                return SumOfSquares / src.Count;
        }

        /// <summary>
        /// 以“，”连接List中的所有项
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static string GetString<T>(this List<T> array)
        {
            string res = "";
            if (array != null)
            {
                // Each item is written with its ToString followed by a comma, and the final comma
                // is removed by RemoveLastComma. An empty list yields "".
                Action<T> addToRes = (s) => { res += s.ToString() + ","; };
                array.ForEach(addToRes);
                return res.RemoveLastComma();
            }
            return null;
        }

        /// <summary>
        /// 判断列表是否为空
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool IsNullOrTheCountIsZero<T>(this List<T> list)
        {
            return (list == null || list.Count == 0);
        }

        /// <summary>
        /// 提供一个从startIndex开始到endIndex结束 包含头也包含尾
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        public static List<T> GetSubList<T>(this List<T> list,int startIndex,int endIndex)
        {
            List<T> Items = new List<T>();
            // endIndex is inclusive, and the loop stops at the end of the list. For a list of 5
            // with (2, 10), indices 2, 3 and 4 are taken; when startIndex is greater than endIndex
            // the result is empty.
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (i >= list.Count)
                {
                    break;
                }
                Items.Add(list[i]);
            }
            return Items;
        }
        /// <summary>
        /// 提供一个从startIndex开始到长度 包含头也包含尾
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static List<T> GetSubListByLength<T>(this List<T> list, int startIndex,int length)
        {
            List<T> Items = new List<T>();
            // The loop covers indices startIndex through startIndex+length-1, clipped at the list
            // end. (1, 3) takes indices 1, 2 and 3; a length of zero or less gives an empty list.
            for (int i = startIndex; i < startIndex+length; i++)
            {
                if (i >= list.Count)
                {
                    break;
                }
                Items.Add(list[i]);
            }
            return Items;
        }

        #endregion
        #region 数组类型扩展
        /// <summary>
        /// 替换数组指定元素
        /// </summary>
        /// <param name="array"></param>
        /// <param name="oldT"></param>
        /// <param name="newT"></param>
        /// <returns></returns>
        public static T[] Replace<T>(this T[] array, T oldT, T newT)
        {
            if (array == null)
            {
                return null;
            }
            // The array is changed in place, and the same instance is returned, so the caller's
            // array also shows the replacements.
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Equals(oldT))
                {
                    array[i] = newT;
                }
            }
            return array;
        }
        #endregion

        #region 对象序列化与反序列化
        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] Serialize(this object obj)
        {
            if (obj == null)
            {
                return null;
            }
            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            try
            {
                // BinaryFormatter throws SerializationException when a type in the object graph is
                // not marked serializable; that exception is wrapped below in an
                // ApplicationException that carries its message.
                bf.Serialize(memoryStream, obj);
            }
            catch (SerializationException e)
            {
                throw new ApplicationException("自定义实体未标记为可序列化。详细信息：" + e.Message);
            }
            finally
            {
                // Setting obj to null only clears this method's parameter; the caller's reference
                // is not affected. GC.Collect then forces a full collection on every call.
                obj = null;
                GC.Collect();
            }
            // ToArray copies the stream's written bytes, and these are the input that Deserialize
            // expects.
            return memoryStream.ToArray();
        }
        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static object Deserialize(this byte[] b)
        {
            if (b == null)
            {
                return null;
            }
            MemoryStream memoryStream = new MemoryStream(b);
            BinaryFormatter bf = new BinaryFormatter();
            // The bytes must come from BinaryFormatter, as Serialize produces them. The result is
            // returned as object, so callers must cast it to the original type.
            return bf.Deserialize(memoryStream);
        }
        #endregion
    }
}
