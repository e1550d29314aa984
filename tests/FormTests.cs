/*
 * Drives the edit-form layer end to end against a shared test database. Each test opens an
 * InstanceManager for a menu and user through Open, optionally with a URL-encoded post body built
 * by Post. It then renders controls or a template, checks rights, or saves and deletes records and
 * reads the rows back with Read. Control and Config find a control or a copy of its configuration
 * row by description, and Record builds a one-field row so a reused ControlManager can be
 * re-initialised against chosen values. The class sits in the xUnit "db" collection, so it does
 * not run in parallel with other classes in that collection while its tests write rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Xunit;

namespace altaTec.Tests
{
    /// <summary>
    /// Edit forms as a page drives them; data in tests/data/20_forms.sql and 00_base.sql.
    /// </summary>
    [Collection("db")]
    public class FormTests
    {
        /// <summary>
        /// Sets the session's superman entry to "0" before the InstanceManager is constructed, so
        /// anything read from the session during construction already sees that value.
        /// </summary>
        private static InstanceManager Open(string menuId, string userId = "1", string form = null, string userCnName = "管理员")
        {
            var context = TestHost.Context("", form, userId, userCnName);
            context.Session["superman"] = "0";
            return new InstanceManager(context, new DataManager(), menuId);
        }

        /// <summary>
        /// Takes alternating names and values and joins them as name=value pairs with &amp;. Only
        /// values are URL-encoded, so names must already be valid in a form body. Arguments must
        /// come in pairs, otherwise pairs[i + 1] runs past the end and throws. Example: Post("SL",
        /// "3", "MXMC", "丙") gives SL=3&amp;MXMC= followed by the encoded text.
        /// </summary>
        private static string Post(params string[] pairs)
        {
            var parts = new List<string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                parts.Add(pairs[i] + "=" + HttpUtility.UrlEncode(pairs[i + 1]));
            }
            return string.Join("&", parts);
        }

        /// <summary>
        /// Runs a query on a new DataManager with positional ? placeholders filled from args, as
        /// the insert test does with the returned ID.
        /// </summary>
        private static DataTable Read(string sql, params object[] args)
        {
            return new DataManager().ExecuteTable(sql, args);
        }

        private static ControlManager Control(InstanceManager instance, string description)
        {
            // Maps the description to a position through EditControlDescriptionIndex and then
            // indexes EditControls. A description with no control fails at the first lookup.
            return instance.EditControls[instance.EditControlDescriptionIndex[description]];
        }

        // a copy of a control's configuration row with some columns set, and a one-field record
        private static DataRow Config(InstanceManager instance, string description, params string[] set)
        {
            // Copy() clones the whole EditElements table, so changing columns here never alters
            // the program's own configuration. The description is placed between single quotes in
            // the Select filter, so it must not contain a quote, and [0] throws when nothing
            // matches.
            DataRow row = instance.Program.EditElements.Copy().Select("KJMS='" + description + "'")[0];
            for (int i = 0; i < set.Length; i += 2)
            {
                row[set[i]] = set[i + 1];
            }
            return row;
        }

        private static DataRow Record(string field, string value)
        {
            // A standalone table with one column named after the field; its single row is what
            // ControlManager.Init receives as the record.
            var table = new DataTable();
            table.Columns.Add(field);
            return table.Rows.Add(value);
        }

        private static string Render(InstanceManager instance, string template)
        {
            // AppendCustomPageHtml takes a file path, so the template is written to a temp file
            // and deleted as soon as the body is appended. Hidden inputs and the client head
            // script follow in the same builder, so one string holds everything the assertions
            // search.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, template);
            var sb = new StringBuilder();
            instance.AppendCustomPageHtml(path, sb);
            File.Delete(path);
            instance.OutHiddenControlsHtml(sb);
            instance.OutClientHeadHtml(sb, "", "管理员");
            return sb.ToString();
        }

        [Fact]
        public void EditFormOfAFlowRecordRendersControlsSubProgramsAndFlowLogs()
        {
            // Opening by menu alone is enough to load the record and list print settings.
            var fresh = Open("100");
            Assert.Equal("600,申请单", fresh.RecPrint);
            Assert.Equal("601,申请清单", fresh.LisPrint);
            // built on a program object: the print settings are those of its program
            Assert.Equal("600,申请单", new InstanceManager(TestHost.Context(), new ProgramManager(new DataManager(), "200", "100")).RecPrint);

            var instance = Open("2200");
            // The key and node are set before rendering so field tags show record 2001 and the
            // flow tags use node 300.31.
            instance.PrimaryKeyValue = "2001";
            instance.FlowNode = "300.31";
            // The template mixes field tags by description, the all-sub-programs tag, a flow user
            // tag, the flow log tag and a script tag, each checked below.
            string html = Render(instance, "<p><#名称#></p>\n<#GLCX.all#>\n申请人:<#FLOW.申请,U#>\n<#FLOWLOGS#><#JS.x#>\n");
            Assert.Contains("<p><input type='text' id=\"EditCtrl_1\"", html);
            Assert.Contains("value=\"样品采购\"", html);
            // The sub-program div carries its filter encrypted with DataManager.Encrypt: the
            // configured SL condition joined with the foreign key set to the record key.
            Assert.Contains("<div id=\"subDiv2201\" class=\"box\" c=\"" + DataManager.Encrypt("SL<=100 and ZBID='2001'") + "\"", html);
            Assert.Contains("申请人:张三", html);
            Assert.Contains("<td  width=100>审批</td><td  width=60>李四</td><td  width=60>待处理</td>", html);
            // opinions are shown as text
            Assert.Contains("<td style='word-break:break-all;'>A&amp;B两家比价</td>", html);
            // GetFlowChildLogs is checked on a hand-built table: the row whose pid is 1 is
            // selected for parent "1". Its sender, result and opinion form one div, with < in the
            // opinion HTML-encoded.
            var logs = new DataTable();
            logs.Columns.Add("id", typeof(int));
            logs.Columns.Add("pid", typeof(int));
            foreach (string c in new[] { "jssj", "czsj", "fsr", "spjg", "spyj" })
            {
                logs.Columns.Add(c);
            }
            logs.Rows.Add(2, 1, "", "", "王五", "同意", "数量<600");
            Assert.Equal("<div style='padding:4px;border-bottom:1px dashed #999999;'>王五: 同意 数量&lt;600</div>", instance.GetFlowChildLogs(logs, "1"));
            Assert.Contains("name='SQRID' value=\"2\"", html);
            // The script block exposes the control ids, the record key, the edit right and the
            // first-node flag as page variables.
            Assert.Contains("var controlIdList=['1','2','3','4','5','6','7'];", html);
            Assert.Contains("var varSign = '2001';", html);
            Assert.Contains("var allowEdit = 'True'", html);
            Assert.Contains("var firstNode=true;", html);
            // The flow state string is compared exactly as stored for the record.
            Assert.Equal("N31PN32A", instance.GetFlowState("2001"));
        }

        [Fact]
        public void NewRecordFormBindsSubProgramsToTheTemporaryKey()
        {
            // User 2 with no primary key gives a new-record form, so sub-programs are filtered on
            // the temporary key instead.
            var instance = Open("100", "2", null, "张三");
            string html = Render(instance, "<#编号#><#申请人#><#GLCX.all#>");
            // The temporary key is read after rendering, so the page must use the same value this
            // property returns afterwards.
            string temp = instance.TempPrimaryKeyValue;
            Assert.Contains("c=\"" + DataManager.Encrypt("ZBID='" + temp + "'") + "\"", html);
            Assert.Contains("var temppk='" + temp + "'", html);
            Assert.Contains("var SRPS = '600,申请单';", html);
            // The number default starts with SQ and the current year and month; only that prefix
            // is checked, not the sequence part.
            Assert.Contains("originalValue=\"SQ" + DateTime.Now.ToString("yyyyMM"), html);
            Assert.Contains("value=\"张三\" readonly", html);
        }

        [Fact]
        public void ControlsRenderAndEvaluateEachConfiguredType()
        {
            var instance = Open("100");
            // Record 702 supplies values for one control of each configured type checked below.
            instance.PrimaryKeyValue = "702";
            Assert.Contains("value=\"差旅申请\"", Control(instance, "名称").GetHtml());
            var display = new StringBuilder();
            Control(instance, "名称").GetDisplayHtml(display);
            Assert.Equal("<span id='EditCtrl_2' >差旅申请</span>", display.ToString());

            var dept = Control(instance, "部门");
            Assert.Equal("办公室", dept.Text);
            Assert.Equal("办公室,财务部", string.Join(",", dept.Items.Select(i => i.Text)));
            Assert.Contains("<option value=\"1\"  selected >办公室</option><option value=\"2\" >财务部</option>", dept.GetHtml());
            // GetValueByText maps the selected text back to its item value.
            Assert.Equal("1", dept.GetValueByText());
            Assert.Equal("紧急", Control(instance, "紧急程度").Text);
            Assert.Contains("renderControlHtml(\"12\",\"5\",\"2024-03-01\"", Control(instance, "申请日期").GetHtml());
            Assert.Contains(">赴上海参加培训</textarea>", Control(instance, "申请说明").GetHtml());
            Assert.Contains("value=\"张三\" readonly></td><td width='15' style='padding:1px;'><img src='/common6/Images/user.gif' onclick=\"javascript:UserValidate(8)", Control(instance, "申请人").GetHtml());
            // The user ID field behind the read-only user picker is configured as hidden.
            Assert.True(Control(instance, "申请人ID").IsHidden);
            Assert.Contains("GetFilesValue2('EditCtrl_10')", Control(instance, "附件").GetHtml());
            display.Clear();
            Control(instance, "附件").GetDisplayHtml(display);
            Assert.Contains(">itinerary</a></td><td style='color:#999999;font-size:12px;'>2024-03-01</td>", display.ToString());
            Assert.Equal("SQ2024030002", Control(instance, "编号").Value);
        }

        [Fact]
        public void ControlRulesObjectsConditionSqlTemplatesAndUnboundFields()
        {
            var instance = Open("2200");
            // Record 2001 on the sub-program menu exercises object-linked, SQL-listed and unbound
            // controls.
            instance.PrimaryKeyValue = "2001";
            var display = new StringBuilder();
            Control(instance, "申请单").GetDisplayHtml(display);
            // An object-linked field displays its target's description as a link that calls
            // ProgramDisplay.
            Assert.Contains("ProgramDisplay('400','3','702');\"  >差旅申请</a>", display.ToString());

            var dept = Control(instance, "部门");
            Assert.Equal("办公室,财务部", string.Join(",", dept.Items.Select(i => i.Text)));
            Assert.Equal("select KeShiMing,KeShi_ID from COM_KSB order by KeShi_ID", dept.GetItemsDataSql());
            // TextItem already points at item 2 before GetValue runs; GetValue then sets both
            // Value and Text from it.
            Assert.Equal("2", dept.TextItem.Value);
            dept.GetValue();
            Assert.Equal("2", dept.Value);
            Assert.Equal("财务部", dept.Text);
            Assert.Contains("id='text_EditCtrl_5' value=\"财务部\" readonly", Control(instance, "部门名称").GetHtml());
            // GetDicPropertyValue returns the configured rows value for the remarks control and
            // the given fallback for a control that has none.
            Assert.Equal("5", Control(instance, "备注").GetDicPropertyValue("rows", "3"));
            Assert.Equal("3", Control(instance, "名称").GetDicPropertyValue("rows", "3"));

            // A fresh instance is opened so the template dictionary is set before any of its
            // controls render. The custom markup then gains the control id after its class and the
            // value before its closing tag.
            instance = Open("2200");
            instance.PrimaryKeyValue = "2001";
            instance.ControlTemplates = new Dictionary<string, string> { { "textarea", "<textarea class='t'></textarea>" } };
            Assert.StartsWith("<textarea class='t' id=\"EditCtrl_6\"", Control(instance, "备注").GetHtml());
            Assert.EndsWith(" >样品</textarea>", Control(instance, "备注").GetHtml());
        }

        [Fact]
        public void RecordEditRightsFollowFunctionsRoleConditionsAndTasks()
        {
            var own = Open("2200", "2");
            own.PrimaryKeyValue = "2001";
            // User 2 may edit the own record 2001 but not 2003, and user 4 has no edit right on
            // the program at all.
            Assert.True(own.HasEditPopedom());
            Assert.True(own.AllowEdit());
            var other = Open("2200", "2");
            other.PrimaryKeyValue = "2003";
            Assert.False(other.AllowEdit());
            var viewer = Open("2200", "4");
            Assert.False(viewer.HasEditPopedom());
            Assert.False(viewer.AllowEdit());
            var handler = Open("2200", "3");
            handler.PrimaryKeyValue = "2003";
            // As the handler of a flow task at this node, user 3 may edit 2003.
            handler.FlowNode = "2300.2302";
            Assert.True(handler.AllowEdit());

            var fresh = Open("2200");
            // MeetTheCondition evaluates a condition against one record: 2003 passes SQRID=3 and
            // fails SQRID=2.
            Assert.True(fresh.MeetTheCondition("SQRID=3", "2003"));
            Assert.False(fresh.MeetTheCondition("SQRID=2", "2003"));
        }

        [Fact]
        public void FieldAndActionPermissionsComeFromRolesAndNodes()
        {
            var viewer = Open("100", "4");
            viewer.PrimaryKeyValue = "702";
            // Permission levels are compared as the numbers returned. For this viewer the amount
            // field is neither writable nor readable, and its control renders masked.
            Assert.Equal(2, viewer.FieldPopedom.FieldPermission("JE", "6"));
            Assert.False(viewer.FieldPopedom.PERMISSION_WRITE("JE", "6"));
            Assert.False(viewer.FieldPopedom.AllowRead("JE"));
            Assert.Equal(1, viewer.FieldPopedom.FieldPermission("MC", "2"));
            Assert.Contains("value='******'", Control(viewer, "金额").GetHtml());
            var clerk = Open("100", "2");
            Assert.Equal(1, clerk.FieldPopedom.FieldPermission("JE", "6"));
            Assert.True(clerk.FieldPopedom.AllowRead("JE"));

            var approver = Open("111", "3");
            // Setting FlowNodePopedom before reading FieldPopedom makes the rights come from that
            // node for user 3.
            approver.FlowNodePopedom = "300.32";
            approver.PrimaryKeyValue = "702";
            var rights = approver.FieldPopedom;
            Assert.Equal(2, rights.FieldPermission("MC", "2"));
            Assert.Equal(3, rights.FieldPermission("SQSM", "7"));
            Assert.True(rights.PERMISSION_WRITE("SQSM", "7"));
            // The one-argument overload is checked separately and gives different results from the
            // two-argument calls above.
            Assert.Equal(2, rights.FieldPermission("MC"));
            Assert.Equal(0, rights.FieldPermission("SQSM"));
            // ProgramPermission gives the action rights for program 200 at this node: update only.
            var action = rights.ProgramPermission("200");
            Assert.True(action.Update);
            Assert.False(action.Addnew);
            Assert.False(action.Delete);
            Assert.Contains("id='text_EditCtrl_2' value=\"差旅申请\" readonly", Control(approver, "名称").GetHtml());
            // after Init with another program its own fields map to its controls
            rights.Init(new ProgramManager(new DataManager(), "201"), "300", "32");
            Assert.Equal(0, rights.FieldPermission("MXMC"));
        }

        [Fact]
        public void TimeControlIsPostedUnderItsFieldAndSaved()
        {
            var instance = Open("2201");
            instance.PrimaryKeyValue = "2043";
            string html = Control(instance, "时间").GetHtml();
            Assert.Contains("value='14:05'", html);
            // The time control's posted name is taken from its rendered name attribute, so the
            // post uses whatever name the control generates.
            string name = System.Text.RegularExpressions.Regex.Match(html, "name='([^']*)' id='EditCtrl_3'").Groups[1].Value;
            Assert.Equal("2043", Open("2201", "1", Post("MXMC", "丙", "SL", "3", name, "15:20")).SaveData("2043"));
            Assert.Equal("15:20", Read("select SJ from YW_FORM_MX where ID=2043").Rows[0][0]);
        }

        [Fact]
        public void PostedFormIsInsertedAndUpdated()
        {
            // An empty temppk with an empty key passed to SaveData makes the save insert and
            // return the new ID.
            var instance = Open("2200", "2", Post("temppk", "", "MC", "新表单", "JE", "999", "SQID", "701", "BMID", "2", "BZ", "说明", "SQRID", "2"));
            instance.FlowNode = "2300.2301";
            string id = instance.SaveData("");
            DataRow row = Read("select * from YW_FORM where ID=?", id).Rows[0];
            // Skip(1) drops the ID column. The expected text shows JE stored empty although 999
            // was posted, and a flow state set from node 2301.
            Assert.Equal("新表单||701|2|说明|2|N2301A|", string.Join("|", row.ItemArray.Skip(1)));

            // Updating 2004 as user 1 writes the posted empty strings as empty columns.
            instance = Open("2200", "1", Post("MC", "已修改", "JE", "20", "SQID", "", "BMID", "1", "BZ", "", "SQRID", "2"));
            Assert.Equal("2004", instance.SaveData("2004"));
            row = Read("select * from YW_FORM where ID=2004").Rows[0];
            Assert.Equal("已修改|20||1||2||", string.Join("|", row.ItemArray.Skip(1)));
        }

        [Fact]
        public void SubRecordTakesTheForeignKeyAndRowsAreSavedTogether()
        {
            // The foreign key name and value come from state values, not the post; the posted
            // temppk 2950 becomes the new ID.
            var detail = Open("2201", "1", Post("temppk", "2950", "MXMC", "丙", "SL", "3"));
            detail.SetStateValue("fk", "ZBID");
            detail.SetStateValue("fkv", "2004");
            Assert.Equal("2950", detail.SaveData(""));
            Assert.Equal("2004|丙|3", string.Join("|", Read("select ZBID,MXMC,SL from YW_FORM_MX where ID=2950").Rows[0].ItemArray));

            // In multi-row saves each field name is prefixed with its row ID, and the comma list
            // of IDs is returned unchanged.
            var rows = Open("2201", "1", Post("2041MXMC", "甲改", "2041SL", "7", "2042MXMC", "乙改", "2042SL", ""));
            Assert.Equal("2041,2042", rows.SaveMultiData("2041,2042"));
            var saved = Read("select MXMC,SL from YW_FORM_MX where ID in (2041,2042) order by ID");
            Assert.Equal("甲改|7|乙改|", string.Join("|", saved.Rows[0].ItemArray.Concat(saved.Rows[1].ItemArray)));
        }

        [Fact]
        public void RecordDetailRowsAreCopiedThenDeletedWithTheRecord()
        {
            // SaveAs copies record 2001 to 2002 with its detail rows, which receive new IDs above
            // 2999.
            new ProgramBehavior(new DataManager()).SaveAs("2200", "2001", "2002");
            var copies = Read("select ID,MXMC,SL from YW_FORM_MX where ZBID=2002 order by SL");
            Assert.Equal("纸,笔", string.Join(",", copies.Rows.Cast<DataRow>().Select(r => r["MXMC"])));
            Assert.True(Convert.ToInt64(copies.Rows[0]["ID"]) > 2999);
            // a detail keyed by its own column (RZID) gets its new key there
            var log = Read("select RZID,NR from YW_FORM_RZ where ZBID=2002");
            Assert.Equal("已提交", log.Rows.Cast<DataRow>().Single()["NR"]);
            Assert.True(Convert.ToInt64(log.Rows[0]["RZID"]) > 2999);

            // Deleting returns 1 and removes the record and its flow tasks. One detail row still
            // has ZBID 2002 afterwards, and an operate-log row records the action, user and
            // program.
            Assert.Equal(1, Open("2200", "2").DeleteRecord("2002"));
            Assert.Equal(0, Read("select * from YW_FORM where ID=2002").Rows.Count);
            Assert.Equal("笔", Read("select MXMC from YW_FORM_MX where ZBID=2002").Rows.Cast<DataRow>().Single()[0]);
            Assert.Equal(0, Read("select * from XT_LCRW where JLID=2002").Rows.Count);
            Assert.Equal("delete|2|2200", string.Join("|", Read("select Operate,OperateUserId,ProgId from XT_OperateLog where RecordId=2002").Rows.Cast<DataRow>().Single().ItemArray));
        }

        [Fact]
        public void DeleteIsRefusedWhenTheRoleConditionExcludesTheRecord()
        {
            // User 2's role condition excludes 2003, so the delete returns 0, the row stays and no
            // log row is written.
            Assert.Equal(0, Open("2200", "2").DeleteRecord("2003"));
            Assert.Equal(1, Read("select * from YW_FORM where ID=2003").Rows.Count);
            Assert.Equal(0, Read("select * from XT_OperateLog where RecordId=2003").Rows.Count);
        }

        [Fact]
        public void BusinessObjectDescribesValuesAndMapsKeys()
        {
            var instance = Open("2200");
            var order = instance.GetBusinessObject("400");
            // A second call with the same object ID returns the same instance.
            Assert.Same(order, instance.GetBusinessObject("400"));
            Assert.Equal("YW_TEST|ID|MC|100|测试申请", order.TableName + "|" + order.PrimaryKeyField + "|" + order.DescriptionField + "|" + order.MenuID + "|" + order.Description);
            Assert.Equal("办公用品采购,差旅申请", order.GetDescription("701,702"));
            Assert.Equal("差旅申请", order.GetDescription2("702"));
            Assert.Equal("702", order.GetProgramPrimaryKeyValue("702"));
            Assert.Equal("702", order.GetProgramPrimaryKeyValueByObjectValue("702"));
            // An object ID with no configuration throws a plain Exception once a description is
            // requested.
            Assert.Throws<Exception>(() => instance.GetBusinessObject("2999").GetDescription("1"));
            // several keys are matched on the key field, not the value field (BH)
            Assert.Equal("会议室预订,车辆申请", instance.GetBusinessObject("2400").GetDescription2("1001,1003"));
            // Built directly with a menu ID, the business object takes its table and key field
            // from that menu's program.
            var byMenu = new BusinessObjectManager(new DataManager(), "400") { MenuID = "100" };
            Assert.Equal("ID|YW_TEST|702", byMenu.PrimaryKeyField + "|" + byMenu.TableName + "|" + byMenu.GetProgramPrimaryKeyValue("702"));
        }

        [Fact]
        public void ReusedControlReadsItsOwnRowParametersAndValues()
        {
            var instance = Open("2200");
            // One ControlManager is re-initialised several times to check that each Init reads
            // only its own row.
            var control = new ControlManager(instance);
            control.Init(null, Config(instance, "部门", "KJLX", "1", "MRZ", ""));
            Assert.Equal("2", control.Value);
            // QZZDTJ holds items: and value: parts separated by ;, and SX holds name:value
            // parameters read by GetParamValue.
            control.Init(null, Config(instance, "部门", "KJLX", "1", "MRZ", "", "QZZDTJ", "items:select 1;value:select KeShiMing,KeShi_ID from COM_KSB where KeShi_ID=1", "SX", "imgsize:80;size:5"));
            Assert.Equal("1", control.Value);
            Assert.Equal("5", control.GetParamValue("size", "1"));
            Assert.Equal("select KeShiMing,KeShi_ID from COM_KSB where KeShi_ID=1", control.GetValueCondition());
            // With the parts in the other order, the items SQL is still found by its prefix.
            control.Init(null, Config(instance, "部门", "QZZDTJ", "value:select 2;items:select 1"));
            Assert.Equal("select 1", control.GetItemsDataSql());

            // a multi-value holding text codes; item 1 is not in "11"
            control.Init(Record("BMID", "办公室,财务部"), Config(instance, "部门", "KJLX", "35", "QZZD", "COM_KSB.KeShi_ID", "GXZD", "COM_KSB.KeShiMing", "QZZDTJ", ""));
            Assert.Equal("1,2", control.Text);
            // The stored multi-value "11" checks only the 11 box, not 1, so values are matched
            // whole, not by substring.
            control.Init(Record("BMID", "11"), Config(instance, "部门", "KJLX", "35", "QZZD", "1$甲,11$乙", "GXZD", "", "QZZDTJ", ""));
            string html = control.GetHtml();
            Assert.Contains("value='1'  onclick", html);
            Assert.Contains("value='11'  checked  onclick", html);

            control.Init(null, Config(instance, "名称", "KJLX", "15"));
            html = control.GetHtml();
            Assert.Contains("onpropertychange=\"Modify(this);items_filter('2200',1,15);\"", html);
            // Splitting on the attribute name gives two pieces, so the filter handler appears
            // exactly once.
            Assert.Equal(2, html.Split(new[] { "onpropertychange" }, StringSplitOptions.None).Length);
        }

        [Fact]
        public void AttachedFilesWithoutExtensionAreShown()
        {
            var instance = Open("100");
            var control = new ControlManager(instance);
            var display = new StringBuilder();
            // An attachment may be stored as a star-separated entry or as a bare path; both forms
            // show the file name without an extension.
            control.Init(Record("FJ", "a1*/App_Files/Test/notes*1*2024-03-01"), Config(instance, "附件"));
            control.GetDisplayHtml(display);
            control.Init(Record("FJ", "/App_Files/Test/readme"), Config(instance, "附件", "KJLX", "140"));
            control.GetDisplayHtml(display);
            Assert.Contains(">notes</a>", display.ToString());
            Assert.Contains(">readme</a>", display.ToString());
        }
    }
}
