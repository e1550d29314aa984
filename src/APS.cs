/*
 * Provides text helpers and the pieces that turn stored program metadata into web page output.
 * StringHelper pulls values out of JSON, XML, semicolon-separated parameter strings and style text
 * by plain index searches, and compiles C# expressions at run time with a per-expression cache.
 * TagManager expands nested <# #> tags in a template string, resolving each tag from the clock,
 * the session, the request, configuration or a business data row that the caller must set
 * beforehand. ProgramManager loads a program's metadata row and element tables through a
 * DataManager on first access and keeps them for the instance's lifetime. ToolBar and ToolBar2
 * read the buttons a user may see for a group and render them as HTML with generated script
 * handlers, or as a JSON list.
 */
using System;
using System.Data;
using System.CodeDom.Compiler;
using System.Web;
using Microsoft.CSharp;
using System.Xml;
using altaTec.Data;
using System.Text;
using System.Collections.Generic;

namespace altaTec
{
    /// <summary>
    /// 字符串操作共用工具
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// 获取JSON格式中的变量值
        /// </summary>
        /// <param name="json">要提取数据的Json字符串</param>
        /// <param name="name">名称</param>
        /// <returns>提取出来的值</returns>
        public static string GetJsonValue(string json, string name)
        {
            // Takes the first occurrence of name anywhere in the text, so a match inside another
            // key or a value counts too. It then skips the name plus one character and returns the
            // next quoted string. Trace for {"a":"x"} and name a: a is at 2, the search for a
            // quote starts at 4 and finds 5, so the value starts at 6; the closing quote is at 7,
            // giving x. Only quoted values are read.
            int index = json.IndexOf(name);
            int tail;
            string r = "";
            if (index != -1)
            {
                index = json.IndexOf("\"",index + name.Length + 1) + 1;
                tail = json.IndexOf("\"",index);
                // An empty quoted value makes tail equal index, so the empty result is kept.
                if (tail > index)
                {
                    r = json.Substring(index, tail - index);
                }
            }
            return r;
        }

        /// <summary>
        /// 获取定制格式中的变量值
        /// </summary>
        /// <param name="param">参数字符串</param>
        /// <param name="name">名称</param>
        /// <returns>提取出来的值</returns>
        public static string GetParamValue(string param, string name)
        {
            // Wrapping in semicolons lets the first pair match the same ';name:' pattern as inner
            // pairs and gives the last value a closing ';'.
            string p = ";" + param + ";";
            // Positions are found in the lowered copy but the value is cut from p, so the name
            // matches case-insensitively while the value keeps its case. Trace for param
            // A:1;Name:Bob and name name: p is ;A:1;Name:Bob;, ';name:' is found at 4, the value
            // starts at 10 and ends at the ';' at 13, giving Bob.
            string _p = p.ToLower();
            string n = ";" + name.ToLower() + ":";
            int index = _p.IndexOf(n);
            int tail;
            string r = "";
            if (index != -1)
            {
                index += n.Length;
                tail = p.IndexOf(";", index);
                if (tail > index)
                {
                    r = p.Substring(index, tail - index);
                }
            }
            return r;
        }

        /// <summary>
        /// 获取XML格式中的变量值
        /// </summary>
        /// <param name="xml">要提取数据的XML字符串</param>
        /// <param name="name">节点名称</param>
        /// <returns>提取出来的值</returns>
        public static string GetXmlValue(string xml, string name)
        {
            // Plain text search with no parsing: the first occurrence of name is used wherever it
            // appears, the one character after it (normally '>') is skipped, and the text up to
            // the next '<' is returned without entity decoding. Trace for <a>5</a> and name a: a
            // is at 1, the value starts at 3, the next '<' is at 4, giving 5.
            int index = xml.IndexOf(name);
            int tail;
            string r = "";
            if (index != -1)
            {
                index = index + name.Length + 1;
                tail = xml.IndexOf("<",index);
                if (tail > index)
                {
                    r = xml.Substring(index,tail-index);
                }
            }
            return r;
        }

        /// <summary>
        /// 获取XML格式中的变量值2，使用dom分析
        /// </summary>
        /// <param name="xml">要提取数据的XML字符串</param>
        /// <param name="name">节点名称</param>
        /// <returns>提取出来的值</returns>
        public static string GetXmlValue2(string xml, string name)
        {
            if (xml == "")
            {
                return "";
            }

            // A root element is wrapped around the input so a fragment with several top-level
            // elements still loads; LoadXml throws an XmlException when the wrapped text is not
            // well-formed.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<root>"+xml+"</root>");
            // name is an XPath step under the root, so it may also be a deeper path such as a/b.
            // Only the first match is used, and its InnerText has entities decoded, unlike
            // GetXmlValue.
            XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/root/"+name);
            if (xmlNodeList.Count == 0)
            {
                return "";
            }
            return xmlNodeList[0].InnerText;
        }

        /// <summary>
        /// 获取某个字符分隔串最右边的一截（如a.b.c取 b.c）
        /// </summary>
        /// <param name="str">子串</param>
        /// <returns></returns>
        public static string GetRightString(string str)
        {
            // Splits at the first '.', not the last, so a.b.c gives b.c. Text with no '.' gives an
            // empty string, not the input.
            int n = str.IndexOf(".");
            string retStr = "";
            if (n != -1)
            {
                retStr = str.Substring(n + 1);
            }
            return retStr;
        }

