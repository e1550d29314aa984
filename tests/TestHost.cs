using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;

namespace altaTec.Tests
{
    /// <summary>
    /// Makes a real HttpContext the way a host does: a worker request (GET, or POST with a form body)
    /// and an in-process Session with the signed-in user.
    /// </summary>
    public class TestWorkerRequest : SimpleWorkerRequest
    {
        private readonly byte[] body;

        public TestWorkerRequest(string page, string query, string form, TextWriter output)
            : base("/", AppDomain.CurrentDomain.BaseDirectory, page, query, output)
        {
            body = form == null ? null : Encoding.UTF8.GetBytes(form);
        }

        public override string GetHttpVerbName()
        {
            return body == null ? "GET" : "POST";
        }

        public override string GetKnownRequestHeader(int index)
        {
            if (body != null && index == HeaderContentType)
            {
                return "application/x-www-form-urlencoded; charset=utf-8";
            }
            if (body != null && index == HeaderContentLength)
            {
                return body.Length.ToString();
            }
            return base.GetKnownRequestHeader(index);
        }

        public override string MapPath(string virtualPath)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, virtualPath.TrimStart('/'));
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return body;
        }

        public override bool IsEntireEntityBodyIsPreloaded()
        {
            return body != null;
        }
    }

    public static class TestHost
    {
        /// <summary>
        /// A request for page?query (POST when form is given), signed in as the user.
        /// </summary>
        // Mono's System.Web swaps in a configuration system that reads web.config of a hosted application;
        // the tests are not hosted, so their App.config is put back after each request is made.
        private static readonly FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly object appConfig;

        static TestHost()
        {
            appConfig = Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true);
            // the application's folder and virtual path, as a host sets them; System.Web reads web.config there
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }

        public static HttpContext Context(string query = "", string form = null, string userId = "1", string userCnName = "管理员", string page = "default.aspx")
        {
            var context = new HttpContext(new TestWorkerRequest(page, query, form, new StringWriter()));
            var session = new HttpSessionStateContainer("test", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(context, session);
            context.Session["userid"] = userId;
            context.Session["usercnname"] = userCnName;
            HttpContext.Current = context;
            configSystem.SetValue(null, appConfig);
            return context;
        }
    }
}
