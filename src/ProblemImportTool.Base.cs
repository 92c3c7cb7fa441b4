/*
 * Parses the connection string given to the constructor into server, database, user, password and
 * author fields that subclasses pass to the import tools.
 */
using System;
using System.Collections.Generic;
using Novacode;

namespace BELDARIO.Exam.BLL
{
    public abstract class ProblemImportToolBase
    {
        protected string connectionString;

        protected string dataSource;
        protected string database;
        protected string username;
        protected string password;
        protected string author;

        /// <summary>
        /// 当前登录的用户名
        /// </summary>
        protected string currentUserName;
        /// <summary>
        /// x32下工具运作途中必要的临时文件夹
        /// </summary>
        protected string tempPath;

        private void DBInfoInit()
        {
            var items = new List<String>(connectionString.ToLower().Split(';'));
            // Keys are matched after lowercasing and removing spaces, and the value is the text
            // after the first '='. For example, "Data Source=SRV;User ID=u1" gives srv and u1. A
            // missing key makes Find return null, and the Split call then throws.
            this.dataSource = items.Find(item => item.Replace(" ", "").StartsWith("datasource") || item.StartsWith("host")).Split('=')[1];
            this.database   = items.Find(item => item.Replace(" ", "").StartsWith("initialcatalog") || item.StartsWith("database")).Split('=')[1];
            this.username = items.Find(item => item.Replace(" ", "").StartsWith("userid") || item.StartsWith("username")).Split('=')[1];
            // The password is looked up in the original string, so unlike the other values its
            // letter case survives.
            this.password = new List<String>(connectionString.Split(';')).Find(item => item.ToLower().Replace(" ", "").StartsWith("password")).Split('=')[1];
            this.author = currentUserName;
        }

        /// <summary>
        /// The fields must be stored before DBInfoInit runs, because it reads connectionString and
        /// currentUserName.
        /// </summary>
        public ProblemImportToolBase(string tempPath, string connectionString, string currentUserName)
        {
            this.tempPath = tempPath;
            this.connectionString = connectionString;
            this.currentUserName = currentUserName;
            this.DBInfoInit();
        }
    }
}
