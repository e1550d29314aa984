/*
 * Drives InstanceManager, ProgramManager, ToolBar, ToolBar2, DataCaching and TagManager against
 * the seeded database through simulated requests from TestHost. List state such as the default
 * condition, sort, query condition and page is kept in the session under 'inststate'. A test
 * therefore opens a list on one context and builds new InstanceManager objects on contexts from
 * Next, which copy that state and the user id, to act as the requests that follow. Keys, Form and
 * OpenList shorten the row-key, form-body and list-opening steps.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using Xunit;

namespace altaTec.Tests
{
    /// <summary>
    /// Program definition, toolbar, list records, tags, cached lookups.
    /// The list tests read only records 1001-1005 of department 1000 (tests/data/10_lists.sql).
    /// </summary>
    [Collection("db")]
    public class ListTests
    {
        // the next request of the same signed-in user: a new context on the same instance state
        private static HttpContext Next(HttpContext previous, string form = null)
        {
            // A fresh context for the same user id; only 'inststate' is copied over from the
            // previous session.
            var context = TestHost.Context("", form, previous.Session["userid"].ToString());
            context.Session["inststate"] = previous.Session["inststate"];
            return context;
        }

        private static string Form(params string[] pairs)
        {
            // Pairs alternate name and value. Values are URL-encoded so that Chinese text, spaces
            // and quotes arrive intact, and a trailing unpaired name is dropped by the integer
            // division.
            return string.Join("&", Enumerable.Range(0, pairs.Length / 2).Select(i => pairs[2 * i] + "=" + HttpUtility.UrlEncode(pairs[2 * i + 1])));
        }

        private static string Keys(DataTable table, string column = "ID")
        {
            // Joins one column of every row in row order, so an assertion checks both which keys
            // come back and their order.
            return string.Join(",", table.Rows.Cast<DataRow>().Select(r => r[column].ToString()));
        }

        // a list page of menu 100 opened with the default condition BMID=1000
        private static InstanceManager OpenList(HttpContext context)
        {
            // InitState starts a fresh saved state for menu 100 on this context; the default
            // condition set afterwards travels with that state to the requests made by Next.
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
            // Five rows in the default order fit on one page of 20.
            Assert.Equal("1005,1004,1003,1002,1001", Keys(first.GetMulitRecordDataTable()));
            Assert.Equal(5, first.RecordCount);
            Assert.Equal(20, first.PageSize);
            Assert.Equal(1, first.PageCount);

            // next request: the default order (MRPX ID desc) and the condition are kept; page 2 of 2 rows
            var page = new InstanceManager(Next(context), new DataManager(), "100");
            // Page size 2 over five rows gives ceil(5/2) = 3 pages, and page 2 holds the third and
            // fourth rows of the order, 1003 and 1002.
            page.PageSize = 2;
            page.CurrentPage = 2;
            Assert.Equal("1003,1002", Keys(page.GetMulitRecordDataTable()));
            Assert.Equal(3, page.PageCount);

            // the query form posts 名称 like 会议; then a click on the 金额 header sorts by it
            var search = new InstanceManager(Next(context, Form("MC", "会议", "Ysf2", "like")), new DataManager(), "100");
            // The form posts the value under the column name MC and its operator under Ysf2;
            // Search turns the query elements' posted values into the saved query condition.
            search.Search(search.Program.QueryElements);
            search.CurrentPage = 1;
            // The clicked column goes before the ID desc fallback, and the next request reads back
            // 'JE ASC,ID desc'.
            search.SetNewSort("JE ASC");
            var sorted = new InstanceManager(Next(context), new DataManager(), "100");
            Assert.Equal("JE ASC,ID desc", sorted.SqlOrder);
            DataTable rows = sorted.GetMulitRecordDataTable();
            // Three rows match the search, ordered by amount ascending.
            Assert.Equal("1004,1001,1002", Keys(rows));
            Assert.Equal("会议茶歇", rows.Rows[0]["MC"]);
            Assert.Equal(3, sorted.RecordCount);
            // Sorting the same column again replaces its direction instead of adding a second JE
            // term.
            sorted.SetNewSort("JE DESC");
            Assert.Equal("JE DESC,ID desc", sorted.SqlOrder);
        }

        [Fact]
        public void NavigationFollowsTheListOrder()
        {
            var context = TestHost.Context();
            OpenList(context);
            var list = new InstanceManager(Next(context), new DataManager(), "100");
            // Moves follow the list order 1005 to 1001 with positions counted from 1: next of 1003
            // is 1002 at position 4, previous is 1004 at position 2, and next of the last row
            // stays on 1001 at position 5. Position 6 is past the end and gives an empty key.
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
            // 'dsel' set to 1 with the keys in 'spk' limits the list to the selected rows; at two
            // per page the three keys give two pages, and the first page holds 1004 and 1003 in
            // list order.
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
            // The query condition set on the opened list is saved in state, so every unpaged table
            // of the next request returns only the JJCD='1' rows, in list order.
            OpenList(context).QueryCondition = "JJCD='1'";
            var list = new InstanceManager(Next(context), new DataManager(), "100");
            Assert.Equal("1005,1003,1001", Keys(list.GetAllRecordDataTable("list")));
            DataTable edit = list.GetAllRecordDataTable("edit");
            Assert.Equal("1005,1003,1001", Keys(edit));
            // The edit table carries edit-only columns such as SQSM, which the list select leaves
            // out.
            Assert.True(edit.Columns.Contains("SQSM"));
            Assert.Equal("1005,1003,1001", Keys(list.GetListConfigurationTable()));
            Assert.Equal("1005,1003,1001", Keys(list.GetMulitEditDataTable()));
            list.PrimaryKeyValue = "1003";
            Assert.Equal("车辆申请", list.GetListDataTableByPrimaryKey().Rows[0]["MC"]);
            // The cleared condition is saved too, so the next request's statistics also include
            // the JJCD 2 rows.
            list.QueryCondition = "";
            // Columns are named by their display names, the result has the JJCD and JE columns,
            // and 'sum' totals JE for each JJCD value.
            DataTable stat = new InstanceManager(Next(context), new DataManager(), "100").GetGroupStatDataTable(new GroupStat { statColumns = new[] { "金额" } }, "紧急程度", "sum");
            Assert.Equal("1:1700.00,2:900.00", string.Join(",", stat.Rows.Cast<DataRow>().Select(r => r["JJCD"] + ":" + r["JE"])));
        }

        [Fact]
        public void SearchBuildsTheQueryConditionByFieldKind()
        {
            // Opens the menu's list, posts the form as a search on the next request, and returns
            // the keys that the request after that lists; only menu 100 gets BMID=1000 as its
            // default condition.
            Func<string, string, string> found = (menu, form) =>
            {
                var context = TestHost.Context();
                var list = new InstanceManager(context, new DataManager(), menu);
                list.InitState();
                list.DefaultCondition = menu == "100" ? "BMID=1000" : "";
                var search = new InstanceManager(Next(context, form), new DataManager(), menu);
                search.Search(search.Program.QueryElements);
                return Keys(new InstanceManager(Next(context), new DataManager(), menu).GetMulitRecordDataTable());
            };
            // Every space-separated word of a like search must match, and only 1002 contains both.
            Assert.Equal("1002", found("100", Form("MC", "会议 采购", "Ysf2", "like")));
            // Comma-separated values with '=' become an in list.
            Assert.Equal("1003,1001", found("100", Form("BH", "LB0001,LB0003", "Ysf1", "=")));
            // Two fields are joined with and; BMID values 1000 and 1 form an in list.
            Assert.Equal("1004,1002", found("100", Form("BMID", "1000,1", "Ysf3", "=", "JJCD", "2", "Ysf4", "=")));
            Assert.Equal("1003", found("100", Form("BMID", "1000", "Ysf3", "=", "SQRQ", "2024-04-03", "Ysf5", "=")));
            // The value 'is null' tests SQR for null instead of comparing it to the text.
            Assert.Equal("1004,1003", found("100", Form("SQR", "is null", "Ysf8", "=")));
            // other text with the word null is a value; numbers go in as values too
            Assert.Equal("", found("100", Form("MC", "会议 null", "Ysf2", "like")));
            var numbers = new InstanceManager(TestHost.Context("", Form("BMID", "1,2", "Ysf3", "=")), new DataManager(), "100");
            numbers.Search(numbers.Program.QueryElements);
            // Even numeric values are quoted in the in list, and the column is qualified with its
            // table after the leading 1=1.
            Assert.Equal("1=1 and YW_TEST.BMID in  ('1','2')", numbers.QueryCondition);
            // a value with SQL words is dropped
            Assert.Equal("1005,1004,1003,1002,1001", found("100", Form("MC", "x' or '1'='1", "Ysf2", "=")));
            // a date range (kind 21) on menu 1000: from / to (inclusive day)
            Assert.Equal("1002,1003", found("1000", Form("RQ", "2024-02-01", "RQa", "2024-03-15", "Ysf2", "=")));
        }

        [Fact]
        public void SubSearchFiltersByTheRowsOfASubProgram()
        {
            var context = TestHost.Context();
            OpenList(context).QueryCondition = "JJCD='1'";
            var search = new InstanceManager(Next(context, Form("ysf_201101", "like", "p201MXMC", "轿")), new DataManager(), "100");
            // After the ';', the argument supplies the sub program 201, the columns ZBID and ID
            // and the table YW_TEST_MX that appear in the resulting clause; ysf_201101 and
            // p201MXMC carry the operator and value. The new subquery goes in front of the saved
            // JJCD='1' condition.
            search.SubSearch(search.Context, "x;201,ZBID,ID,YW_TEST_MX,1");
            var list = new InstanceManager(Next(context), new DataManager(), "100");
            Assert.Equal("1=1 and ID in (select ZBID from YW_TEST_MX where 1=1 and MXMC like '%轿%') and JJCD='1'", list.QueryCondition);
            Assert.Equal("1003", Keys(list.GetMulitRecordDataTable()));
        }

        [Fact]
        public void MenuRoleAndDefaultConditionsMakeTheListWhere()
        {
            var context = TestHost.Context("", null, "4");
            var list = new InstanceManager(context, new DataManager(), "100");
            // The menu condition comes back with its session tag unexpanded; GetRoleCondition
            // expands it, using the default 0 while the session has no deptid and 1000 once it has
            // one.
            Assert.Equal("BMID=<#SESSION.deptid,0#>", list.GetMenuCondition());
            Assert.Equal("BMID=0", list.GetRoleCondition("list", "4", "1=1"));
            context.Session["deptid"] = "1000";
            Assert.Equal("BMID=1000", list.GetRoleCondition("list", "4", "1=1"));
            // For delete, user 4 gets 1=2, which matches no row; user 2's edit condition names the
            // user, and user 1 keeps the 1=1 that was passed in.
            Assert.Equal("1=2", list.GetRoleCondition("delete", "4", "1=1"));
            Assert.Equal("SQRID=2", new InstanceManager(TestHost.Context("", null, "2"), new DataManager(), "100").GetRoleCondition("edit", "2", "1=1"));
            Assert.Equal("1=1", list.GetRoleCondition("list", "1", "1=1"));

            // menu 1000 has a menu condition and no role condition; the second default condition joins it
            var other = new InstanceManager(TestHost.Context(), new DataManager(), "1000");
            other.InitState();
            other.DefaultCondition = other.GetMenuCondition();
            // Without a sort, the clause comes from the program's default with a leading space;
            // after SetNewSort it has none.
            Assert.Equal(" order by ID", other.GetSqlOrderBy());
            other.SetNewSort("RQ DESC");
            Assert.Equal("order by RQ DESC", other.GetSqlOrderBy());
            other.DefaultCondition2 = "RQ<'系统当年-03-01'";
            // The menu condition ID>1001 and the second default condition are joined with and, and
            // the bare 系统当年 becomes the current year.
            Assert.Equal("ID>1001 and RQ<'" + DateTime.Now.Year + "-03-01' ", other.ListSqlWhere);
            // A new manager on the same context reads the saved state, so clearing its default
            // condition leaves only the second one.
            other = new InstanceManager(other.Context, new DataManager(), "1000");
            other.DefaultCondition = "";
            Assert.Equal("RQ<'" + DateTime.Now.Year + "-03-01'", other.ListSqlWhere);
        }

        [Fact]
        public void FirstRecordAndMultiRowEditUseTheListCondition()
        {
            // the menu's role condition holds a tag; the second default condition narrows the list
            var context = TestHost.Context("", null, "4");
            context.Session["deptid"] = "1000";
            var list = new InstanceManager(context, new DataManager(), "100");
            list.InitState();
            list.DefaultCondition = list.GetMenuCondition();
            list.DefaultCondition2 = "JJCD='2'";
            // The role condition's session tag expands to department 1000, and JJCD='2' narrows
            // the five rows to 1004 and 1002; the first-record and multi-row edit queries apply
            // the same where clause.
            Assert.Equal("1004,1002", Keys(list.GetMulitRecordDataTable()));
            Assert.Equal("1004", list.GetFirstRecordPrimaryKeyValue());
            Assert.Equal("1004,1002", Keys(list.GetMulitEditDataTable()));
        }

        [Fact]
        public void TagsNamingSystemVariablesExpandBeforeTheBareNames()
        {
            var context = TestHost.Context();
            context.Session["deptid"] = "1000";
            var list = new InstanceManager(context, new DataManager(), "100");
            list.InitState();
            // If bare names were replaced first, <#系统当年#> would turn into a tag holding the year;
            // the expected where clause shows that the tagged and bare forms both become the plain
            // year.
            list.DefaultCondition = "BMID=<#系统部门#> and SQRQ<='<#系统当年#>-12-31' and SQRQ<'系统当年-12-31'";
            int year = DateTime.Now.Year;
            Assert.Equal("BMID=1000 and SQRQ<='" + year + "-12-31' and SQRQ<'" + year + "-12-31'", list.ListSqlWhere);
            Assert.Equal("1005,1004,1003,1002,1001", Keys(list.GetMulitRecordDataTable()));
        }

        [Fact]
        public void FlowNodeListsFilterByTasksOrNodeState()
        {
            var start = new InstanceManager(TestHost.Context("", null, "2"), new DataManager(), "110");
            start.InitState();
            start.FlowNode = "300.31";
            // The start node 31 of flow 300 lists user 2's own records whose state text contains
            // N31A. The approval node 32 lists records with an open XT_LCRW task for user 3 on
            // that flow and node. The GetMulitRecordDataTable calls check only that each where
            // clause runs.
            Assert.Equal("1=1  and YW_TEST.SQRID=2 and ZTZ like '%N31A%'", start.ListSqlWhere);
            start.GetMulitRecordDataTable();
            var approval = new InstanceManager(TestHost.Context("", null, "3"), new DataManager(), "111");
            approval.InitState();
            approval.FlowNode = "300.32";
            Assert.Equal("1=1  and ID in (select jlid from XT_LCRW where jsrid = '3' and lcid=300 and jdid=32 and qtid=0)", approval.ListSqlWhere);
            approval.GetMulitRecordDataTable();
        }

        [Fact]
        public void ProgramDefinitionLoadsByMenuAndById()
        {
            var dm = new DataManager();
            var byMenu = new ProgramManager("100", dm);
            // Loading by menu 100 resolves program 200; the (dm, id, menu) form also loads sub
            // programs, which the form without a menu leaves empty.
            Assert.Equal(8, byMenu.ListElements.Rows.Count);
            Assert.Equal("200", byMenu.ID);
            var program = new ProgramManager(dm, "200", "100");
            Assert.Equal("ID", program.PrimaryKey);
            Assert.Equal("YW_TEST", program.ListTableName);
            Assert.Equal("YW_TEST", program.EditTableName);
            // Each element's column is qualified with its table, and the primary key is appended
            // at the end.
            Assert.Equal("YW_TEST.BH,YW_TEST.MC,YW_TEST.BMID,YW_TEST.JJCD,YW_TEST.SQRQ,YW_TEST.JE,YW_TEST.SQR,YW_TEST.ZTMS,ID", program.ListSqlSelect);
            Assert.Equal("YW_TEST.BH,YW_TEST.MC,YW_TEST.BMID,YW_TEST.JJCD,YW_TEST.SQRQ,YW_TEST.JE,YW_TEST.SQSM,YW_TEST.SQR,YW_TEST.SQRID,YW_TEST.FJ,ID", program.EditSqlSelect);
            Assert.Equal(7, program.QueryElements.Rows.Count);
            Assert.Equal(4, program.ListQueryElements.Rows.Count);
            Assert.Equal("名称", program.GetEditElementByID("2")["KJMS"]);
            Assert.Equal("YW_TEST.JE", program.GetElementRowByID(program.ListElements, "6")["DYZD"]);
            Assert.Equal("基本信息,明细", program.EditPageTabName);
            Assert.Equal("201", program.Subprograms.Rows[0]["GLCXID"].ToString());
            // Template ids map to stored paths, and an unknown id gives an empty string.
            Assert.Equal("/App_Web/template/test/edit.htm", program.GetTemplatePath("610"));
            Assert.Equal("/app_web/programs/200/template.htm", program.GetTemplatePath("1"));
            Assert.Equal("", program.GetTemplatePath("999"));
            Assert.Equal(0, new ProgramManager(dm, "200").Subprograms.Rows.Count);
        }

        [Fact]
        public void CreateFiledsAddsTheRowIndexColumnOnce()
        {
            var dm = new DataManager();
            var program = new ProgramManager(dm, "1000");
            // the key is a list column already: not added again
            Assert.Equal("YW_LIST.ID,YW_LIST.RQ", program.ListSqlSelect);
            // A second call must neither fail nor add the column again; afterwards all three rows
            // have sysrowindex and the program's CFGVAL reads 1.
            program.CreateFileds();
            program.CreateFileds();
            Assert.Equal(3, dm.ExecuteTable("select sysrowindex from YW_LIST").Rows.Count);
            Assert.Equal("1", dm.ExecuteScalar("select CFGVAL from COM_ASPSJGL_ZB where ID=1000").ToString());
            new ProgramManager(dm, "1000").CreateFileds();
        }

        [Fact]
        public void ToolbarShowsTheButtonsTheUsersRolesAllow()
        {
            var toolbar = new ToolBar(new DataManager());
            // Arguments: toolbar 500, page kind, status text, web root, menu 100 and user 2. User
            // 2's buttons 510 to 512 get indexes 0 to 2 in buttonsObject and onclick functions by
            // index, image paths start with the web root, and the status text closes the table.
            string html = toolbar.GetHtml("500", "查询", "共5条", "/web", "100", "2");
            Assert.Contains("var buttonsObject={a:{},'b510':'0','b511':'1','b512':'2'}", html);
            Assert.Contains("<img src='/web/Common6/Images/add.gif'></td><td style='padding:2px;font-size:12px;' id='butdesc_510'>新增</td>", html);
            Assert.Contains("function button0_onclick(){AddNew();}", html);
            Assert.Contains("function button2_onclick(){DeleteRecord();}", html);
            Assert.Contains("function DblFunction() { EditRecord(); }", html);
            Assert.EndsWith("共5条</td></tr></table></td></tr></table></div>", html);
            // The edit page shows buttons 513 and 514 and hides button 0 when allowEdit is
            // 'False'.
            string edit = toolbar.GetHtml("500", "编辑", "", "", "100", "2");
            Assert.Contains("var buttonsObject={a:{},'b513':'0','b514':'1'}", edit);
            Assert.Contains("if (allowEdit=='False') { g('TD0').style.display='none';g('TD0s').style.display='none';}", edit);
            Assert.Contains("function button1_onclick(){FlowSend();}", edit);
            // User 4 and an empty user both get only button 510 in the JSON.
            Assert.Equal("[{\"id\":\"510\",\"desc\":\"新增\"}]", toolbar.GetJson("500", "查询", "100", "4"));
            Assert.Equal("[{\"id\":\"510\",\"desc\":\"新增\"}]", toolbar.GetJson("500", "查询", "100", ""));
            Assert.Equal("<div id='em_but_515' class='em_tb_but em_but_515' onclick ='em_but_515_onclick();'>新增明细</div><div id='em_but_516' class='em_tb_but em_but_516' onclick ='em_but_516_onclick();'>删除明细</div>",
                new ToolBar2(new DataManager()).GetHtml("501", "查询", "", "", "201", "2"));
        }

        [Fact]
        public void CachedLookupsReloadOnAMiss()
        {
            var dm = new DataManager();
            // The first call fills the key lists.ksb by running the query with parameter 3; later
            // calls with that key return the same cached table and ignore their SQL until Remove
            // drops the key.
            DataTable table = DataCaching.GetDataTable(dm, "lists.ksb", "select KeShi_ID from COM_KSB where KeShi_ID<?", 3);
            Assert.Equal(2, table.Rows.Count);
            Assert.Same(table, DataCaching.GetDataTable(dm, "lists.ksb", "select 1"));
            Assert.Equal(1, DataCaching.GetDataTable(dm, "lists.ksb.5", 5, "select KeShi_ID from COM_KSB where KeShi_ID<?", 2).Rows.Count);
            DataCaching.Remove("lists.ksb");
            Assert.NotSame(table, DataCaching.GetDataTable(dm, "lists.ksb", "select KeShi_ID from COM_KSB"));
            Assert.Equal("张三", DataCaching.GetUserCnName(dm, "2"));
            Assert.Equal("财务部", DataCaching.GetOrgName(dm, "2"));
            // The user and department inserted after the earlier lookups are still found, since a
            // miss reloads the list; finally deletes them so other tests see the seed data.
            dm.ExecuteNonQuery("insert into COM_YHB (ID, Login, XingMing) values (1001, 'zhaoliu', '赵六')");
            dm.ExecuteNonQuery("insert into COM_KSB (KeShi_ID, KeShiMing) values (1000, '列表部')");
            try
            {
                Assert.Equal("赵六", DataCaching.GetUserCnName(dm, "1001"));
                Assert.Equal("列表部", DataCaching.GetOrgName(dm, "1000"));
            }
            finally
            {
                dm.ExecuteNonQuery("delete from COM_YHB where ID=1001");
                dm.ExecuteNonQuery("delete from COM_KSB where KeShi_ID=1000");
            }
            Assert.Equal("", DataCaching.GetUserCnName(dm, "1999"));
            // RemoveAll drops the cached lists, so the deleted user 1001 is no longer found.
            DataCaching.RemoveAll();
            Assert.Equal("", DataCaching.GetUserCnName(dm, "1001"));
        }

        [Fact]
        public void TagsExpandFromDateSessionRequestStateAndData()
        {
            // Query string k=v, no form, user 2 and a display name for the session.
            var context = TestHost.Context("k=v", null, "2", "张三");
            context.Session["deptid"] = "1";
            var instance = new InstanceManager(context, new DataManager(), "100");
            instance.InitState();
            instance.SetStateValue("vr", "a:1;b:2");
            instance.PrimaryKeyValue = "1003";
            var row = instance.GetListDataTableByPrimaryKey().Rows[0];
            instance.Tag.BusinessDataRow = row;
            DateTime now = DateTime.Now;
            // The month comes without padding, and DATETIME takes a format after the dot.
            Assert.Equal(now.Year + "|" + now.ToString("yyyy-MM-dd") + "|" + now.Month + "|" + now.Year + "|张三",
                instance.Tag.ReplaceExpression("<#系统当年#>|<#系统当日#>|<#系统当月#>|<#DATETIME.yyyy#>|<#系统姓名#>", ""));
            Assert.StartsWith(now.ToString("yyyy-MM-dd "), instance.Tag.ReplaceTag("系统时间"));
            // A SESSION tag with ',5' falls back to 5; ORGID of an unknown key gives 0; STATE.so
            // reads the saved sort; RECORDID and PRIMARYKEY give the current key value and the key
            // column; VAR.a reads the 'vr' pairs in state.
            Assert.Equal("2|5|0|1|ID desc|1|v|1003|ID|1", instance.Tag.ReplaceExpression("<#SESSION.userid#>|<#SESSION.none,5#>|<#ORGID.none#>|<#ORGID.deptid#>|<#STATE.so#>|<#CFG.SystemID#>|<#REQUEST.k#>|<#RECORDID#>|<#PRIMARYKEY#>|<#VAR.a#>", ""));
            // ELEVALID and COLVAL read the business row by element id or column name, SQL runs a
            // scalar query, OR gives the first non-empty item, SEARCH gives 1=1 until a value is
            // added, and WWWROOT is empty in the test host.
            Assert.Equal("车辆申请|车辆申请|会议茶歇|1|2||x|2|1|2|1=1|", instance.Tag.ReplaceExpression("<#ELEVALID.2#>|<#COLVAL.MC#>|<#SQL.select MC from YW_TEST where ID=1004#>|<#GETDEPTID.,2#>|<#GETDEPTID.01,3#>|<#GETDEPTID.,#>|<#OR.,,x,y#>|<#QUERYAUTH#>|<#系统部门#>|<#系统用户#>|<#SEARCH#>|<#WWWROOT#>", ""));
            instance.Tag.AddValue("search", "MC is not null");
            Assert.Equal("MC is not null", instance.Tag.ReplaceTag("SEARCH"));
            // An inner tag expands before the outer one, and the second argument supplies the
            // prefix for bare tags such as <#userid#>.
            Assert.Equal("1|2", instance.Tag.ReplaceExpression("<#GETDEPTID.,<#SESSION.userid#>#>|<#userid#>", "session"));
            // PopedomUserID takes the place of the session user for QUERYAUTH.
            var other = new InstanceManager(context, new DataManager(), "100") { PopedomUserID = "3" };
            Assert.Equal("3", other.Tag.ReplaceTag("QUERYAUTH"));

            Assert.Equal("SQRQ>='" + now.Year + "-01-01' and BMID=1 and SQRID=2", instance.ConvertCondition("SQRQ>='系统当年-01-01' and BMID=系统部门 and SQRID=<#SESSION.userid#>"));

            // A TagManager without an InstanceManager has no list state: SESSION.a_list gives 0,
            // SESSION.none gives an empty string, and QUERYAUTH uses the user id until the session
            // holds authquery.
            var tags = new TagManager { Context = context, BusinessDataRow = row };
            Assert.Equal("2|0||2|车辆申请|v|1|0|" + now.Year, tags.ReplaceExpression("<#SESSION.userid#>|<#SESSION.a_list#>|<#SESSION.none#>|<#QUERYAUTH#>|<#COLVAL.MC#>|<#REQUEST.k#>|<#CFG.SystemID#>|<#ORGID.none#>|<#系统当年#>", ""));
            context.Session["authquery"] = "4";
            Assert.Equal("4", tags.ReplaceTag("QUERYAUTH"));
            Assert.Equal("2|1", tags.ReplaceExpression("<#userid#>|<#deptid#>", "ORGID"));
        }

        [Fact]
        public void RequestTagsGoIntoSqlTagsAsValuesAndMissingOnesAreEmpty()
        {
            var context = TestHost.Context("n=O'Neil&m=" + HttpUtility.UrlEncode("赵六"), null, "2", "张三");
            var instance = new InstanceManager(context, new DataManager(), "100");
            // Inside a SQL tag each REQUEST value is passed as a value, so the quote in n stays
            // part of the data whether the tag sits in quotes, in a like pattern or bare; the
            // query counts 3 rows.
            Assert.Equal("3", instance.Tag.ReplaceExpression("<#SQL.select count(*) from YW_TEST where ID between 1001 and 1005 and (SQR='<#REQUEST.m#>' or SQR like '%<#REQUEST.n#>%' or SQR=<#REQUEST.n#>)#>", ""));
            // A missing request key gives an empty string, and outside a SQL tag a value comes out
            // as plain text with its quote.
            Assert.Equal("|", instance.Tag.ReplaceExpression("<#REQUEST.none#>|", ""));
            Assert.Equal("|O'Neil", new TagManager { Context = context }.ReplaceExpression("<#REQUEST.none#>|<#REQUEST.n#>", ""));
        }
    }
}
