/*
 * Imports organizations and schools from the first sheet of an .xlsx workbook. The constructor
 * caches existing groups, splitting them into organization names with their ids and a list of all
 * other names, and also caches area names with their codes. Import walks each row, skips rows
 * whose school (column 10) is already known, and resolves the area (column 16) and the parent
 * organization name (column 8) against the caches. It then creates the named organization if
 * missing and the school beneath it. Both creators update the caches, so later rows see records
 * made by earlier ones. The result is the per-row errors joined by newlines, or an empty string
 * when there are none.
 */
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    /// <summary>
    /// 组织机构数据导入
    /// </summary>
    public class OrgImport
    {
        /// <summary>
        /// 机构名及其Id字典集
        /// </summary>
        private Dictionary<string, int> nameAndIds = new Dictionary<string, int>();
        /// <summary>
        /// 地区及编码
        /// </summary>
        private Dictionary<string, string> areaNameAndCodes = new Dictionary<string, string>();
        /// <summary>
        /// 学校名下单
        /// </summary>
        private List<string> schoolNames = new List<string>();

        private ComOrganizationBLL bll = new ComOrganizationBLL();

        /// <summary>
        /// The caches are filled once here. Groups created elsewhere after construction are not
        /// seen, so use a fresh instance per import.
        /// </summary>
        public OrgImport()
        {
            #region 加载所有组织机构
            var cb = new ComGroupBLL();
            cb.RetrieveAll().ToList().ForEach(item =>
            {
                // A second organization with an already cached name fails the ContainsKey test and
                // falls into the else branch. It is then listed in schoolNames alongside every
                // non-organization group.
                if (item.Group_Flag.Value == Enum_GroupFlags.Organization
                    && !nameAndIds.ContainsKey(item.Name))//组织机构
                {
                    nameAndIds.Add(item.Name, item.Id.Value);
                }
                else
                {
                    if (!schoolNames.Contains(item.Name))
                    {
                        schoolNames.Add(item.Name);
                    }
                }
            });
            #endregion
            #region 地域
            // Keyed by area name. For duplicate names the first code is kept.
            BaseCodeBLL.GetAllAreas().ForEach(item =>
            {
                if (!areaNameAndCodes.ContainsKey(item.Name))
                {
                    areaNameAndCodes.Add(item.Name, item.Code);
                }
            });
            #endregion
        }

        public string Import(string fileName)
        {
            // Only sheet 0 is read. NPOI's row enumerator yields the rows physically present in
            // the sheet.
            var rows = new XSSFWorkbook(fileName).GetSheetAt(0).GetRowEnumerator();

            string memo, code, name, parentCode, ticketProvides, govenAreaCode, school;
            var errors = new List<string>();
            while (rows.MoveNext())
            {
                var row = (IRow)rows.Current;
                // Rows with no cell in column 0 are skipped without producing an error.
                if (row == null || row.GetCell(0) == null)
                {
                    continue;
                }
                // A row whose first cell reads as the header label is treated as the header and
                // skipped.
                if (row.GetCell(0).ToString() == "人行代码")
                {
                    continue;
                }
                IRow item = row;
                code = item.GetCell(0).ToString();
                name = item.GetCell(1).ToString();
                // Columns 0, 1, 8 and 16 are read directly. The optional columns become "" when
                // their cell is missing.
                parentCode = item.GetCell(8).ToString();
                ticketProvides = item.GetCell(9) == null ? "" : item.GetCell(9).ToString();
                memo = item.GetCell(10) == null ? "" : item.GetCell(10).ToString();
                govenAreaCode = item.GetCell(16).ToString();

                var contact = item.GetCell(2) == null ? "" : item.GetCell(2).ToString();

                var phone = item.GetCell(3) == null ? "" : item.GetCell(3).ToString();

                string mobile = item.GetCell(4) == null ? "" : item.GetCell(4).ToString();

                string email = item.GetCell(5) == null ? "" : item.GetCell(5).ToString();

                string qq = item.GetCell(6) == null ? "" : item.GetCell(6).ToString();
                string holderAddr = item.GetCell(11) == null ? "" : item.GetCell(11).ToString();
                var holderProvideCode = item.GetCell(12) == null ? "" : item.GetCell(12).ToString();
                var holderCityCode = item.GetCell(13) == null ? "" : item.GetCell(13).ToString();
                var holderAreaCode = item.GetCell(14) == null ? "" : item.GetCell(14).ToString();
                var holderMobile = item.GetCell(15) == null ? "" : item.GetCell(15).ToString();

                // The school name is taken from column 10.
                school = memo;
                // Rows naming a known school, or any other cached non-organization name, are
                // skipped silently.
                if (schoolNames.Contains(school))
                {
                    continue;
                }
                // Column 16 is matched against area names. The mapped code is what gets stored.
                if (!areaNameAndCodes.ContainsKey(govenAreaCode))
                {
                    errors.Add(school + ":找不到" + govenAreaCode);
                    continue;
                }
                // The parent must already exist or have been created by an earlier row. For
                // example, if row 3 creates organization "X", a later row with column 8 "X"
                // resolves through the id CreateOrg added.
                if (!nameAndIds.ContainsKey(parentCode))
                {
                    errors.Add(school + ":父级未创建" + govenAreaCode);
                    continue;
                }

                // Each organization name is created at most once, and later rows reuse its id.
                // Exceptions from CreateOrg are not caught here, so they end the whole import.
                if (!nameAndIds.ContainsKey(name))
                {
                    CreateOrg(nameAndIds[parentCode],
                        areaNameAndCodes[govenAreaCode],
                        name,
                        code,
                        contact,
                        phone,
                        mobile,
                        email,
                        qq);
                }
                try
                {
                    // A blank school name means the row creates only the organization.
                    if (!string.IsNullOrWhiteSpace(school))
                        CreateSchool(areaNameAndCodes[govenAreaCode],
                        ticketProvides,
                        school,
                        nameAndIds[name],
                        contact,
                        phone,
                        holderMobile,
                        email,
                        qq);
                }
                catch (Exception)
                {
                    // The message includes column 9, which CreateSchool receives as the school
                    // code.
                    errors.Add(school + "(" + ticketProvides + "):创建时出错 " + govenAreaCode);
                }
            }

            // Returns an empty string when every row succeeded or was skipped.
            return string.Join("\n", errors);
        }

        private void CreateOrg(int parentId, string govenAreaCode, string name, string code, string contact, string phone, string mobile, string email, string qq)
        {
            // Fixed literal values fill the detail fields the sheet does not supply. The parent id
            // is stored as both SuperiorNo and Parent_ID.
            var org = new ComGroup<ComOrganization>()
            {
                Detail = new ComOrganization()
                {
                    ShortName = "s",
                    EnglishName = "ok",
                    Address = "a",
                    HoldTypeCode = "1",
                    SuperiorNo = parentId,
                    ResponsiblePersonName = code,//人行代码
                },
                GovernAreaCode = govenAreaCode,
                Group_Flag = Enum_GroupFlags.Organization,
                Name = name,
                Code = code,
                AreaCode = govenAreaCode,
                Parent_ID = parentId,
                Contact = contact,
                Phone = phone,
                Mobile = mobile,
                Email = email,
                QQ = qq,
            };
            int id;
            var groupBLL = new ComGroupBLL();

            groupBLL.Create<ComOrganization>(org, out id);
            // Registers the new id under its name so later rows can use this organization as a
            // parent. Import checks the name beforehand, so this Add does not collide.
            nameAndIds.Add(org.Name, id);
        }

        /// <summary>
        /// Import passes column 9 as code, the row's contact columns and the holder's mobile (column 15).
        /// </summary>
        private void CreateSchool(string areaCode, string code, string name, int parentId, string contact, string phone, string mobile, string email, string qq)
        {
            // The parent id is stored as text in CompenentAuthoritiesCode and as Parent_ID below.
            // Column 9 fills Code, Detail.Code and PrincipalName.
            var school = new ComGroup<School>()
            {
                Detail = new School()
                {
                    HoldTypeCode = "3",
                    Phone = "123",
                    HomePage = "xxx",
                    CompenentAuthoritiesCode = parentId.ToString(),
                    RegionCode = areaCode,
                    PrincipalName = code,
                    Email = "asdf@sf.com",
                    Address = "asdf",
                    Code = code,
                },
                Group_Flag = Enum_GroupFlags.School,
                Name = name,
                AreaCode = areaCode,
                Code = code,
                Contact = contact,
                Phone = phone,
                Mobile = mobile,
                Email = email,
                QQ = qq,
            };

            school.Parent_ID = parentId;

            var groupBLL = new ComGroupBLL();
            int id;
            groupBLL.Create<School>(school, out id);
            // Recording the name makes a later row with the same school skip at the schoolNames
            // check.
            schoolNames.Add(school.Name);
        }
    }
}
