using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 带方案内容的组卷方案：PaperParamConfigObj 与 PaperParamSolution（Json）互为对应
    /// </summary>
    [Serializable]
    public class PaperParam<T> : PaperParamBasic where T : PaperParamType
    {
        private T paperParamConfigObj;

        public PaperParam()
        {
        }

        /// <summary>
        /// 复制方案的基本信息，并从 PaperParamSolution 读出方案内容
        /// </summary>
        public PaperParam(PaperParamBasic basic)
        {
            Id = basic.Id;
            Name = basic.Name;
            ParamType = basic.ParamType;
            State = basic.State;
            AuthorID = basic.AuthorID;
            CreatedTime = basic.CreatedTime;
            GUID = basic.GUID;
            UsedTimes = basic.UsedTimes;
            UseageID = basic.UseageID;
            PaperScore = basic.PaperScore;
            IsVague = basic.IsVague;
            PaperParamSolution = basic.PaperParamSolution;
            if (!string.IsNullOrEmpty(basic.PaperParamSolution))
            {
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(basic.PaperParamSolution)))
                {
                    paperParamConfigObj = (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
                }
            }
        }

        /// <summary>
        /// 方案内容；赋值时同时写入 PaperParamSolution
        /// </summary>
        public T PaperParamConfigObj
        {
            get { return paperParamConfigObj; }
            set
            {
                paperParamConfigObj = value;
                if (value == null)
                {
                    PaperParamSolution = null;
                    return;
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                    PaperParamSolution = Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }
    }
}
