/*
 * Backs one configurable data page (a menu entry bound to a program definition) for a single web
 * request. It keeps paging, sorting, filters, flow node and key values in a per-instance
 * dictionary stored inside the session. It resolves the program and the system and business
 * databases, turns request input into SQL conditions, and runs list, count, navigation, save and
 * delete statements. It also writes sub-program, flow log and client-header HTML into a caller's
 * StringBuilder. Most members load lazily: the first read pulls from State and caches in a field,
 * and setters write back through SetStateValue. Search and SubSearch write state key "qc", so call
 * them before QueryCondition or ListSqlWhere is first read on the same instance; later writes do
 * not refresh the cached fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;
using System.Text;
using System.Web;
using System.IO;
using altaTec.Data;

namespace altaTec
{
	public class InstanceManager
	{
		/// <summary>
		/// The request context is the only source for Session (user id, instance state, "superman",
		/// condition variables) and for Request/Form values read by Search, SubSearch and SaveData.
		/// </summary>
		private HttpContext context;

		/// <summary>
		/// -1 means "not loaded yet". pageCount and recordCount are filled together by
		/// GetRecordCount, currentPage comes from state key "cp", pageSize from program property
		/// "MYHS", and recordPosition is set by GetMovePrimaryKey.
		/// </summary>
		private int pageCount = -1;
		private int currentPage = -1;
		private int recordCount = -1;
		private int recordPosition = -1;
		private int pageSize = -1;

		private DataManager systemDataManager;
		private DataManager bussinessDataManager;
		private eDbOperator businessDbOperator;
		private eDbOperator systemDbOperator;
		private MessagingManager messaging;

		private string menuId;
		private ProgramManager pm;
		private string primaryKeyValue;
		private string parentPrimaryKeyValue;

		/// <summary>
		/// This is the same dictionary object that sits in Session["inststate"], so writes through
		/// it persist across requests without being stored again.
		/// </summary>
		private IDictionary<string,string> state;
		private string buttonGroupId;
		/// <summary>
		/// Each of these string fields caches one state key ("dc", "dc2", "qc", "so", "fn"); null
		/// means the key has not been read yet, and "" means it was read and is absent.
		/// </summary>
		private string defaultCondition;
		private string defaultCondition2;
		private string queryCondition;
		private string recPrint;
		private string lisPrint;
		private string sqlOrder;
		private string flowNode;
		private string jsname="";
		/// <summary>
		/// Tri-state cache for Readonly: -1 unread, 1 read-only, 0 editable.
		/// </summary>
		private int readOnly = -1;
		/// <summary>
		/// Appended to menuId to form the state key when no instanceId is set, so two pages on one
		/// menu can keep separate state (menuId "12" with StateKey "b" uses key "12b").
		/// </summary>
		public string StateKey ="";


		private ValueTagManager tag;
		private IDictionary<string, BusinessObjectManager> businessObjects;

		/// <summary>
		/// "" is the unset marker; see TempPrimaryKeyValue for why it can be recomputed on each
		/// read.
		/// </summary>
		private string tempPrimaryKeyValue = "";
		/// <summary>
		/// Only the QueryCondition setter consults this flag; when false, that setter changes the
		/// in-memory condition without touching state key "qc".
		/// </summary>
		private bool allowSaveState = true;
		private string wwwroot;

		private ControlManager control;

		private string instanceId;
		/// <summary>
		/// Tri-state cache for AllowEdit so its permission queries run at most once per instance.
		/// </summary>
		private int allowEdit = -1;



		/// <summary>
		/// editControls and both indexes are built together by InitEditControls; the index values
		/// are positions in editControls.
		/// </summary>
		private IList<ControlManager> editControls;
		private DataRow editDataRow; 
		private Dictionary<string, int> editControlIDIndex;
		private Dictionary<string, int> editControlDescriptionIndex;
		private FlowManager flow;

		private string currentUserId;
		private FieldPopedomManager fieldPopedom;
		private string multiRowEditPrimaryKey = "";
		/// <summary>
		/// Form field prefix used by SaveData; SaveMultiData sets it to each row's key so one
		/// posted form can carry many rows.
		/// </summary>
		private string multiRowKey = "";
		private string listSqlWhere;
		private string programId;
		private string popedomUserId;
		private string queryAuthUserId;
		private string ver = "";
		private bool isMobileDevice;
		private Dictionary<string, string> controlTemplates;

		public string EditDataRowCond;
		public Dictionary<string, string> controlValues;

		public InstanceManager(HttpContext context)
		{
			this.context = context;
		}

		/// <summary>
		/// Program here resolves to the property, which returns the pm just assigned, so the system
		/// data manager comes from the supplied program.
		/// </summary>
		public InstanceManager(HttpContext context, ProgramManager program)
		{
			this.context = context;
			this.pm = program;
			this.systemDataManager = Program.SystemDataManager;
		}
		public InstanceManager(HttpContext context, string menuId)
		{
			this.context = context;
			this.menuId = menuId;
			this.systemDataManager = new DataManager();
		}

		public InstanceManager(HttpContext context, DataManager systemDataManager, string menuId)
		{
			this.context = context;
			this.menuId = menuId;
			this.systemDataManager = systemDataManager;
		}


		public bool AllowSaveState
		{
			set { allowSaveState = value; }
		}

		/// <summary>
		/// Write-only value appended as the query string of the script URLs emitted by
		/// OutClientHeadHtml.
		/// </summary>
		public string Ver
		{
			set { ver = value; }
		}

		public string JsName
		{
			get { return jsname; }
			set { jsname = value; }
		}
		
		public Dictionary<string, string> ControlTemplates
		{
			get { return controlTemplates; }
			set { controlTemplates = value; }
		}

		/// <summary>
		/// Reads Session["userid"] on first use and caches it. The session key must be present,
		/// because ToString on a missing (null) entry throws.
		/// </summary>
		public string CurrentUserID
		{
			get
			{
				if (currentUserId == null)
				{
					currentUserId = context.Session["userid"].ToString();
				}
				return currentUserId;
			}
		}

		public bool IsMobileDevice
		{
			get
			{
				return isMobileDevice;
			}
			set
			{
				isMobileDevice = value;
			}
		}

		/// <summary>
		/// The user whose permissions apply. The lookup order is state "puid", then the logged-in
		/// user. The setter persists the value so later requests on the same instance see it.
		/// </summary>
		public string PopedomUserID
		{
			get
			{
				if (popedomUserId == null)
				{
					popedomUserId = GetStateValue("puid");
                    if (popedomUserId == "")
                    {
                        popedomUserId = CurrentUserID;
                    }
				}
                return popedomUserId;
			}
			set
			{
				popedomUserId = value;
				SetStateValue("puid", popedomUserId);
			}
		}

		/// <summary>
		/// Falls back from state "qauid" to PopedomUserID, which itself falls back to
		/// CurrentUserID, so it is never left empty when a user is logged in.
		/// </summary>
		public string QueryAuthUserID
		{
			get
			{
				if (queryAuthUserId == null)
				{
					queryAuthUserId = GetStateValue("qauid");
                    if (queryAuthUserId == "")
                    {
                        queryAuthUserId = PopedomUserID;
                    }
                }
				return queryAuthUserId;
			}
		}

		public string FlowNodePopedom
		{
			get
			{
				return GetStateValue("fnp");
			}
			set
			{
				SetStateValue("fnp", value);
            }
		}

		/// <summary>
		/// The setter writes state "ro" but leaves the cached readOnly field alone. A value set
		/// after the first read on the same instance shows up only on a new instance.
		/// </summary>
		public bool Readonly
		{
			set
			{
				SetStateValue("ro", value ? "1" : "0");
			}
			get
			{
				if (readOnly == -1)
				{
					readOnly = GetStateValue("ro") == "1" ? 1 : 0;
                }
                return readOnly == 1;
			}
		}

		/// <summary>
		/// Resolves the menu from a flow id and node id in com_xtcdb. The first matching row wins,
		/// and at least one row must exist, or indexing Rows[0] throws. PrimaryKeyValue goes
		/// through the property, so "" becomes null.
		/// </summary>
		public InstanceManager(HttpContext context, DataManager systemDataManager, string flowId, string nodeId, string primaryKeyValue)
		{
			this.context = context;
			this.systemDataManager = systemDataManager;
			this.PrimaryKeyValue = primaryKeyValue;
			DataTable dt = systemDataManager.Operator.ExecuteTable("select id from com_xtcdb where lcid=? and jdid=?", CommandType.Text, flowId, nodeId);
			this.menuId = dt.Rows[0][0].ToString();
        }

		public InstanceManager(HttpContext context, DataManager systemDataManager, string menuId, string programId)
		{
			this.context = context;
			this.systemDataManager = systemDataManager;
			this.menuId = menuId;
			this.programId = programId;
        }




		public DataManager SystemDataManager
		{
			get
			{
				if (systemDataManager == null)
				{
					systemDataManager = new DataManager();
				}
                return systemDataManager;
			}
		}

		/// <summary>
		/// The business database id comes from state "db", or else from program property "sjkljid".
		/// Id "0" reuses the system DataManager object instead of opening a second one; any other
		/// id builds a DataManager for that id.
		/// </summary>
		public DataManager BusinessDataManager
		{
			get
			{
				if (bussinessDataManager == null)
				{
					string databaseId = GetStateValue("db");
					if (databaseId == "")
					{
						databaseId = Program.Properties["sjkljid"].ToString();
					}
					if (databaseId == "0")
					{
						bussinessDataManager = this.systemDataManager;
					}
					else
					{
						bussinessDataManager = new DataManager(databaseId);
					}
				}
                return bussinessDataManager;
			}
		}

		public eDbOperator SystemDbOperator
		{
			get
			{
				if (systemDbOperator == null)
				{
					systemDbOperator = SystemDataManager.Operator;
				}
				return systemDbOperator;
			}
		}

		public eDbOperator BusinessDbOperator
		{
			get
			{
				if (businessDbOperator == null)
				{
					businessDbOperator = BusinessDataManager.Operator;
				}
				return businessDbOperator;
			}
		}




		public HttpContext Context
		{
			get { return context; }
			set { context = value; }
		}

		public string MenuID
		{
			get { return menuId; }
			set { menuId = value; }
		}

		public string InstanceId
		{
			get { return instanceId; }
			set { instanceId = value; }
		}

		//服务器根路径(实例存在的目录)
		public string WwwRoot
		{
			get
			{
				if (wwwroot == null)
				{
					wwwroot = context.Request.ApplicationPath;
                    if (wwwroot == "/")
                    {
                        wwwroot = "";
                    }
                }
				return wwwroot;
			}
			set
			{
				wwwroot = value;
			}
		}

		public string WebServer
		{
			get
			{
				return SystemConstant.Domain_Name;
			}
		}

		public MessagingManager Messaging
		{
			get
			{
				if (messaging == null)
				{
					messaging = new MessagingManager(SystemDataManager);
				}
				return messaging;
			}
		}

		/// <summary>
		/// Built lazily from SystemDataManager, ProgramID and menuId. Reading ProgramID may query
		/// the menu table and can throw when neither state nor the menu row supplies a program id.
		/// </summary>
		public ProgramManager Program
		{
			get
			{
				if (pm == null)
				{
					pm = new ProgramManager(SystemDataManager, ProgramID, menuId);
				}
				return pm;
			}
			set
			{
				pm = value;
			}
		}

		public FlowManager Flow
		{
			get
			{
				if (flow == null)
				{
					flow = new FlowManager(this);
				}
				return flow;
			}
		}

		/// <summary>
		/// Desktop pages take the template path from program property "DZBJYM". Mobile pages read
		/// the "mobileTemplate" element from the program's "xml" property, which can yield "" when
		/// that element is absent.
		/// </summary>
		public string CustomUiTemplatePath()
		{
			string templatePath = "";
			if (!IsMobileDevice)
			{
				templatePath = Program.Properties["DZBJYM"].ToString();
			}
			else
			{
				templatePath = StringHelper.GetXmlValue(Program.Properties["xml"].ToString(), "mobileTemplate");
            }
			return templatePath;
		}

		public string CustomListTemplatePath()
		{
			return StringHelper.GetXmlValue(Program.Properties["xml"].ToString(), "mobileListPage");
		}

		/// <summary>
		/// An empty or missing "disableMobile" element in the program xml is reported as "1".
		/// </summary>
		public string DisableMobile
		{
			get
			{
				string disableMobile = StringHelper.GetXmlValue(Program.Properties["xml"].ToString(), "disableMobile");
				if (disableMobile != "")
				{
					return disableMobile;
				}
				else
				{
					return "1";
				}
			}
		}

		public ValueTagManager Tag
		{
			get
			{
				if (tag == null)
				{
					tag = new ValueTagManager(this);
				}
				return tag;
			}
		}

		/// <summary>
		/// Resolution order: state "pid", then the cxid column of the menu row for menuId. If both
		/// are empty, it throws with the menu id in the message.
		/// </summary>
		public string ProgramID
		{
			get
			{
				if (programId == null)
				{
					programId = GetStateValue("pid");
                    if (programId == "")
                    {
                        DataTable dt = SystemDbOperator.ExecuteTable("select cxid from com_xtcdb where id=?",
                            CommandType.Text, menuId);
                        if (dt.Rows.Count != 0)
                        {
                            programId = dt.Rows[0][0].ToString();
                        }
                    }
					if (programId == "")
					{
						throw new Exception("记录为空！(menuid=" + menuId + ")");
					}
				}
				return programId;
			}
			set
			{
				programId = value;
			}
		}

		/// <summary>
		/// The session holds one dictionary of instance states under "inststate", created on first
		/// use. The key is instanceId when set, otherwise menuId + StateKey. The found or newly
		/// added inner dictionary is cached in the state field, which SetStateValue and the
		/// page/button/flow setters then use directly.
		/// </summary>
		public IDictionary<string, string> State
		{
			get
			{
				if (state == null)
				{
					string key = (instanceId == null) ? (menuId + StateKey) : instanceId;
					Dictionary<string, IDictionary<string, string>> instanceStates = null;
					if (context.Session["inststate"] == null)
					{
						instanceStates = new Dictionary<string, IDictionary<string, string>>();
						context.Session["inststate"] = instanceStates;
					}
					else
					{
						instanceStates = ((Dictionary<string, IDictionary<string, string>>)context.Session["inststate"]);
					}
					if (instanceStates.ContainsKey(key))
					{
						state = instanceStates[key];
					}
					else
					{
						state = new Dictionary<string, string>();
						instanceStates.Add(key, state);
					}
				}
				return state;
			}
		}

		/// <summary>
		/// Empties the shared dictionary, then restores the program's default order "MRPX" and page
		/// 1. Since the CurrentPage setter adds no key for page 1 on an empty dictionary, "cp"
		/// stays absent, which CurrentPage also reads as 1.
		/// </summary>
		public void InitState()
		{
			State.Clear();
			SqlOrder = Program.Properties["MRPX"].ToString();
			CurrentPage = 1;
		}

		/// <summary>
		/// For a new record (primaryKeyValue null), a fresh id is generated once and kept. For an
		/// existing record the result is "", which equals the unset marker, so the test repeats on
		/// every read but keeps returning "".
		/// </summary>
		public string TempPrimaryKeyValue
		{
			get
			{
				if (tempPrimaryKeyValue == "")
				{
					tempPrimaryKeyValue = (primaryKeyValue == null) ? GetNewID() : "";
				}
				return tempPrimaryKeyValue;
			}
		}

		public string MultiRowEditPrimaryKey
		{
			get { return multiRowEditPrimaryKey; }
			set { multiRowEditPrimaryKey = value; }
		}

		/// <summary>
		/// Counts grants of function "011110" on this menu through the user's positions
		/// (com_yhgwdzb) for the logged-in user. A count of "0" means no edit permission. count(*)
		/// returns one row, so Rows[0] is present.
		/// </summary>
		public bool HasEditPopedom()
		{
			bool hasPopedom = true;
			DataTable popedom = SystemDbOperator.ExecuteTable("select count(*) from com_aspsjgl_cxgnb a,com_yhgwdzb b,com_aspsjgl_gngwb c where a.id=c.cxgnid and c.gwid=b.gangwei_id and b.renyuan_id=" + CurrentUserID + " and a.gnid='011110' and a.cdid=?", CommandType.Text, MenuID);
			if (popedom.Rows[0][0].ToString() == "0")
			{
				hasPopedom = false;
			}
			return hasPopedom;
		}

		/// <summary>
		/// Computed once and cached. Stage 1 needs the same "011110" grant as HasEditPopedom, but
		/// checked for PopedomUserID. Stage 2 applies only to an existing record: the first role
		/// edit condition (bjtj, lowest cx) is expanded by Tag and must match the record. Stage 3
		/// can re-grant edit when the user has a flow task for the record at the current FlowNode.
		/// </summary>
		public bool AllowEdit()
		{
			if (allowEdit == -1)
			{
				bool canEdit = true;
				DataTable dt = SystemDbOperator.ExecuteTable("select count(*) from com_aspsjgl_cxgnb a,com_yhgwdzb b,com_aspsjgl_gngwb c where a.id=c.cxgnid and c.gwid=b.gangwei_id and b.renyuan_id='" + PopedomUserID + "' and a.gnid='011110' and a.cdid=?", CommandType.Text, MenuID);
				if (dt.Rows[0][0].ToString() == "0")
				{
					canEdit = false;
				}
				if (canEdit && this.PrimaryKeyValue != null)
				{
					// Only the first row counts, so when a user holds several positions the role
					// with the lowest cx decides, and an empty bjtj there leaves the stage-1
					// result unchanged.
					dt = SystemDbOperator.ExecuteTable("select a.bjtj from com_xtcdb_jstj a,com_yhgwdzb b where a.gangwei_id=b.gangwei_id  and a.caidan_id=? and b.renyuan_id='" + PopedomUserID + "' order by cx", CommandType.Text, MenuID);
					if (dt.Rows.Count != 0)
					{
						string condition = dt.Rows[0][0].ToString();
						if (condition != "")
						{
							condition = this.Tag.ReplaceExpression(condition, "");
							dt = BusinessDbOperator.ExecuteTable("select count(*) from " + this.Program.EditTableName + " where " + this.Program.PrimaryKey + "=? and (" + condition + ")", CommandType.Text, this.PrimaryKeyValue);
							if (dt.Rows[0][0].ToString() == "0")
							{
								canEdit = false;
							}
						}
					}
				}

				if (!canEdit && this.PrimaryKeyValue != null)
				{
					string flowNodeId = FlowNode;
					if (flowNodeId != "")
					{
						// FlowNode packs the flow id and node id together; GetLeftString yields
						// the lcid part and GetRightString the jdid part, the same split
						// ListSqlWhere uses.
						flowNodeId = " and lcid=" + StringHelper.GetLeftString(this.FlowNode) + " and jdid=" + StringHelper.GetRightString(this.FlowNode);
						dt = SystemDbOperator.ExecuteTable("select id from xt_lcrw where jsrid='" + PopedomUserID + "' and jlid=?" + flowNodeId, CommandType.Text, PrimaryKeyValue);
						if (dt.Rows.Count != 0)
						{
							canEdit = true;
						}
					}
				}
				this.allowEdit = canEdit ? 1 : 0;
			}
			return this.allowEdit == 1;
		}

		/// <summary>
		/// 对指定的子程序进行包含关系的检索
		/// </summary>
		/// <param name="context"></param>
		/// <param name="subParas"></param>
		public void SubSearch(HttpContext context, string subParas)
		{
			string[] subProgramInfos = subParas.Split(new char[] { ';' });
			string[] subCondition;
			DataTable queryElements = null;
			ControlManager control = null;
			string subProgramID, lZD, mainTableMCGX, subTable, subProgramCondition, ysf, comparerValue, displayName;
			int k;
			string mainCondition = "1=1";
			for (int i = 1; i < subProgramInfos.Length; i++)
			{
				subCondition = subProgramInfos[i].Split(new char[] { ',' });
				subProgramID = subCondition[0];
				lZD = subCondition[1];
				mainTableMCGX = subCondition[2];
				subTable = subCondition[3];
				// A separate instance resolves the sub-program's query element configuration; it
				// shares this SystemDataManager but gets its own state key.
				InstanceManager instance = new InstanceManager(context, this.SystemDataManager, subProgramID);
				queryElements = instance.Program.QueryElements;
				control = new ControlManager(instance);
				subProgramCondition = "1=1";
				for (k = 4; k < subCondition.Length; k++)
				{
					//获取KJID对应的实体对象
					control.Init(null, queryElements.Select("kjid=" + subCondition[k])[0]);
					// The form field name offsets the control id by 100: sub-program "7" with
					// ControlID "5" reads the operator from "ysf_7105" and the value from "p7" +
					// FieldName.
					displayName = subProgramID + ( 100 + int.Parse(control.ControlID)).ToString();
					ysf = context.Request.Form["ysf_" + displayName].ToString();
					// Single quotes are doubled so the value stays inside the quoted literal:
					// O'Neil becomes O''Neil.
					comparerValue = context.Request.Form["p" + subProgramID + control.FieldName].ToString().Replace("'", "''");
					switch (control.ControlType)
					{
						// Control type "21" is a range: the main field is the lower bound (>=) and
						// the same name with suffix "a" is the upper bound (<=). Either bound may
						// be blank.
						case "21":
							if (comparerValue != "")
							{
								subProgramCondition = subProgramCondition + " and " + control.FieldName + ">='" + comparerValue + "'";
							}
							comparerValue = context.Request.Form["p" + subProgramID + control.FieldName + "a"].ToString().Replace("'", "''");
							if (comparerValue != "")
							{
								subProgramCondition = subProgramCondition + " and " + control.FieldName + "<='" + comparerValue + "'";
							}
							break;
						default:
							if (comparerValue != "")
							{
								if (ysf == "like")
								{
									subProgramCondition = subProgramCondition + " and " + control.FieldName + " like '%" + comparerValue + "%'";
								}
								else
								{
									subProgramCondition = subProgramCondition + " and " + control.FieldName + GetComparisonOperator(ysf) + "'" + comparerValue + "'";
								}
							}
							break;
					}
				}
				// A sub-program whose controls were all blank adds no IN clause, so it does not
				// narrow the main list.
				if (subProgramCondition != "1=1")
				{
					mainCondition = mainCondition + " and " + mainTableMCGX + " in (select " + lZD + " from " + subTable + " where " + subProgramCondition + ")";
				}				
			}
			// The combined condition is ANDed in front of any existing "qc" rather than replacing
			// it. SubSearch therefore has to run after Search, because Search overwrites "qc".
			if (mainCondition != "1=1")
			{
				subProgramCondition = GetStateValue("qc");
				if (subProgramCondition != "")
				{
					subProgramCondition = mainCondition + " and " + subProgramCondition;
				}
				else
				{
					subProgramCondition = mainCondition;
				}
				SetStateValue("qc", subProgramCondition);
			}
		}


		/// <summary>
		/// Maps the posted operator to a fixed set. Input is trimmed and matched
		/// case-insensitively, and "=", "&lt;&gt;", "!=", "&gt;", "&gt;=", "&lt;" and "&lt;=" come
		/// back trimmed. "not like" comes back padded with spaces. Null and anything unrecognised
		/// become "=".
		/// </summary>
		private static string GetComparisonOperator(string ysf)
		{
			string op = (ysf == null) ? "" : ysf.Trim();
			switch (op.ToLower())
			{
				case "=":
				case "<>":
				case "!=":
				case ">":
				case ">=":
				case "<":
				case "<=":
					return op;
				case "not like":
					return " not like ";
				default:
					return "=";
			}
		}

		//处理搜索条件里面的特殊符号验证（为空时返回true验证通过）
		public bool ProcessSqlStr(string inputString)
		{
			string SqlStr = @"and|or|exec|execute|insert|select|delete|update|alter|create|drop|count|\*|chr|char|asc|mid|substring|master|truncate|declare|xp_cmdshell|restore|backup|net +user|net +localgroup +administrators";
			try
			{
				if ((inputString != null) && (inputString != String.Empty))
				{
					if (System.Text.RegularExpressions.Regex.IsMatch(inputString, @"\b(" + SqlStr + @")\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
					{
						return false;
					}
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds "qc" from the list page's query elements. Each element's DYZD is the SQL column,
		/// and its right part (sfmc) is the request key. KJLX picks range handling, QZZDLX picks
		/// date, exact or text matching, and the operator comes from "Ysf" + KJID. With no usable
		/// input, "qc" is removed.
		/// </summary>
		public void Search(DataTable elements)
		{
			int count = elements.Rows.Count;
			string fieldName, sfmc, type, searchValue, searchValue2, kjid, ZDLX, ysf;
			string condition = "1=1";
			for (int i = 0; i < count; i++)
			{
				DataRow queryElement = elements.Rows[i];
				fieldName = queryElement["DYZD"].ToString();
				sfmc = StringHelper.GetRightString(fieldName);
				type = queryElement["KJLX"].ToString();
				kjid = queryElement["KJID"].ToString();
				ZDLX = queryElement["QZZDLX"].ToString();
				queryElement["SX"].ToString();
				// Request[name] searches query string, form, cookies and server variables in turn,
				// so a missing field reads as "".
				searchValue = context.Request[sfmc] == null ? "" : context.Request[sfmc].ToString();
				if (type == "21")
				{
					// Range controls ("21") need the "a" companion field in the request; if it is
					// missing, ToString on null throws.
					searchValue2 = context.Request[sfmc + "a"].ToString();
				}
				else
				{
					searchValue2 = "";
				}
				if (searchValue != "" || searchValue2 != "")
				{
					// A value rejected by ProcessSqlStr adds no condition for that field, and no
					// error is reported.
					if (ProcessSqlStr(searchValue))
					{
						searchValue = searchValue.Replace("'", "''");
					    // A value of exactly "is null" or "is not null" (any case and spacing) is
					    // appended after the column name as typed, bypassing the operator.
					    if (System.Text.RegularExpressions.Regex.IsMatch(searchValue, @"^\s*is\s+(not\s+)?null\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
					    {
					        condition = condition + " and " + fieldName + " " + searchValue + " ";
					    }
					    else
					    {
						ysf = context.Request["Ysf" + kjid].ToString();
						switch (ZDLX)
						{
							// For date types "3" and "4" in range mode, the end date D becomes "<
							// D+1 00:00:00", so the whole last day is included. A start date S
							// becomes ">= S 00:00:00". Outside range mode a date must match
							// exactly.
							case "3":
							case "4":
								if (type == "21")
								{
									if (searchValue != "")
									{
										condition = condition + " and (" + fieldName + ">= '" + searchValue + " 00:00:00')";
									}
									if (searchValue2 != "")
									{
										condition = condition + " and (" + fieldName + "<'" + DateTime.Parse(searchValue2).AddDays(1).ToString("yyyy-MM-dd 00:00:00") + "')";
									}
								}
								else if (searchValue != "")
								{
									condition = condition + " and (" + fieldName + "= '" + searchValue + "')";
								}
								break;
							// Type "2" turns a comma list into IN: "a,b" becomes in ('a','b');
							// otherwise it uses equality.
							case "2":
								if (searchValue.Contains(","))
								{
									condition = condition + " and " + fieldName + " in  ('" + searchValue.Replace(",", "','") + "')";
								}
								else
								{
									condition = condition + " and " + fieldName + "='" + searchValue + "' ";
								}
								break;
							default:
								if (searchValue.Contains(","))
								{
									searchValue = "'" + searchValue.Replace(",", "','") + "'";
									condition = condition + " and " + fieldName + " in (" + searchValue + ")";
								}
								else
								{
									// With the "like" operator, each space-separated word must
									// appear: "red car" gives like '%red%' and like '%car%'. A
									// double space yields an empty word, '%%', which matches any
									// non-null value.
									if (ysf == "like")
									{
										string[] keywords;
										keywords = searchValue.Split(' ');
										for (int j = 0; j < keywords.Length; j++)
										{
											condition = condition + " and (" + fieldName + " like '%" + keywords[j] + "%')";
										}
									}
									else
									{
										condition = condition + " and (" + fieldName + " = '" + searchValue + "')";
									}
								}
								break;
						}
					    }
					}
				}

			}
			// "1=1" means no criteria, so "" is stored, which removes "qc". Search replaces any
			// previous "qc" outright, including conditions added by SubSearch.
			if (condition == "1=1")
			{
				condition = "";
			}
			SetStateValue("qc", condition);
		}

		/// <summary>
		/// Loads the edit row by the key column named in program property "gjzd", using the
		/// configured edit select list. It stays null while there is no primary key value or no
		/// matching row; a miss is re-queried on every read, while a hit is cached until set again.
		/// </summary>
		public DataRow EditDataRow
		{
			get
			{
				if (editDataRow == null && primaryKeyValue != null)
				{
					if (primaryKeyValue != null)
					{
						string sql = "select " + Program.EditSqlSelect + " from " + Program.EditTableName + " where " + Program.Properties["gjzd"].ToString() + "=?";
						DataTable table = BusinessDataManager.ExecuteTable(sql, primaryKeyValue);
						if (table.Rows.Count != 0)
						{
							editDataRow = table.Rows[0];
						}
					}
					else
					{
						return null;
					}
				}
				return editDataRow;
			}
			set
			{
				editDataRow = value;
			}
		}

		public System.Data.DataTable GetListDataTableByPrimaryKey()
		{
			string sql = "select " + Program.ListSqlSelect + " from " + Program.ListTableName + " where " + Program.Properties["gjzd"].ToString() + "=?";
			return BusinessDataManager.ExecuteTable(sql, new object[] { primaryKeyValue });
		}

		/// <summary>
		/// Calls the "pagers" stored procedure for page 1 with 10 rows, selecting only the primary
		/// key, under the current list filter and order. Returns "" when the filter matches
		/// nothing.
		/// </summary>
		public string GetFirstRecordPrimaryKeyValue()
		{
			string condition = ListSqlWhere;
			string key = "";
			DataTable dataTable = BusinessDbOperator.ExecuteProcedureTable("pagers", 1, 10, Program.PrimaryKey, Program.PrimaryKey, Program.ListTableName, condition, GetSqlOrderBy());
			if (dataTable.Rows.Count != 0)
			{
				key = dataTable.Rows[0][0].ToString();
			}
			return key;
		}


		/// <summary>
		/// 获取指定操作对应的角色权限条件
		/// </summary>
		/// <param name="action"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		public string GetRoleCondition(string action, string userId, string defaultCondition)
		{
			string condition = defaultCondition;
			string tjz = "TJ";
			if (action == "delete")
			{
				tjz = "SCTJ";
			}
			else if(action == "edit")
			{
				tjz = "BJTJ";
			}
			else if(action == "addnew")
			{
				tjz = "ZJTJ";
			}
			object tj = SystemDataManager.ExecuteScalar("select "+tjz+" from COM_XTCDB_JSTJ a,COM_YHGWDZB b where a.caidan_id=" + MenuID + " and a.gangwei_id=b.gangwei_id and b.renyuan_id=" + userId + " order by a.cx");
			if (tj != null && tj.ToString() != "")
			{
				condition = tj.ToString();
				condition = this.Tag.ReplaceExpression(condition, "");
			}
			return condition;
		}

		/// <summary>
		/// When state "dsel" is "1" and "spk" holds keys, the filter is just "PK in (spk)" and is
		/// not cached. Otherwise it is built once: DefaultCondition and DefaultCondition2 joined by
		/// "and" ("1=1 " if both are empty), then QueryCondition, then ConvertCondition, then the
		/// flow filter. Example: dc "a=1", dc2 "", qc "b=2" give "a=1 and b=2".
		/// </summary>
		public string ListSqlWhere
		{
			get
			{
                if (GetStateValue("dsel") == "1" && GetStateValue("spk") != "")
                {
                    return Program.PrimaryKey + " in (" + GetStateValue("spk") + ")";
                }
				if (listSqlWhere == null)
				{
					listSqlWhere = DefaultCondition;
					if (listSqlWhere == "")
					{
                        listSqlWhere = (DefaultCondition2 == "") ? "1=1 " : DefaultCondition2;
                    }
                    else
                    {
                        listSqlWhere += (DefaultCondition2 == "") ? "" : " and " + DefaultCondition2 + " ";
                    }
                    if (QueryCondition != "")
					{
						listSqlWhere = listSqlWhere + " and " + queryCondition;
                    }
                    listSqlWhere = ConvertCondition(listSqlWhere);
					if (this.FlowNode != "")
					{
						string nodeid = StringHelper.GetRightString(flowNode);
						string flowid = StringHelper.GetLeftString(flowNode);
						string taskFilter = StringHelper.GetParamValue(Flow.GetNodeProperty(Flow.CurrentNodeID, "PARAM"), "taskfilter");
						if (taskFilter == "")
						{
							// Without a node "taskfilter" parameter, the list shows only records
							// that have an open task (qtid=0) for the logged-in user at this flow
							// and node in XT_LCRW.
							listSqlWhere = listSqlWhere + " and " + Program.PrimaryKey + " in (select jlid from XT_LCRW where jsrid = '" + this.CurrentUserID + "' and lcid=" + flowid + " and jdid=" + nodeid + " and qtid=0)";
						}
						else
						{
							listSqlWhere += Flow.GetNodeListSqlWhere(Flow.CurrentNodeID, CurrentUserID);
							// With a taskfilter, the node's own clause is appended, and records
							// must also carry status "N<node>A" in ZTZ, the same marker SaveData
							// writes for records created at a flow node.
							listSqlWhere = listSqlWhere + " and ZTZ like '%N" + nodeid + "A%'";
						}
					}
				}
                return listSqlWhere;
			}
			set
			{
				listSqlWhere = value;
			}
		}

		/// <summary>
		/// SQL Server pages through the "pagers" procedure. Other databases wrap the ordered query
		/// in a rownum window: page 3 of size 20 gives rnStart 40 and rnEnd 61, which returns rows
		/// 41 to 60.
		/// </summary>
		public DataTable GetMulitRecordDataTable()
		{
            string condition = this.ListSqlWhere;
			if (BusinessDataManager.DatabaseType == eDatabaseTypes.MsSql)
			{
				return BusinessDataManager.Operator.ExecuteProcedureTable("pagers", CurrentPage, PageSize, Program.PrimaryKey, Program.ListSqlSelect, Program.ListTableName, condition, GetSqlOrderBy());
			}
			else
			{
				int rnStart = (CurrentPage - 1) * PageSize;
				int rnEnd = CurrentPage * PageSize + 1;
				string sql = "select " + Program.ListSqlSelect + " from " + Program.ListTableName + " where " + condition + " " + GetSqlOrderBy() + "";
				sql = "select * from (select t.*, rownum rn from (" + sql + ") t where rownum<" + rnEnd + ") " + "WHERE rn >" + rnStart + "";
				return BusinessDataManager.Operator.ExecuteTable(sql);
			}
		}

		/// <summary>
		/// The group column and each stat column are found by KJMS description in ListElements,
		/// taking DYZD from the first match; a description with no match throws. ROW_NUMBER is
		/// aliased to the primary key name so the grouped rows have a key column. Example: stat
		/// "sum" on DYZD "t.amt" adds "sum(t.amt) as amt".
		/// </summary>
		public DataTable GetGroupStatDataTable(GroupStat gs,string group,string stat)
		{
			string condition = this.ListSqlWhere;
			string sql = "";
			if (BusinessDataManager.DatabaseType == eDatabaseTypes.MsSql)
			{
				DataRow[] rows = Program.ListElements.Select("KJMS='"+group+"'");
				string gcolumn = rows[0]["DYZD"].ToString();
				sql = "ROW_NUMBER() OVER ( ORDER BY " + gcolumn + " ) AS " + Program.PrimaryKey + "," + gcolumn + "";
				foreach(string s in gs.statColumns)
				{
					rows = Program.ListElements.Select("KJMS='"+s +"'");
					sql = sql + ","+stat +"("+ rows[0]["DYZD"].ToString()+") as "+StringHelper.GetRightString(rows[0]["DYZD"].ToString(),".");
				}
				sql = "select "+sql +" from "+ Program.ListTableName +" where "+condition+" group by "+gcolumn;
				return BusinessDataManager.ExecuteTable(sql);
			}
			else
			{
				DataRow[] rows = Program.ListElements.Select("KJMS='"+group+"'");
				string gcolumn = rows[0]["DYZD"].ToString();
				sql = "ROW_NUMBER() OVER ( ORDER BY " + gcolumn + " ) AS " + Program.PrimaryKey + "," + gcolumn + "";
				foreach(string s in gs.statColumns)
				{
					rows = Program.ListElements.Select("KJMS='"+s +"'");
					sql = sql + ","+stat +"("+ rows[0]["DYZD"].ToString()+") as "+StringHelper.GetRightString(rows[0]["DYZD"].ToString(),".");
				}
				sql = "select "+sql +" from "+ Program.ListTableName +" where "+condition+" group by "+gcolumn;
				return BusinessDataManager.Operator.ExecuteTable(sql);
			}
		}

		/// <summary>
		/// Returns every matching row with no paging. "list" selects from the list configuration,
		/// and any other value from the edit configuration. Both database branches build the same
		/// SQL.
		/// </summary>
		public DataTable GetAllRecordDataTable(string table)
		{
			string condition = ListSqlWhere;
			if (BusinessDataManager.DatabaseType == eDatabaseTypes.MsSql)
			{
				string sql;
				if (table == "list")
				{
					sql = "select " + Program.ListSqlSelect + " from " + Program.ListTableName + " where " + condition + " " + GetSqlOrderBy() + "";
				}
				else
				{
					sql = "select " + Program.EditSqlSelect + " from " + Program.EditTableName + " where " + condition + " " + GetSqlOrderBy() + "";
				}
				return BusinessDataManager.Operator.ExecuteTable(sql);
			}
			else
			{
				string sql = "select " + (table == "list" ? Program.ListSqlSelect + " from " + Program.ListTableName : Program.EditSqlSelect + " from " + Program.EditTableName) + " where " + condition + " " + GetSqlOrderBy() + "";
				return BusinessDataManager.Operator.ExecuteTable(sql);
			}
		}

		public DataTable GetListConfigurationTable()
		{
			string sql = "select " + Program.ListSqlSelect + " from " + Program.ListTableName + " where " + ListSqlWhere + " " + GetSqlOrderBy() + "";
			return BusinessDataManager.ExecuteTable(sql);
		}


		public DataTable GetMulitEditDataTable()
		{
			string condition = ListSqlWhere;
			string order = GetSqlOrderBy();
			string sql = "select " + Program.EditSqlSelect + " from " + Program.EditTableName + " where " + condition + " " + order + " ";
            return BusinessDataManager.ExecuteTable(sql);
		}



		/// <summary>
		/// "" is stored as null, and null marks a new record throughout: TempPrimaryKeyValue,
		/// EditDataRow, AllowEdit and the sub-program HTML all branch on it.
		/// </summary>
		public string PrimaryKeyValue
		{
			get { return primaryKeyValue; }
			set
			{
				primaryKeyValue = (value == "") ? null : value;
            }
		}

		/// <summary>
		/// Shares the primaryKeyValue field, but this setter keeps "" as "" instead of turning it
		/// into null.
		/// </summary>
		public string ForeignKey
		{
			get { return primaryKeyValue; }
			set { primaryKeyValue = value; }
		}

        /// <summary>
        /// Cached from state "ppkv"; the setter writes through, and assigning "" removes the key.
        /// </summary>
        public string ParentPrimaryKeyValue
		{
            get
            {
                if (parentPrimaryKeyValue == null)
                {
                    parentPrimaryKeyValue = GetStateValue("ppkv");
                }
                return parentPrimaryKeyValue;
            }
            set
            {
                parentPrimaryKeyValue = value;
				this.SetStateValue("ppkv", this.parentPrimaryKeyValue);
            }
		}


		public string DefaultCondition
		{
			get
			{
				if (defaultCondition == null)
				{
					defaultCondition = GetStateValue("dc");
				}
				return defaultCondition;
			}
			set
			{
				defaultCondition = value;
				SetStateValue("dc", defaultCondition);
			}
		}

		public string DefaultCondition2
		{
			get
			{
				if (defaultCondition2 == null)
				{
					defaultCondition2 = GetStateValue("dc2");
				}
				return defaultCondition2;
			}
			set
			{
				defaultCondition2 = value;
				SetStateValue("dc2", defaultCondition2);
			}
		}

		/// <summary>
		/// Holds the user's search filter ("qc"), ANDed into ListSqlWhere. Writes reach state only
		/// while AllowSaveState is true.
		/// </summary>
		public string QueryCondition
		{
			get
			{
				if (queryCondition == null)
				{
					queryCondition = GetStateValue("qc");
				}
				return queryCondition;
			}
			set
			{
				queryCondition = value;
				if (this.allowSaveState)
				{
                    SetStateValue("qc", queryCondition);
				}
			}
		}

		//获取相应KEY的值
		public string GetStateValue(string name)
		{
			string value = "";
			string stateKey = name;
			if (State.ContainsKey(stateKey))
			{
				value = State[stateKey].ToString();
			}
			return value;
		}

		//保存到state对象中
		public void SetStateValue(string name, string value)
		{
			string stateKey = name;
			if (State.ContainsKey(stateKey))
			{
				if (value == "")
				{
					state.Remove(stateKey);
                    return;
				}
				state[stateKey] = value;
			}
			else
			{
				if (value != "")
				{
					state.Add(stateKey, value);
				}
			}
		}

		/// <summary>
		/// SqlOrder "name ASC" gives "order by name ASC". An empty order falls back to " order by
		/// &lt;primary key&gt;", so list queries always have an order for paging.
		/// </summary>
		public string GetSqlOrderBy()
		{
			string sqlOrder = SqlOrder;
			if (sqlOrder != "")
			{
				return "order by " + sqlOrder;
			}
			else
			{
				return " order by " + Program.PrimaryKey;
			}
		}

		public string SqlOrder
		{
			get
			{
				if (sqlOrder == null)
				{
					sqlOrder = GetStateValue("so");
				}
				return sqlOrder;
			}
			set
			{
				sqlOrder = value;
				SetStateValue("so", sqlOrder);
			}
		}

		public string ParentID
		{
			get { return GetStateValue("pd"); }
			set { SetStateValue("pd", value); }
		}

		/// <summary>
		/// Cached from state "cp", which must hold an integer if present; an absent key means page
		/// 1. The setter adds "cp" only for pages other than 1, but overwrites an existing key with
		/// any value, including 1.
		/// </summary>
		public int CurrentPage
		{
			get
			{
				string stateKey = "cp";
				if (currentPage == -1)
				{
					if (State.ContainsKey(stateKey))
					{
						currentPage = int.Parse(State[stateKey].ToString());
					}
					else
					{
						currentPage = 1;
					}
				}
				return currentPage;
			}
			set
			{
				currentPage = value;
				string stateKey = "cp";
				if (State.ContainsKey(stateKey))
				{
					state[stateKey] = currentPage.ToString();
					return;
				}
				if (currentPage != 1)
				{
					state.Add(stateKey, currentPage.ToString());
				}
			}
		}

		public int PageCount
		{
			get
			{
				if (pageCount == -1)
				{
					GetRecordCount();
				}
				return pageCount;
			}
		}

		public int RecordPosition
		{
			get { return recordPosition; }
			set { recordPosition = value; }
		}

		public int RecordCount
		{
			get
			{
				if (recordCount == -1)
				{
					GetRecordCount();
				}
				return recordCount;
			}
		}

		/// <summary>
		/// Returns the cached count without querying, so it is -1 unless RecordCount, PageCount or
		/// GetMovePrimaryKey already ran on this instance.
		/// </summary>
		public int RecordCount2
		{
			get { return recordCount; }
		}

		/// <summary>
		/// pageCount rounds up by adding 0.9999999 before truncating: 25 rows at size 10 give
		/// 3.4999999, so 3; 20 rows give 2.9999999, so 2. In "dsel" mode, "dsel" is cleared briefly
		/// so ListSqlWhere builds and caches the normal filter for the count, while pages are
		/// counted from the number of selected keys ("4,9,12" at size 10 gives 1).
		/// </summary>
		private void GetRecordCount()
		{
			string sql;
			if (GetStateValue("dsel") == "1" && GetStateValue("spk") != "")
			{
				SetStateValue("dsel", "");
				sql = "select count(*) from " + Program.ListTableName + " where " + ListSqlWhere;
				SetStateValue("dsel", "1");
				recordCount = int.Parse(BusinessDbOperator.ExecuteTable(sql).Rows[0][0].ToString());
				pageCount = (int)(Convert.ToDouble(GetStateValue("spk").Split(',').Length) / Convert.ToDouble(PageSize) + 0.9999999);
				return;
			}
			sql = "select count(*) from " + Program.ListTableName + " where " + ListSqlWhere;
			recordCount = int.Parse(BusinessDbOperator.ExecuteTable(sql).Rows[0][0].ToString());
			pageCount = (int)(Convert.ToDouble(recordCount) / Convert.ToDouble(PageSize) + 0.9999999);
		}

		/// <summary>
		/// position is 1-based against the full ordered key list; 0, negative or past-the-end
		/// positions return "".
		/// </summary>
		public string GetPrimaryKeyValue(int position)
		{
			DataTable keys = BusinessDbOperator.ExecuteTable("select " + Program.PrimaryKey + " from " + Program.ListTableName + " where " + ListSqlWhere + " " + GetSqlOrderBy());
			return (position > 0 && position <= keys.Rows.Count) ? keys.Rows[position - 1][0].ToString() : "";
		}

		public int GetPrimaryKeyPosition(string primaryKeyValue)
		{
			GetMovePrimaryKey(primaryKeyValue, "");
			return recordPosition;
		}

		/// <summary>
		/// Loads all keys under the current filter and order, and updates recordCount.
		/// recordPosition ends up 1-based. Example: keys [5,8,9], current 8, move "next" gives key
		/// 9 and position 3. At either end the key is kept. A key that is not found leaves the key
		/// unchanged and sets position 1.
		/// </summary>
		public string GetMovePrimaryKey(string primaryKeyValue, string move)
		{
			string key = primaryKeyValue;
			DataTable keys = BusinessDbOperator.ExecuteTable("select " + Program.PrimaryKey + " from " + Program.ListTableName + " where " + ListSqlWhere + " " + GetSqlOrderBy());
			recordCount = keys.Rows.Count;
			DataRow[] rows = keys.Select(Program.PrimaryKey + "='" + primaryKeyValue + "'");
			recordPosition = 1;
			if (rows.Length != 0)
			{
				recordPosition = keys.Rows.IndexOf(rows[0]);
				if (move == "next" && recordPosition + 1 < recordCount)
				{
					recordPosition++;
					key = keys.Rows[recordPosition][0].ToString();
				}
				else if (move == "prev" && recordPosition > 0)
				{
					recordPosition--;
					key = keys.Rows[recordPosition][0].ToString();
				}
				recordPosition++;
			}
			return key;
		}

		public int PageSize
		{
			get
			{
				if (pageSize == -1)
				{
					pageSize = int.Parse(Program.Properties["MYHS"].ToString());
				}
				return pageSize;
			}
			set
			{
				pageSize = value;
			}
		}

		/// <summary>
		/// Cached from state "bg"; the setter writes "" into an existing key instead of removing
		/// it, and adds a key only for a non-empty value.
		/// </summary>
		public string ButtonGroupID
		{
			get
			{
				string stateKey = "bg";
				if (buttonGroupId == null)
				{
					if (State.ContainsKey(stateKey))
					{
						buttonGroupId = State[stateKey].ToString();
					}
					else
					{
						buttonGroupId = "";
					}
				}
				return buttonGroupId;
			}
			set
			{
				buttonGroupId = value;
				string stateKey = "bg";
				if (State.ContainsKey(stateKey))
				{
					state[stateKey] = buttonGroupId;
					return;
				}
				if (buttonGroupId != "")
				{
					state.Add(stateKey, buttonGroupId);
				}
			}
		}

		/// <summary>
		/// Holds the flow and node pair that ListSqlWhere, AllowEdit and SaveData split with
		/// GetLeftString and GetRightString; "" means no flow node. Its setter follows the same
		/// store rules as ButtonGroupID.
		/// </summary>
		public string FlowNode
		{
			get
			{
				string stateKey = "fn";
				if (flowNode == null)
				{
					if (State.ContainsKey(stateKey))
					{
						flowNode = State[stateKey].ToString();
					}
					else
					{
						flowNode = "";
					}
				}
				return flowNode;
			}
			set
			{
				flowNode = value;
				string stateKey = "fn";
				if (State.ContainsKey(stateKey))
				{
					state[stateKey] = flowNode;
					return;
				}
				if (flowNode != "")
				{
					state.Add(stateKey, flowNode);
				}
			}
		}

		public string GetElementValueByID(DbDataReader reader, string elementId)
		{
			// Drops any table prefix up to the first dot: "t.name" reads column "name" from the
			// reader, and a name with no dot is used whole, since IndexOf returns -1 and -1 + 1 =
			// 0.
			string fieldName = Program.GetElementRowByID(Program.EditElements, elementId)["DYZD"].ToString();
			fieldName = fieldName.Substring(fieldName.IndexOf(".") + 1);
			return reader[fieldName].ToString();
		}

		public string TaskUserID
		{
			get { return ""; }
			set { }
		}

		/// <summary>
		/// The condition is wrapped in parentheses so an "or" inside it cannot escape the key test;
		/// the result is true when at least one row matches both.
		/// </summary>
		public bool MeetTheCondition(string condition, string primaryKeyValue)
		{
			string sql = "select count(*) from " + Program.ListTableName + " where (" + condition + ") and " + Program.Properties["gjzd"].ToString() + "=?";
			return BusinessDataManager.ExecuteTable(sql, new object[] { primaryKeyValue }).Rows[0][0].ToString() != "0";
		}

		/// <summary>
		/// Starts from the menu's own JSTJ condition. The first role TJ (lowest cx) for the
		/// logged-in user replaces it when non-empty. Unlike GetRoleCondition, the result is not
		/// expanded by Tag. The menu row must exist.
		/// </summary>
		public string GetMenuCondition()
		{
			DataTable dt = SystemDbOperator.ExecuteTable("select JSTJ from COM_XTCDB where ID=?", CommandType.Text, MenuID);
			string condition = dt.Rows[0][0].ToString();
			dt = SystemDbOperator.ExecuteTable("select TJ from COM_XTCDB_JSTJ a,COM_YHGWDZB b where a.caidan_id=? and a.gangwei_id=b.gangwei_id and b.renyuan_id=" + CurrentUserID + " order by a.cx", CommandType.Text, MenuID);
			if (dt.Rows.Count != 0)
			{
				string roleCondition = dt.Rows[0][0].ToString();
				if (roleCondition != "")
				{
					condition = roleCondition;
				}
			}
			return condition;
		}

		/// <summary>
		/// Steps run in order. A record failing the user's delete role condition returns 0 and
		/// nothing is touched. Otherwise the method logs the delete, removes the record's flow
		/// tasks, deletes child rows of sub-programs marked SC "1" that are not excluded by 同页编辑
		/// "0", and finally deletes the record, returning the affected row count.
		/// </summary>
		public int DeleteRecord(string recordId)
		{
			string sql = "select 1 where exists (select * from " + Program.EditTableName + " where " + Program.PrimaryKey + "=?";
			sql = sql + " and (" + GetRoleCondition("delete", CurrentUserID, "1=1") + "))";
			if (BusinessDataManager.ExecuteTable(sql, new object[] { recordId }).Rows.Count == 0)
			{
				return 0;
			}
			// "where 1=2" returns no rows but gives the log table's schema for a new row. SQL
			// Server appends it, and other databases go through OracleInsert with the table name
			// set.
			DataTable log = SystemDbOperator.ExecuteTable("select * from XT_OperateLog where 1=2");
			DataRow row = log.NewRow();
			log.Rows.Add(row);
			row["id"] = SystemDataManager.GetNewID();
			row["Operate"] = "delete";
			row["OperateUserId"] = context.Session["userid"].ToString();
			row["OperateTime"] = DateTime.Now;
			row["ProgId"] = ProgramID;
			row["RecordId"] = recordId;
			if (SystemDbOperator.DbType == eDatabaseTypes.MsSql)
			{
				SystemDbOperator.Append(log, "XT_OperateLog");
			}
			else
			{
				log.TableName = "XT_OperateLog";
				SystemDataManager.OracleInsert(log);
			}
			SystemDataManager.ExecuteNonQuery("delete XT_LCRW where jlid=?", new object[] { recordId });
			int rowCount = Program.Subprograms.Rows.Count;
			if (rowCount != 0)
			{
				// Set before EditDataRow is read so any row loaded here is the one being deleted;
				// the main row is removed last because the child key values come from it.
				primaryKeyValue = recordId;
				string xml, primaryKeyName, foreignKey, subProgramId, compare, keyValue;
				InstanceManager subInstance = null;
				for (int i = 0; i < rowCount; i++)
				{
					row = Program.Subprograms.Rows[i];
					if (row["SC"].ToString() == "1")
					{
						xml = row["xml"].ToString();
						if (StringHelper.GetXmlValue(xml, "同页编辑") != "0")
						{
							primaryKeyName = StringHelper.GetXmlValue(xml, "主键");
							foreignKey = StringHelper.GetXmlValue(xml, "外键");
							subProgramId = row["glcxid"].ToString();
							compare = row["GLTJ"].ToString();
							subInstance = new InstanceManager(context, SystemDataManager, subProgramId);
							keyValue = EditDataRow[primaryKeyName].ToString();
							if (compare == "")
							{
								compare = foreignKey + "='" + keyValue + "'";
							}
							else
							{
								Tag.BusinessDataRow = EditDataRow;
								// The relation condition's tags are resolved against the parent
								// row with "colval" and then ANDed with the foreign key test, the
								// same condition AppendSubprogramsHtml uses to display the
								// children.
								compare = Tag.ReplaceExpression(compare, "colval");
								compare = compare + " and " + foreignKey + "='" + keyValue + "'";
							}
							BusinessDataManager.ExecuteNonQuery("delete " + subInstance.Program.EditTableName + " where " + compare, new object[0]);
						}
					}
				}
			}
			sql = "delete " + Program.EditTableName + " where " + Program.PrimaryKey + "=?";
			return BusinessDataManager.ExecuteNonQuery(sql, new object[] { recordId });
		}

		/// <summary>
		/// An empty recordId inserts and returns the new key; otherwise it updates that record and
		/// returns recordId. pm is read directly, so Program must already be loaded. Foreign key
		/// values come from state "fk" and "fkv". Each edit element's column is filled from
		/// Form[multiRowKey + column], except fields with permission 2.
		/// </summary>
		public string SaveData(string recordId)
		{
			DataTable table = null;
			string tableName = Program.EditTableName;
			string sql;
			DataRow row;
			string newId = recordId;
			string foreignKeyName;
			DataTable elements;
			int count;
			string fieldName, fieldValue;
			DataRow element;
			if (recordId == "")
			{
				sql = "select * from " + tableName;
				table = BusinessDataManager.ExecuteTable(sql + " where 1=2");
				string tempKey = context.Request.Form["temppk"].ToString();
				// A posted "temppk" becomes the new key, so child rows saved earlier under
				// TempPrimaryKeyValue stay linked; otherwise a fresh id is generated.
				newId = (tempKey == "") ? systemDataManager.GetNewID() : tempKey;
				row = table.NewRow();
				row[pm.PrimaryKey] = newId;
				foreignKeyName = GetStateValue("fk");
				if (foreignKeyName != "")
				{
					row[foreignKeyName] = GetStateValue("fkv");
				}
			}
			else
			{
				sql = "select " + pm.EditSqlSelect + " from " + tableName;
				table = BusinessDataManager.ExecuteTable(sql + " where " + pm.PrimaryKey + "=?", new object[] { recordId });
				row = table.Rows[0];
			}
			elements = pm.EditElements;
			count = elements.Rows.Count;
			element = null;
			for (int i = 0; i < count; i++)
			{
				element = elements.Rows[i];
				fieldName = StringHelper.GetRightString(element["dyzd"].ToString());
				if (fieldName != "" && FieldPopedom.FieldPermission(fieldName, element["kjid"].ToString()) != 2)
				{
					if (context.Request.Form[multiRowKey + fieldName] != null)
					{
						fieldValue = context.Request.Form[multiRowKey + fieldName].ToString();
					}
					else
					{
						fieldValue = "";
					}
					// A field missing from the post reads as "" and is stored as NULL, so an edit
					// element left out of the form clears that column.
					if (fieldValue == "")
					{
						row[fieldName] = DBNull.Value;
					}
					else
					{
						row[fieldName] = fieldValue;
					}
				}
			}
			if (recordId == "")
			{
				if (FlowNode != "")
				{
					// New records created at a flow node get status "N<node>A", the marker
					// ListSqlWhere matches with ZTZ like '%N<node>A%'.
					row["ztz"] = "N" + StringHelper.GetRightString(flowNode) + "A";
				}
				table.Rows.Add(row);
				// SetAdded and SetModified only accept rows in the Unchanged state, so
				// AcceptChanges runs first. The resulting RowState tells Save whether to insert or
				// update, and an update marks every column as modified.
				table.AcceptChanges();
				row.SetAdded();
			}
			else
			{
				table.AcceptChanges();
				row.SetModified();
			}
			BusinessDataManager.Operator.Save(table, tableName, pm.PrimaryKey);
			return newId;
		}

		// 多行编辑：每行的控件以该行主键为 MultiProgramKey 提交（字段名前加主键），逐行按 SaveData 保存
		public string SaveMultiData(string recordIdList)
		{
			foreach (string recordId in recordIdList.Split(','))
			{
				multiRowKey = recordId;
				SaveData(recordId);
			}
			multiRowKey = "";
			return recordIdList;
		}

		public string GetNewID()
		{
			return SystemDataManager.GetNewID();
		}

		/// <summary>
		/// Collects print templates for this program and the programs in "GLBJDYCXID" as "id,name"
		/// pairs. FL "0" goes to record prints and anything else to list prints, and MR "1" entries
		/// move to the front. Example: (1,A,not default) then (2,B,default), both FL "0", give
		/// "2,B,1,A" after the trailing comma is cut.
		/// </summary>
		private void GetPrintSetting()
		{
			string programIds = Program.Properties["GLBJDYCXID"].ToString();
			recPrint = "";
			lisPrint = "";
			if (programIds == "")
			{
				programIds = Program.ID;
			}
			else
			{
				programIds = Program.ID + "," + programIds;
			}
			string defaultPrint, otherPrint;
			DataTable printTable = systemDataManager.ExecuteTable("Select ID,MC,FL,MR,CXID from COM_ASPSJGL_DY where CXID in (" + programIds + ")");
			for (int i = 0; i < printTable.Rows.Count; i++)
			{
				DataRow row = printTable.Rows[i];
				if (row[3].ToString() == "1")
				{
					defaultPrint = row[0].ToString() + "," + row[1].ToString() + ",";
					otherPrint = "";
				}
				else
				{
					defaultPrint = "";
					otherPrint = row[0].ToString() + "," + row[1].ToString() + ",";
				}
				if (row[2].ToString() == "0")
				{
					recPrint = defaultPrint + recPrint + otherPrint;
				}
				else
				{
					lisPrint = defaultPrint + lisPrint + otherPrint;
				}
			}
			if (recPrint != "")
			{
				recPrint = recPrint.Substring(0, recPrint.Length - 1);
			}
			if (lisPrint != "")
			{
				lisPrint = lisPrint.Substring(0, lisPrint.Length - 1);
			}
		}

		/// <summary>
		/// RecPrint and LisPrint are filled by one GetPrintSetting call, so reading either loads
		/// both.
		/// </summary>
		public string RecPrint
		{
			get
			{
				if (recPrint == null)
				{
					GetPrintSetting();
				}
				return recPrint;
			}
		}

		public string LisPrint
		{
			get
			{
				if (lisPrint == null)
				{
					GetPrintSetting();
				}
				return lisPrint;
			}
		}

		/// <summary>
		/// 设置排序，如果存在该字段进行反向排序，否则进行单字段排序
		/// </summary>
		/// <param name="newSort"></param>
		public void SetNewSort(string newSort)
		{
			// The column is the text before the first space. Its existing " ASC" or " DESC" entry
			// is removed and the new sort goes in front: old "name ASC,age DESC" with new "age
			// ASC" gives "age ASC,name ASC". Matching is case-sensitive and expects a single space
			// before ASC or DESC.
			string sortKey = newSort.Split(' ')[0];
			string oldSort = this.SqlOrder;
			if (("," + oldSort + ",").IndexOf("," + sortKey + " ASC") != -1)
			{
				oldSort = ("," + oldSort).Replace("," + sortKey + " ASC", "");
				this.SqlOrder = newSort + oldSort;
			}
			else if (("," + oldSort + ",").IndexOf("," + sortKey + " DESC") != -1)
			{
                oldSort = ("," + oldSort).Replace("," + sortKey + " DESC", "");
				this.SqlOrder = newSort + oldSort;
			}
			else
			{
				if (oldSort == "")
				{
					this.SqlOrder = newSort;
				}
				else
				{
					this.SqlOrder = newSort + "," + oldSort;
				}
			}
		}

		/// <summary>
		/// 转化条件中的系统为实际的当前年、当前日期
		/// </summary>
		/// <param name="condition"></param>
		/// <returns></returns>
		public string ConvertCondition(string condition)
		{
			// After Tag expansion, text containing "系统" also has session-backed variables
			// replaced: for each COM_XTBL row with FL=0, the description text (ms) is replaced
			// with the session value named by blm, or with "" when that session entry is missing.
			string result = this.Tag.ReplaceExpression(condition, "");
			if (result.IndexOf("系统") != -1)
			{
				DateTime now = DateTime.Now;
				result = result.Replace("系统当年", now.Year.ToString());
				result = result.Replace("系统当日", now.ToString("yyyy-MM-dd"));
                DataTable jigou = this.systemDataManager.ExecuteTable("Select blm,ms From COM_XTBL where FL=0");
				string accessStr;
				string accessDesp;

				for (int count = 0; count < jigou.Rows.Count; count++)
				{
					DataRow item = jigou.Rows[count];
					accessStr = item[0].ToString();
					accessDesp = item[1].ToString();
					if (accessStr != "")
					{
                        accessStr = this.context.Session[accessStr] == null ? "" : this.context.Session[accessStr].ToString();
						result = result.Replace(accessDesp, accessStr);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reads the template as UTF-8 line by line, turns &amp;lt; and &amp;gt; back into &lt; and
		/// &gt;, restores CRLF line ends, and expands &lt;#...#&gt; tags through ReplaceExpression.
		/// An error while reading is written into the output as its message; a file that cannot be
		/// opened throws from the constructor before the try.
		/// </summary>
		public void AppendCustomPageHtml(string templatePath, StringBuilder sb)
		{
			StreamReader sr = new StreamReader(templatePath, System.Text.Encoding.GetEncoding("utf-8"));
			try
			{
				while (!sr.EndOfStream)
				{
					string line = sr.ReadLine();
					line = line.Replace("&lt;", "<") + "\r\n";
					line = line.Replace("&gt;", ">");
					this.ReplaceExpression(sb, line, "");
				}
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sr.Close();
		}

		/// <summary>
		/// With no comma in EditPageTabName, every sub-program counts as not sub-edit. Otherwise it
		/// is sub-edit when its description is absent from that text: "Main,Items" makes "Items"
		/// false and "Notes" true.
		/// </summary>
		private bool isSubEdit(string desc)
		{
			bool subEdit = true;
			if (this.Program.EditPageTabName.IndexOf(",") == -1)
			{
				subEdit = false;
			}
			else
			{
				subEdit = this.Program.EditPageTabName.IndexOf(desc) == -1;
			}
			return subEdit;
		}

		// 通过向父页面的StringBuilder对象引用添加显示的HTML代码,name="ALL" or "TAB" or name具体序号
		public void AppendSubprogramsHtml(StringBuilder sb, string name)
		{
			DataRow row = null;
			string xml, foreignKey, subProgramId;
			int rowCount;
			string keyValue = "";
			string roleCondition, primaryKeyName, height, displayMode, compare;
			string[] configurationList;
			string ConfigPageName = this.Program.EditPageTabName;
			configurationList = ConfigPageName.Split(new char[] { ',' });
			// "all" and "tab" write a tab strip and then one hidden container per sub-program. Any
			// other name is a 1-based index that writes one visible container for a sub-program
			// not shown as a tab.
			if (name.ToLower() == "all" || name.ToLower() == "tab")
			{
				rowCount = this.Program.Subprograms.Rows.Count;
				if (rowCount == 0)
				{
					return;
				}
				compare = "";
				compare += "<div class='em_edit_tabs_c'>";
				int subProgramCount = 0;
				// Tab mode with configured tab names adds tab "0", labelled with the first name,
				// ahead of the sub-program tabs.
				if (name.ToLower() == "tab" && this.Program.EditPageTabName != "")
				{
					subProgramCount = 1;
					compare += @"<div id='subprotab0' class='" + "em_sub_tab_td" + @"'";
					compare += @"onclick=""StopBubble(event);selectsubpro('0')""><div class='" + "em_sub_tab" + @"'>";
					compare = compare + configurationList[0] + @"</div></div>";
				}
				for (int i = 0; i < rowCount; i++)
				{
					row = this.Program.Subprograms.Rows[i];
					bool subEdit = isSubEdit(row["glms"].ToString());
					// The outer if and its inner if form one nested condition: "all" mode keeps
					// every row, while "tab" mode keeps only rows that are not sub-edit. Rows with
					// 同页编辑 "0" are skipped in both.
					if (!subEdit || name.ToLower() == "all" & subEdit)
					if (StringHelper.GetXmlValue(row["xml"].ToString(), "同页编辑") != "0")
					{
						string myDesc = row["glms"].ToString();
						if (configurationList.Length == 1 || (configurationList.Length >= 1 && this.Program.EditPageTabName.IndexOf(myDesc) != -1))
						{
							compare = compare + @"<div id=subprotab" + row["glcxid"].ToString() + @" class='" + "em_sub_tab_td" + @"' ";
							compare = compare + @"onclick=""StopBubble(event);selectsubpro(" + row["glcxid"].ToString() + @",'" + name.ToLower() + @"')""><div class='" + "em_sub_tab" + @"'>";
							compare = compare + myDesc + @"</div></div>";
							subProgramCount = subProgramCount + 1;
						}
					}
				}
				// When no tab qualifies, nothing is written at all, including the tab container.
				if (subProgramCount == 0)
				{
					return;
				}
				sb.Append(compare);
				sb.Append("<div style='clear: both;'></div></div>");	
				string subProgramIds = "";
				// c is the total number of sub-program rows, including ones not rendered. Each
				// rendered sub-program adds a "p<id>" entry, so the finished text is a JavaScript
				// object literal.
				string subProgramInfo = "{c:" + rowCount.ToString();
				for (int i = 0; i < rowCount; i++)
				{
					row = this.Program.Subprograms.Rows[i];
					string myDesc = row["glms"].ToString();
					if (configurationList.Length == 1 || (configurationList.Length >= 1 && this.Program.EditPageTabName.IndexOf(myDesc) != -1))
					{
						xml = row["xml"].ToString();
						displayMode = StringHelper.GetXmlValue(xml, "同页编辑");
						if (displayMode != "0")
						{
							primaryKeyName = StringHelper.GetXmlValue(xml, "主键");
							foreignKey = StringHelper.GetXmlValue(xml, "外键");
							height = StringHelper.GetXmlValue(xml, "height");
							subProgramId = row["glcxid"].ToString();
							compare = row["GLTJ"].ToString();
							// The user's first role TJ for the sub-program's menu is ANDed in
							// parentheses onto the relation condition GLTJ.
							DataTable subDt = this.systemDataManager.ExecuteTable("select TJ from COM_XTCDB_JSTJ a,COM_YHGWDZB b,COM_XTCDB c where a.caidan_id=c.id and c.cxid=" + subProgramId + " and a.gangwei_id=b.gangwei_id and b.renyuan_id=" + this.CurrentUserID + " order by a.cx");
							if (subDt.Rows.Count != 0)
							{
								roleCondition = subDt.Rows[0][0].ToString();
								if (roleCondition != "")
								{
									compare = compare + (compare == "" ? "" : " and ") + "(" + roleCondition + ")";
								}
							}
							InstanceManager subInstance = new InstanceManager(Context, this.SystemDataManager, subProgramId);
							// For a new record, children can be shown only by temporary key. That
							// requires the relation to use this program's primary key and GLTJ to
							// have no <# tags; otherwise the condition "1=2" shows no rows.
							if (this.primaryKeyValue == null)
							{
								if (compare == "" || compare.IndexOf("<#") == -1)
								{
									if (primaryKeyName.ToLower() == this.Program.PrimaryKey.ToLower())
									{
										keyValue = this.TempPrimaryKeyValue;
										compare = compare + (compare == "" ? "" : " and ") + foreignKey + "='" + keyValue + "'";
									}
									else
									{
										keyValue = "";
										compare = "1=2";
									}
								}
								else
								{
									keyValue = "";
									compare = "1=2";
								}
							}
							else
							{
								keyValue = this.EditDataRow[primaryKeyName].ToString();
								if (compare == "")
								{
									compare = foreignKey + "='" + keyValue + "'";
								}
								else
								{
									this.Tag.BusinessDataRow = this.EditDataRow;
									compare = this.Tag.ReplaceExpression(compare, "colval");
									compare = compare + " and " + foreignKey + "='" + keyValue + "'";
								}
							}
							string desc = row["glms"].ToString();
							subProgramInfo = subProgramInfo + ",p" + subProgramId + ":{fk:'" + foreignKey + "',fkv:'" + keyValue + "',or:'" + row["ZD"].ToString() + "',height:'" + height + "',dm:'" + displayMode + "',bgid:'";
							if (displayMode == "1")
							{
								//获得按钮ID
								xml = row["glcx"].ToString();
								// The button group id is the text between "anzid=" and the first
								// "&": "x.aspx?anzid=12&y=1" gives "12". The "&" must come after
								// "anzid=", or Substring throws.
								int index = xml.IndexOf("anzid=") + 6;
								subProgramInfo = subProgramInfo + xml.Substring(index, xml.IndexOf("&") - index);
							} 
							subProgramInfo = subProgramInfo + "',desc:'" + desc + "',json:{" + subInstance.Program.Properties["json"].ToString() + "}}";
							WriteSubPro(sb, subProgramId, compare, foreignKey, "display:none;", desc, displayMode);
							subProgramIds = subProgramIds + "," + subProgramId;
						}
					}
				}
				if (subProgramIds != "") subProgramIds = subProgramIds.Substring(1);
				subProgramInfo += "}";

				sb.AppendLine("<script type='text/javascript'>SubPros='" + subProgramIds + "';subProgInfo=" + subProgramInfo + ";addSubProImpButton('" + subProgramIds + "');</script>");
			}
			else
			{
				// Here the index must exist in Subprograms, and the row is written only if tabs
				// are unconfigured, or if its description is not a tab name and more than one tab
				// name exists. GLTJ tags are expanded before the key test, and a new record always
				// filters by TempPrimaryKeyValue.
				int subIndex = int.Parse(name) - 1;
				row = this.Program.Subprograms.Rows[subIndex];
				string myDesc = row["glms"].ToString();
				if (ConfigPageName == "" || (ConfigPageName.IndexOf(myDesc) == -1 && configurationList.Length != 1))
				{
					xml = row["xml"].ToString();
					displayMode = StringHelper.GetXmlValue(xml, "同页编辑");
					foreignKey = StringHelper.GetXmlValue(xml, "外键");
					primaryKeyName = StringHelper.GetXmlValue(xml, "主键");
					compare = row["GLTJ"].ToString();
					subProgramId = row["glcxid"].ToString();
					height = StringHelper.GetXmlValue(xml, "height");
					DataTable subDt = this.systemDataManager.ExecuteTable("select TJ from COM_XTCDB_JSTJ a,COM_YHGWDZB b,COM_XTCDB c where a.caidan_id=c.id and c.cxid=" + subProgramId + " and a.gangwei_id=b.gangwei_id and b.renyuan_id=" + this.CurrentUserID + " order by a.cx");
					if (subDt.Rows.Count != 0)
					{
						roleCondition = subDt.Rows[0][0].ToString();
						if (roleCondition != "")
						{
							compare = compare + (compare == "" ? "" : " and ") + "(" + roleCondition + ")";
						}
					}
					this.Tag.BusinessDataRow = this.EditDataRow;
					compare = this.Tag.ReplaceExpression(compare, "colval");
					if (this.primaryKeyValue == null)
					{
						keyValue = this.TempPrimaryKeyValue;
						compare = compare + (compare == "" ? "" : " and ") + foreignKey + "='" + keyValue + "'";
					}
					else
					{
						keyValue = this.EditDataRow[primaryKeyName].ToString();
						if (compare == "")
						{
							compare = foreignKey + "='" + keyValue + "'";
						}
						else
						{
							compare = compare + " and " + foreignKey + "='" + keyValue + "'";
						}
					}
					InstanceManager subInstance = new InstanceManager(Context, this.SystemDataManager, subProgramId);
					WriteSubPro(sb, subProgramId, compare, foreignKey, "", myDesc, displayMode);
					//子记录基本信息
					sb.Append("<script type='text/javascript'>AddSubPros('" + subProgramId + "');subProgInfo['p" + subProgramId + "']={fk:'" + foreignKey + "',fkv:'" + keyValue + "',or:'" + row["ZD"].ToString() + "',height:'" + height + "',dm:'" + displayMode + "',bgid:'");
					if (displayMode == "1")
					{
						//获得按钮ID
						compare = row["glcx"].ToString();
						int index = compare.IndexOf("anzid=") + 6;
						sb.Append(compare.Substring(index, compare.IndexOf("&") - index));
					} 
					sb.Append("',desc:'" + myDesc + "',json:{" + subInstance.Program.Properties["json"].ToString() + "}};addSubProImpButton('" + subProgramId + "');initSubEditList('" + subProgramId + "');</script>");
				}
			}
		}
		
		/// <summary>
		/// 实现子记录HTML输出
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="subProgramId"></param>
		/// <param name="sqlwhere"></param>
		/// <param name="foreignKey"></param>
		/// <param name="displayStyle"></param>
		/// <param name="desc"></param>
		/// <param name="displayMode"></param>
		public void WriteSubPro(StringBuilder sb, string subProgramId, string sqlwhere, string foreignKey, string displayStyle, string desc, string displayMode)
		{
			sb.AppendLine("<style Type='text/css' id='subprostyle" + subProgramId + "'>");
			sb.AppendLine("</style>");
			sb.Append("<div id=\"subDiv" + subProgramId + "\" class=\"box\" c=\"" + DataManager.Encrypt(sqlwhere) + "\" displayMode=\"" + displayMode + "\" style=\"padding:4px;width:100%;height:auto;"+displayStyle+"\">");
			sb.Append("</div>");
		}

		/// <summary>
		/// 替换表达式中&lt;#...#&gt;的内容，其余部分直接复制
		/// </summary>
        /// <param name="sb">要输出的字符缓冲区引用</param>
		/// <param name="expression">表达式字符串</param>
        /// <param name="defaultFunction"></param>
		public void ReplaceExpression(StringBuilder sb, string expression, string defaultFunction)
		{
			int index;
			int endIndex;
			string remaining = expression;
			while (true)
			{
				index = remaining.IndexOf("<#");
				if (index == -1)
				{
					sb.Append(remaining);
					break;
				}
				sb.Append(remaining.Substring(0, index));  //添加<#以前的内容输出 
				remaining = remaining.Substring(index);
				endIndex = remaining.IndexOf("#>");
				string param = remaining.Substring(2, endIndex - 2);	//提取在<#与#>之间的内容
				ReplaceTag(sb, param);
				remaining = remaining.Substring(endIndex + 2);
			}
		}

        /// <summary>
        /// 输出标签对应的内容
        /// </summary>
        /// <param name="sb">要输出的字符缓冲区引用</param>
        /// <param name="param">要分析的表达式，xx.name的形式</param>
		public void ReplaceTag(StringBuilder sb, string param)
		{
			int dot = param.IndexOf(".");
			string tagType;
			if (dot != -1)
			{
				tagType = param.Substring(0, dot);
				param = param.Substring(dot + 1);
			}
			else
			{
				tagType = param;
			}
			tagType = tagType.ToUpper();
			switch (tagType)
			{
				case "GLCX":
					AppendSubprogramsHtml(sb, param);
					break;
				case "GLCX2":
					AppendSubprogramsHtml(sb, param);
					break;
				case "TABGLCX":
					AppendSubprogramsHtml(sb, param);
					break;
				case "FLOW":
					sb.Append(GetFlowLog(param));
					break;
				case "FLOWLOGS":
					WriteFlowLogs(sb, param, "0");										//调用流程记录查看
					break;
				case "JS":
                    break;
				default:
                    if (EditControlDescriptionIndex.ContainsKey(param))
                    {
                        sb.Append(EditControls[EditControlDescriptionIndex[param]].GetHtml());
                    }
					break;
			}
		}
		
		/// <summary>
		/// 获取流程公共属性
		/// </summary>
		/// <param name="param">发起人,U_0</param>
		/// <returns></returns>
		public string GetFlowLog(string param)
		{
			string[] paramList = param.Split(new char[] { ',' });
			string nodeId = Flow.GetNodeIdByDescription(paramList[0]);
			string value = "";
			if (this.Flow.FlowLogs.ContainsKey(nodeId))
			{
				FlowLogInfo flowLogInfo = this.Flow.FlowLogs[nodeId];
				switch (paramList[1])
				{
					case "T":
						value = flowLogInfo.Time;
						break;
					case "U":
						value = flowLogInfo.Operator;
						break;
					default:
						value = flowLogInfo.Content;
						break;
				}
			}
			return value;
		}

		public string GetFlowState(string recordId)
		{
            return Flow.GetFlowState(recordId);
		}

		/// <summary>
		/// 获取某个业务对象的相关信息
		/// </summary>
		/// <param name="objectId"></param>
		/// <returns></returns>
		public BusinessObjectManager GetBusinessObject(string objectId)
		{
			BusinessObjectManager businessObject = null;
			if (businessObjects == null)
			{
                businessObjects = new Dictionary<string, BusinessObjectManager>();
			}
			if (businessObjects.ContainsKey(objectId))
			{
				businessObject = businessObjects[objectId];
			}
			else
			{
				businessObject = new BusinessObjectManager(this, objectId);
				businessObjects.Add(objectId, businessObject);
			}
            return businessObject;
		}

		/// <summary>
		/// 模拟获取control的value值
		/// </summary>
		/// <param name="businessRow"></param>
		/// <param name="configurationRow"></param>
		/// <returns></returns>
		public string GetControlValue(DataRow businessRow, DataRow configurationRow)
		{
			if (this.control == null)
			{
				this.control = new ControlManager(this);
			}
			this.control.Init(businessRow, configurationRow);
			return this.control.Value;
		}

		/// <summary>
		/// 所有控件标识Index
		/// </summary>
		public Dictionary<string, int> EditControlDescriptionIndex
		{
			get
			{
				if (this.editControlDescriptionIndex == null)
				{
					InitEditControls();
				}
				return this.editControlDescriptionIndex;
			}
		}

		/// <summary>
		/// 所有控件ID Index
		/// </summary>
		public Dictionary<string, int> EditControlIDIndex
		{
			get
			{
				if (this.editControlIDIndex == null)
				{
					InitEditControls();
				}
				return this.editControlIDIndex;
			}
		}

		/// <summary>
		/// 控件列表
		/// </summary>
		public IList<ControlManager> EditControls
		{
			get
			{
                if (this.editControls == null)
				{
					InitEditControls();
				}
				return this.editControls;
			}
		}

		/// <summary>
		/// Reading any of the three properties builds all three structures from the edit elements,
		/// bound to EditDataRow. PrimaryKeyValue should be set before the first read so controls
		/// get the record's values. Duplicate control descriptions or ids throw in Dictionary.Add.
		/// </summary>
		private void InitEditControls()
		{
			ControlManager control = null;
			this.editControls = new List<ControlManager>();
			this.editControlIDIndex = new Dictionary<string, int>();
			this.editControlDescriptionIndex = new Dictionary<string, int>();
			for (int i = 0, count = this.Program.EditElements.Rows.Count; i < count; i++)
			{
				control = new ControlManager(this);
                control.Init(this.EditDataRow, this.Program.EditElements.Rows[i]);
				this.editControls.Add(control);
				this.editControlDescriptionIndex.Add(control.ControlDescription, i);
				this.editControlIDIndex.Add(control.ControlID, i);
			}
		}

		/// <summary>
		/// 检索输出工作流日志消息
		/// </summary>
		/// <param name="param"></param>
		public void WriteFlowLogs(StringBuilder sb, string param, string displayMode)
		{
			sb.Append("<div id='td_flowlogs'>");
			sb.Append("<table width='100%' bgcolor='#FFFFFF' bordercolor='#000000' cellpadding='4' cellspacing='0' border='1' style='border-collapse:collapse;font-size:10.5pt;'>");
			sb.Append("<tr align=center><td width=100>接收时间</td><td width=120>处理时间</td><td width=120>节点</td><td width=60>姓名</td><td width=60>意见</td><td>备注</td><td>&nbsp;</td></tr>");
			if (this.PrimaryKeyValue != null)
			{
				string time;
				string sql = "select czsj,jssj,jdms,fsr,spjg,spyj,pid,id,ck,lcid,jdid from xt_lcsl_spyj where jlid=? and fsrid<>1 ";
				DataTable FlowLogsTable = this.BusinessDbOperator.ExecuteTable(sql, CommandType.Text, this.PrimaryKeyValue);
				DataRow[] rows = FlowLogsTable.Select("pid=0", "jssj,id asc");
				DataRow row = null;
				for (int i = rows.Length, j = 0; j < i; j++)
				{
					row = rows[j];
					sb.Append("<tr>");
					time = row["jssj"].ToString();
					if (time != "")
					{
						time = DateTime.Parse(time).ToString("yyyy-MM-dd HH:mm");
					}
					sb.Append("<td  width=120>" + time + "</td>");
					time = row["czsj"].ToString();
					if (time != "")
					{
						time = DateTime.Parse(time).ToString("yyyy-MM-dd HH:mm");
					}
					sb.Append("<td  width=120>" + time + "</td>");
					sb.Append("<td  width=100>" + row["jdms"].ToString() + "</td>");
					sb.Append("<td  width=60>" + row["fsr"].ToString() + "</td>");
					sb.Append("<td  width=60>" + row["spjg"].ToString() + "</td>");
					// Opinion text is HTML-encoded, while node, sender and result columns are
					// written as stored.
					sb.Append("<td style='word-break:break-all;'>" + HttpUtility.HtmlEncode(row["spyj"].ToString()) + "</td>");
					sb.Append("<td align=center width=16>" + (row["ck"].ToString() == "1" ? "<img src='" + this.WwwRoot + "/Common6/Images/page_accept.png' style='cursor:pointer;' title='Check list' onclick='getNodeCheckList(" + row["id"].ToString() + ");'>" : "&nbsp;") + "</td>");
					sb.Append("</tr>");
					//子节点
					time = GetFlowChildLogs(FlowLogsTable, row["id"].ToString());
					if (time != "")
					{
						sb.Append("<tr><td colspan='7' style='padding-left:20px;'>" + time + "</td></tr>");
					}
				}
			}
			sb.Append("</table>");
			sb.Append("</div>");
		}

		//遍历子节点
		public string GetFlowChildLogs(DataTable dt, string id)
		{
			DataRow[] rows = dt.Select("pid=" + id, "jssj,id asc");
			StringBuilder sb = new StringBuilder();
			DataRow row = null;
			int count = rows.Length;
			if (count > 0)
			{
				string time;
				for (int i = 0; i < count; i++)
				{
					row = rows[i];
					sb.Append("<div style='padding:4px;border-bottom:1px dashed #999999;'>");
					time = row["czsj"].ToString();
					if (time != "")
					{
						time = "[" + DateTime.Parse(time).ToString("yyyy-MM-dd HH:mm") + "] ";
					}
					sb.Append(time + row["fsr"].ToString() + ": " + row["spjg"].ToString() + " " + HttpUtility.HtmlEncode(row["spyj"].ToString()));
					sb.Append("</div>");
					time = GetFlowChildLogs(dt, row["id"].ToString());
					if (time != "")
					{
						sb.Append("<div style='padding-left:20px;'>" + time + "</div>");
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// 字段权限管理
		/// </summary>
		public FieldPopedomManager FieldPopedom
		{
			get
			{
                if (this.fieldPopedom == null)
				{
					this.fieldPopedom = new FieldPopedomManager(this);
				}
				return this.fieldPopedom;
			}
		}

		/// <summary>
		/// Drops the cached flow, program and messaging objects; Flow, Program and Messaging
		/// rebuild them lazily on their next read.
		/// </summary>
		public void Dispose()
		{
			this.flow = null;
			this.pm = null;
			this.messaging = null;
		}

		/// <summary>
		/// Sets every edit control to page type 0 and writes hidden controls as hidden inputs. All
		/// control ids are published in the JavaScript array controlIdList. At least one edit
		/// control must exist, since Substring(1) on an empty id list throws.
		/// </summary>
		public void OutHiddenControlsHtml(StringBuilder sb)
		{
			ControlManager control = null;
			int i = 0;
			int count = this.EditControls.Count;
			string ids = "";
			for (; i < count; i++)
			{
				control = this.EditControls[i];
				control.PageType = 0;
				ids = ids + ",'" + control.ControlID + "'";
				if (control.IsHidden)
				{
					sb.Append("<input type='hidden' ControlType='1' id='EditCtrl_" + control.ControlID + "'");
					sb.Append(" name='" + control.FieldName + "' value=\"" + control.Value + "\" DataType='1' ");
					sb.Append(" Bound='' AllowNull='1' unique='' Desc='" + control.ControlDescription + "' Relation='" + control.GetRelation() + "'>");
				}
			}
			sb.Append(@"<script type='text/javascript'>var controlIdList=[" + ids.Substring(1) + "];</script>");
		}

		/// <summary>
		/// Emits the page's JavaScript globals. CurrentPosition and TotalCount use cached values,
		/// -1 unless computed earlier. allowEdit runs the AllowEdit queries, firstNode is true when
		/// the current node has no SJJD property, and Session["superman"] must be present.
		/// </summary>
		public void OutClientHeadHtml(StringBuilder sb, string customUi, string userCnName)
		{
			sb.AppendLine("<script type='text/javascript'>");
			string ljgjzd = this.Program.Properties["LJGJZD"].ToString();
			sb.AppendLine("var pageType=0;");
			sb.AppendLine("var CustomAction = {" + ljgjzd + "};");
			sb.AppendLine("var CusPagPrint = '" + this.Program.Properties["DZDYYM"].ToString() + "';");
			string xmlString = this.Program.Properties["xml"].ToString();
			sb.AppendLine("var OpenPageSize = '" + StringHelper.GetXmlValue(xmlString, "popFormSize") + "';");
			sb.AppendLine("var ProID = '" + this.menuId + "';var userCnName='" + userCnName + "';");
			sb.AppendLine("var MRPS = '" + this.LisPrint + "';");
			sb.AppendLine("var SRPS = '" + this.RecPrint + "';");
			sb.AppendLine("var varSign = '" + (this.primaryKeyValue == null ? "" : this.primaryKeyValue) + "';");
			sb.AppendLine("var wwwroot = '" + this.WwwRoot + "';");
			sb.AppendLine("var CurrentPosition = " + this.RecordPosition.ToString() + ";");
			sb.AppendLine("var TotalCount = " + this.RecordCount2.ToString() + ";");
			sb.AppendLine("var NodeName = '" + this.FlowNode + "';");
			if (this.FlowNode != "")
			{
				sb.AppendLine("var firstNode=" + (this.Flow.GetNodeProperty(this.Flow.CurrentNodeID, "SJJD") == "" ? "true" : "false") + ";");
			}
			else
			{
				sb.AppendLine("var firstNode=false;");
			}
			// Reads the wwwroot field directly; the WwwRoot property read earlier in this method
			// has already filled it.
			sb.AppendLine("var commroot = '" + wwwroot + "/Common6';");
			sb.AppendLine("var MultiDataSetCfg = 'aco.mt.MultiDataSetCfg';");
			sb.AppendLine("var parentIdValue = '" + this.ParentPrimaryKeyValue + "';");
			sb.AppendLine("var progJson = {" + this.Program.Properties["json"].ToString() + "};");
			sb.AppendLine("var allowEdit = '" + this.AllowEdit().ToString() + "';var mrid='" + this.multiRowEditPrimaryKey + "';var superman=('1'=='" + this.context.Session["superman"].ToString() + "');var temppk='" + this.TempPrimaryKeyValue + "'");
			sb.AppendLine("</script>");
			sb.AppendLine("<script type='text/javascript' src='Scripts/common.js?"+ver+"'></script>");
			sb.AppendLine("<script type='text/javascript' src='Scripts/kernel.js?"+ver+"'></script>");
			sb.AppendLine("<script type='text/javascript' src='Scripts/SubPro.js?"+ver+"'></script>");

		}
	}
}
