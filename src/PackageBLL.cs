/*
 * Controls the transfer of exam data packages between exam rooms and the central store. Downloads
 * and uploads are allowed only inside the exam's time windows and only for the room's single
 * big-exam admin. Transfer and open state is written back to Package rows, and packages are
 * counted per exam at each stage. Every query is built from a filter object through ConvertToQuery
 * and mostly goes through the shared static packageDal, and state changes save a fresh Package
 * that carries only the Id and the changed fields. The usual call order is: a Check… method first,
 * which sets Transfering or Uploading, then MarkTransfer to record completion; CheckCanOpenExam
 * validates before EnsureOpenExam, which performs no checks of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model.Entity;
using Framework.Model;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Filter;
using System.IO;
using BELDARIO.Exam.SQLServerDAL;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 对数据包的操作逻辑
    /// </summary>
    public class PackageBLL : BLL_Root<PackageBLL>
    {

        /// <summary>
        /// Static, so one DAL instance serves every PackageBLL instance and every call below.
        /// </summary>
        private static PackageDAL packageDal = new PackageDAL();
        /// <summary>
        /// 检查用户是否可以下载某场考试的数据包
        /// 1、检测考试是否在允许下载的开始时间与结束时间中
        /// 2、检测下载用户是否是该示卷室的管理员
        /// </summary>
        /// <param name="examID"></param>
        /// <param name="roomID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public string CheckUserCanDownLoadPackage(int examID, int roomID,int userId,string examPackageDirectory,out string fileName,out string hashcode)
        {
            // "ok" is the success value; callers compare the returned string with it, and any
            // other value is a message to show.
            string errorMessage = "ok";
            // The out values start empty so that on every failure path callers still receive empty
            // strings rather than unassigned values.
            fileName = hashcode = string.Empty;
           // The window is checked first with isDownload true, so the admin lookup is skipped
           // entirely outside the download window.
           if (!CheckInTimeRange(examID,true))
           {
               errorMessage = "当前不在允许下载的时间范围内";
           }
           else
           {
               bool isSuccess = CheckPermission(examID, roomID, userId);
               errorMessage = isSuccess ? "ok" : "没有权限";
               if (isSuccess)
               {
                   Filter_Package filter = new Filter_Package()
                   {
                        ExamID=examID,
                        ExamRoomID=roomID,
                   };
                   // Only the first row is used if several packages match the exam and room; if
                   // none match, the method returns "ok" with fileName and hashcode still empty.
                   var list = packageDal.FindBy(filter.ConvertToQuery());
                   if (list.Count > 0)
                   {
                       Package package = list[0];
                       // The path is directory/examID/name.beldario; for example, directory
                       // "D:/pkg", exam 12 and name "abc" give "D:/pkg/12/abc.beldario".
                       if (!File.Exists(string.Format("{0}/{1}/{2}.beldario", examPackageDirectory, examID, package.ExamPackageName)))
                       {
                           // Only the message changes here: execution continues, so the out values
                           // are still filled and the state is still saved as Transfering.
                           errorMessage = "中心未能找到所请求下载的数据包，请稍候再试";
                       }

                       fileName = package.ExamPackageName;
                       hashcode = package.ExamPackageHashCode;
                       // A new object holding just the Id and DownloadState is saved rather than
                       // the fetched row.
                       Package record = new Package(package.Id.Value)
                                            {
                                                DownloadState = Enum_TransState.Transfering,
                                            };//数据包正在下载中
                       packageDal.Save(record);
                   }
               }
           }
           return errorMessage;
       
        }

        /// <summary>
        /// 检测用户是否有权限
        /// </summary>
        /// <param name="examID"></param>
        /// <param name="roomID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
       private bool CheckPermission(int examID, int roomID, int userID)//默认只有大考管理员才能操作
       {
           // Only admins of type BigExamAdmin for this exam and room are looked up.
           Filter_BigAdmin filter = new Filter_BigAdmin
           {
               ExamID=examID,
               ExamRoomID=roomID,
               AdminType=Enum_AdminType.BigExamAdmin,
           };
           var list = new BigExamAdminDAL().FindBy(filter.ConvertToQuery());
           // Exactly one admin row must exist; with zero rows or with two or more, the result is
           // false even if the user is among them.
           if (list.Count == 1)
           {
               return list[0].UserID == userID;
           }
           return false;
       }


       /// <summary>
       /// 设置包的状态
       /// </summary>
       /// <param name="examId">考试ID</param>
       /// <param name="state">包的状态</param>
       /// <param name="isDownLoad">表示设置该状态为包下载还是包上传</param>
       public void SetState(int examId, Enum_TransState state, bool isDownLoad,int? roomID=null)
       {
           // If no package matches, package is null and package.Id.Value throws a
           // NullReferenceException; roomID is passed on as given.
           Package package = RetrievePackageByExamIdAndExamRoomID(examId, roomID);

           Package record = new Package(package.Id.Value);
           // The flag chooses which of the two state columns is written; the other column is left
           // off the record.
           if (isDownLoad)
               record.DownloadState = state;
           else
           {
               record.UploadState = state;
           }
           this.Update(record);

       }

        /// <summary>
       /// 设置包的状态
       /// </summary>
        /// <param name="state"></param>
        /// <param name="isDownLoad"></param>
        /// <param name="examRoomId"></param>
       public void SetState(Enum_TransState state, bool isDownLoad,int examRoomId)
       {
           // Matches by room alone and takes the first row, unlike the other overload, which also
           // filters by exam.
           Package package = RetrievePackageByExamRoomID(examRoomId);
           Package record = new Package(package.Id.Value);
           if (isDownLoad)
               record.DownloadState = state;
           else
           {
               record.UploadState = state;
           }
           this.Update(record);

       }

        /// <summary>
        /// 检测考试是否在允许范围之内
        /// </summary>
        /// <param name="isDownload">是否是下载数据包，如果不是则是data或是result</param>
        /// <returns></returns>
       private bool CheckInTimeRange(int examID, bool isDownload)
       {
           // Defaults to false, so a missing exam or unset times mean "outside the window".
           bool result = false;

           Exam.SQLServerDAL.ExamDAL examDAL = new SQLServerDAL.ExamDAL();
           var model = examDAL.FindBy(examID);

           if (model != null)
           {
               // Both download times must be set even for an upload check; for uploads the upload
               // pair is then tested separately below.
               if (model.PackageDownloadOpenTime != null && model.PackageDownloadCloseTime != null)
               {
                   // Local time with inclusive bounds; for example, with open 8:00 and close
                   // 10:00, a call at exactly 10:00 still passes.
                   DateTime now = DateTime.Now;
                   DateTime? start, end;
                   if (isDownload)
                   {
                       start = model.PackageDownloadOpenTime;
                       end = model.PackageDownloadCloseTime;
                   }
                   else
                   {
                       start = model.PackageUploadOpenTime;
                       end = model.PackageUploadCloseTime;
                   }

                   if (start != null && end != null)
                   if (now >= start && now <= end)
                       result = true;
               }
           }

           return result;
       }

        /// <summary>
       /// 检查用户是否可以上传数据包
       /// </summary>
       /// <param name="examID">考试的ID</param>
        /// <param name="roomID">考场的ID</param>
       /// <param name="userId">上传的用户的ID</param>
       /// <param name="hashcode">对应结果包的密码</param>
       /// <param name="resultPackageDirectory">文件夹的绝对物理路径</param>
        /// <param name="fileName">返回没有后缀的文件名</param>
        /// <returns>如果返回的字符串为ok，则可以上传，否则将不能进行上传</returns>
       public string CheckUserCanUpLoadPackage(int examID,int roomID, int userId, string hashcode, string resultPackageDirectory,out string fileName,out long uploadedSize)
       {
           // Same "ok" convention as the download check; uploadedSize stays 0 unless a matching
           // file already exists.
           string errorMessage = "ok";
            uploadedSize = 0;
           fileName = string.Empty;
            if (!CheckInTimeRange(examID, false))
            {
                errorMessage = "当前不在允许上传的时间范围内";
            }
            else if (CheckPermission(examID, roomID, userId))
            {

                // A separate DAL instance, used only for the save below.
                PackageDAL dal = new PackageDAL();
                // Looked up by exam and room; if nothing matches, the method returns "ok" with an
                // empty fileName and size 0.
                var package = RetrievePackageByExamIdAndExamRoomID(examID, roomID);
                if (package != null)
                {
                    // When the hash sent up equals the stored one and the file is on disk, the
                    // existing name and its byte length are returned instead of a new name.
                    if (package.ExamResultPackageHashCode == hashcode)//这时候传上来的hashcode是重新生成的
                    {
                        string temp = string.Format("{0}/{1}/{2}.beldario", resultPackageDirectory, examID, package.ExamResultPackageName);
                        if (File.Exists(temp))//已经存在了相同的密码包，得到它的名称返回
                        {
                            FileInfo info = new FileInfo(temp);
                            uploadedSize = info.Length;
                            fileName = package.ExamResultPackageName;
                        }
                    }
                    // Reached when the hash differs, when the file is absent, or when an existing
                    // file has length 0; each case gets a fresh 32-hex-digit GUID name ("N" format
                    // has no hyphens), and the hash, the name and the Uploading state are stored.
                    if (uploadedSize == 0)
                    {
                        fileName = Guid.NewGuid().ToString("N");

                        Package tnew = new Package(package.Id.Value)
                        {
                            ExamResultPackageHashCode = hashcode,
                            ExamResultPackageName = fileName,
                            UploadState = Enum_TransState.Uploading,
                        };//数据包正在上传中
                        dal.Save(tnew);
                    }

                }

            }
            else
            {
                // Reached only when the time check passed but the user is not the room's single
                // admin.
                errorMessage = "没有权限";
            }

           return errorMessage;
        }

        /// <summary>
        /// 标记传输状态
        /// </summary>
        /// <param name="examid"></param>
        /// <param name="roomid"></param>
        /// <param name="userid"></param>
        /// <param name="download"></param>
        /// <param name="state"></param>
        public void MarkTransfer(int examid, int roomid, int userid, bool download, Enum_TransState state)
        {
            // Only permission is checked, not the time window; if the check fails, the method
            // returns without saving and without reporting it.
            if (CheckPermission(examid, roomid, userid))
            {
                Filter_Package filter = new Filter_Package()
                {
                    ExamID = examid,
                    ExamRoomID = roomid,
                };
                var list = packageDal.FindBy(filter.ConvertToQuery());
                if (list.Count > 0)
                {
                    // A fresh record carrying just the Id of the first matching package, so only
                    // the fields set below accompany it to Save.
                    var target = new Package(list[0].Id.Value);
                    //数据包存在
                    if (download)
                    {
                        target.DownloadState = state;
                        // The download time is stamped only on TransferCompleted, and the upload
                        // time only on Import_Completed; other states change the state column
                        // alone.
                        if (state == Enum_TransState.TransferCompleted)
                        {
                            target.DownLoadTime = DateTime.Now;
                        }
                    }
                    else
                    {
                        target.UploadState = state;
                        if (state == Enum_TransState.Import_Completed)
                        {
                            target.UpLoadTime = DateTime.Now;
                        }
                    }
                    packageDal.Save(target);
                }
            }

        }

        /// <summary>
        /// 检索解密码
        /// </summary>
        /// <param name="packageName"></param>
        /// <param name="download"></param>
        /// <returns></returns>
        public string RetrieveHashCode(string packageName, bool download)
        {
            // An empty string is returned when no package has that name.
            string result = "";
            Filter_Package filter = new Filter_Package();
            // The same name is matched against the data package name column or the result package
            // name column, depending on direction.
            if (download)
            {
                filter.ExamPackageName = packageName;
            }
            else
            {
                filter.ExamResultPackageName = packageName;
            }

            // If several rows share the name, the first row's code is returned.
            var list = packageDal.FindBy(filter.ConvertToQuery());
            if (list.Count > 0)
            {
                if (download)
                {
                    result = list[0].ExamPackageHashCode;
                }
                else
                {
                    result = list[0].ExamResultPackageHashCode;
                }
            }
            return result;
        }

        /// <summary>
        /// 根据考试ID获取数据包信息
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public Package RetrievePackageByExamIdAndExamRoomID(int examId, int? examRoomId = null)
        {
            Filter_Package filter = new Filter_Package();
            filter.ExamID = examId;
            // Null is assigned as is to the room criterion, so callers that pass only examId, such
            // as CheckResultPackage and CheckUploadResultPackage, set no room value.
            filter.ExamRoomID = examRoomId;
            var data = packageDal.FindBy(filter.ConvertToQuery());

            // The first match wins; null is returned when nothing matches, so callers must check
            // before dereferencing.
            if (data.Count > 0)
            {
                return data[0];
            }
            return null;
        }

        /// <summary>
        /// 按照考场ID搜索到对应的数据包
        /// </summary>
        /// <param name="examRoomId"></param>
        /// <returns></returns>
        public Package RetrievePackageByExamRoomID(int examRoomId)
        {
            Filter_Package filter = new Filter_Package();
            filter.ExamRoomID = examRoomId;
            var data = packageDal.FindBy(filter.ConvertToQuery());
            if (data.Count > 0)
            {
                return data[0];
            }
            return null;
        }


        /// <summary>
        /// 根据考试ID获取数据包集合(通常取出来的数据包集合中含有两个数据包分别是data和result)
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public IEnumerable<Package> RetrievePackageByExamId(int examId)
        {
            Filter_Package filter = new Filter_Package();
            filter.ExamID = examId;
            // Returns every match with no paging or ordering applied here.
            return packageDal.FindBy(filter.ConvertToQuery());
        }



        /// <summary>
        /// 更新数据包
        /// </summary>
        /// <param name="package"></param>
        public void Update(Package package)
        {
            // Whatever fields the given Package carries are handed directly to Save.
            packageDal.Save(package);
        }

        /// <summary>
        /// 添加数据包
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public int Create(Package package)
        {
            // Returns the int produced by Add unchanged.
            return packageDal.Add(package);
        }



        /// <summary>
        /// 检测是否成功生成了数据包
        /// </summary>
        /// <param name="examID"></param>
        /// <returns></returns>
        public Enum_DataPackageState CheckResultPackage(int examID, string resultPackageDirectory)
        {
            Enum_DataPackageState result = Enum_DataPackageState.NotImport;

            // Called without a room, so the first package of the exam decides the result.
            var package = RetrievePackageByExamIdAndExamRoomID(examID);
            if (package != null)
            {
                // A missing GenerateState counts as NotImport.
                result = package.GenerateState ?? Enum_DataPackageState.NotImport;
                // Generated is kept only if the result file exists and is otherwise reported as
                // NotImport; Generated with an empty name, and every other state, is returned as
                // stored.
                if (result == Enum_DataPackageState.Generated && !string.IsNullOrEmpty(package.ExamResultPackageName))
                {
                    if (File.Exists(string.Format("{0}/{1}/{2}.beldario", resultPackageDirectory, examID, package.ExamResultPackageName)))
                    {
                        result = Enum_DataPackageState.Generated;
                    }
                    else
                    {
                        result = Enum_DataPackageState.NotImport;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// 考场点击开启考试
        /// </summary>
        /// <param name="userId"></param>
        public void CheckCanOpenExam(int examRoomId,int userId,string machineCode)
        {
            // The package must belong to both this room and this user.
            Filter_Package filter = new Filter_Package
                                               {
                                                   ExamRoomID = examRoomId,
                                                   UserID = userId
                                               };
            // The first matching package is the one validated.
            var target = packageDal.FindBy(filter.ConvertToQuery()).FirstOrDefault();
            if (target == null)
            {
                throw new ApplicationException("未找到对应的考场数据");
            }
            // IsOpen is nullable; only an explicit true blocks reopening.
            if (target.IsOpen == true)
            {
                throw new ApplicationException("该考试已经开启过，不能重复开启");
            }
            // ExamID.Value throws if the package has no exam. Example: a start of 9:00 with now
            // 8:20 gives 9:00 > 8:50, which is rejected; now 8:35 gives 9:00 > 9:05, false, which
            // is allowed. There is no upper cutoff once inside the half hour.
            if (new ExamBLL().Retrieve(target.ExamID.Value).ExamStartTime > DateTime.Now.AddMinutes(30))
            {
                throw new ApplicationException("开考前半小时内才能开启考试");
            }

            Filter_ExamOpenInfo examOpenInfoFilter = new Filter_ExamOpenInfo()
                                                            {
                                                                ExamRoomId = examRoomId
                                                            };
            // The open record with the highest Id is taken as the latest; on a first opening there
            // is none, so any machine is accepted.
            var examOpenInfo =
                new ExamOpenInfoDAL().FindBy(examOpenInfoFilter.ConvertToQuery()).OrderByDescending(
                    item => item.Id).FirstOrDefault();
            // A reopening must come from the same machine code as the latest recorded opening.
            if (examOpenInfo != null && examOpenInfo.MachineCode != machineCode)
            {
                throw new ApplicationException("再次开启考试时不能更换服务器");
            }

        }


        /// <summary>
        /// 确保开启考试
        /// </summary>
        /// <param name="examRoomId">考场ID</param>
        /// <param name="userId">记录开启考试人的ID</param>
        /// <param name="machineCode">开启考试的机器MacAddress</param>
        /// <returns>成功返回True，失败返回False</returns>
        public bool EnsureOpenExam(int examRoomId, int userId, string machineCode)
        {
            Filter_Package filter = new Filter_Package
                                        {
                                            ExamRoomID = examRoomId,
                                            UserID = userId
                                        };
            // If no package matches, data is null and data.Id throws before the try block, so the
            // exception reaches the caller instead of returning false.
            var data = packageDal.FindBy(filter.ConvertToQuery()).FirstOrDefault();

           // Only Id and IsOpen are set, so the save carries just the open flag.
           Package packageRecord =new Package
                                       {
                                           Id = data.Id,
                                           IsOpen = true,
                                       };

           ExamOpenInfoDAL examOpenInfoDAL=new ExamOpenInfoDAL();

           //为什么不修改考场对应考试的开始时间呢，这个不能改，还需要用来判断缺考的
           ExamOpenInfo examOpenInfo = new ExamOpenInfo
                                           {
                                               ExamRoomId = examRoomId,
                                               MachineCode = machineCode,
                                               OpenTime = DateTime.Now
                                           };
           // The two writes run in sequence; if Add fails after Save has run, the method returns
           // false but this code does not undo the IsOpen change.
           try
           {
               packageDal.Save(packageRecord);
               examOpenInfoDAL.Add(examOpenInfo);
               return true;
           }
           catch (Exception)
           {
               return false;
           }


        }

        /// <summary>
        /// 监测上传结果包的状况
        /// </summary>
        /// <param name="examID"></param>
        /// <returns></returns>
        public Enum_TransState CheckUploadResultPackage(int examID)
        {
            Enum_TransState result = Enum_TransState.NotTransfer;

            // The first package of the exam is used, with no room filter.
            var package = RetrievePackageByExamIdAndExamRoomID(examID);
            if (package != null)
            {
                // A missing UploadState is reported as NotTransfer.
                result = package.UploadState ?? Enum_TransState.NotTransfer;
            }

            return result;
        }



        /// <summary>
        /// Removes every row that the filter's query matches.
        /// </summary>
        public void Delete(Filter_Package filter)
        {
            packageDal.Remove(filter.ConvertToQuery());
        }

        public IEnumerable<Package> GetAllPackages()
        {
            return packageDal.FindAll();
        }

        /// <summary>
        /// Counts the packages of this exam that match the NotResultPackageImportState criterion;
        /// zero such packages, including an exam with no packages at all, returns true.
        /// </summary>
        internal bool CheckAllPackageImported(int examId)
        {
            Filter_Package filter = new Filter_Package
            {
                ExamID = examId,
                NotResultPackageImportState = Enum_DataPackageState.Import_Completed
            };
            int count = 0;
            // Fetches page 1 with size 1 only so that count gets filled; the returned row is
            // discarded.
            packageDal.FindBy(filter.ConvertToQuery(), 1, 1, ref count);
            return count == 0;
        }

        /// <summary>
        /// The four counters below narrow step by step: generated; generated and downloaded;
        /// generated and uploaded; and uploaded plus imported.
        /// </summary>
        public int RetrieveGeneratedCount(int examId)
        {
            Filter_Package filter = new Filter_Package
                                        {
                                            ExamID = examId,
                                            GenerateState = Enum_DataPackageState.Generated
                                        };
            return packageDal.Count(filter.ConvertToQuery());
        }
        /// <summary>
        /// Counts only packages both generated and fully downloaded, so a downloaded but
        /// ungenerated row is not counted.
        /// </summary>
        public int RetrieveDownloadedCount(int examId)
        {
            Filter_Package filter = new Filter_Package
                                        {
                                            ExamID = examId,
                                            GenerateState = Enum_DataPackageState.Generated,
                                            DownloadState =Enum_TransState.TransferCompleted
                                        };
            return packageDal.Count(filter.ConvertToQuery());
        }
        /// <summary>
        /// Upload is counted on Import_Completed, the same state on which MarkTransfer stamps
        /// UpLoadTime, not on TransferCompleted.
        /// </summary>
        public int RetrieveUploadedCount(int examId)
        {
            Filter_Package filter = new Filter_Package
            {
                ExamID = examId,
                GenerateState = Enum_DataPackageState.Generated,
                UploadState = Enum_TransState.Import_Completed
            };
            return packageDal.Count(filter.ConvertToQuery());
        }
        /// <summary>
        /// Adds the ImportState criterion to the uploaded filter, so this count can never exceed
        /// RetrieveUploadedCount for the same exam.
        /// </summary>
        public int RetrieveImportedCount(int examId)
        {
            Filter_Package filter = new Filter_Package
            {
                ExamID = examId,
                GenerateState = Enum_DataPackageState.Generated,
                UploadState = Enum_TransState.Import_Completed,
                ImportState = Enum_DataPackageState.Import_Completed
            };
            return packageDal.Count(filter.ConvertToQuery());
        }
    }
}
