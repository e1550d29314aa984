/*
 * Queues outgoing messages by writing rows into outbox and message tables: SMS, email, WeChat,
 * DingTalk and internal messages. The 2016 variants only add rows to a caller-supplied DataSet,
 * creating each table from the database schema on first use through GetDataSetTable, so several
 * messages can be saved together. SmsSend and EmailSend wrap them with a new DataSet and an
 * immediate Save, while MisSend and WeChatSend write to the database directly through the
 * operator. Recipients arrive as comma-separated user ids and are resolved against com_yhb, with
 * one query per lookup.
 */
using System;
using System.Data;
using altaTec.Data;

namespace altaTec
{
    /// <summary>
    /// 消息发送管理器
    /// </summary>
    public class MessagingManager
    {
        /// <summary>
        /// Every send method uses this; the parameterless constructor leaves it null, so any send
        /// on such an instance throws a NullReferenceException.
        /// </summary>
        private DataManager dataManager;

        public MessagingManager()
        {
        }

        public MessagingManager(DataManager dataManager)
        {
            this.dataManager = dataManager;
        }

        /// <summary>
        /// 发送系统小窗口消息
        /// </summary>
        /// <param name="smsContent"></param>
        /// <param name="sendTo"></param>
        /// <param name="signature"></param>
        /// <param name="userName"></param>
        /// <param name="userId"></param>
        public void SmsSend(string smsContent, string sendTo, string signature, string userName, string userId)
        {
            // A fresh DataSet is filled by SmsSend2016 and then saved in one step.
            DataSet dataSet = new DataSet();
            SmsSend2016(dataSet, smsContent, sendTo, signature, userName, userId);
            dataManager.Save(dataSet);
        }

