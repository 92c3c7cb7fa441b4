/*
 * Reworks HTML exported from Word with regular expressions on the raw string rather than an HTML
 * parser, producing trimmed markup, plain text or the list of image sources. Every method is
 * static, keeps no state and returns a new string or array. Inside each method the order of
 * replacements matters, because later patterns expect attributes that earlier ones have already
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 试题html文件辅助类
    /// </summary>
    public class ProblemContentHtmlHelper
    {
        /// <summary>
        /// 纯文本中代表一张图片的字符
        /// </summary>
        public const char imageChar = '\uFFFC';

        /// <summary>
        /// 清理中文wore文档转换成HTML文件内容
        /// </summary>
        /// <param name="content">带清理的内容</param>
        /// <param name="removeStyle">是否需要清除样式</param>
        /// <returns></returns>
        public static string Clean(string content, bool removeStyle = true)
        {
            // NUL characters become spaces before any pattern runs.
            content = content.Replace('\0', ' ');
            // Singleline lets the lazy group span line breaks, and CRLF pairs then become spaces.
            // Example: "<body lang=X>\r\n<p>a</p></body>" gives " <p>a</p>". Input with no body
            // element yields an empty string.
            content = new Regex(@"<body.*?>(.*?)</body>", RegexOptions.Singleline).Match(content).Groups[1].Value.Replace("\r\n", " ");
            //所有格式化内容清除
            content = new Regex(@"<!--.*?-->").Replace(content, "");    ////清除HTML注释
            content = new Regex(@" v:shapes="".*?""").Replace(content, "");    //清除标记
            content = new Regex(@"</?o:p>").Replace(content, "");    //清除o:p标签
            //清理未剔除<就的由Word对象保留
            content = new Regex(@"<!\[.*?>").Replace(content, "");    //清除HTML注释
            // The backreference makes the closing tag match the opening one, so "<w:x a=1>t</w:x>"
            // becomes "t". A single pass unwraps only elements whose open and close tags have no
            // other tag of the same name between them.
            content = new Regex(@"<(\w+:\w+).*?>(.*?)</\1>").Replace(content, @"$2");   //将有命名空间的转换成平级标签
            // For an unquoted value such as " class=MsoNormal", the lazy match runs to the end of
            // the word, so the whole attribute is removed.
            content = new Regex(@" class=.+?\b").Replace(content, "");    //清除自定义样式
            // The captured quote must close the value, so a single-quoted href is not cut short by
            // a double quote inside it, and the reverse also holds.
            content = new Regex(@" href=(['""]).*?\1").Replace(content, "");    //清除超链接
            if (removeStyle)
            {
                // Only single-quoted style attributes match, which is the form this pattern
                // expects.
                content = new Regex(@" style='.*?'").Replace(content, "");    //清除style样式
                content = new Regex(@"</?SPAN[^>]*>", RegexOptions.IgnoreCase).Replace(content, "");   //清理span标签
                // This literal matches only because class and style were stripped earlier. For
                // example, "<p class=MsoNormal>&nbsp;</p>" has been reduced to this form by now.
                content = content.Replace("<p>&nbsp;</p>", "");   //清理无样式的空行
                content = new Regex(@"</?b>").Replace(content, "");
                //清理div及尺寸大小
                content = new Regex(@" (?:width|height)=\d+").Replace(content, "");
                content = new Regex(@"</?div>").Replace(content, "");   //清理div及尺寸大小
            }
            // The ";;" replacement is a single pass, so ";;;;" becomes ";;" and not ";".
            return content.Trim().Replace(";;", ";");
        }

        /// <summary>
        /// 修正html中的image表情
        /// </summary>
        /// <param name="input"></param>
        /// <param name="tempPath"></param>
        /// <returns></returns>
        public static string FixImageSrc(string input, string tempPath)
        {
            // The replacement text carries the $3 group token, so each src becomes tempPath joined
            // to its old value. Example: tempPath "C:\t" gives "C:/t/$3", and src "a.files/i1.png"
            // turns into "C:/t/a.files/i1.png". Backslashes inside the old src are left as they
            // are.
            string objPath=Path.Combine(tempPath, @"$3").Replace('\\', '/');
            // Newlines are removed first so that img tags split across lines still match. Group 2
            // captures the opening quote and is reused to close the new value.
            input = new Regex(@"<img(.+?)src=([""'])(.*?)\2(.*?)>").Replace(input.Replace("\n", ""), @"<img$1src=$2"+ objPath + "$2$4>");
            return input;
        }

        /// <summary>
        /// 清理Html的辅助方法,去除一切内容类型
        /// </summary>
        /// <param name="htmlStr"></param>
        /// <param name="keepNewLine"></param>
        /// <returns></returns>
        public static string GetPrueText(string htmlStr, bool keepNewLine = false)
        {
            string text = htmlStr;
            string repalceStr = "";
            // With keepNewLine, each closing p or div tag becomes "\n"; otherwise these tags
            // simply disappear and paragraphs run together.
            if (keepNewLine)
            {
                repalceStr = "\n";
            }

            //删除脚本  
            text = new Regex(@"(?m)<script[^>]*>(\w|\W)*?</script[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(text, "");

            //删除TITLE  
            text = new Regex(@"(?m)<title[^>]*>(\w|\W)*?</title[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(text, "");

            //删除STYLE  
            text = new Regex(@"(?m)<style[^>]*>(\w|\W)*?</style[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(text, "");

            //删除选择框
            text = new Regex(@"(?m)<select[^>]*>(\w|\W)*?</select[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(text, "");

            //删除链接  
            text = new Regex(@"(?m)<a[^>]*>(\w|\W)*?</a[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(text, "");

            // Opening p and div tags are removed first, so only the closing tags mark line ends.
            // Anchor elements were removed earlier together with their text.
            text = new Regex(@"(?m)<(p|div)[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(text, "");

            //删除换行
            text = new Regex(@"(?m)(</(p|div)[^>]*>)", RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(text, repalceStr);

            //删除HTML  
            Regex regEx = new Regex(@"(<[^>]+?>)|&nbsp;", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // Remaining tags and &nbsp; are deleted without leaving a space. Example:
            // "<p>a</p><div>b&nbsp;c</div>" gives "a\nbc" with keepNewLine and "abc" without it.
            text = regEx.Replace(text, "").Trim();
            return text;
        }

        /// <summary>
        /// 获取HTML中所有图片路径
        /// </summary>
        /// <param name="htmlText"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetHtmlImageUrlList(string htmlText)
        {
            //定义正则表达式用来匹配 img 标签  
            Regex reg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", RegexOptions.IgnoreCase);
            // 搜索匹配的字符串  
            MatchCollection matches = reg.Matches(htmlText);
            // The src value may be quoted or bare and is captured only up to the first white
            // space, quote or angle bracket. Example: "<img width=10 src=\"a/b.png\">" yields
            // "a/b.png". Text with no img tag returns an empty array.
            int i = 0;
            string[] sUrlList = new string[matches.Count];
            // 取得匹配项列表  
            foreach (Match match in matches)
                sUrlList[i++] = match.Groups["imgUrl"].Value;
            return sUrlList;
        }

        /// <summary>
        /// 获取HTML中图片的集合,并修改其链接
        /// </summary>
        /// <param name="htmlText">HTML文本</param>
        /// <param name="replacePattern">图片标签的替换模式</param>
        /// <returns></returns>
        public static IEnumerable<string> GetHtmlImageUrlList(ref string htmlText, string replacePattern)
        {
            //定义正则表达式用来匹配 img 标签  
            Regex reg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", RegexOptions.IgnoreCase);
            // 搜索匹配的字符串  
            MatchCollection matches = reg.Matches(htmlText);
            int i = 0;
            string[] sUrlList = new string[matches.Count];
            // 取得匹配项列表  
            foreach (Match match in matches)
                sUrlList[i++] = match.Groups["imgUrl"].Value;
            // The URLs are collected before the rewrite, so they come from the original tags, in
            // the same order as the tags being replaced. replacePattern can refer to the captured
            // URL as ${imgUrl}.
            htmlText = reg.Replace(htmlText, replacePattern);
            return sUrlList;
        }

    }
}
