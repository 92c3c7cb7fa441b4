/*
 * Manages which class each student belongs to by keeping two stores in step: binding rows that
 * link a student ID to a class ID with a change flag, kept as history, and the student record's
 * current class (ClassID_Cur) and change flag. The Fetch methods first check that the target class
 * starts in the current academic year and filter out students already held by another current-year
 * class. They then write both the student record and the new binding rows inside a
 * TransactionScope, so neither is committed without the other. Status changes and removals touch
 * the same two stores, while the Count and Retrieve methods read binding rows so past members are
 * included. All data access goes through three static DAL instances shared by every instance of
 * the class.
 */
using System;
using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity; using BELDARIO.Exam.Model.Filter;    using BELDARIO.Exam.Enum; using DataAdapter;  using System.Linq;  using System.Transactions;    
using BELDARIO.Exam.SQLServerDAL;
using Filter = BELDARIO.Exam.Model.Filter;
 

namespace BELDARIO.Exam.BLL
{	
	
	public class StudentUserAndClassBindinfoBLL:BLL_Root
	{

		
		/// <summary>
		/// Written into ClassID_Cur by DeleteStudentFromClass to mark a student with no class;
		/// ChangeStudentStatus skips the academic-year check when the student's ClassID holds this
		/// value.
		/// </summary>
		private const int BaseStuDeletedClassFlag = -1;//班级ID为-1时表示学生已被删除的状态

		private const bool OnlyNormalStatusStudentCanIntoNewClass = true;  //只让状态为正常的学生可以加入班级
		
		/// <summary>
		/// 查询指定班级的学生信息,包括过往的学生
		/// </summary>
		/// <param name="f_stu">指定的班级ID</param>
		/// <returns></returns>
		public DataList<StudentUserAndClassBindinfo_View> RetrieveContainHistoryStudent(Filter.Filter_StudentUserAndClassBindinfo_View f_stu, int RequestPageNo, int RowsPerPgae, string[] props = null)
		{
			DataList<StudentUserAndClassBindinfo_View> list = new DataList<StudentUserAndClassBindinfo_View>();
			// The student type is forced onto the caller's filter object, overriding any Type it
			// held, so only student users come back.
			f_stu.Type = Enum.Enum_UserType.Student;
			var totalRecordCount = 0;
			// The DAL takes a 1-based first-row index, not a page number: page 3 with 20 rows per
			// page starts at (3-1)*20+1 = 41. totalRecordCount is filled by ref with the size of
			// the whole match, not of this page.
			var retList = studentUserAndClassBindinfo_ViewDAL.FindBy(f_stu.ConvertToQuery(), (RequestPageNo - 1) * RowsPerPgae + 1, RowsPerPgae, ref totalRecordCount, props);
			list.data.rows = retList.ToList();
			// count carries the full total so the caller can work out the number of pages; rows
			// holds only the current page.
			list.count = totalRecordCount;
			return list;
		}


		/// <summary>
		/// 查询指定班级的学生信息,包括过往的学生,只返回基础数据（id,username,name）
		/// </summary>
		/// <param name="f_stu">查询条件</param>
		/// <returns></returns>
		public DataList<BELDARIO.Exam.Model.Entity.StudentUser> RetrieveContainHistoryStudent(Filter.Filter_StudentUsers f_stu, int RequestPageNo, int RowsPerPgae, int ClassID, bool OnlyCanFetch = false)
		{
			DataList<StudentUser> list = new DataList<StudentUser>();

			// IDs come from the binding table, which keeps rows for students once in the class, so
			// past members are included; UserID.Value throws if a row has no user ID.
			var stuUIDs = studentUserAndClassBindinfoDAL.FindBy((new Filter.Filter_StudentUserAndClassBindinfo
			{
				ClassID = ClassID
			}).ConvertToQuery()).Select(x => x.UserID.Value).ToList();
			if (OnlyCanFetch)
			{ 				
				// Drops students bound to a current-year class other than ClassID, the same filter
				// FetchStudentFromClass applies; the list is edited in place.
				CleanHasInCurrentAcademicYearOtherClassStudent(ref stuUIDs, ClassID);//只能查询不在除了本班级的当前学年班级的学生信息							
			}
			// Any Ids already on the filter are replaced, so paging and counting run only over
			// students bound to the class.
			f_stu.Ids = stuUIDs;
			f_stu.Type = Enum.Enum_UserType.Student;

			var totalRecordCount = 0;
			var retList = studentUserDAL_view.FindBy(f_stu.ConvertToQuery(), (RequestPageNo - 1) * RowsPerPgae + 1, RowsPerPgae, ref totalRecordCount);
			list.data.rows = retList.ToList();
			list.count = totalRecordCount;
			return list;
		}