        /// <summary>
        /// 获取某个字符（指定字符）分隔串最右边的一截（如a.b.c取 b.c）
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="str2">指定字符</param>
        /// <returns></returns>
        public static string GetRightString(string str, string str2)
        {
            // The result starts one character after the start of the first match, so a separator
            // of more than one character leaves part of itself in the result: a::b split on ::
            // gives :b.
            int n = str.IndexOf(str2);
            string retStr = "";
            if (n != -1)
            {
                retStr = str.Substring(n + 1);
            }
            return retStr;
        }

        /// <summary>
        /// 获取字符分隔串左边第一截
        /// </summary>
        /// <param name="str">原串</param>
        /// <returns></returns>
        public static string GetLeftString(string str)
        {
            // Returns the text before the first '.', so a.b.c gives a. Text with no '.' gives an
            // empty string.
            int n = str.IndexOf(".");
            string retStr = "";
            if (n != -1)
            {
                retStr = str.Substring(0,n);
            }
            return retStr;
        }

        /// <summary>
        /// 获取指定字符左边第一截
        /// </summary>
        /// <param name="str">原串</param>
        /// <param name="str2">指定字符</param>
        /// <returns></returns>
        public static string GetLeftString(string str, string str2)
        {
            // Cuts at the start of the first match, so separators of any length work here: ab::c
            // with :: gives ab. No match gives an empty string.
            int n = str.IndexOf(str2);
            string retStr = "";
            if (n != -1)
            {
                retStr = str.Substring(0, n);
            }
            return retStr;
        }

        /// <summary>
        /// 获取某个字符串的一个特定的长度
        /// </summary>
        /// <param name="str">原串</param>
        /// <param name="length">特定的长度</param>
        /// <returns>截取好的串</returns>
        public static string GetSubString(string str, int length)
        {
            // A string no longer than length comes back unchanged. A negative length fails this
            // test and makes Substring throw ArgumentOutOfRangeException.
            if (str.Length <= length)
            {
                return str;
            }
            return str.Substring(0,length);
        }

        /// <summary>
        /// 获得定长格式的数字（如用5位数形式表示的1，得到的串为00001）
        /// </summary>
        /// <param name="number">正数</param>
        /// <param name="digital">定位长度</param>
        /// <returns></returns>
        public static string GetFullNumber(int number, int digital)
        {
            // Adds 10 to the power digital so the number gains leading zeros, then drops the
            // leading 1: 1 with 5 digits gives 100001 and then 00001. A number with more digits
            // than digital carries into the dropped digit: 123456 with 5 digits gives 223456 and
            // then 23456.
            return (Math.Pow(10, digital) + number).ToString().Substring(1);
        }

        /// <summary>
        /// 特殊符号转为Json格式
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string ConvertToJson(string s)
        {
            // The backslash is replaced first so the backslashes added by the later replacements
            // are not doubled again. Quote, CR, LF, tab and '/' are escaped; other control
            // characters are left as they are.
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("/", "\\/").Replace("\t", "\\t");
        }

        #region CompilerResult
        // 每次编译都向应用程序域载入一个无法卸载的程序集，故同一表达式只编译一次
        private static Dictionary<string, CompilerResults> compiledCode = new Dictionary<string, CompilerResults>();

        /// <summary>
        /// 动态编译C#表达式代码得到表达式结果
        /// </summary>
        /// <param name="code">表达式代码</param>
        /// <returns>表达式运行结果</returns>
        public static string CompilerResult(string code)
        {
            CompilerResults crs;
            // One lock covers lookup, compilation and insertion, so concurrent callers with the
            // same expression compile it only once; calls for other expressions wait while one
            // compiles.
            lock (compiledCode)
            {
                if (!compiledCode.TryGetValue(code, out crs))
                {
                    CSharpCodeProvider cp = new CSharpCodeProvider();
                    CompilerParameters parameter = new CompilerParameters();
                    parameter.ReferencedAssemblies.Add("System.dll");
                    parameter.GenerateExecutable = false;
                    parameter.GenerateInMemory = true;
                    // CreateCode wraps the expression into a static method returning object, so it
                    // must be a single C# expression that needs only System and System.dll.
                    crs = cp.CompileAssemblyFromSource(parameter, new string[] { CreateCode(code) });
                    compiledCode.Add(code, crs);
                }
            }
            // The Errors collection holds warnings as well as errors, so an expression that only
            // draws a warning also returns null.
            if (crs.Errors.Count > 0)
            {
                return null;
            }
            else
            {
                // AFunc runs again on every call, so time-dependent expressions are evaluated
                // afresh each time. A null result makes ToString throw a NullReferenceException.
                return crs.CompiledAssembly.GetType("altaTec.AClass").GetMethod("AFunc").Invoke(null,null).ToString();
            }
        }

        /// <summary>
        /// 生成包装表达式的C#源代码
        /// </summary>
        /// <param name="para">表达式代码</param>
        /// <returns>源代码</returns>
        private static string CreateCode(string para)
        {
            StringBuilder code = new StringBuilder();
            // The namespace, class and method names here must match the names CompilerResult looks
            // up. For 1+2 the body becomes return 1+2; and the result string is 3.
            code.Append("using System; namespace altaTec{static class AClass{public static object AFunc(){return "+para+";}}}");
            return code.ToString();
        }
        #endregion

