/*
 * Works out how the current user may access each field and action of a program from two sources:
 * role rules joined to the posts the user holds, and step rules for the current workflow node. The
 * constructor and Init load the role rules for the program's list table into dataTable and, when a
 * flow node is known, the step rules into flow_popedom_table. The permission methods then filter
 * these tables in memory. When step rules are loaded, priority 1, the default, lets the step rule
 * decide, and any other value lets the role rule decide. The rule-level column is Access on SQL
 * Server and ACCESSLEVEL otherwise, so every query and filter is written twice.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Web;
using System.Xml.XPath;
using altaTec;
using altaTec.Data;

namespace altaTec
{
    public class FieldPopedomManager
    {
        private InstanceManager instance;
        /// <summary>
        /// Role field rules for the list table; because of the left outer join, GangWei_ID is empty
        /// on rows whose role is not one of the user's posts.
        /// </summary>
        private DataTable dataTable;
        /// <summary>
        /// Step rules with KJID as control, QX as level and CXID as program; while it is null,
        /// every check falls back to role rules alone.
        /// </summary>
        private DataTable flow_popedom_table;
        private string userId;
        private string programId;
        private string editTableName;
        /// <summary>
        /// Node whose step rules are loaded; Init compares against it to avoid reloading the same
        /// node.
        /// </summary>
        private string nodeId;
        /// <summary>
        /// Control-to-field map for the program held in cb_cxid; it is reloaded when programId
        /// changes.
        /// </summary>
        private DataTable cb;
        private string cb_cxid;
        private int priority = 1;
        private bool isSS = true;

        /// <summary>
        /// The user ID must parse as a whole number, or ToIdLiteral throws before any query runs.
        /// </summary>
        public FieldPopedomManager(InstanceManager instance)
        {
            this.instance = instance;
            this.programId = instance.ProgramID;
            isSS = instance.SystemDbOperator.DbType == eDatabaseTypes.SqlServer;
            userId = instance.CurrentUserID;
            string sql;
            if (isSS)
            {
                // The inner select lists the user's posts; the outer join keeps every rule row for
                // the table and fills GangWei_ID only where the rule's role matches one of them.
                sql = "select * from "
                 + "(SELECT view_field_popedom.FieldName, view_field_popedom.RoleID, a.GangWei_ID,view_field_popedom.Access,view_field_popedom.TableName FROM "
                 + " view_field_popedom LEFT OUTER JOIN "
                 + " (SELECT GangWei_ID FROM COM_YHGWDZB WHERE RenYuan_ID = " + ToIdLiteral(userId) + ") a "
                 + "ON view_field_popedom.RoleID = a.GangWei_ID ) b where TableName='" + QuoteText(instance.Program.ListTableName) + "'";
            }
            else
            {
                sql = "select * from "
                + "(SELECT VIEW_FIELD_POPEDOM.FieldName, VIEW_FIELD_POPEDOM.RoleID, a.GangWei_ID,VIEW_FIELD_POPEDOM.ACCESSLEVEL,VIEW_FIELD_POPEDOM.TableName FROM "
                 + " VIEW_FIELD_POPEDOM LEFT OUTER JOIN "
                 + " (SELECT GangWei_ID FROM COM_YHGWDZB WHERE RenYuan_ID = " + ToIdLiteral(userId) + ") a "
                 + "ON VIEW_FIELD_POPEDOM.RoleID = a.GangWei_ID ) b where TableName='" + QuoteText(instance.Program.ListTableName) + "'";

            }
            dataTable = instance.SystemDbOperator.ExecuteTable(sql);

            // The expected format is "flowId.nodeId". A value without a dot makes flowNodeParts[1] throw, and
            // an empty value leaves the step table null.
            string flowNodePopedom = instance.FlowNodePopedom;
            if (flowNodePopedom != "")
            {
                string[] flowNodeParts = flowNodePopedom.Split('.');
                nodeId = flowNodeParts[1];
                sql = "select KJID,QX,CXID from COM_LC_JDQXB where LCID=" + ToIdLiteral(flowNodeParts[0]) + " and JDID=" + ToIdLiteral(flowNodeParts[1]);
                flow_popedom_table = instance.SystemDbOperator.ExecuteTable(sql);
            }
        }

        /// <summary>
        /// Reloads role rules for another program with the user read in the constructor; step rules
        /// are replaced only when nodeId is non-empty and differs from the loaded node, so an empty
        /// nodeId keeps the previous step table.
        /// </summary>
        public void Init(ProgramManager program, string flowId, string nodeId)
        {
            programId = program.ID;
            editTableName = program.EditTableName;
            string sql;
            if (isSS)
            { 
                sql = "select * from "
               + "(SELECT view_field_popedom.FieldName, view_field_popedom.RoleID, a.GangWei_ID,view_field_popedom.Access,view_field_popedom.TableName FROM "
               + " view_field_popedom LEFT OUTER JOIN "
               + " (SELECT GangWei_ID FROM COM_YHGWDZB WHERE RenYuan_ID = " + ToIdLiteral(userId) + ") a "
               + "ON view_field_popedom.RoleID = a.GangWei_ID ) b where TableName='" + QuoteText(program.ListTableName) + "'";
            }else
            {

                sql = "select * from "
                + "(SELECT VIEW_FIELD_POPEDOM.FieldName, VIEW_FIELD_POPEDOM.RoleID, a.GangWei_ID,VIEW_FIELD_POPEDOM.ACCESSLEVEL,VIEW_FIELD_POPEDOM.TableName FROM "
                + " VIEW_FIELD_POPEDOM LEFT OUTER JOIN "
                + " (SELECT GangWei_ID FROM COM_YHGWDZB WHERE RenYuan_ID = " + ToIdLiteral(userId) + ") a "
                + "ON VIEW_FIELD_POPEDOM.RoleID = a.GangWei_ID ) b where TableName='" + QuoteText(program.ListTableName) + "'";
            }
            dataTable = instance.SystemDbOperator.ExecuteTable(sql);

            if (nodeId != "" && nodeId != this.nodeId)
            {
                this.nodeId = nodeId;
                sql = "select KJID,QX,CXID from COM_LC_JDQXB where LCID=" + ToIdLiteral(flowId) + " and JDID=" + ToIdLiteral(nodeId);
                flow_popedom_table = instance.SystemDbOperator.ExecuteTable(sql);
            }
        }

        public DataTable Flow_Popedom_Table
        {
            get { return flow_popedom_table; }
        }

        public int Priority
        {
            set { priority = value; }
        }

        /// <summary>
        /// Starts from ActionPermission's defaults and removes rights using this program's step
        /// rows: kjid 0 with QX 0 or 2 clears update, add and delete, and only while Update is
        /// still true are kjid -1 with QX 0 (clears add) and kjid -2 with QX 0 (clears delete)
        /// read. Without a step table the defaults are returned unchanged.
        /// </summary>
        public ActionPermission ProgramPermission(string programId)
        {
            ActionPermission ap = new ActionPermission();
            if (flow_popedom_table != null)
            {
                string r;
                DataRow[] rows = flow_popedom_table.Select("kjid=0 and cxid=" + programId);
                if (rows.Length > 0)
                {
                    r = rows[0]["qx"].ToString();
                    if (r == "0" || r == "2")
                    {
                        ap.Update = false;
                        ap.Addnew = false;
                        ap.Delete = false;
                    }
                }
                if (ap.Update)
                {
                    rows = flow_popedom_table.Select("kjid=-1 and cxid=" + programId);
                    if (rows.Length > 0)
                    {
                        r = rows[0]["qx"].ToString();
                        if (r == "0")
                            ap.Addnew = false;
                    }
                    rows = flow_popedom_table.Select("kjid=-2 and cxid=" + programId);
                    if (rows.Length > 0)
                    {
                        r = rows[0]["qx"].ToString();
                        if (r == "0")
                            ap.Delete = false;
                    }
                }
            }
            return ap;
        }

        /// <summary>
        /// Role level is 2 when the field has access-2 rows none of which carries one of the user's
        /// posts, otherwise 1; step level is the QX of the control's step row. Example: two
        /// access-2 rows, one with a GangWei_ID, and no step table give 1.
        /// </summary>
        public int FieldPermission(string fieldName, string controlId)
        {
            int rolePermission = 3;
            int stepPermission = 3;
            int result = 3;
            DataRow[] rows;
            if (isSS)
            {
                rows = dataTable.Select("FieldName='" + fieldName + "' and access=2");
            }
            else
            {
                rows = dataTable.Select("FieldName='" + fieldName + "' and ACCESSLEVEL=2");
            }
            int count = rows.Length;
            if (count != 0)
            {
                rolePermission = 2;
            }
            else
            {
                rolePermission = 1;
            }
            for (int i = 0; i < count; i++)
            {
                if (rows[i]["GangWei_ID"].ToString() != "")
                {
                    rolePermission = 1;
                    break;
                }
            }

            // int.Parse throws if the QX value read here is not an integer.
            if (flow_popedom_table != null)
            {
                rows = flow_popedom_table.Select("KJID='" + controlId + "' and CXID=" + programId);
                if (rows.Length > 0)
                {
                    // A control with no step row keeps stepPermission = 3.
                    stepPermission = int.Parse(rows[0]["QX"].ToString());
                }
                if (priority == 1)
                    result = stepPermission;
                else
                {
                    result = rolePermission;
                }
            }
            else
            {
                result = rolePermission;
            }

            return result;
        }

        public bool UI_USER_MODIFY(string fieldName)
        {
            return true;
        }

        /// <summary>
        /// Boolean form of the write check: the role side is false only when access-2 rows exist
        /// and none carries one of the user's posts, and the step side is false only when the
        /// control's first step row has QX 2, column 1 of the KJID,QX,CXID select.
        /// </summary>
        public bool PERMISSION_WRITE(string fieldName, string controlId)
        {
            bool rolePermission = true;
            bool stepPermission = true;
            bool result;
            DataRow[] rows;

            if (isSS)
            {
                rows = dataTable.Select("FieldName='" + fieldName + "' and access=2");
            }
            else
            {
                rows = dataTable.Select("FieldName='" + fieldName + "' and ACCESSLEVEL=2");
            }
            int count = rows.Length;
            if (count != 0)
            {
                rolePermission = false;
            }
            for (int i = 0; i < count; i++)
            {
                if (rows[i]["GangWei_ID"].ToString() != "")
                {
                    rolePermission = true;
                    break;
                }
            }

            if (flow_popedom_table != null)
            {
                rows = flow_popedom_table.Select("kjid='" + controlId + "' and CXID=" + programId);
                if (rows.Length > 0 && (rows[0][1].ToString() == "2"))
                {
                    stepPermission = false;
                }

                if (priority == 1)
                    result = stepPermission;
                else
                {
                    result = rolePermission;
                }
            }
            else
            {
                result = rolePermission;
            }

            return result;
        }

        /// <summary>
        /// Finds the control bound to editTableName.fieldName in com_aspsjgl_cb, then that
        /// control's step row. Unlike the two-argument overload, the role level stays 3 when there
        /// are no access-2 rows, a field with no bound control returns 1 whatever the priority, and
        /// a bound control with no step row gives step level 0.
        /// </summary>
        public int FieldPermission(string fieldName)
        {
            int rolePermission = 3;
            int stepPermission = 3;
            int result = 3;
            DataRow[] rows;
            if (isSS)
            {
                rows = dataTable.Select("FieldName='" + fieldName + "' and access=2");
            }
            else
            {
                rows = dataTable.Select("FieldName='" + fieldName + "' and ACCESSLEVEL=2");
            }
            int count = rows.Length;
            if (count != 0)
            {
                rolePermission = 2;
            }
            for (int i = 0; i < count; i++)
            {
                if (rows[i]["GangWei_ID"].ToString() != "")
                {
                    rolePermission = 1;
                    break;
                }
            }

            if (flow_popedom_table != null)
            {
                // The map is loaded once per program and reused across calls; a new programId set
                // through Init triggers a reload.
                if (cb == null || cb_cxid!=programId)
                {
                    cb_cxid = programId;
                    cb = instance.SystemDbOperator.ExecuteTable("select kjid,dyzd from com_aspsjgl_cb where whxs=1 and cxid=" + ToIdLiteral(programId));
                }
                // Falls back to the instance's edit table while Init has not set editTableName.
                rows = cb.Select("dyzd = '" + (editTableName ?? instance.Program.EditTableName) + "." + fieldName + "'");
                if (rows.Length > 0)
                {
                    rows = flow_popedom_table.Select("kjid=" + rows[0]["kjid"].ToString() + " and cxid="+programId);

                    if (rows.Length > 0)
                    {
                        stepPermission = int.Parse(rows[0]["qx"].ToString());
                    }else{
                        stepPermission = 0;
                    }
                    if (priority == 1)
                        result = stepPermission;
                    else
                    {
                        result = rolePermission;
                    }
                }else{
                    result = 1;
                }
            }
            else
            {
                result = rolePermission;
            }

            return result;
        }

        /// <summary>
        /// Read check on access-1 rows: false only when such rows exist for the field and none is
        /// tied to one of the user's posts; step rules and priority are not consulted.
        /// </summary>
        public bool AllowRead(string fieldName)
        {
            bool rolePermission = true;
            DataRow[] rows;
            if (isSS)
            {
                rows = dataTable.Select("FieldName='" + fieldName + "' and access=1");
            }
            else
            {
                rows = dataTable.Select("FieldName='" + fieldName + "' and ACCESSLEVEL=1");
            }
            int count = rows.Length;
            if (count != 0)
            {
                rolePermission = false;
            }
            for (int i = 0; i < count; i++)
            {
                if (rows[i]["GangWei_ID"].ToString() != "")
                {
                    rolePermission = true;
                    break;
                }
            }
            return rolePermission;
        }

        /// <summary>
        /// Parses value as a 64-bit integer and writes it back in invariant form, so only digits
        /// and a sign reach the SQL text; null, empty or non-numeric values throw, and leading
        /// zeros or a plus sign are dropped, so " +007" becomes "7".
        /// </summary>
        private static string ToIdLiteral(string value)
        {
            return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. a'b becomes
        /// a''b; null is returned as is.
        /// </summary>
        private static string QuoteText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