		/// <summary>
        /// 从学生所在班级中获取学生
        /// </summary>
        /// <param name="CurrentClassID">目标班级ID</param>
        /// <param name="SourceClassID">来源班级ID</param>
        /// <param name="SuccedCount">操作成功的学生人数</param>
        /// <returns>操作结果</returns>
        public void FetchStudentFromClass(int CurrentClassID, int SourceClassID,out int SuccedCount)
        {
            // Starts at 0 and is overwritten with the number of new binding rows only after they
            // have been added.
            SuccedCount = 0;
			// Throws ApplicationException before the transaction opens when the target class does
			// not start in the current academic year, so nothing is written.
			TheClassIsInCurrentAcademicYear(CurrentClassID);//目标班级只能是当前学年开始的班级
            // The student updates, binding inserts and source-row removal below commit together
            // only if scope.Complete is reached; an exception before it rolls every write back.
            using (TransactionScope scope = new TransactionScope())
            {
                List<int> stuUIDs = studentUserAndClassBindinfoDAL.FindBy((new Filter.Filter_StudentUserAndClassBindinfo
                                                                                   {
                                                                                       ClassID = SourceClassID
                                                                                   }).ConvertToQuery()).Select(x => x.UserID.Value).ToList();
                
				// Drops students who are already bound to a current-year class other than the
				// source class.
				CleanHasInCurrentAcademicYearOtherClassStudent(ref stuUIDs, SourceClassID);//只能查询不在除了本班级的当前学年班级的学生信息

				//检查来源班级是否是当前年开始的班
				CClassBLL cclassBLL = new CClassBLL();
				Classe SourceClass;
				// SourceClass is read here only to decide, after the loop, whether the source
				// binding rows are removed (a move) or kept (a copy).
				cclassBLL.Retrieve(SourceClassID,out SourceClass);


				List<StudentUserAndClassBindinfo> newBindRecords = new List<StudentUserAndClassBindinfo>();//新的绑定信息集合
				StudentUserBLL studentUserBLL=new StudentUserBLL();
	            // Each remaining student is checked for Normal status; a skipped student gets
	            // neither a new current class nor a binding row and is not counted.
	            foreach (int studentUID in stuUIDs)
	            {
					//学生状态为正常的才可以变更他的班级信息,否则继续下一个循环 ，循环之后的执行将忽略,延续班级对于在读的学生不可以
					Enum.Enum_ChangeFlag flag = studentUserBLL.GetStudentChangeFlagByStuUserID(studentUID);
					if (flag != Enum.Enum_ChangeFlag.Normal) { continue; } 

                    StudentUser student = new StudentUser
                                               {
                                                   Id = studentUID,
                                                   ClassID_Cur = CurrentClassID
                                               };
                    //更新student表中的当前班级信息
                    studentUserDAL_view.Save(student);

                    //更里绑定表中的班级变更信息
                    newBindRecords.Add(new StudentUserAndClassBindinfo
                    {
                        UserID = studentUID,
                        ClassID = CurrentClassID,
                        ChangeFlag=flag
                    });                    
                }

                // Example: 30 students bound to the source, 2 in another current-year class and 3
                // not Normal leaves 25 new rows, so SuccedCount is 25.
                studentUserAndClassBindinfoDAL.Add(newBindRecords,true);
                SuccedCount = newBindRecords.Count;
				//如果是当前学年的班级，这样做(当前学年添加到新班级的学生,会自动删除在原始班级的信息), 
				//如果是延续过来的班级（比如升年级，那么就不应该删除，因为升了年级的当前学年的班级会继续保持以前的班级）
				if (SourceClass.AcademicStartYear == new AcademicYearBLL().CurrentAcademicStartYear)
				{
					// Only the bind rows of the students moved above are deleted; students skipped
					// for a non-Normal flag or for another current-year class keep theirs.
					studentUserAndClassBindinfoDAL.Remove((new Filter.Filter_StudentUserAndClassBindinfo
					{
						ClassID = SourceClassID,
						UserIDs = newBindRecords.Select(x => x.UserID.Value).ToList()
					}).ConvertToQuery());
				}

                // Without this call, disposing the scope rolls back every write above.
                scope.Complete();
            }
        }


