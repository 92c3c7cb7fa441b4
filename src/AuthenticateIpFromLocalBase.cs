using System;
using System.IO;
using System.Net;
using System.Text;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 本地IP地址库（纯真格式：索引区每条7字节，记录区为结束IP与国家、地区字符串或其重定向）
    /// </summary>
    public class AuthenticateIpFromLocalBase
    {
        private readonly byte[] data;

        public AuthenticateIpFromLocalBase(string dataFilePath)
        {
            data = File.ReadAllBytes(dataFilePath);
        }

        /// <summary>
        /// 查找IP所在的国家和地区，找不到时两者为空
        /// </summary>
        public IPLocation SearchIPLocation(string ip)
        {
            byte[] b = IPAddress.Parse(ip).GetAddressBytes();
            uint value = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
            uint first = ReadUInt(0, 4), last = ReadUInt(4, 4);
            long low = 0, high = (last - first) / 7;
            IPLocation location = new IPLocation();
            while (low <= high)
            {
                long mid = (low + high) / 2;
                uint index = first + (uint)mid * 7;
                if (value < ReadUInt(index, 4))
                {
                    high = mid - 1;
                    continue;
                }
                uint record = ReadUInt(index + 4, 3);
                if (value > ReadUInt(record, 4))
                {
                    low = mid + 1;
                    continue;
                }
                uint pos = record + 4;
                if (data[pos] == 1)
                    pos = ReadUInt(pos + 1, 3);
                if (data[pos] == 2)
                {
                    location.country = ReadString(ReadUInt(pos + 1, 3));
                    pos += 4;
                }
                else
                {
                    location.country = ReadString(pos);
                    pos += (uint)Gbk.GetByteCount(location.country) + 1;
                }
                if (data[pos] == 1 || data[pos] == 2)
                    pos = ReadUInt(pos + 1, 3);
                location.area = pos == 0 ? "" : ReadString(pos);
                break;
            }
            return location;
        }

        private static readonly Encoding Gbk = Encoding.GetEncoding("GB2312");

        private uint ReadUInt(uint offset, int length)
        {
            uint value = 0;
            for (int i = length - 1; i >= 0; i--)
                value = value << 8 | data[offset + i];
            return value;
        }

        private string ReadString(uint offset)
        {
            int end = Array.IndexOf(data, (byte)0, (int)offset);
            return Gbk.GetString(data, (int)offset, end - (int)offset);
        }
    }
}