        /// <summary>
        /// Reads one property from CSS-like style text such as width:10px;color:red. The text is
        /// lowercased but name is not, so name must be lower case. A ';' is appended so the last
        /// property also has an end marker. Trace for Width:10PX, width and default 0: the text
        /// becomes width:10px;, the value starts at 6 and ends at 10, giving 10px. The first
        /// 'name:' found is used even inside a longer property such as border-width, and spaces
        /// around ':' stay in the result.
        /// </summary>
        public static string GetStyle(string styleText, string name, string defaultValue)
        {
            string htmlStyle = styleText.ToLower() + ";";
            int start = htmlStyle.IndexOf(name + ":");
            if (start == -1)
            {
                return defaultValue;
            }

            start += name.Length + 1;
            int end = htmlStyle.IndexOf(";", start);
            return htmlStyle.Substring(start, end - start);
        }
    }

    /// <summary>
    /// 标记解释工具
    /// </summary>
    public class TagManager
    {
        /// <summary>
        /// ReplaceTag reads context for SESSION, ORGID, REQUEST and QUERYAUTH tags and busDataRow
        /// for COLVAL tags. Both are set only through the write-only properties below, so they must
        /// be assigned before such tags are expanded.
        /// </summary>
        private HttpContext context;
        private DataRow busDataRow;
        private DataRow dataRow;

        // 构造函数
        public TagManager()
        {

        }

        /// <summary>
        /// 设置当前上下文环境（用于解释Session,Request）
        /// </summary>
        public HttpContext Context
        {
            set { context = value; }
        }

        /// <summary>
        /// 设置当前业务信息包含的数据行（用于解释COLVAL表达式）
        /// </summary>
        public DataRow BusinessDataRow
        {
            set { busDataRow = value; }
        }

        /// <summary>
        /// 设置当前的数据引用
        /// </summary>
        public DataRow DataRow
        {
            set { dataRow = value; }
        }

        // -- 处理表达式
        #region ReplaceExpression
        public string ReplaceExpression(string expression, string defaultFunction)
        {
            // Scans the text once with a stack of buffers: data[j] collects the text at nesting
            // depth j, '<#' opens a level, and '#>' expands the text of the level just closed
            // through ReplaceTag and appends the result to the level below. Six buffers allow at
            // most five nested levels; a deeper nesting throws IndexOutOfRangeException.
            int i, j;
            string[] data = new string[] { "", "", "", "", "", "" };
            string ch;
            string tag;
            int len = expression.Length;
            // The trailing space lets Substring(i, 2) read two characters at the last real
            // position. The loop stops at the original length, so the space never reaches the
            // output.
            expression += " ";
            j = 0;

            // len was taken before padding, so empty input returns here.
            if (len == 0)
            {
                return "";
            }

            // Inner tags are expanded first, so a tag name can be built from another tag: in
            // <#REQUEST.<#SESSION.k#>#> the session value of k becomes the request key.
            for (i = 0; i < len; i++)
            {
                ch = expression.Substring(i, 2);
                if (ch == "<#")
                {
                    j++;
                    // The extra step consumes the second marker character.
                    i++;
                }
                else if (ch == "#>")
                {
                    // After the decrement, data[j+1] holds the finished tag text. A '#>' with no
                    // open '<#' drops j to -1, and the data[j] access throws
                    // IndexOutOfRangeException.
                    j--;
                    // A tag without a '.' gets defaultFunction as its prefix: with defaultFunction
                    // SESSION, <#userid#> resolves as SESSION.userid.
                    if (defaultFunction != "" && data[j + 1].IndexOf(".") == -1)
                    {
                        tag = defaultFunction + "." + data[j + 1];
                    }
                    else
                    {
                        tag = data[j + 1];
                    }
                    data[j] = data[j] + ReplaceTag(tag);
                    // The closed level is cleared so a later tag at the same depth starts empty.
                    data[j+1] = "";
                    i++;
                }
                else
                {
                    data[j] = data[j] + ch.Substring(0, 1);
                }
            }

            // Text inside a '<#' that is never closed stays in a higher buffer and is left out of
            // the result.
            return data[0];
        }
        #endregion

        // -- 处理标记
        #region ReplaceTag
        public string ReplaceTag(string param)
        {
            // Splits at the first '.': the part before it chooses the source, and the rest is the
            // key. With no '.' the whole text is both target and key.
            int n = param.IndexOf(".");  // 替换目标类型
            string target;  // 目标
            string r = "";  // 返回值

            if (n != -1)
            {
                target = param.Substring(0, n);
                param = param.Substring(n + 1);
            }
            else
            {
                target = param;
            }

            // Upper-casing makes the Latin target names case-insensitive. An unknown target leaves
            // r empty.
            target = target.ToUpper();
            switch (target)
            {
                // The four date and time targets ignore the key and read the server's local clock.
                case "系统当年":
                    r = DateTime.Today.Year.ToString();
                    break;
                case "系统当日":
                    r = DateTime.Today.ToString("yyyy-MM-dd");
                    break;
                case "系统当月":
                    r = DateTime.Today.Month.ToString();
                    break;
                case "系统时间":
                    r = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    break;
                case "SESSION":
                    if (context.Session[param] != null)
                    {
                        r = context.Session[param].ToString();
                    }
                    else
                    {
                        // A missing session value gives 0 when the key contains _list and an empty
                        // string otherwise.
                        r = param.Contains("_list") ? "0" : "";
                    }
                    break;
                case "ORGID":
                    // A missing session value gives 0.
                    r = (context.Session[param] == null ? "0" : context.Session[param].ToString());
                    break;
                case "REQUEST":
                    // HttpRequest's indexer searches query string, form, cookies and server
                    // variables in turn; a missing value gives an empty string.
                    r = context.Request[param] ?? "";
                    break;
                case "CFG":
                    r = DataManager.GetConfigValue(param);
                    break;
                case "COLVAL":
                    // Without a business row the result is empty. With one, a key that is not a
                    // column makes the DataRow indexer throw ArgumentException.
                    r = (busDataRow == null ? "" : busDataRow[param].ToString());
                    break;
                case "QUERYAUTH":
                    // Uses the authquery session value when present, otherwise userid, which must
                    // then exist or ToString throws a NullReferenceException.
                    if (context.Session["authquery"] != null)
                    {
                        r = context.Session["authquery"].ToString();
                    }
                    else
                    {
                        r = context.Session["userid"].ToString();
                    }
                    break;
            }

            return r;
        }
        #endregion
    }

    /// <summary>
    /// Gives cached access to one program's metadata: the COM_ASPSJGL_ZB row, element rows from
    /// COM_ASPSJGL_CB picked by flag columns, and comma-joined column lists built from them. Each
    /// property queries once and keeps its result, so a new instance is needed to see database
    /// changes. An instance can start from a program id, a menu id or both; when only the menu id
    /// is known, the program id is filled in from the Properties row.
    /// </summary>
    public class ProgramManager
    {
        private DataManager systemDataManager;    // 系统数据管理器
        private DataRow properties;               // 子程序信息
        private DataTable listElements;           // 列表元素
        private DataTable queryElements;          // 查询元素
        private DataTable listQueryElements;      // 列表设置查询
        private DataTable subprograms;            // 菜单对应的子程序
        private string listSqlSelect;             // 逗号连接字符串列
        private string editSqlSelect;             // 逗号连接字符串列
        private DataTable editElements;           // 编辑元素
        private string menuId;                    // 菜单号
        private string id;                        // 传入的编号（为了可以直接使用）
        private string primaryKey;                // 主键

        /// <summary>
        /// Properties finds the row directly by this id; menuId stays null.
        /// </summary>
        public ProgramManager(DataManager systemDataManager, string programId)
        {
            this.systemDataManager = systemDataManager;
            id = programId;
        }

        public ProgramManager(DataManager systemDataManager, string programId, string menuId)
        {
            this.systemDataManager = systemDataManager;
            id = programId;
            this.menuId = menuId;
        }

        /// <summary>
        /// id stays null until Properties or ID resolves it through the menu table.
        /// </summary>
        public ProgramManager(string menuId, DataManager systemDataManager)
        {
            this.systemDataManager = systemDataManager;
            this.menuId = menuId;
        }

        public string PrimaryKey
        {
            get 
            {
                // Read once from the GJZD column of the program row; if Properties finds no row,
                // this indexing throws a NullReferenceException.
                if (primaryKey == null)
                {
                    primaryKey = Properties["GJZD"].ToString();
                }
                return primaryKey; 
            }
        }

        public DataManager SystemDataManager
        {
            get { return systemDataManager; }
        }

        // -- 获取子程序/列表/编辑的属性
        #region Properties
        public DataRow Properties
        {
            get
            {
                if (properties == null)
                {
                    DataTable table;
                    string sql;
                    // With no program id, the row is found through com_xtcdb, whose cxid points at
                    // the program for the menu c.id. Otherwise it is read directly by id.
                    if (id == null)
                    {
                        sql = "select z.* from COM_ASPSJGL_ZB z,com_xtcdb c where c.cxid=z.id and c.id=?";
                        table = systemDataManager.ExecuteTable(sql, new object[] { menuId });
                    }
                    else
                    {
                        sql="select * from COM_ASPSJGL_ZB where id=?";
                        table = systemDataManager.ExecuteTable(sql, new object[] { id });
                    }
                    // When no row matches, properties stays null and the query runs again on every
                    // access.
                    if (table.Rows.Count > 0)
                    {
                        properties = table.Rows[0];
                        // Records the resolved program id so ID and the element queries use it.
                        if (id == null)
                        {
                            id = properties["id"].ToString();
                        }
                    }
                }
                return properties;
            }
        }

        // 创建相应的字段
        public void CreateFileds()
        {
            // A CFGVAL of 1 marks that sysrowindex has been added to the edit table. The cached
            // row is updated first so later calls on this instance skip the work, and the database
            // row is updated so other instances skip it too.
            if (Properties["CFGVAL"].ToString() != "1")
            {
                Properties["CFGVAL"] = 1;
                // The 'if not exists' test on syscolumns is SQL Server syntax. It adds the
                // nullable int column sysrowindex to the table named in FWB only when the column
                // is absent, so running it again changes nothing.
                systemDataManager.ExecuteNonQuery("if not exists (select * from syscolumns where id=object_id('"+EditTableName+"') and name='sysrowindex') ALTER TABLE "+EditTableName+" ADD sysrowindex int NULL", new object[0]);
                systemDataManager.ExecuteNonQuery("update COM_ASPSJGL_ZB set CFGVAL=1 where id=?",new object[]{id});
            }
        }

        // 获取子程序列表
        public DataTable Subprograms
        {
            get
            {
                if (subprograms == null)
                {
                    // Linked programs are read by menuId, not by program id, and ordered by CX.
                    subprograms = systemDataManager.ExecuteTable("select * from COM_ASPSJGL_GLCX where CXID=? order by CX", new object[] { menuId });
                }
                return subprograms;
            }
        }

        // 获取列表
        public DataTable ListElements
        {
            get
            {
                if (listElements == null)
                {
                    // Uses ID rather than the id field so an instance built from a menu resolves
                    // the program id first. Rows flagged lbxs=1, ordered by kjcx.
                    listElements = systemDataManager.ExecuteTable("select * from COM_ASPSJGL_CB where lbxs=1 and cxid=? order by kjcx", new object[] { ID });
                }
                return listElements;
            }
        }

        // 获取查询项
        public DataTable QueryElements
        {
            get
            {
                if (queryElements == null)
                {
                    // Same pattern as ListElements, with rows flagged cxxs=1.
                    queryElements = systemDataManager.ExecuteTable("select * from COM_ASPSJGL_CB where cxxs=1 and cxid=? order by kjcx", new object[] { ID });
                }
                return queryElements;
            }
        }

        // 获取编辑
        public DataTable EditElements
        {
            get
            {
                if (editElements == null)
                {
                    // Same pattern, with rows flagged whxs=1. EditSqlSelect reads the field filled
                    // here.
                    editElements = systemDataManager.ExecuteTable("select * from COM_ASPSJGL_CB where whxs=1 and cxid=? order by KJCX", new object[] { ID });
                }
                return editElements;
            }
        }

        // 获取某个编辑行
        public DataRow GetEditElementByID(string elementId)
        {
            // Queries the database on every call instead of using EditElements. Rows[0] throws
            // IndexOutOfRangeException when no edit element has that kjid.
            return systemDataManager.ExecuteTable("select * from COM_ASPSJGL_CB where whxs=1 and kjid=? and cxid=?", new object[] { elementId, ID }).Rows[0];
        }

        // 取集合中指定编号的一行
        public DataRow GetElementRowByID(DataTable elements, string elementId)
        {
            // Filters a table already loaded in memory; elementId is quoted inside the filter
            // expression. No match makes [0] throw IndexOutOfRangeException.
            return elements.Select("kjid='"+elementId+"'")[0];
        }

        // 获取列表设置查询项
        public DataTable ListQueryElements
        {
            get
            {
                if (listQueryElements == null)
                {
                    // Same pattern, with rows flagged LBKJCX=1.
                    listQueryElements = systemDataManager.ExecuteTable("select * from COM_ASPSJGL_CB where LBKJCX=1 and cxid=? order by KJCX", new object[] { ID });
                }
                return listQueryElements;
            }
        }

        // 获取指定模板路径
        public string GetTemplatePath(string id)
        {
            string r = "";
            // Template id 1 means the template.htm file in the program's own folder under
            // /app_web/programs; any other id is looked up in COM_ZDYMBB.
            if (id == "1")
            {
                r = "/app_web/programs/" + ID + "/template.htm";
            }
            else
            {
                object o = systemDataManager.ExecuteScalar("Select MBLJ from COM_ZDYMBB where ID=?", new object[] { id });
                if (o != null)
                {
                    r = o.ToString();
                }
                // 无此模板时返回空串
                if (r != "" && r.Substring(0, 1) != "/")
                {
                    r = "/App_Web/template/" + r;
                }
            }
            return r;
        }

        // 获取字符串信息
        public string ListSqlSelect
        {
            get
            {
                if (listSqlSelect == null)
                {
                    // Builds ',col1,col2' from each list element's non-empty dyzd, then strips the
                    // leading comma at the end.
                    listSqlSelect = "";
                    string dyzd;
                    for (int i = 0, j = ListElements.Rows.Count; i < j; i++)
                    {
                        dyzd = ListElements.Rows[i]["dyzd"].ToString();
                        if (dyzd != "")
                        {
                            listSqlSelect += "," + dyzd;
                        }
                    }
                    // Appending ',' lets the last column match too. The key counts as present only
                    // when it appears table-qualified as '.key,': with T.A and T.ID and key ID,
                    // ',T.A,T.ID,' contains '.ID,' and nothing is added; with only T.A the text
                    // becomes ',T.A,ID'.
                    if ((listSqlSelect + ",").IndexOf("." + PrimaryKey + ",") == -1)
                    {
                        listSqlSelect = listSqlSelect + "," + PrimaryKey;
                    }
                    // The string always starts with a comma here, since either a column or the key
                    // was added, so Substring(1) removes exactly that comma.
                    listSqlSelect = listSqlSelect.Substring(1);
                }
                return listSqlSelect;
            }
        }

        // 获取字符串信息
        public string EditSqlSelect
        {
            get
            {
                if (editSqlSelect == null)
                {
                    // Each non-empty dyzd is followed by a comma, and the key is appended last
                    // without a duplicate check, e.g. T.A,T.B,ID.
                    editSqlSelect = "";
                    string dyzd;
                    for (int i = 0, j = EditElements.Rows.Count; i < j; i++)
                    {
                        // Reads the editElements field directly; the EditElements call in the loop
                        // header runs first and fills it.
                        dyzd = editElements.Rows[i]["dyzd"].ToString();
                        if (dyzd != "")
                        {
                            editSqlSelect = editSqlSelect + dyzd + ",";
                        }
                    }
                    editSqlSelect += PrimaryKey;
                }
                return editSqlSelect;
            }
        }

        // 获取列表的表名
        public string ListTableName
        {
            get
            {
                // Takes the text before the first '.' in ListSqlSelect, so T.A,T.ID gives T. The
                // first column must be table-qualified: with no '.' IndexOf returns -1 and
                // Substring throws.
                return ListSqlSelect.Substring(0, ListSqlSelect.IndexOf("."));
            }
        }

        // 获取编辑表名
        public string EditTableName
        {
            get
            {
                // Comes from the FWB column of the program row, not from EditSqlSelect.
                return Properties["FWB"].ToString();
            }
        }

        /// <summary>
        /// Returns the program id, taking it from the Properties row for an instance built from a
        /// menu id; it stays null when no row is found.
        /// </summary>
        public string ID
        {
            get
            {
                // 按菜单构造时，编号在读取属性后才有
                if (id == null && Properties != null)
                {
                    id = Properties["id"].ToString();
                }
                return id;
            }
        }

        public string EditPageTabName
        {
            get
            {
                // Uses GetJsonValue's plain text search on the JSON column, so an absent key gives
                // an empty string.
                return StringHelper.GetJsonValue(Properties["JSON"].ToString(), "EditPageTabName");
            }
        }
        #endregion

    }

    /// <summary>
    /// Renders the same permitted and ordered buttons as ToolBar.GetHtml, but as bare div elements
    /// with per-id CSS classes and onclick handlers named em_but_&lt;id&gt;_onclick, without a
    /// table layout or a script block.
    /// </summary>
    public class ToolBar2
    {
        /// <summary>
        /// Per-call state shared with AddList and reset at the start of GetHtml; see ToolBar for
        /// the layout of these fields.
        /// </summary>
        Dictionary<string, string> cxidButtons;
        string str_cxlist;

        DataManager dm;

        public ToolBar2(DataManager dm)
        {
            this.dm = dm;
        }

        // 增加记录方法
        private void AddList(string cxid, string anid)
        {
            // Empty ids are skipped; a repeated id gets the button index appended to its list.
            if (cxid != "")
            {
                if (!cxidButtons.ContainsKey(cxid))
                {
                    str_cxlist = str_cxlist + cxid + ",";
                    cxidButtons.Add(cxid, anid);
                }
                else
                {
                    string anidList = cxidButtons[cxid] + "," + anid;
                    cxidButtons.Remove(cxid);
                    cxidButtons.Add(cxid, anidList);
                }
            }
        }

        //  获取工具条代码
        public string GetHtml(string groupId, string pageType, string infoText, string wwwroot, string menuId, string userId)
        {
            // FL 1 selects the buttons for the query page type and FL 0 those for every other page
            // type.
            string flvalue = pageType == "查询" ? "1" : "0";

            // 按照权限构建匹配查询
            string sql = "";
            int i, j;
            // Buttons with no GNID are always listed. For a real user, each GNID granted on this
            // menu through the COM_YHGWDZB and COM_ASPSJGL_GNGWB joins is ORed in, so a userId of
            // '' or 0 sees only unrestricted buttons. The joined button table is read through
            // DataCaching under the key anbanzb, filtered in memory by group, FL and this
            // condition, and ordered by ANCX.
            string react = "GNID IS NULL";
            if (userId != "" && userId != "0")
            {
                sql = "select a.GNID from COM_ASPSJGL_CXGNB a, COM_ASPSJGL_GNGWB b,COM_YHGWDZB c where a.ID = b.CXGNID and b.GWID = c.GangWei_ID and a.CDID = ? and c.RenYuan_ID = ?";
                foreach (DataRow row in dm.ExecuteTable(sql, new object[] { menuId, userId }).Rows)
                {
                    react = react + " or GNID='" + row[0].ToString() + "'";
                }
            }

            // 获取执行功能
            DataRow[] rows = DataCaching.GetDataTable(dm, "anbanzb", "select a.ID,b.ZID,a.FL,a.GNID,b.ANCX,a.CX,a.YCTJ,a.MR,a.MS,a.TB,a.LX from COM_ANB a, COM_ANZB b where b.ANID = a.ID", new object[0]).Select("ZID=" + groupId + " and FL=" + flvalue + " and (" + react + ")", "ANCX ASC");
            StringBuilder sb = new StringBuilder();
            string id, cx, ms, tb;

            // 逐行解释某个工具条内容
            j = rows.Length;
            // The instance fields hold the per-call state, so they are reset before each build.
            str_cxlist = "";
            cxidButtons = new Dictionary<string, string>();
            for (i = 0; i < j; i++)
            {
                id = rows[i]["id"].ToString();
                AddList(rows[i]["CX"].ToString(),i.ToString());
                AddList(rows[i]["YCTJ"].ToString(), i.ToString());
                AddList(rows[i]["MR"].ToString(), i.ToString());
                cx = rows[i]["CX"].ToString();
                ms = rows[i]["MS"].ToString();
                tb = rows[i]["TB"].ToString();
                
                // A non-query page adds 2 to the base class and _s to the id class: button 5 there
                // gets the classes em_tb_but2 em_but_5_s.
                sb.Append("<div id='em_but_" + id + "' class='em_tb_but"+(flvalue=="0"?"2":"")+" em_but_"+id+(flvalue=="0"?"_s":"")+"' onclick ='em_but_"+id+"_onclick();'>");
                sb.Append(ms + "</div>");
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Builds the toolbar for a button group. The user's permitted buttons are rendered as an HTML
    /// table, and the scripts linked to them through COM_ANCXB are emitted as click handlers, hide
    /// conditions or a double-click function. GetJson returns the same permitted buttons as a JSON
    /// array of id and description.
    /// </summary>
    public class ToolBar
    {
        /// <summary>
        /// cxidButtons maps each referenced script id to the comma-joined row indexes of the
        /// buttons that use it; str_cxlist lists those script ids in first-seen order, each
        /// followed by a comma. Both are rebuilt by every GetHtml call.
        /// </summary>
        Dictionary<string,string> cxidButtons;
        string str_cxlist;

        DataManager dm;

        public ToolBar(DataManager dm)
        {
            this.dm = dm;
        }

        // 增加记录方法
        private void AddList(string cxid, string anid)
        {
            // Empty ids are skipped. A first occurrence adds the id to str_cxlist and the map; a
            // repeat appends the index, so script 7 used by buttons 0 and 2 maps to '0,2' while
            // str_cxlist holds '7,' once.
            if (cxid != "")
            {
                if (!cxidButtons.ContainsKey(cxid))
                {
                    str_cxlist = str_cxlist + cxid + ",";
                    cxidButtons.Add(cxid, anid);
                }
                else
                {
                    string anidList = cxidButtons[cxid] + "," + anid;
                    cxidButtons.Remove(cxid);
                    cxidButtons.Add(cxid, anidList);
                }
            }
        }

        //  获取工具条代码
        public string GetHtml(string groupId, string pageType,string infoText, string wwwroot,string menuId,string userId)
        {
            // FL 1 selects the buttons for the query page type and FL 0 those for every other page
            // type.
            string flvalue = pageType=="查询"?"1":"0";

            // 按照权限构建匹配查询
            string sql = "";
            int i, j;
            // Same permission filter and cached button query as ToolBar2.GetHtml: unrestricted
            // buttons plus each GNID granted to the user on this menu.
            string react = "GNID IS NULL";
            if (userId != "" && userId != "0")
            {
                sql = "select a.GNID from COM_ASPSJGL_CXGNB a, COM_ASPSJGL_GNGWB b,COM_YHGWDZB c where a.ID = b.CXGNID and b.GWID = c.GangWei_ID and a.CDID = ? and c.RenYuan_ID = ?";
                foreach (DataRow row in dm.ExecuteTable(sql, new object[] { menuId, userId }).Rows)
                {
                    react = react + " or GNID='" + row[0].ToString() + "'";
                }
            }

            // 获取执行功能
            DataRow[] rows = DataCaching.GetDataTable(dm, "anbanzb", "select a.ID,b.ZID,a.FL,a.GNID,b.ANCX,a.CX,a.YCTJ,a.MR,a.MS,a.TB,a.LX from COM_ANB a, COM_ANZB b where b.ANID = a.ID", new object[0]).Select("ZID=" + groupId + " and FL=" + flvalue + " and (" + react + ")","ANCX ASC");
            StringBuilder sb = new StringBuilder();
            string id, cx, ms,tb;

            // xp1 and xp2 are the normal and hover looks of text-only buttons, switched by inline
            // mouse handlers; icon buttons call toolbarmouseover and toolbarmouseout from
            // toolbar.js instead.
            sb.AppendLine("<STYLE TYPE='text/css'>");
            sb.AppendLine(".xp1 { border-style: solid; border-width: 0px;}");
            sb.AppendLine(".xp2 { background-color: #adadd1; border-color: #000080; border-style: solid; border-width: 1px;}");
            sb.AppendLine("</STYLE>");
            sb.AppendLine("<script language=javascript src='" + wwwroot + "/Common6/Code/Scripts/toolbar.js'></script>");
            sb.Append("<div id='emToolBar' style='HEIGHT: 25px;width:100%; cursor:default;'>");
            sb.Append("<table height=24 width='100%' border='0' cellspacing='0' cellpadding='0'><tr><td>");
            sb.Append("<table width='100%' border='0' cellspacing='0' cellpadding='0'><tr><td>");
            sb.Append("<table border='0' cellspacing='0' cellpadding='0'><tr valign='middle'><td>");
            sb.Append("</td>");

            // 逐行解释某个工具条内容
            j = rows.Length;
            str_cxlist = "";
            cxidButtons = new Dictionary<string, string>();
            // Maps 'b<button id>' to the button's row index, the same index used in the TD, button
            // and onclick names. The dummy entry a lets each real entry start with a comma, e.g.
            // var buttonsObject={a:{},'b12':'0'}.
            string buttons = "var buttonsObject={a:{}";
            for (i = 0; i < j; i++)
            {
                id = rows[i]["id"].ToString();
                // The CX, YCTJ and MR columns may each hold a COM_ANCXB id, and each registers
                // this button's index.
                AddList(rows[i]["CX"].ToString(),i.ToString());
                AddList(rows[i]["YCTJ"].ToString(), i.ToString());
                AddList(rows[i]["MR"].ToString(), i.ToString());
                cx = rows[i]["CX"].ToString();
                ms = rows[i]["MS"].ToString();
                tb = rows[i]["TB"].ToString();
                buttons += ",'b" + id + "':'" + i.ToString() + "'";

                // An empty TB gives a text-only button; otherwise the icon file named in TB is
                // shown before the text. Both forms are followed by a separator cell named TD<i>s.
                if (tb == "")
                {
                    sb.Append("<td id='TD" + i.ToString() + "'><table id='button" + i.ToString() + "' height='22' border='0' ");
                    sb.Append("cellspacing='0' cellpadding='0' class='xp1' title='" + ms + "' ");
                    sb.Append("onMouseOver=\"javascript:this.className='xp2';this.style.cursor='default'\" ");
                    sb.Append("onclick='button"+i.ToString()+"_onclick();' onMouseOut=\"javascript:this.className='xp1';\" ");
                    sb.Append("style='font-size:9pt'><tr><td style='padding:2px;font-size:12px;' id='butdesc_"+id+"'>"+ms+"</td></tr></table>");
                    sb.Append("</td><td id='TD" + i.ToString() + "s' width='10' align='center'>");
                    sb.Append("<img src='" + wwwroot + "/Common6/Images/separate.gif'></td>");
                }
                else
                {
                    sb.Append("<td id='TD" + i.ToString() + "' style='padding:1px;'>");
                    sb.Append("<table id='button" + i.ToString() + "' height='22' border='0' cellspacing='0' cellpadding='0' class='xp1' ");
                    sb.Append("title='" + ms + "' onclick='button" + i.ToString() + "_onclick();' ");
                    sb.Append("onmouseover='toolbarmouseover(" + i.ToString() + ");' onmouseout='toolbarmouseout(" + i.ToString() + ");' ");
                    sb.Append("style='font-size:9pt'><tr><td valign='middle' align='center' width='22'>");
                    sb.Append("<img src='" + wwwroot + "/Common6/Images/" + tb + "'></td><td style='padding:2px;font-size:12px;' id='butdesc_" + id + "'>" + ms + "</td>");
                    sb.Append("</tr></table></td><td id='TD" + i.ToString() + "s' width='10' align='center'>");
                    sb.Append("<img src='" + wwwroot + "/Common6/Images/separate.gif'></td>");
                }
            }

            buttons += "}";
            sb.AppendLine("<script type='text/javascript'>");
            sb.AppendLine(buttons);

            // 处理菜单中的功能
            if (str_cxlist != "")
            {
                // str_cxlist without its last comma becomes the IN list, so '7,9,' gives ID in
                // (7,9). The rows come from the COM_ANCXB table cached under the key ancxb.
                rows = DataCaching.GetDataTable(dm, "ancxb", "select ID,CX,FL from COM_ANCXB", new object[0]).Select("ID in (" + str_cxlist.Substring(0, str_cxlist.Length - 1) + ")");
                j = rows.Length;
                for (i = 0; i < j; i++)
                {
                    id = rows[i]["id"].ToString();
                    cx = rows[i]["CX"].ToString();
                    // Indexes of every button that referenced this script.
                    string[] ids = cxidButtons[id].Split(new char[] { ',' });
                    flvalue = rows[i]["FL"].ToString();
                    switch (flvalue)
                    {
                        // Defines button<i>_onclick with CX as its body for each referencing
                        // button; a button with no FL 1 script gets no handler from this block.
                        case "1":
                            for (int k = 0; k < ids.Length; k++)
                            {
                                sb.AppendLine("function button" + ids[k] + "_onclick(){" + cx + "}");
                            }
                            break;
                        // CX is used as a condition; when it is true, the button cell and its
                        // separator cell, looked up with g, are hidden.
                        case "3":
                            for (int k = 0; k < ids.Length; k++)
                            {
                                sb.AppendLine("if (" + cx + ") { g('TD" + ids[k] + "').style.display='none';g('TD" + ids[k] + "s').style.display='none';}");
                            }
                            break;
                        // Defines DblFunction with CX as its body, once per referencing button.
                        case "6":
                            for (int k = 0; k < ids.Length; k++)
                            {
                                sb.AppendLine("function DblFunction() { " + cx + " } ");
                            }
                            break;
                    }
                }
            }
            sb.AppendLine("</script>");
            // Closes the nested tables and puts infoText right-aligned in the outer row.
            sb.Append("</tr></table></td><td align='right' style='font-size:9pt'>" + infoText + "</td></tr></table></td></tr></table></div>");
            return sb.ToString();
        }

        //  获取包含工具条信息的Json数据包
        public string GetJson(string groupId, string pageType, string menuId, string userId)
        {
            // Uses the same page-type rule and permission filter as GetHtml.
            string flvalue = pageType == "查询" ? "1" : "0";

            // 按照权限构建匹配查询
            string sql = "";
            int i,j;
            string react = "GNID IS NULL";
            if (userId != "" && userId != "0")
            {
                sql = "select a.GNID from COM_ASPSJGL_CXGNB a, COM_ASPSJGL_GNGWB b,COM_YHGWDZB c where a.ID = b.CXGNID and b.GWID = c.GangWei_ID and a.CDID = ? and c.RenYuan_ID = ?";
                foreach (DataRow row in dm.ExecuteTable(sql, new object[] { menuId, userId }).Rows)
                {
                    react = react + " or GNID='" + row[0].ToString() + "'";
                }
            }

            // 获取执行功能
            DataRow[] rows = DataCaching.GetDataTable(dm, "anbanzb", "select a.ID,b.ZID,a.FL,a.GNID,b.ANCX,a.CX,a.YCTJ,a.MR,a.MS,a.TB,a.LX from COM_ANB a, COM_ANZB b where b.ANID = a.ID", new object[0]).Select("ZID=" + groupId + " and FL=" + flvalue + " and (" + react + ")", "ANCX ASC");
            StringBuilder sb = new StringBuilder();

            // Produces e.g. [{"id":"5","desc":"Save"}]. Only MS goes through ConvertToJson; the id
            // is written as it is. No matching buttons gives [].
            j = rows.Length;

            sb.Append("[");
            for (i = 0; i < j; i++)
            {
                if (i != 0) { sb.Append(","); }
                sb.Append("{\"id\":\"" + rows[i]["id"].ToString() + "\",\"desc\":\"" + StringHelper.ConvertToJson(rows[i]["MS"].ToString())+"\"}");
            }
            sb.Append("]");
            
            return sb.ToString();
        }
    }
}