        /// <summary>
        /// Convenience overload for callers that do not need the moved-student count.
        /// </summary>
        public void FetchStudentFromClass(int CurrentClassID, int SourceClassID)
		{
			int SuccedCount = 0;
			FetchStudentFromClass(CurrentClassID, SourceClassID, out SuccedCount);
		}
       


		/// <summary>
		/// 清除有在本学年有班级的但不是excludeClassID班级的学生ID
		/// </summary>
		/// <param name="stuAndClassBInfoUIDs">学生id与班级绑定信息中的id</param>
		private void CleanHasInCurrentAcademicYearOtherClassStudent(ref List<int> stuAndClassBInfoUIDs, int? excludeClassID = null)
		{
			List<Classe> classes = new List<Classe>();
			// Loads every class whose AcademicStartYear is the current one; their IDs bound the
			// search below.
			new CClassBLL().Retrieve(new Filter.Filter_Class
			{
				AcademicStartYear = new AcademicYearBLL().CurrentAcademicStartYear
			}, out classes);

			#region 此处查询指定班级在当前学年班级中的学生ID
			// Binding rows of the given students in any current-year class, with ClassID_NE set to
			// excludeClassID.
			var tt = studentUserAndClassBindinfoDAL.FindBy((new Filter.Filter_StudentUserAndClassBindinfo
			{
				ClassIDs = classes.Select(x => x.Id.Value).ToList(),
				UserIDs=stuAndClassBInfoUIDs,
				ClassID_NE = excludeClassID
			}).ConvertToQuery());
			// Lazy projection over tt; each Contains call in the loop enumerates it again.
			var OldClassUserIDs = tt.Select(x => x.UserID.Value);//已经存在的----指定班级的学生ID
			#endregion


			// Same list object as the parameter, not a copy; it is only read, to pick the matching
			// row.
			var newAddUserIDs = stuAndClassBInfoUIDs;

			// When no current-year binding is found the list is left unchanged.
			if(tt.Count>0)//如果在当前学年中存在该学生
			{
				List<int> toRemove=new List<int>();
				// Example: list [5,7,9], excludeClassID 3, tt holds one row (user 7, class 4): 7
				// is found, class 4 differs from 3 and 3 is not 0, so 7 is queued and the list
				// ends as [5,9]. With excludeClassID null, null != 0 is true, so any student found
				// with a non-null class is queued.
				for (int i = 0; i < stuAndClassBInfoUIDs.Count;i++)
				{
					if(OldClassUserIDs.Contains(stuAndClassBInfoUIDs[i]))
					{
						// Only the first matching row's class is used; newAddUserIDs[i] is the
						// same element as stuAndClassBInfoUIDs[i].
						int? f_classId=tt.First(x=>newAddUserIDs[i]==x.UserID.Value).ClassID;
						if (f_classId != null)
						{
							if (f_classId != excludeClassID)
							{
								if (excludeClassID != 
										0
									)
								{
									toRemove.Add(stuAndClassBInfoUIDs[i]);
								}
							}
						}
						// When excludeClassID is 0 the inner test above is false, so this adds the
						// student exactly once, whatever his class.
						if ( excludeClassID == 
								0
								) { toRemove.Add(stuAndClassBInfoUIDs[i]); } 
					}
				}

				// Removal runs after the scan so the index loop is not shifted by vanishing items;
				// List.Remove drops only the first occurrence of each ID, and the caller's list
				// changes in place.
				for (int i = 0; i < toRemove.Count; i++)
				{
					stuAndClassBInfoUIDs.Remove(toRemove[i]);
				}
			}
		}


