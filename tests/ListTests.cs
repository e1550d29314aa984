using System;
using System.Data;
using System.Linq;
using System.Web;
using Xunit;

namespace altaTec.Tests
{
    /// <summary>
    /// Jobs P1 (program definition), P2 (toolbar), P3 (list records), P12 (tags), S2 (cached lookups).
    /// The list tests read only records 1001-1005 of department 1000 (tests/data/10_lists.sql).
    /// </summary>
    [Collection("db")]
    public class ListTests
    {
        // the next request of the same signed-in user: a new context on the same instance state
        private static HttpContext Next(HttpContext previous, string form = null, string query = "")
        {
            var context = TestHost.Context(query, form, previous.Session["userid"].ToString());
            context.Session["inststate"] = previous.Session["inststate"];
            return context;
        }

        private static string Form(params string[] pairs)
        {
            return string.Join("&", Enumerable.Range(0, pairs.Length / 2).Select(i => pairs[2 * i] + "=" + HttpUtility.UrlEncode(pairs[2 * i + 1])));
        }

        private static string Keys(DataTable table, string column = "ID")
        {
            return string.Join(",", table.Rows.Cast<DataRow>().Select(r => r[column].ToString()));
        }

        // a list page of menu 100 opened with the default condition BMID=1000
        private static InstanceManager OpenList(HttpContext context)
        {
            var instance = new InstanceManager(context, new DataManager(), "100");
            instance.InitState();
            instance.DefaultCondition = "BMID=1000";
            return instance;
        }

        [Fact]
        public void ListOfProgram200PagesSortsAndFilters()
        {
            var context = TestHost.Context();
            var first = OpenList(context);
            Assert.Equal("1005,1004,1003,1002,1001", Keys(first.GetMulitRecordDataTable()));
            Assert.Equal(5, first.RecordCount);
            Assert.Equal(20, first.PageSize);
            Assert.Equal(1, first.PageCount);

            // next request: the default order (MRPX ID desc) and the condition are kept; page 2 of 2 rows
            var page = new InstanceManager(Next(context), new DataManager(), "100");
            page.PageSize = 2;
            page.CurrentPage = 2;
            Assert.Equal("1003,1002", Keys(page.GetMulitRecordDataTable()));
            Assert.Equal(3, page.PageCount);

            // the query form posts 名称 like 会议; then a click on the 金额 header sorts by it
            var search = new InstanceManager(Next(context, Form("MC", "会议", "Ysf2", "like")), new DataManager(), "100");
            search.Search(search.Program.QueryElements);
            search.CurrentPage = 1;
            search.SetNewSort("JE ASC");
            var sorted = new InstanceManager(Next(context), new DataManager(), "100");
            Assert.Equal("JE ASC,ID desc", sorted.SqlOrder);
            DataTable rows = sorted.GetMulitRecordDataTable();
            Assert.Equal("1004,1001,1002", Keys(rows));
            Assert.Equal("会议茶歇", rows.Rows[0]["MC"]);
            Assert.Equal(3, sorted.RecordCount);
        }

        [Fact]
        public void NavigationFollowsTheListOrder()
        {
            var context = TestHost.Context();
            OpenList(context);
            var list = new InstanceManager(Next(context), new DataManager(), "100");
            Assert.Equal("1005", list.GetFirstRecordPrimaryKeyValue());
            Assert.Equal("1002", list.GetMovePrimaryKey("1003", "next"));
            Assert.Equal(4, list.RecordPosition);
            Assert.Equal("1004", list.GetMovePrimaryKey("1003", "prev"));
            Assert.Equal(2, list.RecordPosition);
            Assert.Equal("1001", list.GetMovePrimaryKey("1001", "next"));
            Assert.Equal(5, list.RecordPosition);
            Assert.Equal("1004", list.GetPrimaryKeyValue(2));
            Assert.Equal("", list.GetPrimaryKeyValue(6));
            Assert.Equal(3, list.GetPrimaryKeyPosition("1003"));
        }

        [Fact]
        public void SelectedRowsAreListedAndCounted()
        {
            var context = TestHost.Context();
            var list = OpenList(context);
            list.SetStateValue("dsel", "1");
            list.SetStateValue("spk", "1001,1003,1004");
            list = new InstanceManager(Next(context), new DataManager(), "100");
            list.PageSize = 2;
            Assert.Equal("1004,1003", Keys(list.GetMulitRecordDataTable()));
            Assert.Equal(2, list.PageCount);
            // the count stays the one of the whole list
            Assert.Equal(5, list.RecordCount);
        }

        [Fact]
        public void UnpagedTablesUseTheListCondition()
        {
            var context = TestHost.Context();
            OpenList(context).QueryCondition = "JJCD='1'";
            var list = new InstanceManager(Next(context), new DataManager(), "100");
            Assert.Equal("1005,1003,1001", Keys(list.GetAllRecordDataTable("list")));
            DataTable edit = list.GetAllRecordDataTable("edit");
            Assert.Equal("1005,1003,1001", Keys(edit));
            Assert.True(edit.Columns.Contains("SQSM"));
            Assert.Equal("1005,1003,1001", Keys(list.GetListConfigurationTable()));
            Assert.Equal("1005,1003,1001", Keys(list.GetMulitEditDataTable()));
            list.PrimaryKeyValue = "1003";
            Assert.Equal("车辆申请", list.GetListDataTableByPrimaryKey().Rows[0]["MC"]);
            list.QueryCondition = "";
            DataTable stat = new InstanceManager(Next(context), new DataManager(), "100").GetGroupStatDataTable(new GroupStat { statColumns = new[] { "金额" } }, "紧急程度", "sum");
            Assert.Equal("1:1700,2:900", string.Join(",", stat.Rows.Cast<DataRow>().Select(r => r["JJCD"] + ":" + r["JE"])));
        }
    }
}
