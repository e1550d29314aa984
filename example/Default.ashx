<%@ WebHandler Language="C#" Class="Example.DefaultHandler" %>
// The library in its host: one handler opening the program of the menu ?menu= (its button group ?bg=),
// with the list's first page, and with &id= the edit form of that record; a POST saves the form.
using System.Data;
using System.Web;
using System.Web.SessionState;
using altaTec;

namespace Example
{
    public class DefaultHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            // a plain stand-in for the platform's sign-in: the demo user 1 (admin, role 10 of the demo data)
            context.Session["userid"] = "1";
            context.Session["usercnname"] = "系统管理员";
            string menu = context.Request.QueryString["menu"] ?? "100";
            string bg = context.Request.QueryString["bg"] ?? "500";
            string id = context.Request.QueryString["id"];
            string self = "Default.ashx?menu=" + menu + "&bg=" + bg;
            InstanceManager instance = new InstanceManager(context, new DataManager(), menu);
            if (id != null)
            {
                instance.PrimaryKeyValue = id;
            }
            if (context.Request.HttpMethod == "POST" && id != null)
            {
                instance.SaveData(id);
            }
            HttpResponse r = context.Response;
            r.ContentType = "text/html; charset=utf-8";
            r.Write("<html><head><meta charset='utf-8'><title>menu " + menu + "</title></head><body>");
            ToolBar toolBar = new ToolBar(instance.SystemDataManager);
            r.Write(toolBar.GetHtml(bg, "查询", "", instance.WwwRoot, menu, instance.CurrentUserID));

            instance.InitState();
            DataTable list = instance.GetMulitRecordDataTable();
            r.Write("<p>" + instance.RecordCount + " records</p><table border='1'><tr>");
            foreach (DataColumn column in list.Columns)
            {
                r.Write("<th>" + HttpUtility.HtmlEncode(column.ColumnName) + "</th>");
            }
            r.Write("</tr>");
            foreach (DataRow row in list.Rows)
            {
                string key = row[instance.Program.PrimaryKey].ToString();
                r.Write("<tr onclick=\"location='" + self + "&id=" + key + "'\">");
                foreach (object value in row.ItemArray)
                {
                    r.Write("<td>" + HttpUtility.HtmlEncode(value.ToString()) + "</td>");
                }
                r.Write("</tr>");
            }
            r.Write("</table>");

            if (id != null)
            {
                r.Write("<form method='post' action='" + self + "&id=" + HttpUtility.UrlEncode(id) + "'>");
                r.Write(toolBar.GetHtml(bg, "编辑", "", instance.WwwRoot, menu, instance.CurrentUserID));
                // the button comes first: a file control (type 141) writes a form of its own, which ends this one in a browser
                r.Write("<input type='submit' value='保存'><table>");
                foreach (ControlManager control in instance.EditControls)
                {
                    r.Write("<tr><td>" + control.ControlDescription + "</td><td>" + control.GetHtml() + "</td></tr>");
                }
                r.Write("</table></form>");
            }
            r.Write("</body></html>");
        }
    }
}