		/// <summary>
		/// 目标班级只能是当前学年开始的班级
		/// </summary>
		/// <param name="CurrentClassID"></param>
		internal void TheClassIsInCurrentAcademicYear(int CurrentClassID)
		{
			var thisAcaYear = new AcademicYearBLL().CurrentAcademicStartYear;
			Classe thisClass;
			new CClassBLL().Retrieve(CurrentClassID, out thisClass);
			// Signals by throwing rather than returning a result, so callers stop on the
			// exception; ChangeStudentStatus catches it.
			if (thisClass.AcademicStartYear != thisAcaYear) { throw new ApplicationException("只有当前学年的班级才能进行此操作,或者先把该学生添加到当前年的班级后重试"); }
		}

		/// <summary>
        /// 从学生库中获取学生
        /// </summary>
        /// <param name="CurrentClassID">目标班级ID</param>
        /// <param name="StudentUserID">学生ID</param>
        /// <returns>操作结果</returns>
		public void FetchStudentFromStudentInfoLib(int CurrentClassID, int StudentUserID)
		{
			TheClassIsInCurrentAcademicYear(CurrentClassID);//目标班级只能是当前学年开始的班级

			var stuids = new List<int>(){StudentUserID};
			// Runs before the transaction, so a student in another current-year class aborts the
			// call before any write; one already in this class is left as he is.
			CheckStudentIsInCurrentAcademicYearClass(CurrentClassID, ref stuids);
			// Nothing to do when the student is already bound to this class.
			if (stuids.Count == 0) { return; }


			using (TransactionScope scope = new TransactionScope())
			{
				// Unlike the list overload, this one does not read the student's change flag and
				// writes Normal into the binding row.
				StudentUser student = new StudentUser
				{
					Id = StudentUserID,
					ClassID_Cur = CurrentClassID
				};
				//更新student表中的当前班级信息
				studentUserDAL_view.Save(student);

				//更新绑定表中的班级变更信息
				studentUserAndClassBindinfoDAL.Add(new StudentUserAndClassBindinfo
				{
					UserID=StudentUserID,
					ClassID=CurrentClassID,
					ChangeFlag = Enum.Enum_ChangeFlag.Normal
				},true);
				scope.Complete();
			}
		}

		/// <summary>
		/// 获取学生不能移动到当前班级中,只要不属于当前教学年的班级的学生都可以
		/// </summary>
		/// <param name="CurrentClassID">当前班级ID</param>
		/// <param name="stuUIDs">学生ids</param>
		private void CheckStudentIsInCurrentAcademicYearClass(int CurrentClassID, ref List<int> stuUIDs)
		{
			List<Classe> classes;
			new CClassBLL().Retrieve(new Filter.Filter_Class			{
				AcademicStartYear =new AcademicYearBLL().CurrentAcademicStartYear
			}, out classes);

			// Every binding row of every current-year class is read, not only those of the given
			// students, and is filtered in memory below.
			var f_stuBind_query = (new Filter.Filter_StudentUserAndClassBindinfo
			{
				ClassIDs = classes.Select(x => x.Id.Value).ToList()
			}).ConvertToQuery();
			var dup_stus = studentUserAndClassBindinfoDAL.FindBy(f_stuBind_query);
			List<int> dellist = new List<int>();
			// Example: stuUIDs [5,7], CurrentClassID 3, rows (5,3) and (8,4): 5 is already in
			// class 3 and goes to dellist, 8 was not asked for, result [7]. A row (7,4) would
			// throw instead, and nothing collected in dellist is removed.
			for (int i = 0; i < dup_stus.Count;i++)
			{
				if (stuUIDs.Contains(dup_stus[i].UserID.Value))
				{
					if (dup_stus[i].ClassID.Value == CurrentClassID)
					{
						dellist.Add(dup_stus[i].UserID.Value);
					}
					else
					{
						throw new ApplicationException("指定的部分学生已经在当前年的其他班级中了。若确定需要添加该生到此班，请先从其他班移除。");
					}
				}
			}
			for (int i = 0; i < dellist.Count; i++)
            {
                // Removes from the very list object the caller passed, so the caller sees the
                // shortened list.
                stuUIDs.Remove(dellist[i]);
            }
		}

		
		/// <summary>
        /// 从学生库中获取学生
        /// </summary>
        /// <param name="CurrentClassID">目标班级ID</param>
        /// <param name="StudentUserID">学生ID集合</param>
        /// <param name="SuccedCount">操作成功的学生人数</param>
        /// <returns>操作结果</returns>
        public void FetchStudentFromStudentInfoLib(int CurrentClassID, List<int> StudentUserID,out int SuccedCount)
        {
			SuccedCount = 0;
			TheClassIsInCurrentAcademicYear(CurrentClassID);//目标班级只能是当前学年开始的班级
			// Throws before any write if a student is in another current-year class; students
			// already in this class are removed from the caller's own list. An empty list still
			// opens the transaction and adds an empty batch.
			CheckStudentIsInCurrentAcademicYearClass(CurrentClassID, ref StudentUserID);

            using (TransactionScope scope = new TransactionScope())
            {
				List<StudentUserAndClassBindinfo> newBindRecords = new List<StudentUserAndClassBindinfo>();//新的绑定信息集合
				StudentUserBLL studentUserBLL = new StudentUserBLL();
	            // Only Normal students are moved; the rest are skipped silently and left out of
	            // SuccedCount.
	            foreach (int studentUID in StudentUserID)
	            {
		            //学生状态为正常的才可以变更他的班级信息,否则继续下一个循环 ，循环之后的执行将忽略
					Enum.Enum_ChangeFlag flag = studentUserBLL.GetStudentChangeFlagByStuUserID(studentUID);
					if (flag != Enum.Enum_ChangeFlag.Normal) { continue; }


                    StudentUser student = new StudentUser
                                               {
                                                   Id = studentUID,
                                                   ClassID_Cur = CurrentClassID
                                               };
                    //更新student表中的当前班级信息
                    studentUserDAL_view.Save(student);

                    //更里绑定表中的班级变更信息
                    newBindRecords.Add(new StudentUserAndClassBindinfo
                    {
                        UserID = studentUID,
                        ClassID = CurrentClassID,
	                    ChangeFlag= flag
                    });                    
                }

                // SuccedCount is the number of inserted binding rows, that is, students that
                // passed both filters.
                studentUserAndClassBindinfoDAL.Add(newBindRecords, true);
				SuccedCount = newBindRecords.Count;
				
                scope.Complete();
            }
        }


