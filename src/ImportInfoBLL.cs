/*
 * Records and tracks import jobs. Create inserts an open record that is not yet imported, stamped
 * with the importer and the current time, and returns it with its new id. The Update overloads and
 * Close then save the result, the info text and the closed flag onto one or several records by id.
 * WriteImportProgressInfo stores a rounded percentage and a message as JSON in the info field and
 * marks the record as importing. Lookups filter by importer, type, result and closed flag, or read
 * one record by id through a data-access object set to history reading.
 */
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using Framework.Model;
using Framework.SQL;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 导入信息业务逻辑
    /// </summary>
    public class ImportInfoBLL : BLL_Root
    {
        /// <summary>
        /// Shared by every static method except RetrieveImportInfo(int), which builds its own
        /// instance so that it can change ReadType.
        /// </summary>
        private static ImportInfoDAL importInfoDal = new ImportInfoDAL();
        #region 创建
        /// <summary>
        /// 创建
        /// </summary>
        public static ImportInfo Create(int currentUserId, Enum_ImportType importType)
        {
            ImportInfo entity = new ImportInfo()
            {
                ImporterId = currentUserId,
                ImportType = importType,
                SubmitTime = DateTime.Now,
                Result = Enum_ImportResult.NotImported,
                IsClosed = false,
            };
            // The id returned by Add is stored on the entity, so the caller gets back a record
            // whose id can be passed to Update, Close or the import problem and paper methods.
            entity.Id = importInfoDal.Add(entity, true);

            return entity;
        }
        #endregion
        #region 更新
        /// <summary>
        /// 更新
        /// </summary>
        public static void Update(int importInfoId, Enum_ImportResult result, string resultInfo = "", bool close = false)
        {
            // A partial entity keyed by Id that carries only the fields this call changes.
            ImportInfo entity = new ImportInfo()
            {
                Id = importInfoId,
                Result = result,
                IsClosed = close
            };

            // resultInfo must not be null because Trim is called on it. Blank or whitespace-only
            // text leaves Info unassigned on the entity.
            if (!string.IsNullOrEmpty(resultInfo.Trim()))
            {
                entity.Info = resultInfo;
            }

            importInfoDal.Save(entity);

        }

        /// <summary>
        /// 关闭
        /// </summary>
        public static void Close(int id)
        {
            ImportInfo entity = new ImportInfo()
            {
                Id = id,
                IsClosed = true
            };

            importInfoDal.Save(entity);

        }

        /// <summary>
        /// 更新多条导入记录的信息
        /// </summary>
        public static void Update(IEnumerable<int> importInfoIds, Enum_ImportResult result, string resultInfo = "", bool close = false)
        {
            // Unlike the single-id overload, Info is assigned even when resultInfo is empty. The
            // target rows come from the Ids filter rather than from an Id on the entity.
            ImportInfo entity = new ImportInfo()
            {
                Result = result,
                Info = resultInfo,
                IsClosed= close
            };

            Filter_ImportInfo filter = new Filter_ImportInfo()
            {
                Ids = importInfoIds
            };

            importInfoDal.Save(entity, filter.ConvertToQuery());
        }

        /// <summary>
        /// Serialized by WriteImportProgressInfo into the record's Info text. The attributes mark
        /// both properties as serializable members.
        /// </summary>
        [DataContract]
        private class ImportProgressInfo
        {
            [DataMember]
            public double Percentage { get; set; }

            [DataMember]
            public string Info { get; set; }
        }
        #endregion
        #region 检索
        /// <summary>
        /// 检索
        /// </summary>
        public static IList<ImportInfo> RetrieveImportInfo(int importerId, Enum_ImportType importType, Enum_ImportResult? result = null, bool isColsed = false)
        {
            // All four conditions go into one filter. isColsed defaults to false, and that value
            // is passed as the closed-flag condition.
            Filter_ImportInfo filter = new Filter_ImportInfo()
            {
                ImporterId = importerId,
                Result = result,
                IsClosed = isColsed,
                ImportType = importType
            };
            int count = 0;
            // The total match count from the out parameter is discarded, and only the returned
            // list is used.
            return importInfoDal.FindBy(filter.ConvertToQuery(), 1, 1, out count);
        }

        /// <summary>
        /// 检索
        /// </summary>
        public static ImportInfo RetrieveImportInfo(int id)
        {
            ImportInfoDAL dal = new ImportInfoDAL();
            // The History read type is set only on this local instance, so the shared
            // importInfoDal keeps its own setting.
            dal.ReadType = Enum_ReadType.History;
            return dal.FindBy(id);
        }
        #endregion

        #region 更新导入进度提示消息
        public static void WriteImportProgressInfo(int importInfoId, double percentage, string Info)
        {
            var importProgressInfo = new ImportProgressInfo();
            // Rounded to one decimal place, so 45.678 becomes 45.7.
            importProgressInfo.Percentage = Math.Round(percentage, 1);
            importProgressInfo.Info = Info;
            // Goes through the single-id Update, so the record is also set to Importing and left
            // open because close defaults to false. The JSON text is never blank, so it is always
            // assigned to Info.
            ImportInfoBLL.Update(importInfoId, Enum_ImportResult.Importing, JsonProvider.ToJsonString(importProgressInfo));
        }
        #endregion

    }
}
