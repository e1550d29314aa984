/*
 * Drives the workflow engine the way a page request does. Open builds an InstanceManager for a
 * signed-in user, a menu and a flowId.nodeId, then loads the record's flow data through its
 * FlowManager. Each test then sends, returns, recalls or queries, and reads the resulting rows
 * back as text with Rows. Send pairs Send2016 with SubmitFlowData. State strings chain entries of
 * N, a node id and its state letters; for example, N31PN32A means node 31 has passed and node 32
 * is active.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace altaTec.Tests
{
    // workflow core called as a page calls it; data in tests/data/30_flow.sql
    [Collection("db")]
    public class FlowTests
    {
        /// <summary>
        /// Results are read through this DataManager, while Open gives each flow its own, as a
        /// separate request would have.
        /// </summary>
        private readonly DataManager dm = new DataManager();

        // one request of a page: the flow of a menu's program at flowId.nodeId, on a record, for the signed-in user
        private static FlowManager Open(string flowNode, string recordId, string userId, string userName, string menuId = "110")
        {
            // The test context signs in the given user. Menu 110 is the default; the approval node
            // 32 of flow 300 is opened through menu 111.
            var instance = new InstanceManager(TestHost.Context(userId: userId, userCnName: userName), new DataManager(), menuId);
            // Record and flowId.nodeId are set before Flow is read. Init then binds the record,
            // and GetFlowData loads its task, opinion, log and countersign tables.
            instance.PrimaryKeyValue = recordId;
            instance.FlowNode = flowNode;
            FlowManager flow = instance.Flow;
            flow.Init(recordId);
            flow.GetFlowData();
            return flow;
        }

        private static string Send(FlowManager flow, string sendType, string nodes, string users, string remark)
        {
            // Send2016 returns an empty string on success and a refusal message otherwise, and
            // some refusals throw instead. SubmitFlowData runs whenever Send2016 returns.
            string ret = flow.Send2016(flow.Instance.CurrentUserID, sendType, nodes, users, "", "", remark, "", "");
            flow.SubmitFlowData();
            return ret;
        }

        private string Rows(string sql, params object[] args)
        {
            // Rows are joined by ; and columns by , so an empty string means no row, which several
            // checks use to prove a row is gone.
            DataTable dt = dm.ExecuteTable(sql, args);
            return string.Join(";", dt.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));
        }

        private string State(string recordId)
        {
            // ZTZ holds the node state string and ZTMS its description.
            return Rows("select ZTZ,ZTMS from YW_TEST where ID=?", recordId);
        }

        private static string Values(IList<Item> items)
        {
            // Candidate items are shown as Value:Text pairs joined by ;.
            return string.Join(";", items.Select(i => i.Value + ":" + i.Text));
        }

        [Fact]
        public void RecordRunsFromStartThroughApprovalBackOnceAndToTheEnd()
        {
            // 张三 sends from the start node, whose work list comes from taskfilter (no task of his there)
            FlowManager flow = Open("300.31", "3701", "2", "张三");
            // The action is set before GetExpression because the result depends on it: at node 32
            // the same record yields 33 for 发送 and 31 for 退回.
            flow.CurrNodeAction = "发送";
            Assert.Equal("32", flow.GetExpression("3701"));
            Assert.Equal("3:李四", Values(flow.GetNodeUsers("发送", "3701", "300", "32")));
            // Node 32 gets user 3. After the send node 31 is passed (P) and node 32 is active (A),
            // which gives N31PN32A.
            Assert.Equal("", Send(flow, "发送", "32", "3", "请审批"));
            Assert.Equal("N31PN32A,待审批", State("3701"));
            Assert.Equal("300,2,张三,N31PN32A,待审批,0", Rows("select LCID,STARTOPERATOR,STARTOPERATORCN,ZTZ,ZTMS,STATE from XT_LCSL where JLID=3701"));
            Assert.Equal("32,3,张三,发送,张三", Rows("select JDID,JSRID,FSR,LX,CJR from XT_LCRW where JLID=3701"));
            Assert.Equal("32,3,待处理,0", Rows("select JDID,FSRID,SPJG,ZT from XT_LCSL_SPYJ where JLID=3701"));
            Assert.Equal("31,32,发送,1,李四", Rows("select JDID,JDID_D,LX,ZT,JSR from XT_LCRZ where JLID=3701"));
            // The sender's handled work is listed in XT_TASKS_DONE under the record id, and user 2
            // is recorded as an operator of the instance.
            Assert.Equal("2,测试申请流程,2", Rows("select DONE_USER_ID,TASK_CAT,(select RYID from XT_LCSL_CZR where JLID=3701) from XT_TASKS_DONE where TASK_ID='3701'"));

            // 李四 sends it back to the start, to the applicant
            flow = Open("300.32", "3701", "3", "李四", "111");
            flow.CurrNodeAction = "退回";
            Assert.Equal("31", flow.GetExpression("3701"));
            Assert.Equal("2:张三", Values(flow.GetNodeUsers("退回", "3701", "300", "31")));
            // The return leaves only N31A: node 32's entry is dropped, the new task for user 2 is
            // of type 退回, and the returner's opinion is closed with ZT 1.
            Assert.Equal("", Send(flow, "退回", "31", "2", "补充说明"));
            Assert.Equal("N31A,审批退回到申请", State("3701"));
            Assert.Equal("31,2,退回", Rows("select JDID,JSRID,LX from XT_LCRW where JLID=3701"));
            Assert.Equal("31,2,待处理,0,;32,3,退回,1,补充说明", Rows("select JDID,FSRID,SPJG,ZT,SPYJ from XT_LCSL_SPYJ where JLID=3701 order by JDID"));
            Assert.Equal("32,31,退回,0", Rows("select JDID,JDID_D,LX,ZT from XT_LCRZ where JLID=3701 and LX='退回'"));

            // 张三 sends again from his task; 李四 approves to the virtual end node: the flow is closed
            Assert.Equal("", Send(Open("300.31", "3701", "2", "张三"), "发送", "32", "3", "已补充"));
            flow = Open("300.32", "3701", "3", "李四", "111");
            flow.CurrNodeAction = "发送";
            Assert.Equal("33", flow.GetExpression("3701"));
            // Node 33 is the end node, so no users are given. The state gains N33E, STATE becomes
            // 1 and the record has no tasks left.
            Assert.Equal("", Send(flow, "发送", "33", "", "同意"));
            Assert.Equal("N31PN32PN33E,已结束", State("3701"));
            Assert.Equal("3,李四,N31PN32PN33E,已结束,1", Rows("select ENDOPERATOR,ENDOPERATORCN,ZTZ,ZTMS,STATE from XT_LCSL where JLID=3701"));
            Assert.Equal("", Rows("select ID from XT_LCRW where JLID=3701"));
            Assert.Equal("31,提交,1;32,同意,1;32,退回,1", Rows("select JDID,SPJG,ZT from XT_LCSL_SPYJ where JLID=3701 order by JDID,SPJG"));
            Assert.Equal("31,32,发送;31,32,发送;32,31,退回;32,33,发送", Rows("select JDID,JDID_D,LX from XT_LCRZ where JLID=3701 order by JDID,JDID_D"));
            // node 31 has logged twice: the last send is kept
            Assert.Equal("张三", flow.FlowLogs["31"].Operator);
            Assert.Equal("李四", flow.FlowLogs["32"].Operator);
        }

        [Fact]
        public void SendConditionAndWaitingNodeRefuseTheOperation()
        {
            // A failed send condition comes back as the returned message, not as an exception.
            Assert.Equal("名称不能为空", Send(Open("300.31", "3702", "2", "张三"), "发送", "32", "3", ""));
            // node 32 waits (AW): neither a send nor a return may leave it
            Assert.Equal("等待状态不能发送！", Send(Open("300.32", "3702", "3", "李四", "111"), "发送", "33", "", ""));
            Assert.Equal("等待状态不能发送！", Send(Open("300.32", "3702", "3", "李四", "111"), "退回", "31", "2", ""));
            // The refused sends leave the AW state and task 3843 in place.
            Assert.Equal("N31PN32AW,3843", Rows("select ZTZ,(select ID from XT_LCRW where JLID=3702) from YW_TEST where ID=3702"));
        }

        [Fact]
        public void DecisionSplitsToBothBranchesJoinWaitsAndReturnFromTheJoin()
        {
            // 紧急 and 20000: the decision node after the start leads to both approvals
            FlowManager flow = Open("3000.3001", "3721", "2", "张三");
            // Decision node 3002 resolves to both approvals for record 3721. GetNextNodes puts
            // that result in the decision's place and keeps 3005.
            Assert.Equal("3004,3003", flow.GetDecisionNodeNext("3002", "3721"));
            Assert.Equal("3004,3003,3005", flow.GetNextNodes("3002,3005", "3721"));
            Assert.Equal("3001,3005", flow.GetPreviousNodes("3002,3005"));
            flow.CurrNodeAction = "发送";
            // The expression joins the targets with the split's relation. ExpressionNodeIDList and
            // ExpressionRelation return its node list and relation.
            Assert.Equal("3004  and 3003", flow.GetExpression("3721"));
            Assert.Equal("3004,3003", flow.ExpressionNodeIDList);
            Assert.Equal("and", flow.ExpressionRelation);
            // Users come as one group per target node, separated by | in node order: user 1 for
            // 3004 and user 3 for 3003.
            Assert.Equal("", Send(flow, "发送", "3004,3003", "1|3", ""));
            Assert.Equal("N3001PN3004AN3003A,待财务审批 待部门审批", State("3721"));

            // the join waits for the other branch, without a task
            Assert.Equal("", Send(Open("3000.3003", "3721", "3", "李四"), "发送", "3005", "1", ""));
            Assert.Equal("N3001PN3004AN3003PN3005AW,待财务审批", State("3721"));
            Assert.Equal("3004,1", Rows("select JDID,JSRID from XT_LCRW where JLID=3721"));
            // Once the second branch passes, the join turns active.
            Assert.Equal("", Send(Open("3000.3004", "3721", "1", "系统管理员"), "发送", "3005", "1", ""));
            Assert.Equal("N3001PN3004PN3003PN3005A,待复核", State("3721"));

            // back from the join to one parent while the other has passed: that parent works again as W
            flow = Open("3000.3005", "3721", "1", "系统管理员");
            flow.CurrNodeAction = "退回";
            Assert.Equal("3003 and 3004", flow.GetExpression("3721"));
            Assert.Equal("3003,3004", flow.ExpressionNodeIDList);
            // The return to 3003 drops the join's entry and marks 3003 W while 3004 stays passed.
            // The one task goes back to user 3 as 退回.
            Assert.Equal("", Send(flow, "退回", "3003", "3", ""));
            Assert.Equal("N3001PN3004PN3003W", Rows("select ZTZ from YW_TEST where ID=3721"));
            Assert.Equal("3003,3,退回", Rows("select JDID,JSRID,LX from XT_LCRW where JLID=3721"));
        }

        [Fact]
        public void SplitTypesConditionalSplitAndRecursionGuard()
        {
            // Each case gives a node of flow 3100, the expression expected from it and its
            // relation.
            string[][] cases =
            {
                new[] { "3101", "3102  xor 3103", "xor" },
                new[] { "3102", "3103  or 3101", "or" },
                new[] { "3103", "3102", "and" },
                new[] { "3104", "5", "-" },
            };
            foreach (string[] c in cases)
            {
                FlowManager flow = Open("3100." + c[0], "3711", "3", "李四");
                flow.CurrNodeAction = "发送";
                Assert.Equal(c[1], flow.GetExpression("3711"));
                Assert.Equal(c[2], flow.ExpressionRelation);
            }
            FlowManager loop = Open("3100.3103", "3711", "3", "李四");
            Assert.Equal("3102", loop.GetNodeIDFromSplitCondition("3711"));
            // Node 3105 trips the recursion guard: both lookups return empty, and the two calls
            // leave two error rows with funcode 999.
            Assert.Equal("", loop.GetNextNodes("3105", "3711"));
            Assert.Equal("", loop.GetPreviousNodes("3105"));
            Assert.Equal("999;999", Rows("select funcode from XT_ERRORLOG where xml like '%,3100,3105' and errdesc='递归错误'"));
        }

        [Fact]
        public void NodeStateString()
        {
            FlowManager flow = Open("300.32", "3702", "3", "李四", "111");
            // An entry's state runs from its node id to the next N: 31 is P, 32 is AS, and 33,
            // which is absent, is empty.
            Assert.Equal("P,AS,", string.Join(",", new[] { "31", "32", "33" }.Select(n => flow.GetNodeState("N31PN32AS", n))));
            // UpdateNodeState replaces an existing entry or appends a new one; DeleteNodeState
            // drops the entry.
            Assert.Equal("N31PN32P,N31PN32A,N31P", flow.UpdateNodeState("N31PN32A", "32", "P") + "," + flow.UpdateNodeState("N31P", "32", "A") + "," + flow.DeleteNodeState("N31PN32A", "32"));
            // Under AS user 2 may send from 32; under AR user 1 may not, and a return is refused
            // under AS.
            Assert.True(flow.IsAbleToOperate("N31PN32AS", "32", "2", "发送"));
            Assert.False(flow.IsAbleToOperate("N31PN32AR", "32", "1", "发送"));
            Assert.False(flow.IsAbleToOperate("N31PN32AS", "32", "2", "退回"));
        }

        [Fact]
        public void CandidateUsersOfANode()
        {
            FlowManager flow = Open("300.31", "3731", "2", "张三");
            Assert.Equal("3:李四", Values(flow.GetNodeUsers("发送", "3731", "300", "32")));
            // Endorser values are comma-joined, and the filter cases below compare only their
            // first part.
            Assert.Equal("1,1:系统管理员", Values(flow.GetEndorseUsers("3731", "300", "32")));
            // flow version other than 2013: users with the edit right of the node's menu program
            Assert.Equal("1:系统管理员;2:张三;3:李四", Values(flow.GetUsers("发送", "3731", "300", "32").OrderBy(i => i.Value).ToList()));
            // a node without menu: no users, an error log
            Assert.Equal("", Values(flow.GetUsers("发送", "3731", "300", "33")));
            // The error row records funCode 1 and the signed-in user 2.
            Assert.Equal("1,2", Rows("select distinct funCode,optUserId from XT_ERRORLOG where errdesc='未发现流程 300.33的定义程序'"));
        }

        [Fact]
        public void FilterTypesOfUsersEndorsersAndWorkList()
        {
            // record 3711: department 1, applicant 张三 (2), SQSM 财务部, flow started by 李四 (3, department 2);
            // candidates by role: 张三, 李四. Per node: users, endorsers, who of 张三/李四 sees the record in the list
            string[][] cases =
            {
                new[] { "3111", "3", "3", "3" },     // 单位名称
                new[] { "3112", "2", "2", "2" },     // 单位ID
                new[] { "3113", "2", "2", "2" },     // 人员姓名
                new[] { "3114", "2", "2", "2" },     // 人员ID
                new[] { "3115", "2", "2", null },    // 自定义 (a list filter takes a field there)
                new[] { "3116", "3", "3,2", "3" },   // 本人 (endorsers: no filter)
                new[] { "3117", "3", "3", "3" },     // organisation code of the starter's department
            };
            foreach (string[] c in cases)
            {
                FlowManager flow = Open("3100." + c[0], "3711", "2", "张三");
                Assert.Equal(c[1], string.Join(",", flow.GetNodeUsers("发送", "3711", "3100", c[0]).Select(i => i.Value)));
                // Only the first comma part of each endorser value is compared.
                Assert.Equal(c[2], string.Join(",", flow.GetEndorseUsers("3711", "3100", c[0]).Select(i => i.Value.Split(',')[0])));
                if (c[3] != null)
                {
                    // The fragment is appended straight after ID=3711, so it carries its own
                    // leading operator. A user sees the record when the query returns it.
                    string seen = string.Join(",", new[] { "2", "3" }.Where(u => Rows("select ID from YW_TEST where ID=3711" + flow.GetNodeListSqlWhere(c[0], u)) != ""));
                    Assert.Equal(c[3], seen);
                }
            }
        }

        [Fact]
        public void WorkListOfAFlowNode()
        {
            // start node: taskfilter, the applicant's records waiting there
            var start = new InstanceManager(TestHost.Context(userId: "2", userCnName: "张三"), dm, "110");
            start.FlowNode = "300.31";
            // At the start node, user 2's list holds 3751 but not 3702.
            Assert.Equal("3751", Rows("select ID from YW_TEST where ID in (3751,3702) and " + start.ListSqlWhere));
            // approval node: the user's open tasks there
            var approval = new InstanceManager(TestHost.Context(userId: "3", userCnName: "李四"), dm, "111");
            approval.FlowNode = "300.32";
            // At node 32 the list follows open tasks: user 3 has the task of 3702, and user 4 has
            // none.
            Assert.Equal("3702", Rows("select ID from YW_TEST where ID in (3751,3702) and " + approval.ListSqlWhere));
            var other = new InstanceManager(TestHost.Context(userId: "4", userCnName: "王五"), dm, "111");
            other.FlowNode = "300.32";
            Assert.Equal("", Rows("select ID from YW_TEST where ID in (3751,3702) and " + other.ListSqlWhere));
        }

        [Fact]
        public void InstanceIsStartedOnFirstReadSavedAndDescribed()
        {
            // Reading FlowInstance on a record with no instance creates its XT_LCSL row, with the
            // reader as starter and state 0.
            FlowManager flow = Open("300.31", "3751", "2", "张三");
            FlowInstanceInfo info = flow.FlowInstance;
            Assert.Equal("测试申请流程(差旅报销)", flow.FlowInstanceDescription);
            Assert.Equal("2,张三,0", string.Join(",", info.BeginOperatorID, info.BeginOperatorName, info.State));
            Assert.Equal("300,400,2,张三,测试申请流程(差旅报销)", Rows("select LCID,OBJECTID,STARTOPERATOR,STARTOPERATORCN,MS from XT_LCSL where JLID=3751"));
            info.StateValue = "N31A";
            info.StateDescription = "待申请";
            // FlowInstanceSave writes the state value and description set on the info object.
            flow.FlowInstanceSave();
            Assert.Equal("N31A,待申请,0", Rows("select ZTZ,ZTMS,STATE from XT_LCSL where JLID=3751"));

            // the 2016 forms attach to it, or make a new one; the flow data's submit saves it
            FlowManager attachedFlow = Open("300.31", "3751", "3", "李四");
            // FlowInstance2016 attaches to the row made above and keeps user 2 as starter, though
            // user 3 reads it.
            FlowInstanceInfo attached = attachedFlow.FlowInstance2016;
            Assert.Equal("张三,N31A", attached.BeginOperatorName + "," + attached.StateValue);
            attached.StateValue = "N31PN32A";
            attachedFlow.FlowInstanceSave2016();
            attachedFlow.SubmitFlowData();
            // Only ZTZ was changed, so ZTMS keeps the description saved earlier.
            Assert.Equal("N31PN32A,待申请,0", Rows("select ZTZ,ZTMS,STATE from XT_LCSL where JLID=3751"));
            FlowManager other = Open("300.31", "3702", "2", "张三");
            Assert.Equal("张三", other.FlowInstance2016.BeginOperatorName);
            other.FlowInstanceSave2016();
            other.SubmitFlowData();
            Assert.Equal("300,2,张三,0", Rows("select LCID,STARTOPERATOR,STARTOPERATORCN,STATE from XT_LCSL where JLID=3702"));
        }

        [Fact]
        public void RecordOpenedInOneRequestIsSentInTheNext()
        {
            // An open instance has an empty EndTime, and the next Open, as a new request, can
            // still send.
            Assert.Equal("", Open("300.31", "3771", "2", "张三").FlowInstance.EndTime);
            Assert.Equal("", Send(Open("300.31", "3771", "2", "张三"), "发送", "32", "3", ""));
            Assert.Equal("N31PN32A,0", Rows("select ZTZ,STATE from XT_LCSL where JLID=3771"));
        }

        [Fact]
        public void SendWithoutTheTaskIsRefusedBeforeAnythingIsWritten()
        {
            FlowManager flow = Open("300.32", "3781", "4", "王五", "111");
            // User 4 holds no task at 32, so Send2016 throws before anything is written: state,
            // task and done list stay as loaded.
            Assert.Equal("该工作已经处理！", Assert.Throws<Exception>(() => Send(flow, "发送", "33", "", "")).Message);
            Assert.Equal("N31PN32A,待审批", State("3781"));
            Assert.Equal("32,3", Rows("select JDID,JSRID from XT_LCRW where JLID=3781"));
            Assert.Equal("", Rows("select TASK_ID from XT_TASKS_DONE where TASK_ID='3781'"));
            // at a countersign node (4002 of flow 4000, tests/data/40_flowext.sql), the voter's own task is checked
            string before = Rows("select ZTZ,ZTMS from YW_TEST where ID=4101");
            // At countersign node 4002 user 2 has no task of his own, so the send is refused the
            // same way.
            flow = FlowExtTests.Flow("4101", "4002", "2");
            Assert.Equal("该工作已经处理！", Assert.Throws<Exception>(() => flow.Send2016("2", "发送", "4004", "", "", "", "", "", "")).Message);
            Assert.Equal(before, Rows("select ZTZ,ZTMS from YW_TEST where ID=4101"));
        }

        [Fact]
        public void AdministratorSendAndForcedState()
        {
            FlowManager flow = Open("300.32", "3731", "1", "系统管理员", "111");
            // AdministratorSend moves the record from 32 back to 31 for user 2, logged as a send
            // with the remark.
            Assert.Equal("", flow.AdministratorSend("1", "31", "2", "重新填写", ""));
            flow.SubmitFlowData();
            Assert.Equal("N31A,待申请", State("3731"));
            Assert.Equal("31,2,测试申请流程-申请(3731),张三", Rows("select JDID,JSRID,CXMC,CJR from XT_LCRW where JLID=3731"));
            Assert.Equal("32,31,发送,重新填写", Rows("select JDID,JDID_D,LX,BZ from XT_LCRZ where JLID=3731"));
            Assert.Equal("N31A,待申请", Rows("select ZTZ,ZTMS from XT_LCSL where JLID=3731"));

            // RecordStateSave returns an empty string when it saves. A state of 300 N characters
            // yields 失败 and an error row under the administrator.
            Assert.Equal("", flow.RecordStateSave("3731", "N31PN32PN33E", "已结束", "发送"));
            Assert.Equal("N31PN32PN33E,已结束", State("3731"));
            Assert.Equal("失败", flow.RecordStateSave("3731", new string('N', 300), "", "发送"));
            Assert.Equal("1,系统管理员", Rows("select optUserId,optUserCnName from XT_ERRORLOG where xml='测试申请流程-审批发送(3731)'"));
        }

        [Fact]
        public void RecallTakesTheRecordBackToTheSender()
        {
            FlowManager flow = Open("300.31", "3741", "2", "张三");
            // Recalling the send to 32 puts the record back at 31, with a 收回 task for user 2 and a
            // log row of ZT 0 by the recaller.
            flow.SendCancel(flow.BussinessObject, "31", "3741", "", "2", new[] { "32" });
            Assert.Equal("N31A,收回", State("3741"));
            Assert.Equal("31,2,收回", Rows("select JDID,JSRID,LX from XT_LCRW where JLID=3741"));
            Assert.Equal("32,31,收回,0,2", Rows("select JDID,JDID_D,LX,ZT,CZRID from XT_LCRZ where JLID=3741"));

            // back to a node whose work list is by tasks: the recaller lists the record there and sends it again
            flow = Open("3000.3003", "3722", "3", "李四");
            flow.SendCancel(flow.BussinessObject, "3003", "3722", "", "3", new[] { "3005" });
            var list = new InstanceManager(TestHost.Context(userId: "3", userCnName: "李四"), dm, "110");
            list.FlowNode = "3000.3003";
            // After the recall to 3003 the record shows in user 3's task-based list there, and
            // sending again clears his 3003 task.
            Assert.Equal("3722", Rows("select ID from YW_TEST where ID=3722 and " + list.ListSqlWhere));
            Assert.Equal("", Send(Open("3000.3003", "3722", "3", "李四"), "发送", "3005", "1", ""));
            Assert.Equal("", Rows("select ID from XT_LCRW where JLID=3722 and JDID=3003"));
        }

        [Fact]
        public void FlowDataIsLoadedSubmittedAndListed()
        {
            FlowManager flow = Open("300.32", "3761", "3", "李四", "111");
            // Record 3761 loads one task, one opinion, three log rows and no countersign rows.
            Assert.Equal("1,1,3,0", string.Join(",", flow.XT_LCRW.Rows.Count, flow.XT_LCSL_SPYJ.Rows.Count, flow.XT_LCRZ.Rows.Count, flow.XT_LCSL_HQ.Rows.Count));
            Assert.Equal("32", flow.GetNodeIdByDescription("审批"));
            // node 31 has logged twice; node 32 only returned (not listed)
            Assert.Equal("31:张三", string.Join(";", flow.FlowLogs.Select(l => l.Key + ":" + l.Value.Operator)));

            flow.XT_LCSL_SPYJ.Rows[0]["SPYJ"] = "已阅";
            // SubmitFlowData saves the edited opinion, and SubmitData saves a table passed in
            // through a DataSet.
            flow.SubmitFlowData();
            flow.XT_LCRW.Rows[0]["BZ"] = "加急";
            var ds = new DataSet();
            ds.Tables.Add(flow.XT_LCRW);
            flow.SubmitData(ds);
            Assert.Equal("已阅,加急", Rows("select SPYJ,(select BZ from XT_LCRW where ID=3862) from XT_LCSL_SPYJ where ID=3863"));
        }

        [Fact]
        public void FlowDefinitionAndState()
        {
            FlowManager flow = Open("300.32", "3702", "3", "李四", "111");
            // The flow is version 2013, and the task tab takes the flow name.
            Assert.Equal("测试申请流程,2013,测试申请流程", string.Join(",", flow.FlowName, flow.FlowVer, flow.GetTaskTabName()));
            // Node properties are read by column name: HTJD of node 32 is 31 and XJJD is 33.
            Assert.Equal("31,33", flow.GetNodeProperty("32", "HTJD") + "," + flow.GetNodeProperty("32", "XJJD"));
            Assert.Equal("31:申请;32:审批;33:结束", string.Join(";", flow.NodeDescriptionDictionary.Select(d => d.Key + ":" + d.Value)));
            // GetFlowState returns the record's state string and also sets StateDescription, which
            // is read after it.
            Assert.Equal("N31PN32AW,待审批", flow.GetFlowState("3702") + "," + flow.StateDescription);
            Assert.Equal("N31PN32AW", flow.Instance.GetFlowState("3702"));
            Assert.Equal("待审批|已结束|会签中", string.Join("|", flow.GetStateDescription("N31PN32A"), flow.GetStateDescription("N31PN32PN33E"), flow.GetStateDescription("N31PN32AS")));
            // When returned-to nodes are given, the description puts the return text before the
            // active state's description.
            Assert.Equal("审批退回到申请 待审批", flow.GetStateDescription("N31AN32A", "31"));
            // a returned-to list names whole nodes: 31 is not in 331
            Assert.Equal("待申请", flow.GetStateDescription("N31A", "331"));
            // An unknown node id throws with a message that names it.
            Assert.Equal("该流程未发现节点ID:99", Assert.Throws<Exception>(() => flow.GetNodeProperty("99", "JDMC")).Message);
        }
    }
}