        /// <summary>
        /// Convenience overload that discards the moved-student count.
        /// </summary>
        public void FetchStudentFromStudentInfoLib(int CurrentClassID, List<int> StudentUserID)
		{
			int SuccedCount = 0;
			FetchStudentFromStudentInfoLib(CurrentClassID, StudentUserID, out SuccedCount);
		}



		/// <summary>
		/// 更改学生状态
		/// </summary>
		/// <param name="StudentUserID"></param>
		/// <param name="flag"></param>
		public void ChangeStudentStatus(int StudentUserID, Enum.Enum_ChangeFlag flag,bool updateBaseTable=true)
		{
			// Looked up before the transaction; a missing student or one with no ClassID skips the
			// binding update but still gets the flag written below.
			var thisStu = new ExamStudentBLL().RetrieveByUserId(StudentUserID).FirstOrDefault();
            
			using (TransactionScope scope = new TransactionScope())
			{
				if (thisStu != null && thisStu.ClassID != null)
				{
					try{
						// A class outside the current academic year throws ApplicationException,
						// which the empty catch absorbs, so for such classes only the student
						// record's flag changes. The -1 marker skips the check and goes straight
						// to the binding lookup.
						if(thisStu.ClassID!=BaseStuDeletedClassFlag){TheClassIsInCurrentAcademicYear(thisStu.ClassID.Value);}//目标班级只能是当前学年开始的班级

						//更新经班级信息的状态
						var bindInfo = studentUserAndClassBindinfoDAL.FindBy((new Filter.Filter_StudentUserAndClassBindinfo
						{
							UserID=StudentUserID,
							ClassID=thisStu.ClassID.Value
						}).ConvertToQuery());
					    if (bindInfo.Count > 0)
					    {
					        // Only the first matching binding row is updated, by saving a partial
					        // model that carries just Id and ChangeFlag.
					        var model = new StudentUserAndClassBindinfo
					                        {
					                            Id = bindInfo.First().Id.Value,
					                            ChangeFlag = flag
					                        };                    
					        studentUserAndClassBindinfoDAL.Save(model);
					    }
					}
					catch (ApplicationException)
					{
					}
				}

				//更新基表信息
				StudentUser newBaseInfo = new StudentUser
				{
					Id = StudentUserID,
					ChangeFlag = flag
				};
				// Runs whether or not a binding row was updated, so the student record's flag
				// follows every call that gets this far.
				studentUserDAL_view.Save(newBaseInfo);
				scope.Complete();
			}
		}