        /// <summary>
        /// 发送系统短信（2016）
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="smsContent"></param>
        /// <param name="sendTo"></param>
        /// <param name="signature"></param>
        /// <param name="userName"></param>
        /// <param name="userId"></param>
        public void SmsSend2016(DataSet dataSet, string smsContent, string sendTo, string signature, string userName, string userId)
        {
            // 短信发件箱：每个有手机的接收者一行
            DataTable outbox = GetDataSetTable(dataSet, "XT_Sms_Outbox");
            // Empty entries from doubled or trailing commas are dropped; each remaining id costs
            // one database query.
            string[] userIds = sendTo.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string id in userIds)
            {
                Item user = GetUserItemByUserID(id);
                // Ids that are not found or have an empty phone get no row. Duplicate ids in
                // sendTo give duplicate rows.
                if (user.Value != "")
                {
                    DataRow row = outbox.NewRow();
                    row["PHONE"] = user.Value;
                    row["RECEIVER"] = user.Text;
                    row["SMSCONTENT"] = smsContent;
                    row["SIGNATURE"] = signature;
                    row["USERNAME"] = userName;
                    row["USERID"] = userId;
                    outbox.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// 微信
        /// </summary>
        /// <param name="sendTo"></param>
        /// <param name="content"></param>
        /// <param name="title"></param>
        /// <param name="dingtalkContent"></param>
        /// <param name="taskId"></param>
        public void WeChatSend(string sendTo, string content, string title, string dingtalkContent, string taskId)
        {
            // Does nothing at all on databases other than SQL Server.
            if (dataManager.Operator.DbType != eDatabaseTypes.SqlServer) { return; }

            // The DingTalk link carries the current tick count as its t parameter.
            string ticks = DateTime.Now.Ticks.ToString();
            var dbOperator = dataManager.Operator;
            // Only the WeChat content is cut to 500 characters; dingtalkContent is stored at full
            // length.
            int maxLength = 500;

            // 截断消息内容
            if (content.Length > maxLength)
            {
                content = content.Substring(0, maxLength);
            }
            // Each channel is written only when its SystemConstant flag is set, so one call can
            // write to both tables or to neither.
            if (SystemConstant.Wechat_Enabled)
            {
                dbOperator.ExecuteNonQuery("insert into XT_WX_Outbox (SENDTO,WXCONTENT) values (?,?)", new object[] { sendTo, content });
            }
            if (SystemConstant.Dingtalk_Enabled)
            {
                // Both links are absolute http addresses built from Domain_Name and Web_Root; the
                // page link passes taskId as params and the ticks as t.
                string picUrl = "http://"+SystemConstant.Domain_Name+SystemConstant.Web_Root+"/App_DD/images/news.png";
                string url = "http://" + SystemConstant.Domain_Name + SystemConstant.Web_Root + "/App_DD/d.aspx?flag=task&params=" + taskId + "&t=" + ticks;
                dbOperator.ExecuteNonQuery("insert into XT_DingTalk_Outbox (SENDTO,DCONTENT,msgtype, msgtitle,msgUrl,picurl) values (?,?,'news',?,?,?)", new object[] { sendTo, dingtalkContent, title, url, picUrl });
            }
        }

        /// <summary>
        /// 信息平台(办公OA)消息
        /// </summary>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="sendTo"></param>
        /// <param name="userCnName"></param>
        /// <param name="userId"></param>
        public void MisSend(string title, string content, string sendTo, string userCnName, string userId)
        {
            // Passes the default message page address with its $messageid placeholder.
            MisSend(title, content, sendTo, userCnName, userId, "/Common6/Code/Message/message.aspx?messageID=$messageid");
        }

        /// <summary>
        /// 信息平台(办公OA)消息（2016）
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="sendTo"></param>
        /// <param name="userCnName"></param>
        /// <param name="userId"></param>
        public void MisSend2016(DataSet dataSet, string title, string content, string sendTo, string userCnName, string userId)
        {
            MisSend2016(dataSet, title, content, sendTo, userCnName, userId, "/Common6/Code/Message/message.aspx?messageID=$messageid");
        }

        /// <summary>
        /// 信息平台(办公OA)消息 
        /// </summary>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="sendTo"></param>
        /// <param name="userCnName"></param>
        /// <param name="userId"></param>
        public void MisSend(string title, string content, string sendTo, string userCnName, string userId, string url)
        {
            // 处理消息状态
            DataTable xxzt = dataManager.ExecuteTable("select * from XT_XXZT where 1=2");
            // xxzt holds XT_XXZT's columns and no rows, since the where clause is always false.
            DataRow xxztRow = null;
            int i, j;
            string login;
            // One new id links the message row in XT_XX to every recipient's status row in
            // XT_XXZT.
            string id = dataManager.GetNewID();
            string JSR = "";
            // Unlike the SMS and email paths, empty entries are kept and looked up; they find no
            // login and are skipped.
            string[] UserIDs = sendTo.Split(new char[] { ','});
            j = UserIDs.Length;
            for (i = 0; i < j; i++)
            {
                login = GetUserNameByUserID(UserIDs[i]);
                if (login != "")
                {
                    // Each recipient with a login gets a status row with YY 0, and their names are
                    // joined with ';'. For names A and B, JSR is ;A;B until its leading ';' is
                    // removed below.
                    JSR = JSR + ";" + GetUserCnNameByUserID(UserIDs[i]);
                    xxztRow = xxzt.NewRow();
                    xxztRow["XXID"] = id;
                    xxztRow["YHM"] = login;
                    xxztRow["YY"] = 0;
                    xxzt.Rows.Add(xxztRow);
                }
            }
            // Status rows are appended before the message row, each table through its own Append
            // call.
            dataManager.Operator.Append(xxzt, "XT_XXZT");
            if (JSR != "")
            {
                JSR = JSR.Substring(1);
            }

            // 处理消息实体
            DataTable xxb = dataManager.ExecuteTable("select * from XT_XX where 1<>1");
            DataRow xxRow = xxb.NewRow();
            xxRow["ID"] = id;
            xxRow["FSR"] = userCnName;
            // The sender's login is looked up from userId, while FSR takes the display name as
            // passed.
            xxRow["FSYHM"] = GetUserNameByUserID(userId);
            xxRow["JSR"] = JSR;
            xxRow["FSSJ"] = DateTime.Now;
            // The title is cut to 60 characters; the content is stored whole.
            xxRow["ZT"] = StringHelper.GetSubString(title, 60);
            xxRow["NR"] = content;
            xxRow["ZTT"] = 0;
            xxb.Rows.Add(xxRow);
            dataManager.Operator.Append(xxb, "XT_XX");
        }

        /// <summary>
        /// 信息平台(办公OA)消息
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="sendTo"></param>
        /// <param name="userCnName"></param>
        /// <param name="userId"></param>
        /// <param name="url"></param>
        public void MisSend2016(DataSet dataSet, string title, string content, string sendTo, string userCnName, string userId, string url)
        {
            // Both tables are taken from dataSet or added to it, so repeated calls add to the same
            // tables, and nothing reaches the database until the caller saves the set.
            DataTable xxzt = GetDataSetTable(dataSet, "XT_XXZT");
            DataTable xxb = GetDataSetTable(dataSet, "XT_XX");
            DataRow row;
            string login;
            string id = dataManager.GetNewID();
            string JSR = "";
            string[] UserIDs = sendTo.Split(new char[] { ',' });
            for (int i = 0; i < UserIDs.Length; i++)
            {
                login = GetUserNameByUserID(UserIDs[i]);
                if (login != "")
                {
                    JSR = JSR + ";" + GetUserCnNameByUserID(UserIDs[i]);
                    row = xxzt.NewRow();
                    row["XXID"] = id;
                    row["YHM"] = login;
                    row["YY"] = 0;
                    xxzt.Rows.Add(row);
                }
            }
            row = xxb.NewRow();
            row["ID"] = id;
            row["FSR"] = userCnName;
            row["FSYHM"] = GetUserNameByUserID(userId);
            // The leading ';' is removed here; when no recipient had a login JSR is empty, and the
            // message row is still added.
            row["JSR"] = JSR == "" ? "" : JSR.Substring(1);
            row["FSSJ"] = DateTime.Now;
            row["ZT"] = StringHelper.GetSubString(title, 60);
            row["NR"] = content;
            row["ZTT"] = 0;
            xxb.Rows.Add(row);
        }

        /// <summary>
        /// 邮件发送
        /// </summary>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="receivers">接收者以","分开的字符串</param>
        public void EmailSend(string title, string content, string receivers)
        {
            // A fresh DataSet is filled by EmailSend2016 and then saved in one step.
            DataSet dataSet = new DataSet();
            EmailSend2016(dataSet, title, content, receivers);
            dataManager.Save(dataSet);
        }

        /// <summary>
        /// 邮件发送服务平台（2016)
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="receivers">接收者以","分开的字符串</param>
        public void EmailSend2016(DataSet dataSet, string title, string content, string receivers)
        {
            // 邮件发件箱：接收者登录名以","分开
            string sendTo = "";
            // Logins are joined into a single SENDTO value, so one row serves all recipients: ids
            // 3,,5 with logins a and b give a,b, since the empty entry is dropped.
            string[] userIds = receivers.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string id in userIds)
            {
                string login = GetUserNameByUserID(id);
                if (login != "")
                {
                    sendTo = sendTo + "," + login;
                }
            }
            // When no id resolves to a login, the outbox table is not even added to the DataSet.
            if (sendTo != "")
            {
                DataTable outbox = GetDataSetTable(dataSet, "XT_Email_Outbox");
                DataRow row = outbox.NewRow();
                row["SENDTO"] = sendTo.Substring(1);
                row["TITLE"] = title;
                row["CONTENT"] = content;
                outbox.Rows.Add(row);
            }
        }

        /// <summary>
        /// 数据集中与数据库表同名的表，没有时按数据库表结构加入数据集
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="tableName">数据库表名</param>
        /// <returns></returns>
        private DataTable GetDataSetTable(DataSet dataSet, string tableName)
        {
            // Reuses a table already in the set with this name. Otherwise the database table's
            // columns are read through an always-false query, and the result is given the database
            // name so the next call finds it.
            DataTable table = dataSet.Tables[tableName];
            if (table == null)
            {
                table = dataManager.ExecuteTable("select * from " + tableName + " where 1=2");
                table.TableName = tableName;
                dataSet.Tables.Add(table);
            }
            return table;
        }

        /// <summary>
        /// 根据用户编号获取用户登录名
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <returns>登录名称</returns>
        private string GetUserNameByUserID(string userId)
        {
            string result = "";
            // One query per call; an unknown id gives an empty string.
            DataTable tab=dataManager.ExecuteTable("select login from com_yhb where id=?", new object[] { userId });
            if(tab.Rows.Count!=0){
                result = tab.Rows[0][0].ToString();
            }
            return result;
        }

        /// <summary>
        /// 根据用户编号获取用户姓名
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <returns>姓名</returns>
        private string GetUserCnNameByUserID(string userId)
        {
            string result = "";
            // One query per call; an unknown id gives an empty string.
            DataTable tab = dataManager.ExecuteTable("select xingming from com_yhb where id=?", new object[] { userId });
            if (tab.Rows.Count != 0)
            {
                result = tab.Rows[0][0].ToString();
            }
            return result;
        }

        /// <summary>
        /// 根据用户编号获取用户姓名和手机
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <returns>姓名和手机组成的Item</returns>
        private Item GetUserItemByUserID(string userId)
        {
            // Value carries the phone and Text the name. Unknown ids leave both empty, which
            // SmsSend2016 treats as having no phone.
            Item user = new Item();
            DataTable tab = dataManager.ExecuteTable("select xingming,phone from com_yhb where id=?", new object[] { userId });
            if (tab.Rows.Count != 0)
            {
                user.Value = tab.Rows[0][1].ToString();
                user.Text = tab.Rows[0][0].ToString();
            }
            else
            {
                user.Value = "";
                user.Text = "";
            }
            return user;
        }
    }
}
