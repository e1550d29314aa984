/*
 * Checks that each MessagingManager send method leaves its rows, reading them back with SQL on the
 * tables it fills. The first test sends through an InstanceManager built on a test HttpContext. It
 * then checks the internal message header and its status rows, and the WeChat, DingTalk, e-mail
 * and SMS outboxes. The second test hands one DataSet to the 2016 forms and confirms that nothing
 * reaches the database until DataManager.Save writes it. It then checks the saved rows.
 */
using System.Data;
using System.Linq;
using Xunit;
using static altaTec.Tests.FlowExtTests;

namespace altaTec.Tests
{
    /// <summary>
    /// Internal message, WeChat/DingTalk, e-mail and SMS outboxes, one by one and in a caller's DataSet.
    /// </summary>
    [Collection("db")]
    public class MessagingTests
    {
        [Fact]
        public void EachSendLeavesItsRows()
        {
            MessagingManager messaging = new InstanceManager(TestHost.Context(), new DataManager(), "100").Messaging;
            messaging.MisSend("S1单发", "内容", "2,3", "系统管理员", "1");
            messaging.WeChatSend("zhangsan|lisi", "S1微信", "S1标题", "S1钉钉", "4999");
            messaging.EmailSend("S1邮件", "邮件内容", "2,3,4999");
            messaging.SmsSend("S1短信", "2,3,4999", "系统", "sys", "0");

            // The S1 prefix in every subject and content keys each later query to this test's rows
            // alone.
            string id = All("select ID from XT_XX where ZT='S1单发'");
            Assert.Equal("系统管理员/admin/张三;李四/内容", All("select FSR,FSYHM,JSR,NR from XT_XX where ID=?", id));
            // There is one status row per recipient, ordered by user name so that the expected
            // string has a fixed order.
            Assert.Equal("lisi/0 zhangsan/0", All("select YHM,YY from XT_XXZT where XXID=? order by YHM", id));
            Assert.Equal("zhangsan|lisi", All("select SENDTO from XT_WX_Outbox where WXCONTENT='S1微信'"));
            Assert.Contains("params=4999", All("select msgUrl from XT_DingTalk_Outbox where DCONTENT='S1钉钉'"));
            // Of the ids 2,3,4999, only two give a name in SENDTO.
            Assert.Equal("zhangsan,lisi/邮件内容", All("select SENDTO,CONTENT from XT_Email_Outbox where TITLE='S1邮件'"));
            Assert.Equal("13800000002/张三/系统/sys/0 13800000003/李四/系统/sys/0", All("select PHONE,RECEIVER,SIGNATURE,USERNAME,USERID from XT_Sms_Outbox where SMSCONTENT='S1短信' order by PHONE"));
        }

        // the *2016 forms only fill the caller's DataSet (its tables named as the database's); the caller saves it
        [Fact]
        public void BatchFormsFillTheCallersDataSet()
        {
            DataManager dataManager = new DataManager();
            MessagingManager messaging = new MessagingManager(dataManager);
            DataSet dataSet = new DataSet();
            messaging.MisSend2016(dataSet, "S1批量", "内容", "3", "系统管理员", "1");
            messaging.EmailSend2016(dataSet, "S1批量", "内容", "3");
            messaging.SmsSend2016(dataSet, "S1批量", "3", "系统", "sys", "0");
            // A second SMS adds a row to the same XT_Sms_Outbox table rather than making a new
            // table, hence the count of 2 below.
            messaging.SmsSend2016(dataSet, "S1批量", "4", "系统", "sys", "0");
            Assert.Equal("XT_XXZT:1 XT_XX:1 XT_Email_Outbox:1 XT_Sms_Outbox:2", string.Join(" ", dataSet.Tables.Cast<DataTable>().Select(t => t.TableName + ":" + t.Rows.Count)));
            // Before Save, the database holds no such message.
            Assert.Equal("", All("select ID from XT_XX where ZT='S1批量'"));

            dataManager.Save(dataSet);
            Assert.Equal("李四", All("select JSR from XT_XX where ZT='S1批量'"));
            Assert.Equal("lisi", All("select YHM from XT_XXZT where XXID=(select ID from XT_XX where ZT='S1批量')"));
            Assert.Equal("lisi", All("select SENDTO from XT_Email_Outbox where TITLE='S1批量'"));
            Assert.Equal("李四 王五", All("select RECEIVER from XT_Sms_Outbox where SMSCONTENT='S1批量' order by PHONE"));
        }
    }
}
