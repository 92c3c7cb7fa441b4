using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.SQLServerDAL;
using Framework.Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The criterion rules of the filters, run as queries on PostgreSQL.
    /// </summary>
    [Collection("started")]
    public class QueryTests
    {
        private readonly BaseCodeDAL dal = new BaseCodeDAL();
        private readonly string type = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public QueryTests()
        {
            foreach (var code in new[] { "910000", "910100", "910102", "920000" })
                dal.Add(new BaseCode { Code = code, Code_Type = type, Name = code });
        }

        private List<string> Find(Query query)
        {
            return dal.FindBy(query).Select(x => x.Code).ToList();
        }

        private List<string> Find(Filter_BaseCode filter)
        {
            filter.Code_Type = type;
            return Find(filter.ConvertToQuery()).OrderBy(x => x).ToList();
        }

        [Fact]
        public void SuffixesMatchPrefixSuffixInequalityAndLists()
        {
            Assert.Equal(new[] { "910000", "910100", "910102" }, Find(new Filter_BaseCode { Code_LtMch = "91" }));
            Assert.Equal(new[] { "910000", "920000" }, Find(new Filter_BaseCode { Code_RtMch = "0000" }));
            Assert.Equal(new[] { "910102" }, Find(new Filter_BaseCode { Code_LtMch = "91", Code_RtNotMch = "00" }));
            Assert.Equal(new[] { "910100", "910102" }, Find(new Filter_BaseCode { Code_LtMch = "91", Code_NotEqa = "910000" }));
            Assert.Equal(new[] { "910100", "920000" }, Find(new Filter_BaseCode { Codes = new List<string> { "910100", "920000" } }));
            Assert.Empty(Find(new Filter_BaseCode { Codes = new List<string>() }));
            Assert.DoesNotContain(dal.FindBy(new Filter_BaseCode { Code_Type_NOT = type, Code_LtMch = "91" }.ConvertToQuery()), x => x.Code_Type == type);
        }

        [Fact]
        public void OrCriteriaAreJoinedToTheAndCriteriaAndOrderByClausesSort()
        {
            var query = new Filter_BaseCode { Code_Type = type }.ConvertToQuery();
            query.AddOrCriterion(new Filter_BaseCode { Code = "910100" }.GetCriterions());
            query.AddOrCriterion(new Filter_BaseCode { Code = "920000" }.GetCriterions());
            query.AddOrderByClause(new OrderByClause("Code", false));
            Assert.Equal(new[] { "920000", "910100" }, Find(query));
        }

        [Fact]
        public void RangePropertiesSelectBetweenMinAndMax()
        {
            var backUps = new DBBackUpDAL();
            var ids = new[] { 1, 10, 20 }.Select(day => backUps.Add(new DBBackUp { Name = type, BackUpTime = new DateTime(2020, 1, day) })).ToList();
            var filter = new Filter_DBBackUP { Ids = ids, BackUpTimeRange = new Range<DateTime> { Min = new DateTime(2020, 1, 5), Max = "2020-01-20" } };
            Assert.Equal(ids.Skip(1), backUps.FindBy(filter.ConvertToQuery()).Select(x => x.Id.Value));
        }
    }
}