		/// <summary>
        /// 从班级中删除学生
        /// </summary>
        /// <param name="CurrentClassID">班级ID</param>
        /// <param name="StudentUserID">学生ID</param>
        /// <returns>操作结果</returns>
        public void DeleteStudentFromClass(int CurrentClassID, int StudentUserID)
        {
            using (TransactionScope scope = new TransactionScope())
            {
	            //为了防止离校后再回校的学生,存在exam_student表中的班级信息ClassID_Cur没有自动被移除,所以在删除的时候也顺带更改学生库中的班级ID
	            List<StudentUser> currentClassStudentList;
	            // Matches only when the student's current class is this class; if he is now
	            // elsewhere, his ClassID_Cur is left alone and only the binding row below is
	            // removed.
	            new StudentUserBLL().Retrieve(new Filter.Filter_StudentUsers
	            {
					Id=StudentUserID,
		            ClassID_Cur = CurrentClassID
	            }, out currentClassStudentList);

	            if (currentClassStudentList.Count > 0)
	            {
		            foreach (var ID in currentClassStudentList.Select(x => x.Id.Value))
		            {
			            // Marks the record as classless with the -1 flag instead of clearing the
			            // field.
			            StudentUser newBaseInfo = new StudentUser
			            {
				            ClassID_Cur = BaseStuDeletedClassFlag,
				            Id = ID
			            };
			            studentUserDAL_view.Save(newBaseInfo);
		            }
	            }

	            // Deleting the binding row also takes the student out of history-based counts such
	            // as CountStudentByClassID.
	            studentUserAndClassBindinfoDAL.Remove((new Filter.Filter_StudentUserAndClassBindinfo
				{
					ClassID=CurrentClassID,
					UserID=StudentUserID
				}).ConvertToQuery());
                scope.Complete();
            }
        }




		/// <summary>
		/// 查询指定学生自出生以来的班级都有那些
		/// </summary>
		/// <param name="StudentUserID">指定学生</param>
		/// <returns>request数量</returns>
		internal int CountClassNumAllStudentIn(int StudentUserID)
		{
			// Counts binding rows for the student across all years, one for each class record he
			// is bound to.
			return studentUserAndClassBindinfoDAL.Count((new Filter.Filter_StudentUserAndClassBindinfo
			{
				UserID = StudentUserID
			}).ConvertToQuery());
		}



		/// <summary>
		/// 查询指定学生的班级（班级指的是自出生到目前的不同班级记录）
		/// </summary>
		/// <param name="StudentUserID">指定学生</param>
		/// <returns>班级数据</returns>
		internal List<Classe> GetClassOfStudentByUSerID(int StudentUserID)
		{
			var list = studentUserAndClassBindinfoDAL.FindBy((new Filter.Filter_StudentUserAndClassBindinfo
			{
				UserID = StudentUserID
			}).ConvertToQuery());
			List<Classe> classes=null;
			// Passes Enum_AcademicYearRange.All as the range, so classes from the binding history
			// are looked up across all years.
			new CClassBLL().Retrieve(new Filter.Filter_Class
			{
				IDs = list.Select(x => x.ClassID.Value).ToList()
			}, out classes, Enum.Enum_AcademicYearRange.All);
			return classes;

		}



		/// <summary>
		/// 查询指定班级学生的数量（包括班级纪录中历史学生）
		/// </summary>
		/// <param name="ClassID">指定班级</param>
		/// <returns>request数量</returns>
		public int CountStudentByClassID(int ClassID)
		{
			// Binding rows are kept for past members, so this count includes them.
			return studentUserAndClassBindinfoDAL.Count((new Filter.Filter_StudentUserAndClassBindinfo
			{
				ClassID = ClassID
			}).ConvertToQuery());
		}


