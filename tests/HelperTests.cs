/*
 * Exercises the helper layer against the shared test database and test host. FileDownloadManager
 * turns stored file fields into download links and disk paths. StringHelper parses parameter, XML,
 * JSON and style strings and evaluates C# expressions. SystemConstant reads appSettings into
 * static fields once. The configuration test swaps ConfigurationManager's private config system
 * for an OtherSettings wrapper, and calls ForgetSettings before and after so the cached fields are
 * read again.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace altaTec.Tests
{
    [Collection("db")]
    public class HelperTests
    {
        /// <summary>
        /// Keys present in the seed scripts named alongside; the first is stored with a user, the
        /// second without, and the expected paths below are built from them.
        /// </summary>
        private const string KnownMd5 = "0cc175b9c0f1b6a831c399e269772661";   // 00_base.sql, opt_user 2
        private const string NoUserMd5 = "92eb5ffee6ae2fec3ad71c777531578f";  // 50_helpers.sql, no opt_user

        [Fact]
        public void FileFieldGivesDownloadLinksAndDiskPaths()
        {
            // The field holds entries separated by '|': a '*'-separated entry whose second part is
            // the web path, an 'md5:display name' entry, and a bare web path; the assertions check
            // each form in order.
            var files = FileDownloadManager.ConvertForFilePath(new DataManager(), TestHost.Context(),
                KnownMd5 + "*/App_Files/Test/itinerary.pdf*1*2024-03-01|" + NoUserMd5 + ":使用 手册.pdf|/App_Files/a b/报告.docx");
            Assert.Equal(3, files.Count);
            // A path entry links by ?f= with the URL-encoded path, and FileName drops both the
            // folder and the extension.
            Assert.Equal("/Common6/Code/app/file.ashx?f=%2fApp_Files%2fTest%2fitinerary.pdf", files[0].DownloadPath);
            Assert.Equal("itinerary", files[0].FileName);
            Assert.Equal("/App_Files/Test/itinerary.pdf", files[0].FullWebPath);
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Files/Test/itinerary.pdf"), files[0].PhysicalPath);
            // An md5 entry links by ?m= with the key only; its name keeps the text after the colon
            // with its extension, and its paths are the stored location looked up in the database
            // with '.' and the key appended.
            Assert.Equal("/Common6/Code/app/file.ashx?m=" + NoUserMd5, files[1].DownloadPath);
            Assert.Equal("使用 手册.pdf", files[1].FileName);
            Assert.Equal("/App_Files/Help/manual.pdf." + NoUserMd5, files[1].FullWebPath);
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Files/Help/manual.pdf." + NoUserMd5), files[1].PhysicalPath);
            // A space encodes as '+' and the non-ASCII name as lower-case UTF-8 percent escapes.
            Assert.Equal("/Common6/Code/app/file.ashx?f=%2fApp_Files%2fa+b%2f%e6%8a%a5%e5%91%8a.docx", files[2].DownloadPath);
            Assert.Equal("报告", files[2].FileName);
            Assert.Equal("/App_Files/a b/报告.docx", files[2].FullWebPath);
        }

        /// <summary>
        /// A worker request for an application mounted at /app whose MapPath puts /srv/site in
        /// front, so the resolved paths show whether the virtual directory is kept.
        /// </summary>
        private class VirtualDirectoryRequest : SimpleWorkerRequest
        {
            /// <summary>
            /// Arguments: virtual directory /app, physical directory the base directory, page
            /// default.aspx, empty query string, output written to a discarded StringWriter.
            /// </summary>
            public VirtualDirectoryRequest() : base("/app", AppDomain.CurrentDomain.BaseDirectory, "default.aspx", "", new StringWriter())
            {
            }

            public override string MapPath(string virtualPath)
            {
                return "/srv/site" + virtualPath;
            }
        }

        [Fact]
        public void FilePathRulesAndFileLog()
        {
            // a site under a virtual directory (made after TestHost has set up the host; TestHost.Context() puts the tests' config back)
            TestHost.Context();
            var underApp = new HttpContext(new VirtualDirectoryRequest());
            TestHost.Context();
            // Only the '*'-separated path is checked here; it gains the /app prefix and maps
            // through the request's MapPath, giving /srv/site/app/App_Files/t.pdf.
            var files = FileDownloadManager.ConvertForFilePath(new DataManager(), underApp, "x*/App_Files/t.pdf");
            Assert.Equal("/app/App_Files/t.pdf", files[0].FullWebPath);
            Assert.Equal("/srv/site/app/App_Files/t.pdf", files[0].PhysicalPath);

            // Empty input gives an empty list, not null.
            Assert.Empty(FileDownloadManager.ConvertForDownload(""));
            // ConvertForDownload splits the same format without a context. The name drops only the
            // last extension, so report.v2.pdf gives report.v2, and a path entry leaves MD5 null.
            var parts = FileDownloadManager.ConvertForDownload("m*/d/report.v2.pdf*3");
            Assert.Equal("/d/report.v2.pdf", parts[0].WebPath);
            Assert.Equal("report.v2", parts[0].FileName);
            Assert.Null(parts[0].MD5);
            // Names without an extension are kept whole.
            parts = FileDownloadManager.ConvertForDownload("x*/d/README|/d/LICENSE");
            Assert.Equal("README,LICENSE", parts[0].FileName + "," + parts[1].FileName);

            // Md5ToFile gives the stored folder plus the key as WebPath and the original name as
            // FileName. An unknown key gives null, while ConvertForFilePath on an unknown md5
            // entry throws NullReferenceException, as asserted.
            Assert.Equal("/App_Files/Test/" + KnownMd5, FileDownloadManager.Md5ToFile(new DataManager(), KnownMd5).WebPath);
            Assert.Equal("itinerary.pdf", FileDownloadManager.Md5ToFile(new DataManager(), KnownMd5).FileName);
            Assert.Null(FileDownloadManager.Md5ToFile(new DataManager(), "ffffffffffffffffffffffffffffffff"));
            Assert.Throws<NullReferenceException>(() => FileDownloadManager.ConvertForFilePath(new DataManager(), TestHost.Context(), "ffffffffffffffffffffffffffffffff:a.pdf"));
        }

        [Fact]
        public void StringHelpersReadSettingsAndEvaluateExpressions()
        {
            Assert.Equal("基本信息,明细", new ProgramManager(new DataManager(), "200").EditPageTabName);
            // GetParamValue reads 'name:value' pairs separated by ';' and matches the name without
            // regard to case, so tablename finds TableName.
            Assert.Equal("YW_TEST", StringHelper.GetParamValue("db:0;TableName:YW_TEST;unique:1", "tablename"));
            Assert.Equal("800,600", StringHelper.GetXmlValue("<popFormSize>800,600</popFormSize>", "popFormSize"));
            // GetXmlValue2 finds the tag after a nested element, not only at the start.
            Assert.Equal("2", StringHelper.GetXmlValue2("<a><b>1</b></a><c>2</c>", "c"));
            // With no separator given, the split is at the first '.': the left part comes before
            // it and the right part is everything after it, so a.b.c gives b.c.
            Assert.Equal("YW_TEST", StringHelper.GetLeftString("YW_TEST.MC"));
            Assert.Equal("b.c", StringHelper.GetRightString("a.b.c"));
            Assert.Equal("400", StringHelper.GetLeftString("400$701", "$"));
            Assert.Equal("701", StringHelper.GetRightString("400$701", "$"));
            // GetSubString takes the first n characters; GetFullNumber left-pads with zeros to the
            // width, so 7 at width 4 gives 0007.
            Assert.Equal("abc", StringHelper.GetSubString("abcdef", 3));
            Assert.Equal("0007", StringHelper.GetFullNumber(7, 4));
            // ConvertToJson puts a backslash before quote, backslash and slash, and writes CR, LF
            // and tab as \r, \n and \t.
            Assert.Equal("a\\\"b\\\\c\\/d\\r\\n\\t", StringHelper.ConvertToJson("a\"b\\c/d\r\n\t"));
            // GetStyle matches the property without regard to case and returns the value in lower
            // case ('100PX' gives '100px'); the third argument is used when the property is
            // absent.
            Assert.Equal("100px", StringHelper.GetStyle("Width:100PX;height:20px", "width", "auto"));
            // CompilerResult compiles the C# expression and returns its value as text, so a bool
            // comes back as True.
            Assert.Equal("True", StringHelper.CompilerResult("\"N31A\".StartsWith(\"N31\") && 2 > 1"));
        }

        [Fact]
        public void StringHelpersMissingValuesAndBadExpressions()
        {
            // GetJsonValue accepts unquoted keys.
            Assert.Equal("2", StringHelper.GetJsonValue("a:\"1\",b:\"2\"", "b"));
            Assert.Equal("", StringHelper.GetJsonValue("\"a\":\"1\"", "b"));
            // A missing or empty value from these readers is an empty string, not null;
            // GetLeftString on text without '.' is also empty, and GetSubString returns shorter
            // input whole.
            Assert.Equal("", StringHelper.GetParamValue("db:;x:1", "db"));
            Assert.Equal("", StringHelper.GetParamValue("db:1", "tablename"));
            Assert.Equal("", StringHelper.GetXmlValue("<a>1</a>", "b"));
            Assert.Equal("", StringHelper.GetXmlValue2("", "a"));
            Assert.Equal("", StringHelper.GetXmlValue2("<a>1</a>", "b"));
            Assert.Equal("", StringHelper.GetLeftString("abc"));
            Assert.Equal("", StringHelper.GetRightString("abc", "$"));
            Assert.Equal("ab", StringHelper.GetSubString("ab", 3));
            Assert.Equal("auto", StringHelper.GetStyle("height:20px", "width", "auto"));
            // An expression that does not compile gives null.
            Assert.Null(StringHelper.CompilerResult("1 +"));
            // an expression is compiled, and its assembly loaded, once
            StringHelper.CompilerResult("1 + 1");
            // The assembly count is taken after a first run, so an equal count after the second
            // run shows that the repeat reuses the compiled code.
            int loaded = AppDomain.CurrentDomain.GetAssemblies().Length;
            Assert.Equal("2", StringHelper.CompilerResult("1 + 1"));
            Assert.Equal(loaded, AppDomain.CurrentDomain.GetAssemblies().Length);
        }

        [Fact]
        public void SystemSettingsComeFromAppSettings()
        {
            Assert.Equal("127.0.0.1:8080", SystemConstant.Domain_Name);
            Assert.Equal("", SystemConstant.Web_Root);
            Assert.True(SystemConstant.Wechat_Enabled);
            Assert.True(SystemConstant.Dingtalk_Enabled);
            Assert.Equal("1", SystemConstant.Send_Message_Default);
        }

        /// <summary>The tests' configuration with other appSettings.</summary>
        private class OtherSettings : IInternalConfigSystem
        {
            /// <summary>
            /// The wrapped configuration system; it serves every section other than appSettings and
            /// every refresh.
            /// </summary>
            private readonly IInternalConfigSystem inner;
            private readonly NameValueCollection settings;

            public OtherSettings(IInternalConfigSystem inner, NameValueCollection settings)
            {
                this.inner = inner;
                this.settings = settings;
            }

            public object GetSection(string configKey)
            {
                // Only appSettings is replaced, which is the section
                // ConfigurationManager.AppSettings reads.
                return configKey == "appSettings" ? settings : inner.GetSection(configKey);
            }

            public void RefreshConfig(string sectionName)
            {
                inner.RefreshConfig(sectionName);
            }

            public bool SupportsUserConfig
            {
                get { return inner.SupportsUserConfig; }
            }
        }

        /// <summary>
        /// SystemConstant caches each setting in a private static field. Setting -1 on the two
        /// switches and null on the three strings makes the next property access read the
        /// configuration again. GetField returns null if a name does not match a field.
        /// </summary>
        private static void ForgetSettings()
        {
            foreach (string name in new[] { "wechat_enabled", "dingtalk_enabled" })
            {
                typeof(SystemConstant).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
            }
            foreach (string name in new[] { "send_message_default", "domain_name", "web_root" })
            {
                typeof(SystemConstant).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        [Fact]
        public void SwitchesNeedExactlyEnabledAndSettingsAreReadOnce()
        {
            // The active IInternalConfigSystem lives in this private static field, and replacing
            // it changes AppSettings for the whole AppDomain; the finally block therefore puts it
            // back.
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var original = (IInternalConfigSystem)configSystem.GetValue(null);
            // 'Enabled' differs in case and '1' is not the switch word, so neither switch is on.
            // The empty send_message_default falls back to '0', and domain_name is absent.
            var settings = new NameValueCollection { { "wechat_interface", "Enabled" }, { "dingtalk_interface", "1" }, { "send_message_default", "" } };
            try
            {
                ForgetSettings();
                configSystem.SetValue(null, new OtherSettings(original, settings));
                Assert.False(SystemConstant.Wechat_Enabled);
                Assert.False(SystemConstant.Dingtalk_Enabled);
                Assert.Equal("0", SystemConstant.Send_Message_Default);
                Assert.Throws<NullReferenceException>(() => SystemConstant.Domain_Name);
                // Once the real configuration is back, the values read under the substitute
                // remain, because the fields are set and are not read again.
                configSystem.SetValue(null, original);
                Assert.False(SystemConstant.Wechat_Enabled);
                Assert.Equal("0", SystemConstant.Send_Message_Default);
            }
            finally
            {
                // Restoring the field and clearing the cache again lets other tests read the real
                // settings.
                configSystem.SetValue(null, original);
                ForgetSettings();
            }
        }
    }
}
