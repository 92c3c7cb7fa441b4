/*
 * Manages the stored list of single IP addresses and IP ranges. Every insert funnels into
 * Create(CustomIpBase, out int). That method strips spaces, checks that the text is one address or
 * two addresses joined by a hyphen, and throws PropertyException otherwise before calling Add. The
 * string overloads wrap a value in an enabled entity, and the array overload inserts a batch
 * inside one TransactionScope. UpdateAll replaces the whole list by removing everything and
 * re-creating it inside an outer scope. Reads return either the entities or just their Ip strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Transactions;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.SQLServerDAL;
using BELDARIO.Exam.Enum;
using Framework.Model;
using BELDARIO.Exam.Model;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// IP 段
    /// </summary>
    public class CustomIpBaseBLL:BLL_Root
    {
        #region 构造函数
        public CustomIpBaseBLL()
            : base()
        {
        }
        #endregion

        #region Create
        /// <summary>
        /// 创建 IP 段
        /// </summary>
        /// <param name="ip">IP实体</param>
        /// <param name="id">id</param>
        /// <returns>结果类型</returns>
        public Enum_Result Create(CustomIpBase ip, out int id)
        {
            // Parsing serves only as validation; the parsed addresses are discarded and the text
            // itself is stored.
            try
            {
                ip.Ip = ip.Ip.Replace(" ", "");
                //-----在插入前判断 ip 合法性-----
                if (ip.Ip.Split('-').Count() == 2)
                {
                    // Both ends of a range must parse as an IPAddress. Parse accepts IPv4 and IPv6
                    // text and throws FormatException for anything else.
                    IPAddress Start = IPAddress.Parse(ip.Ip.Split('-')[0]);
                    IPAddress End = IPAddress.Parse(ip.Ip.Split('-')[1]);
                }
                else if (ip.Ip.Split('-').Count() == 1)
                {
                    // A single part, with no hyphen, must be one parseable address.
                    IPAddress Start = IPAddress.Parse(ip.Ip);
                }
                else
                {
                    throw new PropertyException( "IP范围格式不正确");
                }
            }
            catch (FormatException ex)
            {
                // Parse failures are rethrown as PropertyException carrying the parse message, so
                // format errors found here reach callers as that type.
                throw new PropertyException("IP格式不正确:" + ex.Message);
            }
            // Reached only when validation passed; id gets the key returned by Add.
            id = customIpBaseDAL.Add(ip);
            return Enum_Result.Success;
        }
        #endregion

        #region Create
        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="ip">ip</param>
        /// <param name="id">id</param>
        /// <returns>返回结果</returns>
        public Enum_Result Create(string ip, out int id)
        {
            // Entries created from plain text are enabled by default.
            CustomIpBase entity = new CustomIpBase
            {
                Ip = ip,
                Permision = Enum_IpPermision.Enable
            };
            return this.Create(entity, out id);
        }
        #endregion

        #region Create
        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="ip">ip</param>
        /// <returns>返回结果</returns>
        public Enum_Result Create(string ip)
        {
            // The generated id is discarded.
            int Id = 0;
            return this.Create(ip, out Id);
        }
        #endregion

        #region Create
        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="ips">ip</param>
        /// <returns>返回结果</returns>
        public Enum_Result Create(string[] ips)
        {
            // An empty array returns Success at once, without opening a transaction.
            if (ips.Count() > 0)
            {
                Enum_Result result = Enum_Result.Fail;
                bool tag = true;
                // All inserts share this scope, and it commits only if Complete runs. An exception
                // from Create leaves it uncompleted, so disposing it rolls the batch back.
                using (TransactionScope ts = new TransactionScope())
                {
                    foreach (string item in ips)
                    {
                        // Null or empty entries are skipped rather than rejected.
                        if (!string.IsNullOrEmpty(item))
                        {
                            // A non-Success result stops the loop and keeps the scope from
                            // completing.
                            if (this.Create(item) != Enum_Result.Success)
                            {
                                tag = false;
                                break;
                            }
                        }
                    }
                    if (tag)
                    {
                        ts.Complete();
                    }
                }
                // Success is reported only when every non-empty entry was inserted.
                if (tag)
                {
                    result = Enum_Result.Success;
                }
                return result;
            }
            else
            {
                return Enum_Result.Success;
            }
        }
        #endregion

        #region UpdateAll
        /// <summary>
        /// 更新所有
        /// </summary>
        /// <param name="ips">ips</param>
        /// <returns>返回结果</returns>
        public Enum_Result UpdateAll(string[] ips)
        {
            // An empty array ends with no rows.
            using (TransactionScope ts = new TransactionScope())
            {
                // Every existing row is removed first, inside the same transaction as the
                // re-insert.
                customIpBaseDAL.RemoveAll();
                // Create's own TransactionScope uses the default Required option, so it joins this
                // ambient transaction rather than committing separately.
                Enum_Result result = this.Create(ips);
                // Complete is reached only after Create returns. If Create throws, this line is
                // skipped and the removal is rolled back along with any inserts.
                ts.Complete();
                return result;
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="ip">ip</param>
        /// <returns>返回结果</returns>
        public Enum_Result Update(int id, string ip)
        {
            // Only Id and Ip are set, so Permision is left at its default value.
            return this.Update(new CustomIpBase { Id = id, Ip = ip });
        }
        #endregion

        #region Update
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="ip">实体</param>
        /// <returns>结果类型</returns>
        public Enum_Result Update(CustomIpBase ip)
        {
            // A missing Id is raised as an exception rather than returned as Fail.
            if (!ip.Id.HasValue)
            {
                throw new ApplicationException("ID不能为空");
            }
            int id = 0;
            if (ip.Id.HasValue)
            {
                // An Id of 0 is treated as a new entry. It goes through Create, with its IP
                // validation, and the generated id is written back onto the passed entity.
                if (ip.Id.Value == 0)
                {
                    this.Create(ip, out id);
                    ip.Id = id;
                    return Enum_Result.Success;
                }
            }
            // Any non-zero Id is handed straight to Save.
            customIpBaseDAL.Save(ip);
            return Enum_Result.Success;
        }
        #endregion

        #region  RetrieveAll
        /// <summary>
        /// 查询所有
        /// </summary>
        /// <param name="res">结果</param>
        /// <returns>返回结果</returns>
        public Enum_Result RetrieveAll(out List<CustomIpBase> res)
        {
            // Loads every stored row; the status is always Success.
            res = customIpBaseDAL.FindAll().ToList();
            return Enum_Result.Success;
        }
        #endregion

        #region RetrieveAll
        /// <summary>
        /// 查询所有
        /// </summary>
        /// <param name="res">结果</param>
        /// <returns>返回结果</returns>
        public Enum_Result RetrieveAll(out string[] res)
        {
            // Starts as an empty array, so the out value is not null when no rows exist.
            res = new string[] { };
            List<CustomIpBase> lstIP = new List<CustomIpBase>();
            this.RetrieveAll(out lstIP);
            if (lstIP.Count > 0)
            {
                // Keeps only each row's Ip text; for example, two stored rows give a two-element
                // array.
                res = lstIP.Select(x=> { return x.Ip; }).ToArray();
            }
            return Enum_Result.Success;
        }
        #endregion

        #region Delete
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="ids">ids</param>
        /// <returns>结果类型</returns>
        public Enum_Result Delete(int[] ids)
        {
            // Each id is removed by its own call, with no transaction opened here. An empty array
            // removes nothing and still returns Success.
            foreach (var item in ids)
            {
                customIpBaseDAL.Remove(item);
            }
            return Enum_Result.Success;
        }
        #endregion

        /// <summary>
        /// Static, shared by every CustomIpBaseBLL instance.
        /// </summary>
        private static CustomIpBaseDAL customIpBaseDAL = new CustomIpBaseDAL();
    }
}
