/*
 * Expands expressions with tags written as <#name.param#>, which may be nested. Each tag resolves
 * to text from system time, session, request, module state, config, control values, a bound data
 * row, values stored through AddValue, or scalar database queries. ReplaceExpression scans the
 * string and keeps one buffer for each nesting depth. At each closing mark it resolves the inner
 * buffer through ReplaceTag and appends the result to the enclosing buffer. A request value nested
 * inside an SQL tag becomes a ? parameter for that SQL tag, or has its quotes doubled when it sits
 * inside a longer string literal. BusinessDataRow and AddValue must be set before expansion for
 * COLVAL and SEARCH tags to resolve.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace altaTec
{
    public class ValueTagManager
    {
        /// <summary>
        /// Supplies the session, request, module state, edit controls and the two database
        /// operators that the tags read from.
        /// </summary>
        private InstanceManager instance;

        /// <summary>
        /// The row that COLVAL tags read from; while it is unset they yield an empty string.
        /// </summary>
        private DataRow businessDataRow;
        private DataRow dataRow;

        /// <summary>
        /// Named values such as "search"; the dictionary is created on the first AddValue, so it is
        /// null until then.
        /// </summary>
        private Dictionary<string, string> values;

        public ValueTagManager(InstanceManager instance)
        {
            this.instance = instance;
        }

        public DataRow BusinessDataRow
        {
            set
            {
                this.businessDataRow = value;
            }
        }
        public DataRow DataRow
        {
            set
            {
                this.dataRow = value;
            }
        }

        /// <summary>
        /// Inserts or overwrites, so a repeated key keeps its last value.
        /// </summary>
        public void AddValue(string key, string value)
        {
            if (values == null)
            {
                values = new Dictionary<string, string>();
            }
            if (!values.ContainsKey(key))
            {
                values.Add(key, value);
            }
            else
            {
                values[key] = value;
            }
        }

        /// <summary>
        /// Returns dft when nothing has been added yet or the key is missing; TryGetValue sets
        /// value to null on a miss, which is why dft is assigned again.
        /// </summary>
        public string GetValue(string key, string dft)
        {
            string value;
            value = dft;
            if (values != null && !values.TryGetValue(key, out value))
            {
                value = dft;
            }
            return value;
        }

        /// <summary>
        /// defaultFunction is put in front of any tag name without a dot: with "STATE",
        /// &lt;#vr#&gt; resolves as STATE.vr. For example, "a&lt;#REQUEST.x#&gt;b" with x=5 gives
        /// "a5b".
        /// </summary>
        public string ReplaceExpression(string expression, string defaultFunction)
        {
            int i, len;
            Int16 inx = 0;
            // context[0] collects the output, and context[d] holds the text of the tag open at
            // depth d, so tags may nest at most five levels.
            string[] context = { "", "", "", "", "", "" };
            // args[d] is recreated at each opening mark, so parameters never carry over between
            // sibling tags at the same depth.
            List<object>[] args = new List<object>[context.Length];   // 各层 SQL 标签的参数值
            string pian;
            string fun;
            string value;

            len = expression.Length;
            // The padding space lets Substring(i, 2) and expression[i + 2] read past the last real
            // character.
            expression += " ";
            inx = 0;
            if (len == 0)
            {
                return "";
            }
            for (i = 0; i < len; i++)
            {
                pian = expression.Substring(i, 2);
                if (pian == "<#")
                {
                    // Skips the second character of the opening mark after stepping one level
                    // deeper.
                    inx++;
                    args[inx] = new List<object>();
                    i++;
                }
                else if (pian == "#>")
                {
                    inx--;
                    // After stepping out, context[inx + 1] holds the finished tag text; the prefix
                    // is added only when that text has no dot.
                    if (defaultFunction != "" && context[inx + 1].IndexOf(".") == -1)
                    {
                        fun = defaultFunction + "." + context[inx + 1];
                    }
                    else
                    {
                        fun = context[inx + 1];
                    }
                    // The ? parameters collected for this tag go to ReplaceTag, where only the SQL
                    // case uses them.
                    value = ReplaceTag(fun, args[inx + 1].ToArray());
                    // 客户端提交的请求值不拼入 SQL 标签的语句：紧贴的一对引号去掉，值作为参数 ? 传入；
                    // 夹在更长的字符串常量中时，单引号加倍，值留在常量内
                    if (inx > 0 && fun.ToUpper().StartsWith("REQUEST.") && context[inx].ToUpper().StartsWith("SQL."))
                    {
                        // A quote directly before and directly after the request tag, as in
                        // id='<#REQUEST.id#>', is dropped on both sides: the buffer loses its
                        // trailing quote and i skips the quote that follows #>.
                        if (context[inx].EndsWith("'") && expression[i + 2] == '\'')
                        {
                            context[inx] = context[inx].Remove(context[inx].Length - 1);
                            i++;
                        }
                        // An even number of pieces means an odd number of quotes, so the value
                        // sits inside an open literal and is escaped rather than passed as a
                        // parameter. For example, "like 'a" splits into 2 pieces, so the value is
                        // escaped, while "id=" (its quote already removed) splits into 1 piece, so
                        // the value becomes a parameter.
                        if (context[inx].Split('\'').Length % 2 == 0)
                        {
                            value = value.Replace("'", "''");
                        }
                        else
                        {
                            args[inx].Add(value);
                            value = "?";
                        }
                    }
                    // The resolved value joins the enclosing buffer, and the inner buffer is
                    // cleared for the next tag at that depth.
                    context[inx] += value;
                    context[inx + 1] = "";
                    // Skips the '>' of the closing mark.
                    i++;
                }
                else
                {
                    // An ordinary character goes to the buffer of the current depth.
                    context[inx] += pian.Substring(0, 1);
                }
            }//for
            // Text of a tag that is never closed stays in its deeper buffer and is not returned.
            return context[0];
        }
        /// <summary>
        /// Only the text before the first dot, upper-cased, picks the case; the rest is the
        /// argument and may hold further dots. Unknown names are looked up in COM_XTBL.
        /// </summary>
        public string ReplaceTag(string param, params object[] args)
        {
            int x;
            string fun;
            string tagValue = "";
            string en;
            object result = null;
            x = param.IndexOf(".");
            if (x != -1)
            {
                fun = param.Substring(0, x).ToUpper();
                param = param.Substring(x + 1);
            }
            else
            {
                fun = param.ToUpper();
            }
            switch (fun)
            {
                case "系统当年":
                    // The Chinese-named cases give the current year, the date, the month without a
                    // leading zero (for example 3 for March) and the time to the minute.
                    tagValue = DateTime.Today.Year.ToString();
                    break;
                case "系统当日":
                    tagValue = DateTime.Today.ToString("yyyy-MM-dd");
                    break;
                case "系统当月":
                    tagValue = DateTime.Today.Month.ToString();
                    break;
                case "系统时间":
                    tagValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    break;
                case "系统姓名":
                    tagValue = instance.Context.Session["usercnname"].ToString();
                    break;
                case "DATETIME":
                    // param is a .NET date format string, so DATETIME.yyyyMMdd gives the current
                    // date in that pattern.
                    tagValue = DateTime.Now.ToString(param);
                    break;
                case "PRIMARYKEY":
                    tagValue = instance.Program.PrimaryKey;
                    break;
                case "VAR":    // 模块内部临时变量 变量字符串以,隔开
                    tagValue = "";
                    // The state value "vr" holds the module's temporary variables, and the one
                    // named by param is picked from it through StringHelper.GetParamValue.
                    en = instance.GetStateValue("vr");
                    if (en != "")
                    {
                        tagValue = StringHelper.GetParamValue(en, param);

                    }
                    break;
                case "GETDEPTID":
                    string[] ps = param.Split(',');    //第一个是综合部门  第二个参数是人员id
                    // param must contain a comma. Without a person ID the result is empty; without
                    // a department code the person's department comes from com_yhb, otherwise from
                    // com_yhb_zz for that code and that person.
                    if (ps[1] == "")
                    {
                        tagValue = "";
                    }
                    else
                    {
                        if (ps[0] == "")
                        {
                            result = instance.SystemDbOperator.ExecuteScalar("select suoshukeshi_id from com_yhb where id='" + ps[1].Replace("'", "''") + "'");
                        }
                        else
                        {
                            result = instance.SystemDbOperator.ExecuteScalar("select keshi_id from com_yhb_zz where zzdm='" + ps[0].Replace("'", "''") + "' and renyuan_id='" + ps[1].Replace("'", "''") + "'");
                        }
                        if (result != null)
                        {
                            tagValue = result.ToString();
                        }
                        else
                        {
                            tagValue = "";
                        }
                    }
                    break;
                case "OR":
                    {
                        ps = param.Split(',');
                        // Gives the first non-empty comma-separated item, so OR.,,x,y gives x;
                        // when every item is empty, the result is empty.
                        for (int psinx = 0; psinx < ps.Length; psinx++)
                        {
                            tagValue = ps[psinx];
                            if (tagValue != "")
                            {
                                break;
                            }
                        }

                        break;
                    }
                case "SQL":
                    // The statement is run with the args that ReplaceExpression collected from
                    // nested REQUEST tags for its ? placeholders; a null result becomes empty.
                    result = instance.BusinessDbOperator.ExecuteScalar(param, args);
                    if (result != null)
                    {
                        tagValue = result.ToString();
                    }
                    else
                    {
                        tagValue = "";
                    }
                    break;
                case "SESSION":
                    // When param has a comma, StringHelper splits it into the session key and a
                    // fallback that is used when the session entry is missing; without a comma the
                    // fallback is empty.
                    if (param.Contains(","))
                    {
                        en = StringHelper.GetRightString(param, ",");
                        param = StringHelper.GetLeftString(param, ",");
                    }
                    else
                    {
                        en = "";
                    }
                    if (instance.Context.Session[param] == null)
                    {
                        tagValue = en;
                    }
                    else
                    {
                        tagValue = instance.Context.Session[param].ToString();
                    }


                    break;
                case "ORGID":
                    // A missing session entry yields "0" rather than an empty string.
                    tagValue = instance.Context.Session[param] == null ? "0" : instance.Context.Session[param].ToString();
                    break;

                case "STATE":
                    tagValue = instance.GetStateValue(param);
                    break;
                case "CFG":
                    tagValue = DataManager.GetConfigValue(param);
                    break;
                case "REQUEST":
                    // A missing request value yields an empty string.
                    tagValue = instance.Context.Request[param] ?? "";
                    break;
                case "RECORDID":
                    tagValue = instance.PrimaryKeyValue;
                    break;
                case "ELEVALID":
                    // Without controlValues, the value comes from the edit control found through
                    // EditControlIDIndex; with them, a missing key yields an empty string.
                    if(instance.controlValues==null){
                    tagValue = instance.EditControls[instance.EditControlIDIndex[param]].Value;
                    }else{
                        if(instance.controlValues.ContainsKey(param)){
                            tagValue=instance.controlValues[param];
                        }else{
                            tagValue="";
                        }
                    }
                    break;
                case "COLVAL":
                    tagValue = businessDataRow == null ? "" : businessDataRow[param].ToString();
                    break;
                case "SEARCH":
                    // Uses the value stored under "search" through AddValue, or 1=1 when none was
                    // set, so a WHERE clause stays valid.
                    tagValue = GetValue("search", "1=1");
                    break;
                //如果该条程序允许授权检索（isqueryauth)那么以授权人的id为条件值 否则以登陆的userid为条件值
                case "QUERYAUTH":
                    if (instance.QueryAuthUserID != "")
                    {
                        tagValue = instance.QueryAuthUserID;
                    }
                    else
                    {
                        tagValue = instance.CurrentUserID;
                    }
                    break;
                //系统变量包含系统内部定义的系统当年 系统当月 等 以及com_xtbl中预定义的信息 
                // 这里要求系统中定义的系统变量与信息标识不能同名
                case "检索条件":
                    // This case and the following named cases up to WWWROOT resolve to an empty
                    // string.
                    break;
                case "CONNAM":
                    break;
                case "VBS":
                    break;
                case "VBSEXE":
                    break;
                case "ELEVAL":
                    break;
                case "ELEID":
                    break;
                case "ELE":
                    break;
                case "PARVAL":
                    break;
                case "WWWROOT":
                    break;
                default:
                    // Any other name is looked up as an MS entry in COM_XTBL, with its quotes
                    // doubled; the BLM value found there names a session key whose value is
                    // returned, and the result stays empty when either lookup fails.
                    result = instance.SystemDbOperator.ExecuteScalar("Select BLM From COM_XTBL where MS='" + fun.Replace("'", "''") + "'");
                    if (result != null)
                    {
                        en = result.ToString();
                        if (instance.Context.Session[en] != null)
                        {
                            tagValue = instance.Context.Session[en].ToString();
                        }
                    }
                    break;
            }
            return tagValue;
        }
    }
}
