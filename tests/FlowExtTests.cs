using System;
using System.Data;
using System.Linq;
using Xunit;

namespace altaTec.Tests
{
    /// <summary>
    /// Flow 4000 (tests/data/40_flowext.sql): countersign group, automatic send, delegation, opinions, notifications.
    /// </summary>
    [Collection("db")]
    public class FlowExtTests
    {
        private static readonly string[] names = { "", "系统管理员", "张三", "李四", "王五" };

        // as a page does: the flow's instance on the node, the record's flow data loaded
        internal static FlowManager Flow(string recordId, string nodeId, string userId, string popedomUserId = null)
        {
            var instance = new InstanceManager(TestHost.Context(userId: userId, userCnName: names[int.Parse(userId)]), new DataManager(), "100");
            if (popedomUserId != null)
            {
                instance.PopedomUserID = popedomUserId;
            }
            instance.PrimaryKeyValue = recordId;
            instance.FlowNode = "4000." + nodeId;
            FlowManager flow = instance.Flow;
            flow.Init(recordId);
            flow.GetFlowData();
            return flow;
        }

        internal static DataTable Rows(string sql, params object[] args)
        {
            return new DataManager().ExecuteTable(sql, args);
        }

        internal static string Value(string sql, params object[] args)
        {
            DataTable dt = Rows(sql, args);
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0].ToString();
        }

        private static string Tasks(string recordId)
        {
            return string.Join(" ", Rows("select jdid,jsrid,dl,bdlrid from XT_LCRW where jlid=? order by jdid", recordId).Rows.Cast<DataRow>().Select(r => string.Join("/", r.ItemArray)));
        }

        // W6, W7: each vote is kept; the last one of the group sends on by itself through the pass-through node
        [Fact]
        public void CountersignGroupVotesAndTheFlowMovesOnByItself()
        {
            FlowManager flow = Flow("4101", "4002", "3");
            Assert.Equal("", flow.ApproveSend2016("3", "发送", "", "", "", "", "同意", "", "approveresult:1"));
            flow.SubmitFlowData();
            Assert.Equal("N4001PN4002PN4003A", Value("select ZTZ from YW_TEST where ID=4101"));
            Assert.Equal("4003/4/0/4", Tasks("4101"));

            flow = Flow("4101", "4003", "4");
            Assert.Equal("", flow.ApproveSend2016("4", "发送", "", "", "", "", "同意", "", "approveresult:1"));
            flow.SubmitFlowData();
            Assert.Equal("3:1 4:1", string.Join(" ", Rows("select ryid,sp from XT_LCSL_HQ where jlid=4101 and nt=4 and jd2=4004 order by ryid").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1])));
            string state = Value("select ZTZ from YW_TEST where ID=4101");
            Assert.Contains("N4004P", state);
            Assert.Contains("N4006E", state);
            Assert.Contains("N4005A", state);
            Assert.Equal(state, Value("select ZTZ from XT_LCSL where JLID=4101"));
            Assert.Equal("4005/1/0/1", Tasks("4101"));
            Assert.Equal("1", Value("select count(*) from XT_LCRZ where jlid=4101 and jdid=4004 and jdid_d=4005"));
            // arriving at the virtual node 4006 tells the starter
            Assert.Equal("张三", Value("select JSR from XT_XX where ZT='会签流程(会签一)'"));
        }

        // W6: a group with a rejection goes back by itself; the group's votes are cleared
        [Fact]
        public void CountersignRejectionReturnsTheFlow()
        {
            FlowManager flow = Flow("4102", "4003", "4");
            Assert.Equal("", flow.ApproveSend2016("4", "发送", "", "", "", "", "不同意", "", "approveresult:0"));
            flow.SubmitFlowData();
            Assert.Contains("N4001A", Value("select ZTZ from YW_TEST where ID=4102"));
            Assert.Equal("退回到申请", Value("select ZTMS from YW_TEST where ID=4102"));
            Assert.Equal("4001/2/0/2", Tasks("4102"));
            Assert.Equal("0", Value("select count(*) from XT_LCSL_HQ where jlid=4102 and nt=4"));
        }

        // sends from 4001 the way a page does: target nodes from the expression, users per node
        internal static FlowManager SendFromStart(string recordId)
        {
            FlowManager flow = Flow(recordId, "4001", "2");
            flow.CurrNodeAction = "发送";
            flow.GetExpression(recordId);
            string nodes = flow.ExpressionNodeIDList;
            string users = string.Join("|", nodes.Split(',').Select(n => string.Join(",", flow.GetNodeUsers("发送", recordId, "4000", n).Select(i => i.Value))));
            Assert.Equal("4002,4003|3|4", nodes + "|" + users);
            Assert.Equal("", flow.Send2016("2", "发送", nodes, users, "", "", "请会签", "", ""));
            flow.SubmitFlowData();
            return flow;
        }

        // W10: 李四's task goes to his delegate 张三; 王五's delegation holds only under its condition;
        // the delegate then votes for 李四: the vote is 李四's, the opinion says so
        [Fact]
        public void DelegatedTaskReachesTheDelegate()
        {
            SendFromStart("4104");
            Assert.Equal("4002/2/1/3 4003/4/0/4", Tasks("4104"));
            Assert.Equal("请会签(代李四)", Value("select BZ from XT_LCRW where jlid=4104 and jdid=4002"));

            FlowManager flow = Flow("4104", "4002", "2", "3");
            Assert.Equal("", flow.ApproveSend2016("2", "发送", "", "", "", "", "同意", "", "approveresult:1"));
            flow.SubmitFlowData();
            Assert.Equal("3", Value("select ryid from XT_LCSL_HQ where jlid=4104 and nt=4"));
            Assert.Equal("同意(代李四)", Value("select SPYJ from XT_LCSL_SPYJ where jlid=4104 and jdid=4002 and zt=1"));
            Assert.Equal("4003/4/0/4", Tasks("4104"));
        }

        // W10: a send on behalf of the user whose task it is logs the acting user and the one acted for
        [Fact]
        public void SendOnBehalfIsLoggedAsSo()
        {
            FlowManager flow = Flow("4103", "4005", "2", "1");
            Assert.Equal("", flow.Send2016("2", "发送", "4007", "", "", "", "已阅", "", ""));
            flow.SubmitFlowData();
            DataRow log = Rows("select dl,dlrid,dlr,czr,czrid from XT_LCRZ where jlid=4103").Rows[0];
            Assert.Equal("1/1/系统管理员/张三/2", string.Join("/", log.ItemArray));
            Assert.Equal("1", Value("select STATE from XT_LCSL where JLID=4103"));
        }
    }
}
