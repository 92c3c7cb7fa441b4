/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, using UTF-8 both ways,
 * so a string from ToJsonString can be read back by GetObjectFromJson with the same type.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// Json序列化与反序列化
    /// </summary>
    public static class JsonProvider
    {
        /// <summary>
        /// 返回Json字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToJsonString(this object obj)
        {
            // The serializer is built for the object's runtime type; a null obj fails here on
            // GetType.
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(obj.GetType());
            using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
            {
                jsonSerializer.WriteObject(memStream, obj);
                return Encoding.UTF8.GetString(memStream.ToArray());
            }

        }

        /// <summary>
        /// 从Json格式的字符串中返回指定的对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static T GetObjectFromJson<T>(string jsonString)
        {
            // This instance only supplies a type for the serializer, so T needs a parameterless
            // constructor even though ReadObject builds the result itself.
            T deserilizedObj = Activator.CreateInstance<T>();
            using (System.IO.MemoryStream memStream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                return (T)new DataContractJsonSerializer(deserilizedObj.GetType()).ReadObject(memStream);
        }
    }


}
