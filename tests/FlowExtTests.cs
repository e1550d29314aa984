using System.Data;
using System.Linq;
using System.Reflection;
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

        // rows joined by " ", columns by "/"
        internal static string All(string sql, params object[] args)
        {
            return string.Join(" ", new DataManager().ExecuteTable(sql, args).Rows.Cast<DataRow>().Select(r => string.Join("/", r.ItemArray)));
        }

        private static string Tasks(string recordId)
        {
            return All("select jdid,jsrid,dl,bdlrid from XT_LCRW where jlid=? order by jdid", recordId);
        }

        // each vote is kept; the last one of the group sends on by itself through the pass-through node 4004
        [Fact]
        public void CountersignGroupVotesAndTheFlowMovesOnByItself()
        {
            FlowManager flow = Flow("4101", "4002", "3");
            Assert.Equal("", flow.ApproveSend2016("3", "发送", "", "", "", "", "同意", "", "approveresult:1"));
            flow.SubmitFlowData();
            Assert.Equal("N4001PN4002PN4003A", All("select ZTZ from YW_TEST where ID=4101"));
            Assert.Equal("4003/4/0/4", Tasks("4101"));

            flow = Flow("4101", "4003", "4");
            Assert.Equal("", flow.ApproveSend2016("4", "发送", "", "", "", "", "同意", "", "approveresult:1"));
            flow.SubmitFlowData();
            Assert.Equal("3/1 4/1", All("select ryid,sp from XT_LCSL_HQ where jlid=4101 and nt=4 and jd2=4004 order by ryid"));
            Assert.Equal("N4001PN4002PN4003PN4004PN4006EN4005A/已通知 待批准", All("select ZTZ,ZTMS from XT_LCSL where JLID=4101"));
            Assert.Equal("4005/1/0/1", Tasks("4101"));
            Assert.Equal("4006 4005", All("select jdid_d from XT_LCRZ where jlid=4101 and jdid=4004 order by id"));
            // arriving at the virtual node 4006 tells the starter
            Assert.Equal("张三", All("select JSR from XT_XX where ZT='会签流程(会签一)'"));
        }

        // a group with a rejection goes back by itself; the group's votes are cleared
        [Fact]
        public void CountersignRejectionReturnsTheFlow()
        {
            FlowManager flow = Flow("4102", "4003", "4");
            Assert.Equal("", flow.ApproveSend2016("4", "发送", "", "", "", "", "不同意", "", "approveresult:0"));
            flow.SubmitFlowData();
            Assert.Equal("N4001A/退回到申请", All("select ZTZ,ZTMS from YW_TEST where ID=4102"));
            Assert.Equal("4001/2/0/2", Tasks("4102"));
            Assert.Equal("0", All("select count(*) from XT_LCSL_HQ where jlid=4102 and nt=4"));
            // a countersigner without an open task has nothing to vote on
            flow = Flow("4102", "4003", "4");
            Assert.Equal("该工作已经处理！", Assert.Throws<System.Exception>(() => flow.ApproveSend2016("4", "发送", "", "", "", "", "", "", "approveresult:1")).Message);
        }

        // sends from 4001 the way a page does: target nodes from the expression, users per node
        private static void SendFromStart(string recordId)
        {
            FlowManager flow = Flow(recordId, "4001", "2");
            flow.CurrNodeAction = "发送";
            flow.GetExpression(recordId);
            string nodes = flow.ExpressionNodeIDList;
            string users = string.Join("|", nodes.Split(',').Select(n => string.Join(",", flow.GetNodeUsers("发送", recordId, "4000", n).Select(i => i.Value))));
            Assert.Equal("4002,4003|3|4", nodes + "|" + users);
            Assert.Equal("", flow.Send2016("2", "发送", nodes, users, "", "", "请会签", "", ""));
            flow.SubmitFlowData();
        }

        // 李四's task goes to his delegate 张三; 王五's delegation holds only under its condition;
        // the delegate then votes for 李四: the vote is 李四's, the opinion says so
        [Fact]
        public void DelegatedTaskReachesTheDelegate()
        {
            SendFromStart("4104");
            Assert.Equal("4002/2/1/3 4003/4/0/4", Tasks("4104"));
            Assert.Equal("请会签(代李四)", All("select BZ from XT_LCRW where jlid=4104 and jdid=4002"));

            FlowManager flow = Flow("4104", "4002", "2", "3");
            Assert.Equal("", flow.ApproveSend2016("2", "发送", "", "", "", "", "同意", "", "approveresult:1"));
            flow.SubmitFlowData();
            Assert.Equal("3", All("select ryid from XT_LCSL_HQ where jlid=4104 and nt=4"));
            Assert.Equal("同意(代李四)", All("select SPYJ from XT_LCSL_SPYJ where jlid=4104 and jdid=4002 and zt=1"));
            Assert.Equal("4003/4/0/4", Tasks("4104"));
        }

        // a send on behalf of the user whose task it is logs the acting user and the one acted for
        [Fact]
        public void SendOnBehalfIsLoggedAsSo()
        {
            FlowManager flow = Flow("4103", "4005", "2", "1");
            Assert.Equal("", flow.Send2016("2", "发送", "4007", "", "", "", "已阅", "", ""));
            flow.SubmitFlowData();
            Assert.Equal("1/1/系统管理员/张三/2", All("select dl,dlrid,dlr,czr,czrid from XT_LCRZ where jlid=4103"));
            Assert.Equal("1", All("select STATE from XT_LCSL where JLID=4103"));
        }

        // with send_message_default on (App.config), leaving 4001 sends WeChat/DingTalk to each receiver;
        // arriving at 4002 sends the receiver a message and copies the task to system 7
        [Fact]
        public void SendNotifiesByTheNodeSettings()
        {
            SendFromStart("4105");
            string task = "%params=" + All("select ID from XT_LCRW where jlid=4105 and jdid=4002") + "&%";
            string task2 = "%params=" + All("select ID from XT_LCRW where jlid=4105 and jdid=4003") + "&%";
            Assert.Equal("wangwu", All("select SENDTO from XT_WX_Outbox where WXCONTENT like ?", task2));
            Assert.Equal("wangwu", All("select SENDTO from XT_DingTalk_Outbox where msgUrl like ?", task2));
            Assert.Equal("", All("select PHONE from XT_Sms_Outbox where SMSCONTENT like ?", task2));
            Assert.Equal("张三", All("select JSR from XT_XX where NR like ?", task));
            Assert.Equal("7", All("select COPYTO from XT_LCRW where jlid=4105 and jdid=4002"));
            Assert.Equal("2", All("select count(*) from XT_LCRW_SQL where sysid=7 and sql like ?", task.Replace("params=", "").Replace("&", "")));
        }

        // with it off, the leaving settings of 4001 apply: message, mail (title from TZMS1) and SMS to the
        // starter, SMS to each receiver
        [Fact]
        public void SendWithoutTheDefaultFollowsTheLeavingSettings()
        {
            FieldInfo setting = typeof(SystemConstant).GetField("send_message_default", BindingFlags.NonPublic | BindingFlags.Static);
            setting.SetValue(null, "0");
            try
            {
                SendFromStart("4106");
            }
            finally
            {
                setting.SetValue(null, null);
            }
            string task2 = All("select ID from XT_LCRW where jlid=4106 and jdid=4003") + "&%";
            Assert.Equal("张三", All("select JSR from XT_XX where NR like ?", "%params=100," + task2));
            Assert.Equal("zhangsan/通知二已提交", All("select SENDTO,TITLE from XT_Email_Outbox where CONTENT like ?", "%params=100," + task2));
            Assert.Equal("13800000002", All("select PHONE from XT_Sms_Outbox where SMSCONTENT like ?", "%params=100," + task2));
            Assert.Equal("13800000004", All("select PHONE from XT_Sms_Outbox where SMSCONTENT like ?", "%params=" + task2));
            Assert.Equal("", All("select SENDTO from XT_WX_Outbox where WXCONTENT like ?", "%params=" + task2));
        }

        // copies of a task on other systems, their removal, the SMS rule by user setting and online state
        [Fact]
        public void TasksAreSynchronisedAcrossSystems()
        {
            FlowManager flow = Flow("4107", "4005", "1");
            Assert.Equal("7/", flow.GetSynchronizeSystemID("4002") + "/" + flow.GetSynchronizeSystemID("4003"));
            flow.SynchronizeTask2("8", "4308", null);
            flow.SynchronizeTask2("9", "4308", null);
            Assert.Equal("8,9", All("select COPYTO from XT_LCRW where ID=4308"));
            Assert.Equal("2", All("select count(*) from XT_LCRW_SQL where sysid=8 and sql like '%4308%'"));
            flow = Flow("4107", "4005", "1");
            flow.Delete_Task(flow.XT_LCRW.Select("ID=4308")[0]);
            flow.SubmitFlowData();
            Assert.Equal("", All("select ID from XT_LCRW where ID=4308"));
            Assert.Equal("8/delete xt_lcrw where jlid=4308 9/delete xt_lcrw where jlid=4308", All("select sysid,sql from XT_LCRW_SQL where sql like 'delete%4308' order by sysid"));

            flow.DeleteTaskValidate("g4601");
            flow.DeleteTaskValidate("g4602");
            flow.DeleteTaskValidate2("4603");
            Assert.Equal("g4602", All("select GUID from XT_LCRWYZ where GUID in ('g4601','g4602','g4603')"));
            Assert.Equal("7", All("select sysid from XT_LCRW_SQL where sql like '%''4602''%'"));

            Assert.Equal("True True False False True", string.Join(" ", new[] { "1", "3", "4901", "4902", "4903" }.Select(flow.AllowSendSms)));
        }

        // 系统管理员 at 4005 asks 李四 for an opinion: his own opinion, the invitation under it, a to-do task,
        // the invitee's notifications (4005's invitation settings); then 李四 answers
        [Fact]
        public void InvitationForAnOpinionReachesTheInvitee()
        {
            FlowManager flow = Flow("4107", "4005", "1");
            string pid = flow.AddNewApprovalOpinion("4107", "1", "4005", "3", "请提意见", "征求意见", "1", "批准", "0", "4505");
            flow.AddNewApproval("4107", "1", "4005", "3", "1", "批准", pid, "4506");
            Assert.Equal("", flow.AddFlowTask("4107", "4005", "1", "征求意见", "3", flow.FlowInstanceDescription, "请提意见"));
            string task = All("select ID from XT_LCRW where jlid=4107 and jsrid=3");
            flow.EndorseSendMessage("征求意见", "4107", "3", task);

            Assert.Equal("1/李四/征求意见/请提意见/1", All("select fsrid,jsr,spjg,spyj,zt from XT_LCSL_SPYJ where hqid=4505"));
            Assert.Equal("3/待处理/0/1/" + pid, All("select fsrid,spjg,zt,lx,pid from XT_LCSL_SPYJ where hqid=4506"));
            Assert.Equal(pid + "/" + pid, flow.GetApprovalParentID("4506") + "/" + flow.GetApprovalID("4504"));
            Assert.Equal("4005/征求意见/0/3/会签流程(征求意见)", All("select jdid,lx,dl,bdlrid,cxmc from XT_LCRW where ID=?", task));
            task = "%params=" + task + "&%";
            Assert.Equal("李四", All("select JSR from XT_XX where NR like ?", task));
            Assert.Contains("lisi", All("select SENDTO from XT_Email_Outbox where CONTENT like ?", task));
            Assert.Equal("13800000003", All("select PHONE from XT_Sms_Outbox where SMSCONTENT like ?", task));

            flow.UpdateApprovalOpinion("4506", "可以", "同意");
            Assert.Equal("1/同意/可以", All("select zt,spjg,spyj from XT_LCSL_SPYJ where hqid=4506"));
        }

        // the same into the caller's table, saved with SubmitData; an opinion with answers under it is kept
        // when opinions are deleted; a skipped node gets the node's latest opinion
        [Fact]
        public void OpinionsInTheCallersTableDeletionAndSkippedNodes()
        {
            FlowManager flow = Flow("4107", "4005", "1");
            DataTable opinions = new DataManager().ExecuteTable("select * from XT_LCSL_SPYJ where 1=2");
            opinions.TableName = "XT_LCSL_SPYJ";
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(opinions);
            string pid = flow.AddNewApprovalOpinion2(opinions, "4107", "1", "4005", "2,4", "请二位提意见", "征求意见", "1", "批准", "0", "4507");
            flow.AddNewApproval2(opinions, "4107", "1", "4005", "2,4", "1", "批准", pid, "4508");
            flow.EndorseSendMessage2(new DataManager().ExecuteTable("select * from com_lctzb where lcid=4000 and jdid=4005 and lx=0 and dxlx=2"), "征求意见", "4107", "4", "4508");
            flow.SubmitData(dataSet);
            Assert.Equal("张三,王五/2 4", All("select jsr from XT_LCSL_SPYJ where id=?", pid) + "/" + All("select fsrid from XT_LCSL_SPYJ where pid=? order by fsrid", pid));
            Assert.Contains("wangwu", All("select SENDTO from XT_Email_Outbox where CONTENT like '%params=4508&%'"));

            flow = Flow("4107", "4005", "1");
            flow.XT_LCSL_SPYJ_DELETE("hqid=4507 or hqid=4508");
            flow.SubmitFlowData();
            Assert.Equal("4507", All("select hqid from XT_LCSL_SPYJ where hqid in (4507,4508)"));

            flow.SaveSkipNodes("4107", "4005", "1", "4006");
            string latest = All("select spyj,fsrid from XT_LCSL_SPYJ where jlid=4107 and jdid=4005 order by id desc").Split(' ')[0];
            Assert.Equal("通知/" + latest, All("select jdms,spyj,fsrid from XT_LCSL_SPYJ where jlid=4107 and jdid=4006"));
        }
    }
}
