/*
 * Turns one configured form field into a value, a display text, an option list and HTML markup.
 * The field is described by a configuration row, and its data comes from an optional
 * business-table row. Init copies the configuration columns into fields and clears the caches.
 * After that, Value, Text, Items and TextItem each build SQL from the configured fields on first
 * use, run it on the business database (or on a DataManager named by the "db" parameter) and cache
 * the result. GetHtml emits editable or read-only markup for the control type; GetDisplayHtml
 * appends display-only markup to a StringBuilder. Calls to instr.FieldPopedom mask the value as
 * "******" or make it read-only, and nearly every member expects Init to have run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Text;
using System.Linq;
namespace altaTec
{
    public class ControlManager
    {
        /// <summary>
        /// Raw stored value of the mapped column, taken from the business row. It stays null when
        /// no row was given or no column is mapped (dyzd empty). Value prefers it over defaults and
        /// lookups, and GetHtml/GetDisplayHtml test it directly.
        /// </summary>
        string originalValue = null;
        /// <summary>
        /// Cache behind Value: null means "not computed yet". Each Init clears it, and the Value
        /// setter, GetValue, GetValueByText and SetValueByInkage fill it directly.
        /// </summary>
        string controlValue = null;
        /// <summary>
        /// Cache behind Text, with the same null-means-uncomputed rule as controlValue. It is reset
        /// by both Init overloads.
        /// </summary>
        string controlText = null;
        /// <summary>
        /// Semicolon-separated "name:value" list from the SX column, read by GetParamValue (for
        /// example "db", "tablename", "size", "unique" and "ro_cond").
        /// </summary>
        string paramString;
        DataRow configurationRow = null;
        /// <summary>
        /// Numeric-string code from kjlx that selects the branch in Text, GetHtml and
        /// GetDisplayHtml. GetHtml may rewrite it to "1" when "notallowedtomodify" applies.
        /// </summary>
        string controlType;
        string controlDefatuleValue;
        /// <summary>
        /// 控件的只读状态
        /// </summary>
        string controlReadonly;
        /// <summary>
        /// Expression from qzzd. Depending on its shape it is used as a select-list column, a comma
        /// list of literal options ("v$t" or "v"), a business object id, or a numbering pattern for
        /// GetBH. The Value getter and case "39" of GetHtml can overwrite it.
        /// </summary>
        string getDataField;
        /// <summary>
        /// Raw qzzdtj text. It can be a SQL where-condition, contain "items:"/"value:" segments,
        /// start with "js", or hold "&lt;#...#&gt;" references that GetRelation scans.
        /// </summary>
        string getDataFieldCondition;
        /// <summary>
        /// Column (gxzd) that holds the stored code when getDataField holds the display text. When
        /// it is non-empty, Text looks the text up by code, and GetRelSql selects both columns.
        /// </summary>
        string updateField;
        /// <summary>
        /// Right part of valueField, i.e. the column name read from business rows. It is empty when
        /// valueField is empty, which makes Value take its query-driven branch.
        /// </summary>
        string field;
        string controlDescription;
        bool isHidden;
        bool allowNull;
        /// <summary>
        /// Left part of valueField, i.e. the table GetRelSql uses when the option column is the
        /// stored column itself.
        /// </summary>
        string table;
        /// <summary>
        /// Cache for Items, cleared by both Init overloads.
        /// </summary>
        IList<Item> items = null;
        /// <summary>
        /// Cache for TextItem. It is cleared only by the two-row Init, so rebinding with
        /// Init(DataRow) keeps the previous lookup.
        /// </summary>
        Item textItem = null;
        string controlId;
        InstanceManager instr;
        /// <summary>
        /// Cached expansion of getDataFieldCondition. Once it is non-null (after the getter or
        /// setter ran), Items uses it in place of any "items:"/"itemssql" query, so the order of
        /// calls affects Items.
        /// </summary>
        string getDataFieldConditionSql = null;
        string valueField;
        string controlStyle;
        /// <summary>
        /// Display-only flag set by callers. When true, Value does not apply the configured default
        /// to an empty field.
        /// </summary>
        bool display = false;
        string dataType;
        string businessObjectId;
        bool allowAccess;
        /// <summary>
        /// 0 means field read permission has not been asked yet; 1 means allowAccess holds the
        /// cached answer.
        /// </summary>
        int getAllowAccess = 0;
        /// <summary>
        /// Page mode set through PageType. Value, GetHtml and GetRelSql test 0, and GetRelSql
        /// switches to the list's default condition and "filter" logic on 1.
        /// </summary>
        int pageType = 0;
        string programId;
        string menuId;
        string tableName;
        /// <summary>
        /// Scratch table name shared by Value, Text, GetRelSql and GetValueByText. Each of them
        /// assigns it before building its FROM clause.
        /// </summary>
        string tempTable;
        /// <summary>
        /// Cached instr.FieldPopedom.FieldPermission result, where -1 means not fetched. Readonly
        /// treats 1 as editable subject to zdxs/ro_cond, and 0 or 2 as read-only. Value skips
        /// defaults when it is 2.
        /// </summary>
        private int getAllowEdit = -1;
        private string businessObjectId46;
        /// <summary>
        /// Pairs parsed from extAttr by Init: entries split on ';', and only entries containing ':'
        /// are kept.
        /// </summary>
        Dictionary<string, string> properies = new Dictionary<string, string>();
        string columnHead;
        string groupName;
        /// <summary>
        /// The template strings below are filled lazily from instr.ControlTemplates on first use
        /// and then reused by this instance.
        /// </summary>
        string textTemplate;
        string textareaTemplate;
        string textReadonlyTemplate;
        string textareaReadonlyTemplate;
        string combotextTemplate;
        /// <summary>
        /// Prefix placed before the field name in the generated name attribute so several programs
        /// on one page do not collide.
        /// </summary>
        string multiProgramKey="";
        /// <summary>
        /// Fixed at construction from whether the instance has control templates. GetHtml uses it
        /// to choose template-based markup over the built-in HTML.
        /// </summary>
        bool existTemplates;
        /// <summary>
        /// When set, GetHtml emits the alternative "box"/combobox markup that shows
        /// ControlDescription as a placeholder.
        /// </summary>
        bool searchUi;
        string ext_properies;
        /// <summary>
        /// Only captures the instance and its ids; a configuration must still be loaded through
        /// Init before other members are used.
        /// </summary>
        public ControlManager(InstanceManager instr)
        {
            this.instr = instr;
            programId = instr.ProgramID;
            menuId = instr.MenuID;
            existTemplates = instr.ControlTemplates != null;
        }
        public int PageType { set { pageType = value; } }
        /// <summary>
        /// Reads a pair parsed from extAttr during Init and returns def when the name is absent.
        /// Keys are matched exactly, so lookups are case-sensitive.
        /// </summary>
        public string GetDicPropertyValue(string name, string def)
        {
            string _result = def;
            if (properies.ContainsKey(name))
            {
                _result = properies[name];
            }
            return _result;
        }
        /// <summary>
        /// Loads configuration and data for one control by itself. The configuration row comes from
        /// com_aspsjgl_cb filtered by ProgramID and the caller's condition, and its dyzd column
        /// names the "table.column" to read. That column is fetched for the record whose program
        /// primary key equals PrimaryKeyValue, with quotes doubled by SqlText. Both queries must
        /// return a row, because Rows[0] on an empty table throws.
        /// </summary>
        public void Init(string PrimaryKeyValue, string condition)
        {
            DataTable table = instr.SystemDbOperator.ExecuteTable("select * from com_aspsjgl_cb where cxid=" + ProgramID + " and (" + condition + ")");
            // A local that shadows the field of the same name; the field itself is set by the Init
            // call below.
            string valueField = table.Rows[0]["dyzd"].ToString();
            string sql = "select " + valueField + " from " + StringHelper.GetLeftString(valueField) + " where " + instr.Program.PrimaryKey + "='" + SqlText(PrimaryKeyValue) + "'";
            DataTable businessTable = instr.BusinessDbOperator.ExecuteTable(sql);
            Init(businessTable.Rows[0], table.Rows[0]);
        }
        /// <summary>
        /// Binds this instance to one configuration row and resets every cache and lazily computed
        /// value. One ControlManager can therefore be reused for each control in turn. The business
        /// row only supplies originalValue; pass null for a new record.
        /// </summary>
        public void Init(DataRow businessDataRow, DataRow configurationRow)
        {
            this.configurationRow = configurationRow;
            controlValue = null;
            controlText = null;
            controlId = configurationRow["KJID"].ToString();
            paramString = configurationRow["SX"].ToString();
            controlType = configurationRow["kjlx"].ToString();
            controlDefatuleValue = configurationRow["mrz"].ToString();
            getDataField = configurationRow["qzzd"].ToString(); //取值字段
            controlReadonly = configurationRow["zdxs"].ToString();
            getDataFieldCondition = configurationRow["QZZDTJ"].ToString();
            controlDescription = configurationRow["KJMS"].ToString();
            updateField = configurationRow["gxzd"].ToString();
            // Every per-control cache is cleared here so values from the previous configuration
            // row cannot leak into the next control.
            getDataFieldConditionSql = null;
            valueField = configurationRow["dyzd"].ToString(); //对应字段
            isHidden = (configurationRow["YC"].ToString() == "1");
            allowNull = (configurationRow["YXWK"].ToString() == "1");
            controlStyle = configurationRow["YS"].ToString();
            dataType = configurationRow["qzzdlx"].ToString(); //取值字段类型
            businessObjectId = configurationRow["QZZD"].ToString();
            groupName = configurationRow["BQMC"].ToString();
            getAllowAccess = 0;
            tableName = null;
            valueSql = null;
            textItem = null;
            businessObjectId46 = null;
            getAllowEdit = -1;
            // dyzd is expected as "table.column". For example "orders.amount" gives table "orders"
            // and field "amount", and the business row must then contain an "amount" column.
            if (valueField != "")
            {
                field = StringHelper.GetRightString(valueField);
                table = StringHelper.GetLeftString(valueField);
                if (businessDataRow == null)
                {
                    originalValue = null;
                }
                else
                {
                    originalValue = businessDataRow[field].ToString();
                }
            }
            else
            {
                field = "";
                table = "";
                originalValue = null;
            }
            ext_properies = configurationRow["extAttr"].ToString();
            // For example "a:1;b;c:2" keeps "a:1" and "c:2", while "b" is dropped for lacking ':'.
            // Two entries that yield the same key make ToDictionary throw ArgumentException, which
            // aborts Init.
            properies = ext_properies.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(p => p.IndexOf(":") != -1).ToDictionary(p => StringHelper.GetLeftString(p, ":"), p => StringHelper.GetRightString(p, ":"));
            items = null;
        }

        /// <summary>
        /// Rebinds the already loaded configuration to another business row, for example the next
        /// row of a list. Only value, text, originalValue and Items are reset. Permission caches,
        /// tableName, valueSql, textItem and the expanded condition are kept.
        /// </summary>
        public void Init(DataRow row)
        {
            controlValue = null;
            controlText = null;
            if (valueField != "")
            {
                if (row==null)
                {
                    originalValue = null;
                }
                else
                {
                    originalValue = row[field].ToString();
                }
            }
            else
            {
                originalValue = null;
            }
            items = null;
        }
        public bool AllowAccess
        {
            // Asks for read permission once per configuration (Init resets getAllowAccess) and
            // reuses the answer afterwards.
            get {
                if (getAllowAccess == 0)
                {//字段权限
                    allowAccess = instr.FieldPopedom.AllowRead(FieldName);
                    getAllowAccess = 1;
                }
                return allowAccess;
            }
        }
        public bool SearchUi
        {
            set { searchUi = value; }
            get { return searchUi; }
        }

        public bool Display { set { display = value; } get { return display; } }
        public string DefatuleValue { set { controlDefatuleValue = value; } get { return controlDefatuleValue; } }
        public bool IsHidden { get { return isHidden; } }
        public string ParamString { get { return paramString; } }
        public string BusinessObjectID { get { return businessObjectId; } }

        /// <summary>
        /// An empty result means no explicit table was configured; callers then derive table names
        /// from their SQL through GetTableNameFromSQL.
        /// </summary>
        public string TableName
        {
            get
            {
                // Cached on first read; Init sets tableName back to null so the next configuration
                // is parsed again.
                if (tableName == null)
                {
                    tableName = StringHelper.GetParamValue(paramString, "tablename");
                }
                return tableName;

            }
        }
        public bool AllowNull { get { return allowNull; } }
        public string GetDataField { set { getDataField = value; } get { return getDataField; } }
        public string MultiProgramKey { set { multiProgramKey = value; } }    
        public string ValueField { get { return valueField;} }
        public string FieldName { get { return field; } }
        public string ControlDescription { set { controlDescription = value; } get { return controlDescription; } }
        public string ControlID { set { controlId = value; } get { return controlId; } }
        public string ControlType { set { controlType = value; } get { return controlType; } }
        public string DataType { get { return dataType; } }
        /// <summary>
        /// Derived from Readonly, which consults permissions and ro_cond; it is not the raw zdxs
        /// value stored in controlReadonly.
        /// </summary>
        public string ControlReadonly { get { if (!Readonly) { return "0"; } return "1"; } }
        public string GetDataFieldCondition { set { getDataFieldCondition = value; } get { return getDataFieldCondition; } }
        public string UpdateField { get { return updateField; } }
        public string ControlStyle { set { controlStyle = value; } get { return controlStyle; } }
        public string GroupName { set { groupName = value; } get { return groupName; } }
        public string ProgramID { set { programId = value; } get { return programId; } }
        /// <summary>
        /// Looks up one "name:value" entry in paramString and returns defaultValue (which may be
        /// null) when the name is absent. The first match wins and matching is case-sensitive.
        /// </summary>
        public string GetParamValue(string paramName, string defaultValue)
        {
            // Wrapping with ';' lets the first and last entries match like middle ones. For
            // example, with "size:5;db:x" and name "db", ";db:" is found at 7, the value starts at
            // 7+2+2=11 and ends at the closing ';' at 12, giving "x".
            string paramString = ";" + this.paramString + ";";
            int index = paramString.IndexOf(";" + paramName + ":");
            string paramValue = defaultValue;
            if (index != -1)
            {
                index = index + paramName.Length + 2;
                paramValue = paramString.Substring(index, paramString.IndexOf(";", index) - index);
            }
            return paramValue;
        }

        string valueSql;
        public string ValueSql
        {
            // The "valuesql" parameter is read and expanded once per Init. When it is absent the
            // cache holds the expansion of "", so GetValueDataSql falls back to the "value:"
            // segment.
            get
            {
                if (valueSql == null)
                {
                    valueSql = GetParamValue("valuesql", "");
                    valueSql = instr.Tag.ReplaceExpression(valueSql, "EleValId");
                }
                return valueSql;
            }
        }
        /// <summary>
        /// 通过联动查询设置控件的值
        /// </summary>
        /// <param name="sql"></param>
        public void SetValueByInkage(string sql)
        {
            // Fills Value and Text from the first row of a caller-supplied linkage query. Column 0
            // is the text, and column 1 (when present) is the value; otherwise the text doubles as
            // value. An empty result clears both, and because the setters fill the caches, Value
            // and Text will not recompute afterwards.
            DataTable innerTable;
            // A non-empty "db" parameter sends the query to that named database instead of the
            // business database; Items, TextItem and GetValue make the same choice.
            string db = StringHelper.GetParamValue(paramString, "db");
            if (db == "")
            {
                innerTable = instr.BusinessDbOperator.ExecuteTable(sql);
            }
            else
            {
                DataManager manager = new DataManager(db);
                innerTable = manager.ExecuteTable(sql);
            }
            int columnCount = innerTable.Columns.Count;
            if (innerTable.Rows.Count != 0)
            {
                string _Text = innerTable.Rows[0][0].ToString();
                this.Value = columnCount == 1 ? _Text : innerTable.Rows[0][1].ToString();
                this.Text = _Text;
            }
            else
            {
                this.Value = "";
                this.Text = "";
            }
        }

        /// <summary>
        /// 取控件值
        /// </summary>
        public string Value
        {//取控件值
            // Computes the value once and caches it. Without read permission the value is
            // "******". With no mapped column it comes from a query; with a mapped column it is
            // the original value, possibly replaced by the configured default (mrz), a TextItem
            // lookup or a generated number from GetBH.
            get
            {
                if (controlValue == null)
                {
                    if (!AllowAccess)
                    {
                        controlValue = "******";
                        return "******";
                    }
                    // The cache is set to "" before any lookups, so a re-entrant read during the
                    // work below sees an empty value instead of recomputing.
                    controlValue = "";
                    if (field == "")
                    {
                        // No mapped column: the value is read from the table(s) behind the
                        // condition, using the expanded qzzdtj as the where clause.
                        string condition = GetDataFieldConditionSql;
                        if (TableName == "")
                        {
                            tempTable = GetTableNameFromSQL(condition);
                        }
                        else
                        {
                            tempTable = TableName;
                        }
                        // The second column is either updateField or getDataField aliased as u, so
                        // Rows[0][1] always exists. For example getDataField "t.name" with
                        // updateField "" selects "t.name,t.name as u".
                        DataTable innerTable = instr.BusinessDbOperator.ExecuteTable("select " + getDataField + "," + (updateField == "" ? getDataField + " as u" : updateField) + " from " + tempTable + " where " + condition);
                        // Only text boxes (type "1") take the query result. Every other type, and
                        // an empty result, keeps value "" and uses it as text too.
                        if (innerTable.Rows.Count != 0 && controlType == "1")
                        {
                            controlValue = innerTable.Rows[0][1].ToString();
                            controlText = innerTable.Rows[0][0].ToString();
                        }
                        else
                        {
                            controlText = controlValue;
                        }
                    }
                    else
                    {
                        // A stored non-empty value is kept unless the override below applies.
                        if (originalValue != null && originalValue != "")
                        {
                            controlValue = originalValue;
                            // Because && binds tighter than ||, the default replaces the value
                            // when the first group all holds, or when the "default" parameter is
                            // "1" on an edit page and AllowEditValue is not 2. The first group
                            // needs an empty value, so with a non-empty original only the second
                            // group can apply.
                            if (!display && controlValue == "" && controlType != "140" && controlType != "141"
                                || GetParamValue("default", "0") == "1" && pageType == 0//pageType=0为编辑页面
                                && AllowEditValue != 2
                                )
                            {
                                controlValue = instr.Tag.ReplaceExpression(controlDefatuleValue, "");//仅当字段取值为空且控件不是只显，控件不是只显
                            }
                        }
                        else
                        {
                            // Defaults apply only when the permission value is not 2; otherwise
                            // the empty value stays empty.
                            if (AllowEditValue != 2)//仅当字段允许编辑时，才设置默认值
                            {
                                // Display-only controls and the file types "140"/"141" never
                                // receive the mrz default, since it is expanded through instr.Tag
                                // instead.
                                if (!display && controlType != "140" && controlType != "141")
                                {
                                    controlValue = instr.Tag.ReplaceExpression(controlDefatuleValue, "");
                                }
                                // Precedence groups this as empty value AND ((type 1, 4 or 12 AND
                                // a condition without "js") OR a "valuesql" parameter). In that
                                // case the first non-empty lookup row from TextItem supplies the
                                // value.
                                if (controlValue == "" && ((
                                    controlType == "1" ||
                                    controlType == "4" ||
                                    controlType == "12") &&
                                    (GetDataFieldCondition != "" && !getDataFieldCondition.Contains("js")) || ValueSql != ""))
                                {
                                    //如果控件是下拉框类型或自动文本框类型
                                    controlValue = TextItem.Value;
                                }
                            }
                            else
                            {
                                controlValue = "";
                            }
                        }
                        // A field still empty at this point may be an auto-numbered field.
                        if (controlValue == "")
                        {
                            // Expressions inside getDataField are expanded into the field itself,
                            // so the expanded text is what GetBH and later calls see.
                            if (getDataField.IndexOf("<#") != -1)
                            {
                                getDataField = instr.Tag.ReplaceExpression(getDataField, "");
                            }
                            // A single pattern containing '#' (no comma list of options) is
                            // treated as a numbering pattern.
                            if (getDataField.IndexOf(",") == -1 && getDataField.IndexOf("#") != -1)
                            {

                                controlValue = GetBH();
                            }
                        }
                    }
                }
                return controlValue;
            }
            set { controlValue = value; }
        }     
        public string BusinessObjectID46
        {
            // getDataField expanded with the "EleValId" argument and cached until Init resets it.
            // Type "46" uses it as the business object id.
            get {if (businessObjectId46 == null)
                {
                    businessObjectId46 = instr.Tag.ReplaceExpression(getDataField, "EleValId");
                }
                return businessObjectId46;
            }
        }
        private string GetBH()
        {
            // Builds the next serial number for a pattern. The pattern may be given as
            // "tables;field;pattern", or alone, in which case it is searched in the mapped field
            // of the program's edit table.
            string numberPattern = getDataField;
            DateTime dt = DateTime.Now;
            int index;
            index = numberPattern.IndexOf(";");

            string fieldName;
            string tables;
            if (index != -1)
            {
                string[] parts = numberPattern.Split(';');
                tables = parts[0];
                fieldName = parts[1];
                numberPattern = parts[2];
            }
            else
            {
                fieldName = field;
                tables = instr.Program.EditTableName;
            }
            // After expansion, #YYYY#, #YY#, #MM# and #DD# become the current year, two-digit
            // year, month and day. The last '#...#' pair must then be the serial placeholder at
            // the very end of the pattern.
            numberPattern = instr.Tag.ReplaceExpression(numberPattern, "");
            numberPattern = numberPattern.Replace("#YYYY#", dt.Year.ToString());
            numberPattern = numberPattern.Replace("#YY#", dt.Year.ToString().Substring(2));
            numberPattern = numberPattern.Replace("#MM#", StringHelper.GetFullNumber(dt.Month, 2));
            numberPattern = numberPattern.Replace("#DD#", StringHelper.GetFullNumber(dt.Day, 2));
            index = numberPattern.LastIndexOf("#");
            // The serial width is the distance between the last two '#'. For example "NO-#0000#"
            // has '#' at 3 and 8, so serialLength = 8-3-1 = 4 and the prefix kept is "NO-" (9-4-2
            // = 3 characters).
            int serialLength = index - numberPattern.LastIndexOf("#", index - 1) - 1;
            numberPattern = numberPattern.Substring(0, numberPattern.Length - serialLength - 2);
            string serialWildcard = "";
            index = 0;
            while (index < serialLength)
            {
                serialWildcard += "_";
                index++;
            }
            // For "NO-#0000#" this asks for MAX(field) among values like 'NO-____', i.e. the
            // prefix followed by exactly four characters. Any qzzdtj condition is ANDed on.
            string sql = "Select MAX(" + fieldName + ") From " + tables + " where " + fieldName + " like '" + numberPattern + serialWildcard + "'";
            if (getDataFieldCondition != "")
            {
                sql = sql + " and " + getDataFieldCondition;
            }
            object o = instr.BusinessDbOperator.ExecuteScalar(sql);
            string strMaxValue = "";
            if (o != null && o != DBNull.Value)
            {
                strMaxValue = o.ToString();
            }
            // Numbering starts at 1 when no matching value exists or the maximum is NULL.
            int nextNumber = 1;
            if (strMaxValue != "") {
                // A stored value no longer than the serial width is parsed whole; otherwise its
                // last serialLength characters are taken. For example "NO-0041" gives "0041", so
                // the next number is 42. Non-digits there make int.Parse throw FormatException.
                if (strMaxValue.Length <= serialLength) {
                    nextNumber = int.Parse(strMaxValue) + 1;
                }
                else {
                    nextNumber = int.Parse(strMaxValue.Substring(strMaxValue.Length - serialLength)) + 1;
                }
            }
            
            // The prefix is joined with the number formatted by StringHelper.GetFullNumber at the
            // serial width, e.g. "NO-" plus 42 at width 4.
            strMaxValue = numberPattern + StringHelper.GetFullNumber(nextNumber, serialLength);
            return strMaxValue;
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL string literal; null passes
        /// through as null.
        /// </summary>
        static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// JavaScript-string-encodes first and then HTML-encodes, so the value can sit inside a
        /// quoted JS argument within an HTML attribute such as onclick.
        /// </summary>
        static string JsAttr(string value)
        {
            return HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(value));
        }
        public string Text
        {//取控件文本
            // Computes the display text from Value once and caches it. Object types ask
            // BusinessObjectManager for descriptions, dates and "format:(...)" styles are
            // formatted, and code-to-text lookups run through updateField or the literal "v$t"
            // list. Any exception is rethrown as a new Exception that carries ControlDescription
            // and only the original message.
            get
            {
                try
                {
                    if (controlText == null)
                    {
                        // Without read permission the text is masked exactly like Value.
                        if (!AllowAccess)
                        {
                            controlText = "******";
                            return "******";
                        }
                        if (Value != "")
                        {
                            if (controlType == "3")
                            {//要求获取的是对象类型
                                BusinessObjectManager bom = new BusinessObjectManager(instr, getDataField);
                                controlText = bom.GetDescription1(Value);
                            }
                            else if (ControlType == "46")
                            {//要求获取的是对象类型
                                string businessObjectId46 = this.BusinessObjectID46;
                                // When the expanded object id is empty, no lookup is made and
                                // controlText keeps its null value.
                                if (businessObjectId46 != "") {
                                    BusinessObjectManager bom = new BusinessObjectManager(instr, businessObjectId46);
                                    controlText = bom.GetDescription(Value);
                                }
                            }
                            else if (controlType == "45")
                            {//要求获取的是多对象类型
                                // Type "45": the value is a comma list of object keys. An entry
                                // "obj$key" names its own object and is shown as "object
                                // description:key description"; plain entries use the control's
                                // object. Results are joined with ',' in the same order as the
                                // keys.
                                BusinessObjectManager bom=new BusinessObjectManager(instr.SystemDataManager);
                                bom.ProgramInstance = instr;
                                string _Text = "";
                                string itemValue;
                                string[] values = Value.Split(',');
                                for (int i = 0; i < values.Length; i++)
                                {
                                    itemValue = values[i];
                                    if (itemValue.IndexOf("$") != -1)//带有程序代码
                                    {
                                        bom.ObjectID = StringHelper.GetLeftString(values[i], "$");
                                        bom.MenuID = null;
                                        _Text = _Text + (_Text != "" ? "," : "") + bom.Description + ":" + bom.GetDescription(StringHelper.GetRightString(values[i], "$"));
                                    }
                                    else
                                    {
                                        // A plain object id is used directly. A dotted
                                        // getDataField is a column rather than an object id, so
                                        // the first entry of the "objlist" parameter is used
                                        // instead.
                                        if (getDataField.IndexOf(".") == -1)
                                        {
                                            bom.ObjectID = getDataField;
                                        }
                                        else
                                        {
                                            bom.ObjectID = GetParamValue("objlist", "").Split(',')[0];
                                        }
                                        bom.MenuID = null;
                                        _Text = _Text + (_Text != "" ? "," : "") + bom.GetDescription(itemValue);
                                    }
                                }
                                controlText = _Text;
                            }
                            else if (controlType == "12")
                            {
                                // Without a "format" style the date is shown as yyyy-MM-dd.
                                // DateTime.Parse throws on an unparsable value, which surfaces as
                                // the wrapped definition error.
                                if (Value != "" && controlStyle.IndexOf("format") == -1)
                                {
                                    controlText = DateTime.Parse(Value).ToString("yyyy-MM-dd");
                                }
                                else
                                {
                                    controlText = Format(controlStyle, Value);
                                }
                            }
                            else if (controlType == "13")
                            {
                                if (Value != "" && controlStyle.IndexOf("format") == -1)
                                {
                                    controlText = DateTime.Parse(Value).ToString("yyyy-MM-dd HH:mm");
                                }
                                else
                                {
                                    controlText = Format(controlStyle, Value);
                                }
                            }
                            else
                            {
                                controlText = Format(controlStyle, Value);
                            }
                            // With updateField set, the text computed so far still holds the
                            // stored code or codes, and the real text is looked up by code.
                            if (updateField != "")
                            {//下拉框或自动文本框
                                DataTable datatable = null;
                                if (controlText.IndexOf(",") == -1)
                                {
                                    // These two fixed column pairs, department name by id and user
                                    // name by id, are served by DataCaching instead of running a
                                    // query.
                                    if (updateField.ToLower() == "com_ksb.keshi_id" && getDataField.ToLower() == "com_ksb.keshiming") 
                                    {
                                        controlText = DataCaching.GetOrgName(instr.SystemDataManager, controlText);
                                    }
                                    else if (updateField.ToLower() == "com_yhb.id" && getDataField.ToLower() == "com_yhb.xingming")
                                    {
                                        controlText = DataCaching.GetUserCnName(instr.SystemDataManager, controlText);
                                    }//如果该表达让加载时间过高，可以在基础应用增加这两个参数，
                                    else
                                    {
                                        if (TableName == "")
                                        {
                                            tempTable = GetTableNameFromSQL(getDataField);
                                        }
                                        else
                                        {
                                            tempTable = TableName;
                                        }
                                        // A configured value query (with its expanded condition)
                                        // is used for new or unmapped values, when "unique" is
                                        // "0", or for all_dict sources. Otherwise a plain lookup
                                        // by code without the condition is run.
                                        if (originalValue == null || originalValue == "" || field == "" || GetParamValue("unique", "") == "0" || getDataField.ToLower().Contains("all_dict"))
                                        {
                                            string sql = GetValueDataSql();
                                            if (sql == null)
                                            {
                                                // The fallback builds "select getDataField from
                                                // table where updateField='code'", plus " and " with
                                                // the expanded condition when qzzdtj is set.
                                                sql = "select " + getDataField + " from " + tempTable + " where " + updateField + "='" + SqlText(controlText) + "' " + (getDataFieldCondition == "" ? "" : " and " + GetDataFieldConditionSql);
                                            }
                                            else
                                            {
                                                sql = instr.Tag.ReplaceExpression(sql, "EleValId");
                                            }
                                            datatable = instr.BusinessDbOperator.ExecuteTable(sql);
                                        }
                                        else
                                        {
                                            datatable = instr.BusinessDbOperator.ExecuteTable("select " + getDataField + " from " + tempTable + " where " + updateField + "='" + SqlText(controlText) + "'");
                                        }
                                        // The first column of the first row is the text; a code
                                        // with no match yields an empty text.
                                        if (datatable.Rows.Count != 0)
                                        {
                                            controlText = datatable.Rows[0][0].ToString();
                                        }
                                        else
                                        {
                                            controlText = "";
                                        }
                                    }
                                }
                                else
                                {
                                    if (TableName == "")
                                    {
                                        tempTable = GetTableNameFromSQL(getDataField);
                                    }
                                    else
                                    {
                                        tempTable = TableName;
                                    }
                                    // Several codes: for example "3,7" becomes "in (?,?)" with
                                    // both codes passed as parameters. Texts are joined in the
                                    // order the database returns the rows, which may differ from
                                    // the order of the codes.
                                    string[] codes = controlText.Split(',');
                                    DataTable tableItems = instr.BusinessDbOperator.ExecuteTable("select " + getDataField + " from " + tempTable + " where " + updateField + " in (" + string.Join(",", codes.Select(c => "?")) + ")", codes);
                                    controlText = "";
                                    for (int i = 0; i < tableItems.Rows.Count; i++)
                                    {
                                        controlText = controlText + "," + tableItems.Rows[i][0].ToString();
                                    }
                                    if (controlText != "")
                                    {
                                        // The loop prefixes each text with ',', so the leading
                                        // comma is removed here.
                                        controlText = controlText.Substring(1);
                                    }
                                }
                            }
                            else if (getDataField.IndexOf("$") != -1)
                            {
                                // A literal option list such as "1$Yes,0$No" maps the value to the
                                // text after '$' in the first matching item. An item without '$'
                                // makes Substring(0,-1) throw, and the error is reported as a
                                // definition error.
                                int k;
                                foreach (string item in getDataField.Split(','))
                                {
                                    k = item.IndexOf("$");
                                    if (item.Substring(0, k) == Value)
                                    {
                                        controlText = item.Substring(k + 1);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            controlText = ""; ;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("控件[" + ControlDescription + "]定义错误：" + e.Message);
                }
                return controlText;
            }

            set { controlText = value; }
        }
        public string GetDataFieldConditionSql
        {
            get
            {
                // Expanded with the "EleValId" argument once and then cached. The setter lets
                // callers supply the expanded text directly, and Items then prefers it.
                if (getDataFieldConditionSql == null)
                {
                    getDataFieldConditionSql = instr.Tag.ReplaceExpression(getDataFieldCondition, "EleValId");
                }
                return getDataFieldConditionSql;
            }
            set
            {
                getDataFieldConditionSql = value;
            }
        }
        /// <summary>
        /// Returns the query from an "items:" segment of qzzdtj, ending at the next ';' or at the
        /// end. For example "items:select n,id from t;value:..." gives "select n,id from t".
        /// Without that segment it returns the "itemssql" parameter, or null.
        /// </summary>
        public string GetItemsDataSql()
        {
            int index = GetDataFieldCondition.IndexOf("items:");
            if (index == -1)
            {
                return GetParamValue("itemssql", null);
            }
            index = index + 6;
            return GetDataFieldCondition.Substring(index, (GetDataFieldCondition + ";").IndexOf(";", index) - index);
        }
        /// <summary>
        /// Returns the query used to resolve one value's text. The "valuesql" parameter wins;
        /// otherwise the "value:" segment of qzzdtj is used; null means neither exists, and callers
        /// fall back to GetRelSql.
        /// </summary>
        public string GetValueDataSql()
        {
            string dfc = ValueSql;
            if (dfc != "") {
                return dfc;
            }
            // The ';' is appended only to find the end of the last segment. The substring is taken
            // from the unmodified text, whose length covers the same range.
            dfc = GetDataFieldCondition + ";";
            int index = dfc.IndexOf("value:");
            if (index == -1)
            {
                return null;
            }
            index = index + 6;
            return GetDataFieldCondition.Substring(index, dfc.IndexOf(";", index) - index); ;
        }
        public string GetValueCondition()
        {
            // Same segment parsing as GetValueDataSql. Without a "value:" segment the raw,
            // unexpanded qzzdtj is returned whole.
            int index = GetDataFieldCondition.IndexOf("value:");
            if (index == -1)
            {
                return getDataFieldCondition;
            }
            index = index + 6;
            return GetDataFieldCondition.Substring(index, (GetDataFieldCondition + ";").IndexOf(";", index) - index); ;
        }

        /// <summary>
        /// Builds the option query behind Items, TextItem and GetValue. When the option column is
        /// the stored column itself, it returns its distinct existing values. Otherwise it returns
        /// getDataField (and updateField) from the referenced tables under the expanded condition.
        /// The result is always ordered by getDataField unless the text already contains "order".
        /// </summary>
        public string GetRelSql()
        {
            string sql = "";
            if (getDataField == valueField)
            {
                // On list pages (pageType 1) the list's default condition replaces qzzdtj; an
                // empty condition becomes "1=1" so the where clause stays valid.
                if (pageType == 1)
                {
                    sql = instr.DefaultCondition;
                    if (sql == "")
                    {
                        sql = "1=1";
                    }
                }
                else
                {
                    if (getDataFieldCondition != "")
                    {
                        sql = GetDataFieldConditionSql;
                    }
                    else
                    {
                        sql = "1=1";
                    }
                }
                if (TableName == "")
                {
                    tempTable = table;
                }
                else
                {
                    tempTable = TableName;
                }
                sql = "select distinct " + getDataField + " from " + tempTable + " where " + sql + " order by " + getDataField;
            }
            else
            {
                if (getDataFieldCondition != "")
                {
                    sql = " where " + GetDataFieldConditionSql;
                }
                else
                {
                    sql = " where 1=1";
                }
                // Without updateField the single column serves as both text and value. DISTINCT is
                // only added when the condition has no "order".
                if (updateField == "")
                {
                    if (TableName == "")
                    {
                        tempTable = GetTableNameFromSQL(getDataField + " " + tempTable + " " + sql);
                    }
                    else
                    {
                        tempTable = TableName;
                    }
                    sql = "select " + (sql.IndexOf("order", StringComparison.CurrentCultureIgnoreCase) == -1 ? "distinct " : "") + getDataField + " from " + tempTable + " " + sql;
                    // On list pages the "filter" parameter restricts options to values actually
                    // present in the list table under its default condition.
                    if (pageType == 1 && GetParamValue("filter", "0") == "1")
                    {
                        string listCondition = instr.DefaultCondition;
                        if (listCondition == "")
                        {
                            listCondition = "1=1";
                        }
                        sql = sql + " and " + getDataField + " in (select distinct " + field + " from " + instr.Program.ListTableName + " where " + listCondition + ")";
                    }
                }
                else
                {
                    // Table names are derived from both columns and the condition, unless a
                    // "tablename" parameter is configured.
                    if (TableName == "")
                    {
                        tempTable = GetTableNameFromSQL(getDataField + " " + updateField + " " + sql);
                    }
                    else
                    {
                        tempTable = TableName;
                    }
                    // Column order matters to the readers: column 0 is the text and column 1 the
                    // stored value.
                    sql = "select " + getDataField + "," + updateField + " from " + tempTable + " " + sql;
                    if (pageType == 1 && GetParamValue("filter", "0") == "1")
                    {
                        string listCondition = instr.DefaultCondition;
                        if (listCondition == "")
                        {
                            listCondition = "1=1";
                        }
                        sql = sql + " and " + updateField + " in (select distinct " + field + " from " + instr.Program.ListTableName + " where " + listCondition + ")";
                    }
                }
                // The test is a case-insensitive substring match, so any occurrence of "order" in
                // the text, even inside a table or column name, suppresses this clause.
                if (sql.IndexOf("order", StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    sql = sql + " order by " + getDataField;
                }
            }
            return sql;
        }
        /// <summary>
        /// 取控件选项1
        /// </summary>
        public IList<Item> Items
        {
            // Built once per Init. A getDataField containing ',' is a literal option list of
            // "value$text" or plain "value" entries. Otherwise rows of a query become items, with
            // column 0 as text and column 1 (when present) as value.
            get
            {
                if (items == null)
                {
                    items = new List<Item>();
                    string sql = "";
                    string dbName;
                    Item item = null;
                    if (getDataField.IndexOf(",") == -1)
                    {
                        string itemsSql = GetItemsDataSql();
                        if (itemsSql == null)
                        {
                            sql = GetRelSql();
                            sql = instr.Tag.ReplaceExpression(sql, "EleValId");
                        }
                        else
                        {
                            // Once GetDataFieldConditionSql has been read or set, its cached text
                            // replaces the items query. Reading Value or GetRelSql first therefore
                            // changes what Items runs.
                            if (getDataFieldConditionSql==null)
                            {
                                sql = instr.Tag.ReplaceExpression(itemsSql, "EleValId");
                            }
                            else
                            {
                                sql = instr.Tag.ReplaceExpression(getDataFieldConditionSql, "EleValId");
                            }
                        }
                        dbName = StringHelper.GetParamValue(paramString, "db");

                        DataTable innerTable;
                        if (dbName == "")
                        {
                            innerTable = instr.BusinessDbOperator.ExecuteTable(sql);
                        }
                        else
                        {
                            DataManager manager = new DataManager(dbName);
                            innerTable = manager.ExecuteTable(sql);
                        }
                        int columnCount = innerTable.Columns.Count;
                        for (int i = 0; i < innerTable.Rows.Count; i++)
                        {
                            // Rows whose first column is empty are skipped rather than producing
                            // blank options.
                            if (innerTable.Rows[i][0].ToString() != "")
                            {
                                item = new Item();
                                dbName = innerTable.Rows[i][0].ToString();
                                item.Value = columnCount == 1 ? dbName : innerTable.Rows[i][1].ToString();
                                item.Text = dbName;
                                items.Add(item);
                            }
                        }
                    }
                    else
                    {
                        string[] array = getDataField.Split(',');
                        int index;
                        for (int i = 0; i < array.Length; i++)
                        {
                            dbName = array[i];
                            index = dbName.IndexOf("$");
                            item = new Item();
                            if (index == -1)
                            {
                                item.Value = dbName;
                                item.Text = dbName;
                            }
                            else
                            {
                                item.Value = dbName.Substring(0, index);
                                item.Text = dbName.Substring(index + 1);
                            }
                            items.Add(item);
                        }
                    }
                    // An empty result still yields one blank item, so GetHtml's loops and index
                    // accesses always find at least one entry.
                    if (items.Count == 0)
                    {
                        item = new Item();
                        item.Text = "";
                        item.Value = "";
                        items.Add(item);
                    }
                }
                return items;
            }
        }//End Item
        /// <summary>
        /// 取控件选项2
        /// </summary>
        public Item TextItem
        {
            // Resolves one text/value pair through the value query, or GetRelSql when none is
            // configured. Every non-empty row overwrites the pair, so the last such row wins, and
            // no rows leave both empty. It is cached until the two-row Init clears it;
            // Init(DataRow) does not.
            get
            {
                if (textItem == null)
                {
                    textItem = new Item();
                    textItem.Value = "";
                    textItem.Text = "";
                    string sql = "";
                    string dbName;

                    string valueDataSql = GetValueDataSql();
                    if (valueDataSql == null)
                    {
                        sql = GetRelSql();
                    }
                    else
                    {
                        sql = valueDataSql;
                    }
                    sql = instr.Tag.ReplaceExpression(sql, "EleValId");

                    dbName = StringHelper.GetParamValue(paramString, "db");

                    DataTable innerTable;
                    if (dbName == "")
                    {
                        innerTable = instr.BusinessDbOperator.ExecuteTable(sql);
                    }
                    else
                    {
                        DataManager manager = new DataManager(dbName);
                        innerTable = manager.ExecuteTable(sql);
                    }

                    int columnCount = innerTable.Columns.Count;
                    for (int i = 0; i < innerTable.Rows.Count; i++)
                    {
                        if (innerTable.Rows[i][0].ToString() != "")
                        {
                            dbName = innerTable.Rows[i][0].ToString();
                            textItem.Value = columnCount == 1 ? dbName : innerTable.Rows[i][1].ToString();
                            textItem.Text = dbName;
                        }
                    }
                }
                return textItem;
            }
        }//End Item
        /// <summary>
        /// 通过列表框选中项取值和文本
        /// </summary>
        public void GetValue()
        {
            // Fills value and text from the first row of the value query (or the option query when
            // none exists). One column gives the same string for both; otherwise column 0 is the
            // text and column 1 the value. No rows leave both caches unchanged.
            string sql;
            string valueDataSql = GetValueDataSql();
            if (valueDataSql == null)
            {
                sql = GetRelSql();
            }
            else
            {
                sql = valueDataSql;
                // Only the configured value query is expanded here; GetRelSql output already
                // contains the expanded condition.
                sql = instr.Tag.ReplaceExpression(sql, "EleValId");
            }
            DataTable innerTable;
            string db = StringHelper.GetParamValue(paramString, "db");
            if (db == "")
            {
                innerTable = instr.BusinessDbOperator.ExecuteTable(sql);
            }
            else
            {
                DataManager manager = new DataManager(db);
                innerTable = manager.ExecuteTable(sql);
            }
            if (innerTable.Rows.Count != 0)
            {
                if (innerTable.Columns.Count == 1)
                {
                    controlValue = innerTable.Rows[0][0].ToString();
                    controlText = controlValue;
                }
                else
                {
                    controlValue = innerTable.Rows[0][1].ToString();
                    controlText = innerTable.Rows[0][0].ToString();
                }
            }
        }//End GetValue

        public string GetValueByText()
        {
            // Reverse lookup: finds the code (updateField) whose text column equals the current
            // Text. The result is stored as the value, and "" when nothing matches.
            if (TableName == "")
            {
                tempTable = GetTableNameFromSQL(getDataField);
            }
            else
            {
                tempTable = TableName;
            }
            DataTable innerTable = instr.BusinessDbOperator.ExecuteTable("select " + updateField + " from " + tempTable + " where " + getDataField + "='" + SqlText(Text) + "'");
            if (innerTable.Rows.Count != 0)
            {
                controlValue = innerTable.Rows[0][0].ToString();
            }
            else
            {
                controlValue = "";
            }
            return controlValue;
        }//End GetValueByText


        /// <summary>
        /// 是否存在关联数据
        /// </summary>
        public bool ExistRelationValue
        {
            // True when qzzdtj contains "<#" expression markers, i.e. the condition depends on
            // other values; GetRelation extracts the numeric ones.
            get { return getDataFieldCondition.IndexOf("<#") != -1; }
        }
        public bool ExistRoCondition
        {
            get
            {
                // True when a "ro_cond" parameter is configured; Readonly evaluates it.
                return GetXmlPropertyValue("ro_cond", "") != "";
            }
        }
        public string GetRelation()
        {
            // Collects the numeric ids inside "<#...#>" markers of qzzdtj and the "ro_cond"
            // parameter as a comma list. For example "a=<#12#> and b=<#user#>" yields "12".
            // GetHtml writes the result into the Relation attribute.
            string controlIds = "";
            string conditionText = getDataFieldCondition + GetXmlPropertyValue("ro_cond", "");
            if (conditionText != "")
            {
                int i = 1;
                while (true)
                {
                    int startIndex = conditionText.IndexOf("<#", i);
                    if (startIndex == -1)
                    {
                        break;
                    }
                    // Every "<#" must be closed by "#>"; otherwise endIndex is -1 and Substring
                    // throws.
                    int endIndex = conditionText.IndexOf("#>", startIndex);
                    string _controlId = conditionText.Substring(startIndex + 2, endIndex - startIndex - 2);
                    int _id;
                    if (int.TryParse(_controlId, out _id)) {
                        controlIds = controlIds + "," + _controlId;
                    }
                    // The search resumes just past the current "<#", so consecutive markers are
                    // each visited once.
                    i = startIndex + 2;
                }
            }
            if (controlIds != "")
            {
                controlIds = controlIds.Substring(1);
            }
            return controlIds;
        }

        public bool Readonly
        {
            // Field permission is fetched once. With permission 1, zdxs "0" means editable, and
            // otherwise a "ro_cond" expression that evaluates to "True" marks the control
            // read-only. Permissions 0 and 2 are read-only, and any other value is editable.
            get
            {
                if (getAllowEdit == -1)
                {
                    getAllowEdit = instr.FieldPopedom.FieldPermission(FieldName, ControlID);
                }
                if (getAllowEdit == 1)
                {//可编辑
                    if (controlReadonly == "0")
                    {
                        return false;
                    }
                    string readonlyCondition = GetXmlPropertyValue("ro_cond", "");
                    if (readonlyCondition != "")
                    {
                        readonlyCondition = instr.Tag.ReplaceExpression(readonlyCondition, "ELEVALID");
                        if (StringHelper.CompilerResult(readonlyCondition) == "True")
                        {
                            // This setting persists for the rest of this configuration, so a later
                            // false result cannot make the control editable again until Init
                            // reloads zdxs.
                            controlReadonly = "1";
                        }
                    }
                    return controlReadonly == "1";
                }
                else
                {
                    return getAllowEdit == 0 || getAllowEdit == 2;
                }
            }
        }
        public bool AllowEdit
        {
            get
            {
                return !Readonly;
            }
        }
        public int AllowEditValue
        {
            // Shares the cache with Readonly, so whichever is read first performs the single
            // permission query.
            get
            {
                if (getAllowEdit == -1)
                {
                    getAllowEdit = instr.FieldPopedom.FieldPermission(FieldName, ControlID);
                }
                return getAllowEdit;
            }
        }
        /// <summary>
        /// 生成控件的HTML代码
        /// </summary>
        public string GetHtml()
        {
            // Produces the edit-form markup. A shared attribute string (htm) carries the id,
            // stored value, defaults, validation data and relation list. Permissions, parameters
            // and page type then settle whether the control is read-only, and a switch on the
            // control type wraps htm in type-specific HTML and script calls. Several branches
            // change instance fields (controlType, controlReadonly, getDataField, updateField,
            // condition, default path), so repeated calls can differ.
            string webroot = instr.WwwRoot;
            string common_path = webroot + "/common6";
            
            string datatype = configurationRow["qzzdlx"].ToString();
            string bound= configurationRow["qzfw"].ToString();
            string allownull= configurationRow["YXWK"].ToString();
            string htm;
            // Types "4" and "38" leave originalValue empty because their value is written into the
            // element body instead. With "unique" set to "1", the encrypted valueField is sent to
            // the client.
            htm = "id=\"EditCtrl_" + controlId
                + "\" ControlType=\"" + controlType + "\" originalValue=\""
                + (controlType == "4" || controlType == "38" ? "" : HttpUtility.HtmlEncode(Value)) + "\" name=\"" + multiProgramKey
                + field + "\" DefaultVal=\"" + DefatuleValue
                 + "\" DataType=\"" + datatype + "\" Bound=\"" + bound + "\" AllowNull=\"" + allownull + "\" Desc=\"" + controlDescription + "\" co_cond=\"" + GetXmlPropertyValue("ro_cond", "") + "\" Relation=\"" + GetRelation() + "\" unique=\"" + (GetParamValue("unique", "0") == "1" ? DataManager.Encrypt(this.ValueField) : "") + "\" onpropertychange=\"Modify(this);\"";
            // Once a value exists and "notallowedtomodify" is "1", the control is forced to a
            // read-only text box. This change to controlType and controlReadonly persists on the
            // instance.
            if (Value!="" && GetParamValue("notallowedtomodify", "0") == "1")
            {//已经有了填报值，根据配置不允许修改
                controlType = "1";
                controlReadonly = "1";
            }

            string str = "";
            // On edit pages the read-only flag is recomputed from permissions and ro_cond, which
            // overrides the zdxs value.
            if (pageType == 0)
            {
                controlReadonly = Readonly ? "1" : "0";
            }

            // No edit permission: a readable field just becomes read-only. An unreadable one is
            // rendered at once as a masked read-only input and returns without the type switch.
            if (pageType == 0 && !AllowEdit)
            {
                if (AllowAccess)
                {
                    controlReadonly = "1";
                }
                else
                {
                    if (existTemplates)
                    {
                        str = GetTextTemplate(htm + " value='******' originalText='******' ", true);
                    }else
                    str = "<input type=\"text\" " + htm + " readonly value='******' originalText='******'  style='background:#EEEEEE;" + ControlStyle + "' class='input3'>";
                    return str;
                }
            }

            // The variable readonlycondition is reused below as a scratch string for values,
            // attributes and parameters in many cases.
            string readonlycondition = GetParamValue("readonlycondition", "");
            if (readonlycondition != "")
            {
                readonlycondition = instr.Tag.ReplaceExpression(readonlycondition, "");
                // The expanded "readonlycondition" parameter is evaluated by DataTable.Compute. It
                // must produce a boolean, otherwise the cast throws InvalidCastException.
                DataTable computeTable = new DataTable();
                if ((bool)computeTable.Compute(readonlycondition, ""))
                {
                    controlReadonly = "1";
                }
            }
            if (controlReadonly == "1")
            {
                htm = htm + " allowEdit='0' ";
            }

            string value;
            string text;
            int i;
            string _prompt = GetParamValue("prompt", "");

            switch (controlType)
            {
                case "1"://文本输入框
                    // A text box whose text comes from a code lookup cannot be edited directly, so
                    // it is always rendered read-only.
                    if (updateField != "")
                    {
                        controlReadonly = "1";
                    }
                    // The "hidden" parameter blanks the value and text only while no stored value
                    // exists; saved values are shown normally.
                    bool _hidden = (GetParamValue("hidden", "0") == "1") && !(originalValue != null && originalValue != "");
                    if (_hidden)
                    {
                        readonlycondition = "";
                        value = "";
                    }
                    else
                    {
                        readonlycondition = HttpUtility.HtmlEncode(Value);
                        value = HttpUtility.HtmlEncode(Text);
                    }
                    if (controlReadonly == "1")
                    {//只显
                        str = "<input type='hidden' " + htm + " value=\"" + readonlycondition + "\" originalText=\"" + HttpUtility.HtmlEncode(Text) + "\" ";
                        // A qzzdtj starting with "js" is passed to the client from its fourth
                        // character on in the js attribute, and SetRelationJS is registered to run
                        // on page load.
                        if (getDataFieldCondition.IndexOf("js") == 0)
                        {
                            str = "<script type='text/javascript'>myAttachEvent(window,'load', function(){SetRelationJS('" + ProgramID + "','" + controlId + "')})</script>" + str + " js=\"" + getDataFieldCondition.Substring(3) + "\" ";
                        }
                        if (existTemplates)
                        {
                            str = str + ">" + GetTextTemplate(" id='text_EditCtrl_" + controlId + "' value=\"" + value + "\" ", true);
                        }
                        else
                            str = str + "><input type='text' id='text_EditCtrl_" + controlId + "' value=\"" + value + "\" readonly style='" + ControlStyle + "' class='input3rd'>";
                    }
                    else
                    {
                        // _hidden is reused here to mean "qzzdtj starts with js", and that flag is
                        // passed to setDblDefaultValue.
                        _hidden = getDataFieldCondition.IndexOf("js") == 0;
                        if (existTemplates)
                        {
                            readonlycondition = htm + " ondblclick=\"setDblDefaultValue('" + controlId + "',0," + _hidden.ToString().ToLower() + ");\"  value=\"" + readonlycondition + "\"";
                            if (_hidden)
                            {
                                readonlycondition += " js=\"" + getDataFieldCondition.Substring(3) + "\" ";
                            }
                            readonlycondition += " onblur=\"SetRelation('" + ProgramID + "','" + controlId + "');\"";
                            str = GetTextTemplate(readonlycondition, false);
                        }
                        else
                        {
                            // The "password" parameter switches the input type. Any value other
                            // than "0" gives a password box.
                            str = "<input type='" + (GetParamValue("password", "0") == "0" ? "text" : "password") + "' " + htm + " ondblclick=\"setDblDefaultValue('" + controlId + "',0," + _hidden.ToString().ToLower() + ");\"  value=\"" + readonlycondition + "\"";
                            if (_hidden)
                            {
                                str = str + " js=\"" + getDataFieldCondition.Substring(3) + "\" ";
                            }
                            str = str + " onblur=\"SetRelation('" + ProgramID + "','" + controlId + "');\"  style='" + ControlStyle + "' ";
                            if (searchUi)
                            {
                                str += "placeholder=\"" + ControlDescription + "\" class=\"box\""; 
                            }
                            else { str += (_prompt == "" ? "" : "placeholder=\"" + _prompt + "\"") +" class=\"input3\""; }
                            str = str + ">";
                        }
                        if (_hidden)
                        {
                            str = str + "<script type='text/javascript'>myAttachEvent(window,'load', function(){SetRelationJS('" + ProgramID + "','" + controlId + "')})</script>";
                        }
                    }
                    break;
                case "2"://下拉框
                    if (controlReadonly == "1") {
                        // A read-only drop-down is sent as a text control by rewriting its
                        // ControlType attribute, with the code in a hidden input and the text in a
                        // read-only box.
                        htm = htm.Replace("ControlType=\"2\"", "ControlType=\"1\"");
                        str = "<input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\" originalText=\"" + HttpUtility.HtmlEncode(Text) + "\" ><input id='text_EditCtrl_" + controlId + "' type='text' style='" + ControlStyle + "'  value=\"" + HttpUtility.HtmlEncode(Text) + "\" readonly class='input3rd'>";
                    }
                    else
                    {
                        // The "size" parameter becomes the select's size. Only a single-line list
                        // (size "1") gets a leading blank option.
                        readonlycondition = GetParamValue("size", "1");
                        str = "<select " + htm + " name='" + field + "' onchange=\"SetRelation('" + ProgramID + "','" + controlId + "');\" style=\"" + ControlStyle + "\" size=" + readonlycondition + ">";
                        if (searchUi) {
                            str = str + "<option value='' selected disabled style='display:none;color:gray;'>" + ControlDescription + "</option>";
                        }
                        if (readonlycondition == "1")
                        {
                            str += "<option value=''></option>";
                        }
                        // An option is marked selected only when a non-empty value equals its
                        // value exactly.
                        for (i = 0; i < Items.Count; i++)
                        {
                            str = str + "<option value=\"" + HttpUtility.HtmlEncode(Items[i].Value) + "\" " + (Value != "" && Value == Items[i].Value ? " selected " : "") + ">" + HttpUtility.HtmlEncode(Items[i].Text) + "</option>";
                        }
                        str = str + "</select>\n<script type='text/javascript'>myAttachEvent(window,'load',function(){SetRelation('" + ProgramID + "','" + controlId + "',0,true);});</script>\n";
                        // A non-empty "search" parameter adds a small box whose keystrokes filter
                        // the options on the client.
                        readonlycondition = GetParamValue("search", "");
                        if (readonlycondition != "")
                        {//启动查询功能
                            str = str + "<input type='text' class='input3' style='width:30px;' onkeyup=\"selectFilter('" + controlId + "',this.value,'" + readonlycondition + "');\">";
                        }
                    }
                    break;

                case "3"://选择业务对象
                    if (controlReadonly == "1")
                    {
                        if (existTemplates)
                        {
                            str = GetTextTemplate("id='text_EditCtrl_" + controlId + "' onclick =\"ProgramDisplay('" + businessObjectId + "','" + controlId + "');\" value=\"" + HttpUtility.HtmlEncode(Text) + "\"", true);
                        }
                        else
                        {
                            str = "<input type='text' class='input3' readonly style='" + ControlStyle + ";cursor:pointer;color:blue;' id='text_EditCtrl_" + controlId + "' onclick=\"ProgramDisplay('" + businessObjectId + "','" + controlId + "');\" value=\"" + HttpUtility.HtmlEncode(Text) + "\" >";
                        }
                        str = str + "<input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\">";
                    }
                    else
                    {
                        if (existTemplates)
                        {
                            str = "<input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\" condition=\"" + GetDataFieldCondition + "\">";
                            readonlycondition = "id='text_EditCtrl_" + controlId + "' onclick=\"ProgramDisplay('" + businessObjectId + "','" + controlId + "');\"  value=\"" + HttpUtility.HtmlEncode(Text) + "\"";
                            str += GetCombotext(readonlycondition, "ObjectSelectList('" + ProgramID + "','" + controlId + "','" + businessObjectId + "','" + GetParamValue("tree", "") + "',event);");
                        }
                        else {
                            if (SearchUi) {
                                str = "<input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\" condition=\"" + GetDataFieldCondition + "\">";
                                str = str + "<div id='table_" + controlId+"' style='display:inline;width:auto;height:auto;position:relative;'>";
                                // The "winsize" parameter, default "700,400", is inserted as a
                                // JavaScript array literal, so it must be a comma list of numbers.
                                str = str + "<div class=\"combobox_but\" onclick=\"ObjectSelectList('" + ProgramID + "','" + controlId + "','" + businessObjectId + "','" + GetParamValue("tree", "0") + "',event,[" + GetParamValue("winsize", "700,400") + "]);\"><i class='fa fa-angle-down' aria-hidden='true'></i></div>";
                                str = str + "<input class=\"box combobox\"  style=\"" + ControlStyle + ";\" readonly placeholder=\"" + ControlDescription + "\" onclick =\"ProgramDisplay('" + businessObjectId + "','" + controlId + "');\" id=\"text_EditCtrl_" + controlId + "\"  init=\"1\"  value=\"\" type=\"text\"  >";
                                str += "</div>";
                            }
                            else {
                            str = "<table id='table_" + controlId + "' class='input3' style='" + ControlStyle + "' border='0' cellspacing='0' cellpadding='0'><tr>";
                            str = str + "<td><input type='text' readonly id='text_EditCtrl_" + controlId + "'  onclick =\"ProgramDisplay('" + businessObjectId + "','" + controlId + "');\" class='input' style='width:100%; height:16px;color:blue;cursor:pointer;' value=\"" + HttpUtility.HtmlEncode(Text) + "\" ><input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\" condition=\"" + GetDataFieldCondition + "\"></td>";
                            str = str + "<td width='15' style='padding:1px;'><img src='" + common_path + "/Images/but2.png' class='img_but' onclick=\"ObjectSelectList('" + ProgramID + "','" + controlId + "','" + businessObjectId + "','" + GetParamValue("tree", "0") + "',event,[" + GetParamValue("winsize", "700,400") + "]);\"></td>";
                            str = str + "</tr></table>";
                            }
                        }
                    }
                    break;
                case "46"://根据46定义获取到对象
                    if (controlReadonly == "1")
                    {
                        str = "<input type='text' class='input3' readonly style='" + ControlStyle + ";cursor:pointer;color:blue;' id='text_EditCtrl_" + controlId + "' onclick=\"ProgramDisplay('" + businessObjectId + "','" + controlId + "');\" value=\"" + HttpUtility.HtmlEncode(Text) + "\" ><input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\">";
                    }
                    else
                    {
                        str = "<table id='table_" + controlId + "' class='input3' style='" + ControlStyle + "' border='0' cellspacing='0' cellpadding='0'><tr>";
                        str = str + "<td><input type='text' readonly id='text_EditCtrl_" + controlId + "' onclick=\"ProgramDisplay('" + businessObjectId + "','" + controlId + "');\" class='input' style='width:100%; height:16px;color:blue;cursor:pointer;' value=\"" + HttpUtility.HtmlEncode(Text) + "\" ><input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\" condition=\"" + GetDataFieldCondition + "\"></td>";
                        str = str + "<td width='15' style='padding:1px;'><img src='" + common_path + "/Images/but2.png' class='img_but' onclick=\"ObjectSelectList('" + ProgramID + "','" + controlId + "','" + businessObjectId + "','" + GetParamValue("tree", "") + "',event);\"></td>";
                        str = str + "</tr></table>";
                    }
                    break;
                case "45"://选择多个业务对象

                    string oblist;
                    string programcode;
                    string[] programcodes;
                    // A dotted object id is a column reference. The "list" parameter then supplies
                    // the selectable objects, and its first entry becomes businessObjectId for the
                    // rest of this call and the instance.
                    if (businessObjectId.IndexOf(".") != -1)
                    {
                        oblist = GetParamValue("list", "");
                        businessObjectId = oblist.Split(',')[0];
                    }
                    else
                    {
                        oblist = GetParamValue("list", this.businessObjectId); //oblist,程序id
                    }
                    text = GetParamValue("itemwidth", "100%");

                    str = str + "<input type='hidden' " + htm + " itemwidth='" + text + "' value=\"" + HttpUtility.HtmlEncode(Value) + "\" condition=\"" + GetDataFieldCondition + "\"><input type='hidden' id='text_" + controlId + "' value=\"" + HttpUtility.HtmlEncode(Text) + "\"><table id='table_" + controlId + "' class='input3' style='" + ControlStyle + "' border='0' cellspacing='0' cellpadding='0'>";
                    str = str + "<tr><td id='mobjtd" + controlId + "' >";

                    if (Value != "")
                    {
                        // Values and texts are paired by index, so Text must split into at least
                        // as many comma entries as Value. A comma inside a description shifts the
                        // pairing.
                        programcodes = Value.Split(',');
                        string[] programtexts = Text.Split(',');

                        for (i = 0; i < programcodes.Length; i++)
                        {
                            programcode = programcodes[i];
                            // An entry "object$key" opens and deletes with its own object id;
                            // plain entries use businessObjectId.
                            if (programcode.IndexOf("$") != -1)
                            {
                                str = str + "<div style='width:" + text + ";float:left;'><table><tr><td><a href='javascript:void(0);' onclick=\"ObjectDisplay('" + JsAttr(StringHelper.GetLeftString(programcodes[i], "$")) + "','" + JsAttr(StringHelper.GetRightString(programcodes[i], "$")) + "');\" style='color:blue'>" + HttpUtility.HtmlEncode(programtexts[i]) + "</a></td>";
                                if (controlReadonly == "0")
                                {
                                    str = str + "<td><img src='images/del2.png' title='删除' style='cursor:pointer' onclick=\"delobject('" + JsAttr(StringHelper.GetLeftString(programcodes[i], "$")) + "','" + controlId + "','" + JsAttr(StringHelper.GetRightString(programcodes[i], "$")) + "')\"></td>";
                                }
                                str = str + "</tr></table></div>";

                            }
                            else
                            {
                                str = str + "<div style='width:" + text + ";float:left;'><table><tr><td><a href='javascript:void(0);' onclick=\"ObjectDisplay('" + businessObjectId + "','" + JsAttr(programcode) + "');\" style='color:blue'>" + HttpUtility.HtmlEncode(programtexts[i]) + "</a></td>";
                                if (controlReadonly == "0")
                                {
                                    str = str + "<td><img src='images/del2.png' title='删除' style='cursor:pointer' onclick=\"delobject('" + businessObjectId + "','" + controlId + "','" + JsAttr(programcode) + "')\"></td>";
                                }
                                str = str + "</tr></table></div>";
                            }
                        }
                    }
                    str = str + "</td>";
                    if (controlReadonly == "0")
                    {
                        str = str + "<td align=right style='padding:1px;' valign='top'><img src='" + common_path + "/Images/but2.png' class='img_but' onclick=\"ObjectSelectList2('" + ProgramID + "','" + controlId + "','" + oblist + "','" + GetParamValue("tree", "") + "',event);\"></td>";
                    }
                    str = str + "</tr></table>";
                    break;
                case "4"://多行文本
                    if (existTemplates)
                    {
                        str = GetTextareaTemplate(htm, HttpUtility.HtmlEncode(Value), controlReadonly == "1");
                    }
                    else
                    {
                        if (controlReadonly == "1")
                        {
                            str = "<textarea " + htm + " style='overflow:auto;" + ControlStyle + "'  readonly class='input3rd'>" + HttpUtility.HtmlEncode(Value) + "</textarea>";
                        }
                        else
                        {
                            str = "<textarea " + htm + " style=\"overflow:auto; " + ControlStyle + "\" class=\"input3\" " + (_prompt == "" ? "" : "placeholder=\"" + _prompt + "\"") + " >" + HttpUtility.HtmlEncode(Value) + "</textarea>";
                        }
                    }
                    break;
                case "11"://自动文本框
                    if (controlReadonly == "1")
                    {
                        str = "<input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\" originalText=\"" + HttpUtility.HtmlEncode(Text) + "\" ><input id = 'text_EditCtrl_" +
                            controlId + "' type = 'text' style = '" + ControlStyle + "'  value =\"" + HttpUtility.HtmlEncode(Text) + "\" readonly class='input3rd'>";
                    }
                    else
                    {
                        if (updateField == "")
                        {
                            str = GetComboBox("selecttext('" + ProgramID + "','" + controlId + "',event);", htm, ControlStyle, "");
                        }
                        else
                        {
                            str = "<table class='input3' style='" + ControlStyle + "' border='0' cellspacing='0' cellpadding='0'><tr>";
                            str = str + "<td><input type='text' readonly id='text_EditCtrl_" + controlId + "' class='input' style='width:100%; height:16px;' value=\"" + HttpUtility.HtmlEncode(Text) + "\" onblur=\"SetRelation('" + ProgramID + "','" + controlId + "');\"><input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\"></td>";
                            str = str + "<td width='15'><input type='button' style='background-image: url(images/bg_button.gif); width:15px; height:18px;' onclick=\"javascript:selecttext('" + ProgramID + "','" + controlId + "',event);\"></td>";
                            str = str + "</tr></table>";
                        }
                    }
                    break;
                // Inside the script call controlId is emitted unquoted, so it is expected to be
                // numeric.
                case "40"://自定义时间
                    if (controlReadonly == "1")
                    {
                        str = "<input type='hidden' " + htm + " format='" + controlStyle + "'><input class='input3rd' style='" + ControlStyle + "' id='text_EditCtrl_" + controlId + "' readonly >";
                        str = str + "\n<script type='text/javascript'>SetTimeValue(\"" + ProgramID + "\",\"" + HttpUtility.JavaScriptStringEncode(Value) + "\"," + controlId + "," + readonlycondition + ",\"" + HttpUtility.JavaScriptStringEncode(Text) + "\")</script>\n";
                    }
                    else
                    {
                        str = "<table class='input3' style='" + ControlStyle + "' border='0' cellspacing='0' cellpadding='0'><tr><td>";
                        str = str + "<table border='0' bgcolor='#FFFFFF' cellspacing='0' cellpadding='0' class='p9' width='100%'><tr>";
                        str = str + "<td ><input type='text' name='" + multiProgramKey + this.FieldName + "' id='EditCtrl_" + controlId + "' style='border:0px;width:100%;' value='" + HttpUtility.HtmlEncode(Value) + "'></td>";
                        str = str + "<td width='15' align='right' style='padding:1px;'><img src='" + common_path + "/Images/time.gif' onclick=\"GetHourMinute('" + ProgramID + "'," + controlId + ");\"></td>";
                        str = str + "</tr></table></td></tr></table>";
                    }
                    break;
                case "21"://日期选择
                    str = "";
                    str = str + "<input type='hidden' id='EditCtrl_" + controlId + "' value='" + HttpUtility.HtmlEncode(Value) + "' /><div style='display:inline;width:auto;height:auto;position:relative;'>";
                    str = str + "<div class=\"combobox_but\" onclick=\"OpenCalendar2('EditCtrl_" + controlId + "','yyyy-MM-dd',event);\"><i class='fa fa-calendar' aria-hidden='true'></i></div>";
                    str = str + "<input id=\"text_EditCtrl_" + controlId + "\" name=\"" + multiProgramKey + this.FieldName + "\" class=\"box combobox\"  style=\"" + ControlStyle + ";\" placeholder=\"" + ControlDescription + "\" ondblclick=\"TextBoxItemsSetNull('" + controlId + "')\" init=\"0\"  type=\"text\">";
                    str += "</div>";
                    break;
                case "141"://文件选择框
                    // Files use the raw stored value rather than Value, so defaults and lookups
                    // never produce file entries.
                    value = originalValue == null ? "" : originalValue;
                    text = "";
                    if (controlReadonly == "1")
                    {
                        if (value != "")
                        {
                            // Stored files are separated by '|', and each link shows the part
                            // after the last '/'.
                            string[] array = Value.Split('|');
                            for (i = 0; i < array.Length; i++)
                            {
                                readonlycondition = array[i];
                                text = text + " <a style='color:blue;' href='javascript:void(0);' onclick=\"getFile0('" + controlId + "'," + i.ToString() + ");\">" + HttpUtility.HtmlEncode(readonlycondition.Substring(readonlycondition.LastIndexOf("/") + 1)) + "</a>";
                            }
                        }
                        else
                        {
                            text = "&nbsp;";
                        }
                        str = "<table class='input3' style='" + ControlStyle + "' width='100%' border='0' cellspacing='0' cellpadding='0'><tr>";
                        str = str + "<td><div class='input' id='text_EditCtrl_" + controlId + "' style='width:100%; height:16px;padding:2px;'>" + text + "</div></td>";
                        str = str + "</tr></table>";
                        str = str + "<input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(value) + "\" tn='" + instr.Program.EditTableName + "' path='" + controlDefatuleValue + "'><script type='text/javascript'>GetFilesValue2('EditCtrl_" + controlId + "','1');</script>";
                    }
                    else
                    {
                        // An empty mrz becomes the default upload path. The change is stored in
                        // controlDefatuleValue, so DefatuleValue reflects it afterwards.
                        if (controlDefatuleValue == "")
                        {
                            controlDefatuleValue = "/App_Files/Default";
                        }
                        str = "<form id='form_fu" + controlId + "' style='margin:0px;' enctype='multipart/form-data' action='Elements/fileupload.ashx'  method='post' target='ifra_fu'>";
                        str = str + "<div id='text_EditCtrl_" + controlId + "' class='input3' style='display:inline;" + ControlStyle + "'></div></form>";
                        str = str + "<input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(value) + "\" tn='" + instr.Program.EditTableName + "' path='" + controlDefatuleValue + "'><script type='text/javascript'>GetFilesValue2('EditCtrl_" + controlId + "');</script>";
                    }
                    break;
                case "15"://多值文本框
                    if (controlReadonly == "1")
                    {
                        str = "<input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\" originalText=\"" + HttpUtility.HtmlEncode(Text) + "\" ><input id='text_EditCtrl_" + controlId + "' type='text' style='" + ControlStyle + "'  value=\"" + HttpUtility.HtmlEncode(Value) + "\" readonly class='input3rd'>";
                    }
                    else
                    {
                        str = GetComboBox("selectmultitext('" + ProgramID + "','" + controlId + "');", htm, ControlStyle, "");
                    }
                    break;
                case "18"://自动编号
                    if (controlReadonly == "1")
                    {
                        // A read-only auto-number control without a saved value shows a fixed
                        // placeholder label instead of a generated number.
                        if (originalValue == null || originalValue == "")
                        {
                            Value = "自动编号";
                        }
                        str = "<Input type='text' " + htm + " readonly style='" + ControlStyle + "' onblur=\"SetRelation('" + ProgramID + "','" + controlId + "');\" Value=\"" + HttpUtility.HtmlEncode(Text) + "\" type='text' class='input3'>";
                    }
                    else
                    {
                        str = GetComboBox("selectautonumber('" + ProgramID + "','" + controlId + "');", htm, ControlStyle, "");
                    }
                    break;
                case "20"://自动文本框306
                    if (controlReadonly == "1")
                    {
                        if (existTemplates)
                        {
                            str = GetTextTemplate("id='text_EditCtrl_" + controlId + "'  value=\"" + HttpUtility.HtmlEncode(Text) + "\"",true);
                        }else
                            str = "<input id='text_EditCtrl_" + controlId + "' type='text' style='background:#EEEEEE;" + ControlStyle + "'  value=\"" + HttpUtility.HtmlEncode(Text) + "\" readonly class='input3'>";
                        str = str + "<input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\" originalText=\"" + HttpUtility.HtmlEncode(Text) + "\">";
                    }
                    else
                    {
                        // Spaces are appended to the shared condition field itself, so every call
                        // adds more to the gdfc attribute and to later uses of
                        // GetDataFieldCondition.
                        GetDataFieldCondition = GetDataFieldCondition + (GetDataFieldCondition == "" ? "" : "   ");//ACCESS数据库必要条件
                        str = "<input type='hidden' " + htm + " gdfc=\"" + GetDataFieldCondition + "\" value=\"" + HttpUtility.HtmlEncode(Value) + "\" >";
                        string onkeydown = "OpenTextBoxItems('m','" + controlId + "',event,'" + menuId + "',false,1," + (UpdateField == "" ? "0" : "1") + "," + GetParamValue("py", "1") + ",g('text_EditCtrl_" + controlId + "'));";
                        if (existTemplates)
                        {
                            readonlycondition = "ondblclick=\"TextBoxItemsSetNull('" + controlId + "')\" id='text_EditCtrl_" + controlId + "'  init=\"1\"  value='" + HttpUtility.HtmlEncode(Text) + "'  onfocus=\"TextBoxOnFocus('" + menuId + "','" + controlId + "');\" onblur=\"TextBoxUnselected('" + menuId + "','" + controlId + "');SetRelation('" + ProgramID + "','" + controlId + "' );\"";
                            value = "TextBoxOnFocus('" + ProgramID + "','" + controlId + "');OpenTextBoxItems('m','" + controlId + "',event,'" + menuId + "',true,1," + (UpdateField == "" ? "0" : "1") + "," + GetParamValue("py", "1") + ");";
                            str += GetCombotext(readonlycondition, value);
                        }
                        else {
                            if (SearchUi) {
                                str = str + "<div style='display:inline;width:auto;height:auto;position:relative;'>";
                                str = str + "<div class=\"combobox_but\" onclick=\"TextBoxOnFocus('" + ProgramID + "','" + controlId + "');OpenTextBoxItems('m','" + controlId + "',event,'" + menuId + "',true,1," + (UpdateField == "" ? "0" : "1") + "," + GetParamValue("py", "1") + ",g('text_EditCtrl_" + controlId + "'));\"><i class='fa fa-angle-down' aria-hidden='true'></i></div>";
                                str = str + "<input class=\"box combobox\" onkeydown=\"" + onkeydown + "\" onpaste=\"" + onkeydown + "\" style=\"" + ControlStyle + ";\" autocomplete=\"off\" placeholder=\"" + ControlDescription + "\" ondblclick=\"TextBoxItemsSetNull('" + controlId + "')\" id=\"text_EditCtrl_" + controlId + "\"  init=\"1\"  value=\"" + HttpUtility.HtmlEncode(Text) + "\" type=\"text\" onfocus=\"TextBoxOnFocus('" + menuId + "','" + controlId + "');\" onblur=\"TextBoxUnselected('" + menuId + "','" + controlId + "');SetRelation('" + ProgramID + "','" + controlId + "' );\" >";
                                str += "</div>";
                            }
                            else
                            {
                                str = str + "<table class='input3' style='" + ControlStyle + ";' border='0' cellspacing='0' cellpadding='0'><tr>";
                                str = str + "<td><input  onkeydown=\"" + onkeydown + "\" onpaste=\"" + onkeydown + "\" ondblclick=\"TextBoxItemsSetNull('" + controlId + "')\" id='text_EditCtrl_" + controlId + "' autocomplete=\"off\" init=\"0\" style='width:100%;border:0px;' value='" + HttpUtility.HtmlEncode(Text) + "' type='text' onfocus=\"TextBoxOnFocus('" + menuId + "','" + controlId + "');\" onblur=\"TextBoxUnselected('" + menuId + "','" + controlId + "');SetRelation('" + ProgramID + "','" + controlId + "' );\" ></td>";
                                str = str + "<td width='15' style='padding:1px;'><img src='" + common_path + "/Images/but2.png' class='img_but' onclick=\"TextBoxOnFocus('" + ProgramID + "','" + controlId + "');OpenTextBoxItems('m','" + controlId + "',event,'" + menuId + "',true,1," + (UpdateField == "" ? "0" : "1") + "," + GetParamValue("py", "1") + ");\"></td>";
                                str = str + "</tr></table>";
                            }
                        }
                    }
                    break;
                case "25"://选择用户
                    str = "<table class='input3' style='" + ControlStyle + "' border='0' cellspacing='0' cellpadding='0'><tr>";
                    str = str + "<td><input type='text' " + htm + " style='width:100%; height:16px;border:0px;' value=\"" + HttpUtility.HtmlEncode(Value) + "\" readonly></td>";
                    str = str + "<td width='15' style='padding:1px;'><img src='" + common_path + "/Images/user.gif' onclick=\"javascript:UserValidate(" + controlId + ");SetRelation('" + ProgramID + "','" + controlId + "');\"></td>";
                    str = str + "</tr></table>";
                    break;
                case "35"://多选框
                    if (controlReadonly == "1")
                    {
                        str = "<input type='hidden' " + htm + " style='" + ControlStyle + "' allowEdit='0' value=\"" + HttpUtility.HtmlEncode(Value) + "\" originalText=\"" + HttpUtility.HtmlEncode(Text) + "\" style='background:#EEEEEE;" + ControlStyle + "' class='input3'><input id='text_EditCtrl_" + controlId + "' type='text' style='background:#EEEEEE;" + ControlStyle + "'  value=\"" + HttpUtility.HtmlEncode(Text) + "\" readonly class='input3'>";
                    }
                    else
                    {
                        str = "<div class='input3' style='" + ControlStyle + "'><input type='hidden' " + htm + " name='" + field + "' value='" + HttpUtility.HtmlEncode(Value) + "'>";
                        readonlycondition = GetParamValue("columns", "5");
                        // The "columns" parameter sets each checkbox's width by integer division.
                        // For example 3 columns gives 100/3 = "33" percent, and "0" throws
                        // DivideByZeroException.
                        readonlycondition = (100 / int.Parse(readonlycondition)).ToString();
                        for (i = 0; i < Items.Count; i++)
                        {
                            str = str + "<div style='float:left;width:" + readonlycondition + "%'><input type='checkbox' name='EditCtrl_" + controlId + "_ck' value='" + HttpUtility.HtmlEncode(Items[i].Value) + "' ";
                            // Delimiting both sides with commas gives exact membership. For
                            // example value "a,bc" and item "b" tests ",a,bc," for ",b,", which
                            // fails, while item "bc" matches.
                            if (("," + Value + ",").IndexOf("," + Items[i].Value + ",") != -1)
                            {
                                str = str + " checked ";
                                value = "style='font-weight:bold;'";
                            }
                            else
                            {
                                value = "";
                            }
                            str = str + " onclick=\"SetCheckBoxValue('EditCtrl_" + controlId + "',event)\"> <span id='EditCtrl_" + controlId + "_" + i.ToString() + "' " + value + ">" + HttpUtility.HtmlEncode(Items[i].Text) + "&nbsp;&nbsp;</span></div>";
                        }
                        str = str + "<div style='clear:both;'></div></div>";
                    }
                    break;
                case "43"://复选框
                    // An empty value becomes "0" through the setter, so the hidden field always
                    // posts "0" or "1".
                    if (Value == "")
                    {
                        Value = "0";
                    }
                    str = "<input type='hidden' " + htm + " name='" + field + "' value='" + HttpUtility.HtmlEncode(Value) + "'><input type='checkbox' style='" + controlStyle + "' " + (Value == "1" ? "checked" : "") + " name='EditCtrl_" + controlId + "_ck' onclick=\"g('EditCtrl_" + controlId + "').value=(this.checked?'1':'0');\">";
                    break;
                case "37":
                    str = "<table class='input3' style='" + ControlStyle + ";' border='0' cellspacing='0' cellpadding='0'><tr>";
                    GetDataFieldCondition = GetDataFieldCondition + (GetDataFieldCondition == "" ? "" : "   ");//ACCESS数据库必要条件
                    str = str + "<td><input type='hidden' " + htm + " gdfc=\"" + GetDataFieldCondition + "\"  value=\"" + HttpUtility.HtmlEncode(Value) + "\" ><input  id='text_EditCtrl_" + controlId + "' style='width:100%;border:0px;' value='" + HttpUtility.HtmlEncode(Text) + "' type='text' readonly  ></td>";
                    // The "cusclick" parameter names the client function called by the button,
                    // default customClick, with menu id, control id and event.
                    str = str + "<td width='15' style='padding:1px;'><img src='" + common_path + "/Images/but2.png' class='img_but' onclick=\"" + GetParamValue("cusclick", "customClick") + "('" + menuId + "','" + controlId + "',event);\"></td>";
                    str = str + "</tr></table>";
                    break;
                case "38"://Html编辑器
                    if (controlReadonly == "1")
                    {
                        // The hidden textarea keeps the encoded value for posting, while the
                        // visible div receives Value unencoded so it renders as HTML.
                        str = "<textarea " + htm + " style='display:none; '>" + HttpUtility.HtmlEncode(Value) + "</textarea><div id='text_EditCtrl_" + controlId + "' style='height:100%;background-color:#ffffff;overflow:auto;padding:12px;font-weight: normal;" + ControlStyle + "' class='input3 box'>" + Value + "</div>";
                    }
                    else
                    {
                        str = "<textarea " + htm + " style='display:none; '>" + HttpUtility.HtmlEncode(Value) + "</textarea><div title='双击编辑' id='text_EditCtrl_" + controlId + "' onclick='openueditor(" + controlId + ")' style='height:100%;background-color:#ffffff;overflow:auto;padding:12px;;font-weight: normal;" + ControlStyle + "' class='input3 box'>" + Value + "</div>";
                    }
                    break;
                case "39"://电子签名
                    // The "type" parameter switches the lookup to the user table: "1" maps stored
                    // ids to names and "2" maps logins to names. This happens before Text is read
                    // below, so the text comes from that lookup.
                    readonlycondition = GetParamValue("type", "0");
                    if (readonlycondition == "1")
                    {
                        getDataField = "COM_YHB.XingMing";
                        updateField = "COM_YHB.ID";
                    }
                    else if (readonlycondition == "2") {
                        getDataField = "COM_YHB.XingMing";
                        updateField = "COM_YHB.Login";
                    }
                    str = "<table class='input3' style='" + ControlStyle + "' border='0' cellspacing='0' cellpadding='0'><tr>";
                    str = str + "<td><input type='text' readonly id='text_EditCtrl_" + controlId + "' class='input' style='width:100%; height:16px;' value=\"" + HttpUtility.HtmlEncode(Text) + "\" ><input type='hidden' " + htm + " value=\"" + HttpUtility.HtmlEncode(Value) + "\"></td>";
                    str = str + "<td width='15' style='padding:1px;'><img id='" + controlId + "_sig' src='" + common_path + "/Images/user.gif' onclick=\"OpenSignature('" + ProgramID + "','" + controlId + "','" + readonlycondition + "',event);\"></td>";
                    str = str + "</tr></table>";
                    break;
                case "41"://电子印章
                    // The style may contain "stamp:(a,b,key,file,...)". From the third entry on,
                    // the first entry found inside the value selects the entry after it as the
                    // stamp image. For example "stamp:(x,y,OK,ok.png)" with a value containing
                    // "OK" shows ok.png.
                    i = ControlStyle.IndexOf("stamp:(");
                    if (i != -1)
                    {
                        readonlycondition = ControlStyle.Substring(i + 7, ControlStyle.IndexOf(")", i) - i - 7);
                        string[] array = readonlycondition.Split(',');
                        readonlycondition = "";
                        i = 2;
                        while (i < array.Length)
                        {
                            if (Value.IndexOf(array[i]) != -1)
                            {
                                readonlycondition = array[i + 1];
                                break;
                            }
                            i++;
                        }
                        if (readonlycondition != "")
                        {
                            str = "<img style='position:absolute;' src='" + webroot + "/App_Files/Stamp/" + readonlycondition + "'>";
                        }
                    }
                    break;
                case "142"://手写签章
                    if (Value == "")
                    {
                        readonlycondition = GetParamValue("path", "");
                        value = GetParamValue("temp", "");
                    }else
                    {
                        readonlycondition= "";
                        value="";
                    }
                    str = "<input type='hidden' " + htm + " savepath='" + readonlycondition + "' tempfile='"+value+"' value=\"" + HttpUtility.HtmlEncode(controlValue) + "\">";
                    str += "<object id='WebOffice1' style='" + ControlStyle + "' classid='clsid:E77E049B-23FC-4DB8-B756-60529A35FAD5' codebase='" + webroot + "/App_Files/Downloads/WebOffice.cab#Version=7,0,1,0'><param name='_ExtentX' value='6350'><param name='_ExtentY' value='6350'></object>";
                    str = str + "<script type='text/javascript' event='NotifyCtrlReady' for='WebOffice1'>webOfficeReady('" + controlId + "','" + HttpUtility.JavaScriptStringEncode(controlValue) + "','" + value + "','" +controlReadonly + "');</script>";
                    break;
                default:
                    // Other types are drawn by the client through renderControlHtml, which
                    // receives the type, id, text, raw parameters, read-only flag, style, items
                    // JSON and prompt.
                    str = "<input type='hidden' " + htm + "  value='" + HttpUtility.HtmlEncode(Value) + "' ><div style='width:100%;' id='con_" + controlId + "'></div><script type='text/javascript'>renderControlHtml(\"" + controlType + "\",\"" + controlId + "\",\"" + HttpUtility.JavaScriptStringEncode(Text) + "\",\"" + paramString + "\",\"" + controlReadonly + "\",\"" + ControlStyle + "\"," + GetItemsJson(controlType) + ",\"" + _prompt + "\");</script>";
                    break;
            }
            // The "varname" parameter registers the control under a client-side variable name
            // after any type.
            readonlycondition =GetParamValue("varname", "");
            if (readonlycondition!="") {
                str = str + "<script type='text/javascript'>addVarName('" + controlId + "','"+readonlycondition+"');</script>";
            }
            return str;
        }
        public string GetItemsJson(string cnttype)
        {
            // Always returns a JavaScript array that starts with an empty object, so each item can
            // be appended with a leading ','. Only type "36" adds items, e.g.
            // "[{},{val:\"1\",txt:\"A\"}]"; every other type gets "[{}]".
            StringBuilder strjson = new StringBuilder();
            
            strjson.Append("[{}");
            int n;
            string itemValue, itemText;
            switch (cnttype)
            {
                case "36":
                    // Reading Items fills the items field, which the loop then indexes directly.
                    n = Items.Count;
                    for (int i = 0; i < n; i++)
                    {
                        itemValue = HttpUtility.JavaScriptStringEncode(items[i].Value);
                        itemText = HttpUtility.JavaScriptStringEncode(items[i].Text);
                        strjson.Append(",{val:\"" + itemValue + "\",txt:\"" + itemText + "\"}");
                    }
                    break;
            }
            strjson.Append("]");
            return strjson.ToString();
        }//End GetItemsJson
        public void GetDisplayHtml(StringBuilder sb)
        {
            // Appends read-only markup for list and display pages. Object types link to their
            // record, images link to image.ashx, files list download links and version buttons,
            // and anything else shows the encoded text with line breaks, optionally as a link
            // built from the "url" parameter.
            string _Text;
            string value;
            switch (ControlType)
            {
                case "41"://电子印章

                    sb.Append(GetHtml());
                    break;
                case "3":
                    sb.Append("<a href='javascript:void(0);' style='color:blue;' onclick=\"ProgramDisplay('" + this.BusinessObjectID + "','" + ControlID + "','" + JsAttr(this.Value) + "');\"  >" + HttpUtility.HtmlEncode(Text) + "</a>");
                    break;
                case "46":
                    sb.Append("<a href='javascript:void(0);' style='color:blue;' onclick=\"ProgramDisplay('" + this.BusinessObjectID46 + "','" + ControlID + "','" + JsAttr(this.Value) + "');\"  >" + HttpUtility.HtmlEncode(Text) + "</a>");
                    break;
                case "42"://图片
                    _Text = Value;
                    if (_Text != "")
                    {
                        // For images the part of the value before the first ':' is the image id,
                        // and the "imgsize" parameter is passed as the size argument.
                        string[] fids = _Text.Split(':');
                        string imagesize = this.GetParamValue("imgsize", "");
                        sb.Append("<a href='" + instr.WwwRoot + "/Common6/Code/app/image.ashx?m=" + HttpUtility.HtmlEncode(fids[0]) + "' target='_blank'><img border='0' src='" + instr.WwwRoot + "/Common6/Code/app/image.ashx?m=" + HttpUtility.HtmlEncode(fids[0]) + "&s=" + imagesize + "'></a>");
                    }
                    break;
                case "45":
                    string list = this.GetParamValue("list", businessObjectId);
                    string itemWidth = this.GetParamValue("itemwidth", "100%");
                    sb.Append("<table id='table_" + controlId + "'  style='" + ControlStyle + "' border='0' cellspacing='0' cellpadding='0'>");
                    sb.Append("<tr><td id='mobjtd" + controlId + "' >");
                    string programcode;
                    if (Value != "")
                    {                        
                        string[] programcodes = Value.Split(',');
                        string[] programtexts = Text.Split(',');

                        for (int i = 0; i < programcodes.Length; i++)
                        {
                            programcode = programcodes[i];
                            if (programcode.IndexOf("$") != -1)
                            {
                                sb.Append("<div style='width:" + itemWidth + ";float:left;'><table><tr><td><a href='javascript:void(0);' onclick=\"ObjectDisplay('" + JsAttr(StringHelper.GetLeftString(programcodes[i], "$")) + "','" + JsAttr(StringHelper.GetRightString(programcodes[i], "$")) + "');\" style='color:blue'>" + HttpUtility.HtmlEncode(programtexts[i]) + "</a></td>");
                                sb.Append("</tr></table></div>");

                            }
                            else
                            {
                                sb.Append("<div style='width:" + itemWidth + ";float:left;'><table><tr><td><a href='javascript:void(0);' onclick=\"ObjectDisplay('" + businessObjectId + "','" + JsAttr(programcode) + "');\" style='color:blue'>" + HttpUtility.HtmlEncode(programtexts[i]) + "</a></td>");
                                sb.Append("</tr></table></div>");
                            }
                        }
                    }
                    sb.Append("</td>");                    
                    sb.Append("</tr></table>");
                    break;
                case "140"://文件
                    // A masked text is shown as is. Otherwise '|' separates files; an entry with
                    // ':' gives the link value before it and the label after it. Without ':', the
                    // label is the file name without folder or extension, e.g. "/a/b/report.pdf"
                    // shows "report".
                    _Text = Text;
                    sb.Append("<div style='width:100%;word-wrap: break-word;word-break: break-all;'>");
                    if (_Text == "")
                    {
                        sb.Append("&nbsp;");
                    }
                    else if (_Text == "******")
                    {
                        sb.Append("******");
                    }
                    else
                    {
                        sb.Append("<span id='EditCtrl_" + ControlID + "' style='display:none;' >" + HttpUtility.HtmlEncode(_Text) + "</span>");
                        string[] files = _Text.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < files.Length; i++)
                        {
                            _Text = files[i];
                            if (_Text.Contains(":"))
                            {
                                value = StringHelper.GetLeftString(_Text, ":");
                                _Text = StringHelper.GetRightString(_Text, ":");
                            }
                            else
                            {
                                _Text = _Text.Substring(_Text.LastIndexOf("/") + 1);
                                _Text = _Text.LastIndexOf(".") == -1 ? _Text : _Text.Substring(0, _Text.LastIndexOf("."));
                                value = files[i];
                            }
                            sb.Append("&nbsp;<a href='javascript:void(0);' onclick=\"getFile3('" + JsAttr(value) + "');\">" + HttpUtility.HtmlEncode(_Text) + "</a>");
                        }
                    }
                    sb.Append("</div>");
                    break;
                
                case "141":
                    if (Value != "")
                    {
                        // Each '|' entry must have at least four '*' parts: 0 and 1 go to
                        // getFile4, 1 also yields the shown name, 3 is displayed beside it and 2
                        // is passed to fuver. Fewer parts throw IndexOutOfRangeException.
                        string[] files = Value.Split('|');
                        value = "<table cellpadding='4'>";
                        for (int i = 0; i < files.Length; i++)
                        {
                            var fileParts = files[i].Split('*');
                            string fileName = fileParts[1];
                            var slashIndex = fileName.LastIndexOf("/");
                            fileName = fileName.Substring(slashIndex + 1);
                            fileName = fileName.LastIndexOf(".") == -1 ? fileName : fileName.Substring(0, fileName.LastIndexOf("."));
                            value = value + "<tr><td><a style='color:blue;font-size:12px;' href=\"javascript:void(0);\" onclick=\"getFile4('" + JsAttr(fileParts[0]) + "','" + JsAttr(fileParts[1]) + "',event);\">" + HttpUtility.HtmlEncode(fileName) + "</a></td><td style='color:#999999;font-size:12px;'>" + HttpUtility.HtmlEncode(fileParts[3]) + "</td>";
                            value = value + "<td><a style='color:blue;font-size:12px;' href=\"javascript:void(0);\" onclick=\"fuver(" + HttpUtility.HtmlEncode(fileParts[2]) + ",event);\"><img border='0' src='../images/page_search.png' title='版本'></a></td></tr>";
                        }
                        value = value + "</table>";
                    }
                    else
                    {
                        value = "&nbsp;";
                    }                    
                    sb.Append("<table class='input3' style='" + ControlStyle + "' width='100%' border='0' cellspacing='0' cellpadding='0'><tr>");
                    sb.Append("<td><div class='input' id='text_EditCtrl_" + controlId + "' style='width:100%; height:auto;padding:2px;'>" + value + "</div></td>");
                    sb.Append("</tr></table>");
                    break;
                case "142":
                    sb.Append("<input type='hidden' id='EditCtrl_" + ControlID + "'  tempfile='' value=\"" + HttpUtility.HtmlEncode(Value) + "\">");
                    sb.Append("<object id='WebOffice1' style='" + ControlStyle + "' classid='clsid:E77E049B-23FC-4DB8-B756-60529A35FAD5' codebase='" + instr.WwwRoot + "/Web_Files/download/WebOffice.cab#Version=7,0,1,0'><param name='_ExtentX' value='6350'><param name='_ExtentY' value='6350'></object>");
                    sb.Append("<script type='text/javascript' event='NotifyCtrlReady' for='WebOffice1'>webOfficeReady('" + ControlID + "','" + HttpUtility.JavaScriptStringEncode(Value) + "','','1');</script>");
                    break;
                default:
                    string url = GetParamValue("url", "");
                    // An empty stored value shows nothing even if a default or lookup exists; a
                    // null one (no mapped column) still shows Text.
                    _Text = originalValue == "" ? "" : HttpUtility.HtmlEncode(Text);
                    _Text = _Text.Replace("\r\n", "<br />");
                    // Windows and Unix line endings both become <br />; the text was already
                    // encoded, so only these tags are added.
                    _Text = _Text.Replace("\n", "<br />");
                    _Text = _Text == "" ? "&nbsp;" : _Text;
                    if (url == "")
                    {
                        sb.Append("<span id='EditCtrl_" + ControlID + "' >" + _Text + "</span>");
                    }
                    else
                    {
                        if (_Text != "")
                        {
                            // The link target is expanded with the "ColVal" argument, then encoded
                            // for use inside the WinOpenNew call.
                            url = instr.Tag.ReplaceExpression(url, "ColVal");
                            sb.Append("<a href='javascript:void(0);' style='color:blue;' onclick=\"WinOpenNew('" + JsAttr(url) + "','controlurl')\">" + _Text + "</a>");
                        }
                    }
                    break;
            }
        }//End GetDisplayHtml
        string GetComboBox(string func, string prop, string style, string other)
        {
            // Wraps a text input and a button that runs func. The onpropertychange handler is
            // removed from the shared attributes and added again with items_filter, so the element
            // carries only one such attribute.
            string str = "<table class='input3' style='" + style + "' border='0' cellspacing='0' cellpadding='0'><tr>";
            str = str + "<td><input type='text' " + prop.Replace("onpropertychange=\"Modify(this);\"","") + " class='input' style='width:100%; height:16px;overflow:hidden;' value=\"" + HttpUtility.HtmlEncode(Value) + "\" onpropertychange=\"Modify(this);items_filter('" + ProgramID + "'," + controlId + "," + this.ControlType + ");\" onblur=\"SetRelation('" + ProgramID + "','" + controlId + "');\" " + other + "></td>";
            str = str + "<td width='15' style='padding:1px;'><img src='" + instr.WwwRoot + "/common6/Images/but2.png' class='img_but' onclick=\"javascript:" + func + ";\"></td>";
            str = str + "</tr></table>";
            return str;
        }
        /// <summary>
        /// 格式化值得显示方式
        /// </summary>
        string Format(string formatString, string valueString)
        {
            // Applies a "format:(kind,arg)" spec found in the style. "number" with "0.00" turns
            // "3.14159" into "3.14", and "percent" turns "0.1234" into "12.34%". Unparsable
            // numbers become "", while "datetime" uses the arg as a DateTime pattern and throws on
            // bad input. Unknown kinds return the value unchanged.
            int index = formatString.IndexOf("format:(");
            if (index == -1)
            {
                return valueString;
            }
            if (valueString == "")
            {
                return "";
            }
            // The spec ends at the first ')' after "format:(". For datetime and number a second
            // comma entry must follow, or formatStrings[1] throws.
            string[] formatStrings = formatString.Substring(index + 8, formatString.IndexOf(")", index) - index - 8).Split(',');
            string _result = valueString;
            double _doubleValue;

            switch (formatStrings[0])
            {
                case "datetime":
                    _result = DateTime.Parse(valueString).ToString(formatStrings[1]);
                    break;
                case "number":
                    if (double.TryParse(valueString, out _doubleValue))
                    {
                        _result = _doubleValue.ToString(formatStrings[1]);
                    }
                    else
                    {
                        _result = "";
                    }
                    break;
                case "percent":
                    if (double.TryParse(valueString, out _doubleValue))
                    {
                        _result = string.Format("{0:0.00%}", _doubleValue);
                    }
                    else
                    {
                        _result = "";
                    }
                    break;
            }
            return _result;
        }
        string GetCombotext(string properties, string onclick) {
            if (combotextTemplate == null)
            {
                // The "combotext" template must contain "<input"; every occurrence receives the
                // properties, and "{{onclick}}" is replaced by the click script.
                combotextTemplate = instr.ControlTemplates["combotext"];
            }
            return combotextTemplate.Replace("<input", "<input " + properties).Replace("{{onclick}}", onclick);
        }

        string GetTextTemplate(string properties,bool isReadonly) {
            string template;
            if (isReadonly)
            {
                if (textReadonlyTemplate == null)
                {
                    textReadonlyTemplate = instr.ControlTemplates["text-readonly"];
                }
                template = textReadonlyTemplate;
            }
            else {
                if (textTemplate == null)
                {
                    textTemplate = instr.ControlTemplates["text"];
                }
                template = textTemplate;
            }
            // string.Replace inserts the properties into every "<input" of the template, not only
            // the first.
            return template.Replace("<input", "<input " + properties);
        }

        string GetTextareaTemplate(string properties, string value, bool isReadonly)
        {
            string template;
            if (isReadonly)
            {
                if (textareaReadonlyTemplate == null)
                {
                    textareaReadonlyTemplate = instr.ControlTemplates["textarea-readonly"];
                }
                template = textareaReadonlyTemplate;
            }
            else
            {
                if (textareaTemplate == null)
                {
                    textareaTemplate = instr.ControlTemplates["textarea"];
                }
                template = textareaTemplate;
            }
            // The textarea template must contain the literal "></textarea>", which is rewritten to
            // carry the properties and the already encoded value as body.
            return template.Replace("></textarea>"," " + properties + " >"+value+"</textarea>");
        }

        string GetTableNameFromSQL(string sql)
        {
            // Scans the text from the end for every '.', reading the identifier right before it up
            // to a space, '=', '(', ',' or '|'. Names broken by a quote or '#', "dbo", numbers and
            // repeats are dropped. For example "a.x, b.y where a.z=1" yields "a,b", and the
            // comma-joined result is used as a FROM list.
            int index = sql.Length;
            string result = ",";
            while (true)
            {
                // Stepping back one character before each search moves past the dot just handled,
                // so each dot is visited once.
                index--;
                index = sql.LastIndexOf(".", index);
                if (index == -1)
                {
                    break;
                }
                string tableName = "";
                for (int i = index - 1; i >= 0; i--)
                {
                    string tag = sql.Substring(i, 1);
                    if (tag == " " || tag == "=" || tag == "(" || tag == "," || tag == "|")
                    {
                        break;
                    }
                    if (tag == "'" || tag == "#")
                    {
                        tableName = "";
                        break;
                    }
                    tableName = tag + tableName;
                }
                if (tableName != "" && tableName != "dbo" && result.IndexOf("," + tableName + ",") == -1&&!DataManager.IsNumber(tableName))
                {
                    result = result + tableName + ",";
                }
            }
            // No qualified names found gives "". Otherwise the surrounding commas of ",a,b," are
            // stripped.
            return result == "," ? "" : result.Substring(1, result.Length - 2);
        }

        public string GetXmlPropertyValue(string name, string def)
        {//从参数中获取相应属性的取值
            // Every caller here asks for "ro_cond", and the lookup reads that parameter from
            // paramString, returning def when it is absent.
            return GetParamValue("ro_cond", def);
        }
    }
}
