/*
 * Holds one manual-grading judger's data as settable, mostly nullable properties, so an unset
 * value stays null; the two name getters strip spaces on read.
 */
using System;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 人工评卷-阅卷老师
    /// </summary>
    public class ManualJudgingJudger
    {
        //阅卷老师ID
        public Nullable<int> ID { get; set; }

        //阅卷老师登录名
        private string _userName;
        public string UserName
        {
            get
            {
                // Null or empty names skip the replace and come back unchanged.
                if (!string.IsNullOrEmpty(_userName))
                {
                    // Removes only ordinary spaces, not tabs, and writes the result back to the
                    // field, so "Li Ming" becomes "LiMing" from the first read on.
                    _userName = _userName.Replace(" ", string.Empty);
                }
                return _userName;
            }
            set
            {
                // Stored as given; spaces go only when the getter runs.
                _userName = value;
            }
        }

        //阅卷老师真实姓名
        private string _realName;
        public string RealName
        {
            get
            {
                if (!string.IsNullOrEmpty(_realName))
                {
                    // Same stripping as UserName, e.g. "Wang  Fang" becomes "WangFang".
                    _realName = _realName.Replace(" ", string.Empty);
                }
                return _realName;
            }
            set
            {
                _realName = value;
            }
        }

        //阅卷老师-类型
        public Nullable<BELDARIO.Exam.Enum.Enum_JudgerType> JudgerType { get; set; }

        //是否在线
        public Nullable<bool> IsOnline { get; set; }

        //已分配
        public Nullable<Int32> AllocatedSize { get; set; }

        //已完成
        public Nullable<Int32> DoneSize { get; set; }

        //未完成
        public Nullable<Int32> JudgingSize { get; set; }
    }
}
