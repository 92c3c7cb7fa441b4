using System.Collections.Generic;
using BELDARIO.Exam.Enum;
using Framework.Model;

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Package : Framework.Model.Filter
    {
        public Enum_TransState? DownloadState { get; set; }
        public IEnumerable<Enum_TransState> DownloadStates { get; set; }
        public int? ExamID { get; set; }
        public string ExamPackageName { get; set; }
        public string ExamResultPackageName { get; set; }
        public int? ExamRoomID { get; set; }
        public List<int> ExamRoomIDs { get; set; }
        public Enum_DataPackageState? GenerateState { get; set; }
        public Enum_DataPackageState? ImportState { get; set; }
        public bool? IsOpen { get; set; }
        /// <summary>ImportState other than this.</summary>
        public Enum_DataPackageState? NotResultPackageImportState { get; set; }
        public Enum_TransState? UploadState { get; set; }
        public IEnumerable<Enum_TransState> UploadStates { get; set; }
        public int? UserID { get; set; }

        public override List<Criterion> GetCriterions()
        {
            var list = CriterionHelper.BaseWithout(this, base.GetCriterions, nameof(NotResultPackageImportState));
            if (NotResultPackageImportState != null) list.Add(new Criterion("ImportState", CriterionOperator.NotEqual, (int)NotResultPackageImportState.Value));
            return list;
        }
    }
}