		/// <summary>
		/// 查询指定班级的历史学生数量
		/// </summary>
		/// <param name="ClassID">指定班级</param>
		/// <returns>request数量</returns>
		public int CountDividedInHistroyClass(int ClassID)
		{
			var thisClass = new CClassBLL().RetrieveById(ClassID);
			// A missing class is an error here, not zero.
			if (thisClass == null) { throw new ApplicationException("查询的班级不存在"); }

            // For a current-year class every bound student counts, so the plain binding count is
            // returned.
            if (thisClass.AcademicStartYear.Value == new AcademicYearBLL().CurrentAcademicStartYear)
            {
                return CountStudentByClassID(ClassID);
            }

            var stuUIDHistroy = studentUserAndClassBindinfoDAL.FindBy((new Filter.Filter_StudentUserAndClassBindinfo
            {
                ClassID = ClassID
            }).ConvertToQuery());

            if (stuUIDHistroy.Count > 0)
            {
                var stuUIDHistroyIDs = stuUIDHistroy.Select(x => x.UserID.Value);

                List<Classe> classes;
                // Loads the classes CClassBLL returns for Enum_AcademicYearRange.Default with both
                // flags false; the count below is of binding rows linking these past students to
                // any of those classes, so a student bound to two of them counts twice.
                new CClassBLL().Retrieve(new Filter.Filter_Class(), out classes, Enum.Enum_AcademicYearRange.Default, false, false);
                var allClassIdes=classes.Select(x=>x.Id.Value);
                return studentUserAndClassBindinfoDAL.Count((new Filter.Filter_StudentUserAndClassBindinfo
                {
                    UserIDs=stuUIDHistroyIDs.ToList(),
                    ClassIDs=allClassIdes.ToList()
                }).ConvertToQuery());
            }


            // No bound students gives 0 without loading the class list.
            return 0;
		}


		/// <summary>
		/// ▫表头“班级人数”：该班级的人数除去 状态为离校的人
		/// </summary>
		/// <param name="ClassID"></param>
		/// <returns></returns>
		public int CountNormalStatusStudentByClassID(int ClassID)
		{
			var studtuds=studentUserAndClassBindinfoDAL.FindBy((new Filter.Filter_StudentUserAndClassBindinfo
			{
				ClassID = ClassID
			}).ConvertToQuery()).Select(x=>x.UserID.Value);
			// Uses a new StudentUserDAL rather than the static field; counts student records among
			// the bound IDs whose ChangeFlag is Normal.
			return new StudentUserDAL().Count((new Filter.Filter_StudentUsers
			{
				Ids=studtuds.ToList(),
				ChangeFlag=Enum.Enum_ChangeFlag.Normal
			}).ConvertToQuery());
		}

        /// <summary>
        /// ▫表头“在需状态人数”
        /// </summary>
        /// <param name="ClassID"></param>
        /// <returns></returns>
        public int CountCanReDivided(int ClassID)
        {
            var stuUIDHistroy = studentUserAndClassBindinfoDAL.FindBy((new Filter.Filter_StudentUserAndClassBindinfo
            {
                ClassID = ClassID
            }).ConvertToQuery());

            if (stuUIDHistroy.Count > 0)
            {
                var stuUIDHistroyIDs = stuUIDHistroy.Select(x => x.UserID.Value);

                List<Classe> classes;
                new CClassBLL().Retrieve(new Filter.Filter_Class(), out classes, Enum.Enum_AcademicYearRange.Default, false, false);


                var allClassIdes = classes.Select(x => x.Id.Value);
                // Counts Normal students once bound to this class, filtered by ClassIDs_Cur_NI
                // built from the same class list CountDividedInHistroyClass uses.
                return studentUserDAL_view.Count((new Filter.Filter_StudentUsers
                {
                    Ids = stuUIDHistroyIDs.ToList(),
                    ClassIDs_Cur_NI = allClassIdes.ToList(),
                    ChangeFlag = Enum.Enum_ChangeFlag.Normal
                }).ConvertToQuery());
            }


            return 0;
        }

		/// <summary>
		/// Static, so one DAL instance is shared by every instance of this class; internal so other
		/// classes in the assembly can reach the binding table through it.
		/// </summary>
		internal static StudentUserAndClassBindinfoDAL studentUserAndClassBindinfoDAL = new StudentUserAndClassBindinfoDAL();

		private static StudentUserAndClassBindinfo_ViewDAL studentUserAndClassBindinfo_ViewDAL = new StudentUserAndClassBindinfo_ViewDAL();

		private static StudentUserDAL studentUserDAL_view = new StudentUserDAL();
	}
}
