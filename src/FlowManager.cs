/*
 * Drives one workflow instance for one business record. It reads the flow definition from
 * COM_LCDYB and the node rows from COM_LCJDB. It keeps each node's progress in the record's ZTZ
 * column as a string of segments, each "N" plus a node id plus state letters, and it rewrites that
 * string when a user sends (发送) or returns (退回) work. Send2016 and ApproveSend2016 check
 * conditions, move node states through UpdateNodeState and ResetNode, create task, opinion and log
 * rows, send notifications, and write the new state back. Per-record tables are loaded by
 * GetFlowData and changed in memory, then saved by SubmitFlowData, so callers run Init,
 * GetFlowData, the send method and SubmitFlowData in that order.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using altaTec;
using System.Collections;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace altaTec
{
    /// <summary>
    /// 流程操作类
    /// </summary>
    public class FlowManager
    {
        /// <summary>
        /// Gives access to the session, both data managers, the program's edit table and primary
        /// key, tags and messaging. The (flowId, dataManager) constructor leaves it null, so any
        /// member that reaches through it fails on an object built that way.
        /// </summary>
        private InstanceManager instance = null;   // 实例管理器
        /// <summary>
        /// GetExpression reads this value. Only the exact text "发送" selects the send expression;
        /// null or any other text selects the return expression.
        /// </summary>
        private string currNodeAction = null;      // 当前节点的动作，如：发送，退回
        private string flowId = null;              // 流程ID
        private string currentNodeId = null;       // 当前节点ID
        /// <summary>
        /// Together with nodeProperiesRow this forms a one-row cache for GetNodeProperty.
        /// GetNodeIdByDescription sets both fields together, so the cached id and the cached row
        /// stay paired.
        /// </summary>
        private string nodeProperiesNodeId = "";   // 当前缓存的节点属性数据表节点ID缓存
        private DataTable nodeProperies = null;    // 节点属性数据表缓存
        private DataRow nodeProperiesRow = null;   // 节点属性行缓存
        /// <summary>
        /// Set as a side effect of SendNodesRelationalExpressions or
        /// SendbackNodesRelationalExpressions. It holds the comma-separated ids that passed their
        /// state filter and is read through ExpressionNodeIDList.
        /// </summary>
        private string expressionNodeIdList = null;// 表达式中节点的列表缓存
        /// <summary>
        /// Also set by the two expression builders: "and", "xor" or "or", or "-" when the send
        /// split type falls through to the default branch.
        /// </summary>
        private string expressionRelation = null;  // 串行，并行类型缓存
        private IDictionary<string, FlowLogInfo> flowLogs = null;//流程日志
        private IDictionary<string, string> nodeDescriptionDictionary = null;//节点描述字典
        private DataManager dataManager = null;    // 数据管理器
        /// <summary>
        /// Key of the business row this object works on. Only Init sets it; the lazy descriptions,
        /// FlowInstance, GetFlowData, GetWorkAgent and the send paths all read it.
        /// </summary>
        private string recordId;
        
        BusinessObjectManager businessObject = null;
        private string flowName;                  // 流程描述   
        private string businessObjectId;          // 业务对象ID
        private string businessFunctionId;        // 功能ID
        private string flowInstanceDescription;   // 流程实例描述
        private string flowInstanceDescription2;  // 流程实例描述2
        private string flowVer;                   // 流程版本
        private FlowInstanceInfo flowInstanceInfo = null;// 流程实例信息
        private DataTable messageSettings = null;
        private string[] currentMessageSettings = null;
        /// <summary>
        /// Send2016 replaces this with a fresh DataSet at its start and appends whatever tables it
        /// holds inside the lock at its end. SendFlowTaskTest adds rows to its XT_LCRW table, so
        /// that table must exist in the set before SendFlowTaskTest is called.
        /// </summary>
        private DataSet send_submit_ds;
        /// <summary>
        /// Extra SQL run at the end of Send2016 only when it is not empty; Send2016 clears it at
        /// its start.
        /// </summary>
        private string send_submit_sql;
        private string menuId;
        /// <summary>
        /// Instance-row table captured by FlowInstance2016 and saved by SubmitFlowData. It stays
        /// null when FlowInstance2016 was never read, and SubmitFlowData then skips it.
        /// </summary>
        private DataTable XT_LCSL;
        /// <summary>
        /// Call counters that stop GetPreviousNodes and GetNextNodes after 100 calls. They count
        /// calls, not depth, and are never reset by the walkers themselves, so each top-level
        /// caller sets the counter to 0 first.
        /// </summary>
        private int getPreviousNodesCount;
        private int getNextNodesCount;
        /// <summary>
        /// Per-record tables filled by GetFlowData and exposed as XT_LCSL_SPYJ, XT_LCSL_HQ, XT_LCRZ
        /// and XT_LCRW. The send and opinion methods change them only in memory; nothing reaches
        /// the database until SubmitFlowData saves them.
        /// </summary>
        private DataTable xt_lcsl_spyj;
        private DataTable xt_lcsl_hq;
        private DataTable xt_lcrz;
        private DataTable xt_lcrw;
        private DataTable FlowStart;
        /// <summary>
        /// Cache for GetFlowStartValue. It is filled on the first call and not reloaded for later
        /// calls.
        /// </summary>
        private DataTable xt_lcsl;
        /// <summary>
        /// Cache behind COM_LCTZB. MessageSettings runs the same query but keeps its own separate
        /// copy, so the two caches can differ if one is loaded after the data changes.
        /// </summary>
        private DataTable com_lctzb;
        /// <summary>
        /// Per-object lock. It only serialises the final append step of Send2016 among threads that
        /// share the same FlowManager object.
        /// </summary>
        private object thisLock = new object();//发送、退回、收回、撤销同步锁
        /// <summary>
        /// Evaluated once when the object is created. Every value written from nowString
        /// (xt_lcsl_czr lasttime, the arrivaltime column, the mirrored task times, XT_LCSL LASTTIME
        /// in FlowInstanceSave) therefore carries the construction time, not the time of the write.
        /// </summary>
        private string nowString = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");   //访问时的当前时间改这    
        private string FlowStartRecord = "";  //流程启动记录

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instance">实例管理器</param>
        public FlowManager(InstanceManager instance)
        {
            this.instance = instance;
        }

        public FlowManager(InstanceManager instance, string flowId)
        {
            this.instance = instance;
            this.flowId = flowId;
        }

        /// <summary>
        /// Leaves instance null, so only members that work through flowId and the given dataManager
        /// are usable on an object built this way.
        /// </summary>
        public FlowManager(string flowId,DataManager dataManager)
        {
            this.flowId = flowId;
            this.dataManager = dataManager;
        }

        public FlowManager(string flowId, string nodeId, string recordId, DataManager dataManager, HttpContext context)
        {
            this.flowId = flowId;
            this.dataManager = dataManager;
            string menuId = dataManager.DmExecuteNonQuery("select cxid from com_lcdyb where lcid=" + flowId).ToString();
            // The only constructor that builds its own InstanceManager, from the HTTP context, the
            // data manager and the three ids it receives.
            instance = new InstanceManager(context, dataManager, flowId, nodeId, recordId);
        }
    
        // 实例管理器
        public InstanceManager Instance
        {
            get { return instance; }
        }

        //系统数据库操作员
        public DataManager SysDataManager
        {
            get
            {
                // Falls back to the instance's SystemDataManager on first use and keeps it. With
                // neither a data manager nor an instance, this access throws.
                if (dataManager == null)
                {
                    dataManager = instance.SystemDataManager;
                }
                return dataManager;
            }
        }

        // 流程实例描述
        public string FlowInstanceDescription
        {
            get
            {
                // Computed once per Init: FlowName followed by the business object's description
                // of the record in parentheses. When the flow has no business object, the raw
                // record id is used instead, e.g. flow "F" and record 123 give "F(123)".
                if (flowInstanceDescription == null)
                {
                    if (BussinessObject == null)
                    {
                        flowInstanceDescription = FlowName + "(" + recordId + ")";
                    }
                    else
                    {
                        flowInstanceDescription = FlowName + "(" + BussinessObject.GetDescription(recordId) + ")";
                    }
                }
                return flowInstanceDescription;
            }
        }

        // 流程实例描述2
        public string FlowInstanceDescription2
        {
            get
            {
                // Same rule as FlowInstanceDescription, but the text comes from GetDescription2 of
                // the business object.
                if (flowInstanceDescription2 == null)
                {
                    if (BussinessObject == null)
                    {
                        flowInstanceDescription2 = FlowName + "(" + recordId + ")";
                    }
                    else
                    {
                        flowInstanceDescription2 = FlowName + "(" + BussinessObject.GetDescription2(recordId) + ")";
                    }
                }
                return flowInstanceDescription2;
            }
        }

        /// <summary>
        /// Switches the object to another record and clears only three record-bound caches:
        /// instance info and both descriptions. Node properties, message settings, the
        /// GetFlowStartValue table, stateDescript and the GetFlowData tables are kept, so those
        /// must be refreshed separately when one object is reused for several records.
        /// </summary>
        public void Init(string recordId)
        {
            this.recordId = recordId;
            flowInstanceInfo = null;
            flowInstanceDescription = null;
            flowInstanceDescription2 = null;
        }

        // 业务对象信息
        public BusinessObjectManager BussinessObject
        {
            get
            {
                // Created once when the flow definition has a DXID that is neither empty nor "0".
                // When BusinessObjectID is null it stays null, and the check repeats on every
                // access.
                if (businessObject == null)
                {
                    if (BusinessObjectID != null)
                    {
                        businessObject = new BusinessObjectManager(instance, BusinessObjectID);
                    }
                }
                return businessObject;
            }
        }

        public string CurrNodeAction
        {
            get
            {
                return currNodeAction;
            }
            set
            {
                currNodeAction = value;
            }
        }

        // 流程节点ID
        public void GetFlowNodeID()
        {
            // Fills flowId and currentNodeId together. FlowID and CurrentNodeID both call it
            // lazily, so whichever is read first sets both.
            string flowNode;

            if (menuId == null)
            {
                // 缺省流程处理
                flowNode = instance.FlowNode;
                // instance.FlowNode carries both ids in one value. StringHelper's left part
                // becomes the flow id and its right part the node id.
                flowId = StringHelper.GetLeftString(flowNode);
                currentNodeId = StringHelper.GetRightString(flowNode);
            }
            else
            {
                // 采用业务菜单处理
                DataTable dt = instance.SystemDataManager.DmExecuteTable("select lcid,jdid from com_xtcdb where id=?", new object[] { menuId });
                // Rows[0] assumes the COM_XTCDB row for the menu exists; an unknown menu id throws
                // here.
                this.flowId = dt.Rows[0][0].ToString();
                this.currentNodeId = dt.Rows[0][1].ToString();
            }
        }

        // 流程名称
        public string FlowName
        {
            get
            {
                // flowName doubles as the "definition loaded" flag for the whole COM_LCDYB row. If
                // the flow has no row, flowName stays null and every access queries again.
                if (flowName == null)
                {
                    GetFlowProperies();
                }
                return flowName;
            }
        }

        public string MenuID
        {
            get
            {
                return menuId;
            }
            set
            {
                menuId = value;
            }
        }

        // 流程版本号
        public string FlowVer
        {
            get
            {
                if (flowVer == null)
                {
                    GetFlowProperies();
                }
                return flowVer;
            }
        }

        // 业务对象ID
        public string BusinessObjectID
        {
            get
            {
                // Tests flowName rather than businessObjectId because a loaded flow may
                // legitimately leave businessObjectId null when DXID is empty or "0".
                if (flowName == null)
                {
                    GetFlowProperies();
                }
                return businessObjectId;
            }
        }

        // 业务功能ID
        public string BusinessFunctionID
        {
            get
            {
                if (flowName == null)
                {
                    GetFlowProperies();
                }
                return businessFunctionId;
            }
        }

        private string stateDescript = null;	//	状态描述
        /*
         * 当前业务状态，在调用了GetFlowState(...),Send(...)后设定
         */
        public string StateDescription
        {
            // Lazy: GetFlowState reads ZTZ and ZTMS of the current record and stores ZTMS in
            // stateDescript. Later calls to GetFlowState, such as the one in GetExpression,
            // overwrite it; nothing else resets it.
            get { if (stateDescript == null) { GetFlowState(recordId); } return stateDescript; }
        }

        // 获取流程节点相关属性：LCMC,DXID,VER
        private void GetFlowProperies()
        {
            // Columns are read by position. Column 0 (LCMC) goes to flowName, 1 (DXID) to
            // businessObjectId, 2 (VER) to flowVer and 3 (CXID) to businessFunctionId. FlowVer
            // "2013" later switches AutoSend2016 to GetNodeUsers.
            DataTable dt = SysDataManager.DmExecuteTable(
              "select LCMC,DXID,VER,CXID from COM_LCDYB where LCID=" + FlowID);
            if (dt.Rows.Count != 0)
            {
                businessObjectId = dt.Rows[0][1].ToString();
                // Empty or "0" is normalised to null, so BussinessObject, FlowInstanceDescription
                // and FlowInstance treat the flow as having no business object.
                if (businessObjectId == "" || businessObjectId == "0")
                {
                    businessObjectId = null;
                }
                flowName = dt.Rows[0][0].ToString();
                flowVer = dt.Rows[0][2].ToString();
                businessFunctionId = dt.Rows[0][3].ToString();
            }
        }

        public string GetUserCnName(DataManager SysDataManager, string userId)
        {
            return DataCaching.GetUserCnName(SysDataManager, userId);
        }

        /// <summary>
        /// 流程节点属性数据表
        /// </summary>
        public DataTable NodeProperies
        {
            get
            {
                // Loaded once for FlowID and shared by GetNodeProperty, NodeDescriptionDictionary,
                // IsAllBrotherComplete, GetGroupList and GetNodeIdByDescription. A later change of
                // flowId does not reload it.
                if (nodeProperies == null)
                {
                    // 获取JDID,JDMC,SJJD,XJJD,HTJD,TGXX,HTXX,FZLX,FSTJ,FLZD,FLBL,DXTSPL,FSSBTS,XXTS,HHLX,HTLX,WCSX,JDLB
                    string sql = "select jdid,jdmc,sjjd,xjjd,htjd,tgxx,htxx,fzlx,fstj,flzd,flbl,DXTSPL,FSSBTS,XXTS,HHLX,HTLX,WCSX,JDLB,jdms,PARAM,GLTJ,GLLX,JQTJ,JQLX,TZMS1,TZMS2,TZMS3,GroupTag,QZZD,QZTJ from COM_LCJDB where LCID=" + FlowID;
                    nodeProperies = SysDataManager.DmExecuteTable(sql);
                }
                return nodeProperies;
            }
        }

        /// <summary>
        /// 节点描述字典
        /// </summary>
        public IDictionary<string, string> NodeDescriptionDictionary
        {
            get
            {
                // Maps every node's jdid to its jdmc. Dictionary.Add throws if two node rows share
                // a jdid.
                if (nodeDescriptionDictionary == null)
                {
                    nodeDescriptionDictionary = new Dictionary<string, string>();
                    int rowCount = NodeProperies.Rows.Count;
                    for (int i = 0; i < rowCount; i++)
                    {
                        nodeDescriptionDictionary.Add(nodeProperies.Rows[i][0].ToString(), nodeProperies.Rows[i][1].ToString());
                    }
                }
                return nodeDescriptionDictionary;
            }
        }

        /// <summary>
        /// 获取流程属性,如：sjjd,xjjd,htjd,tgxx,htxx,fzlx,fstj,flzd,flbl,dxtspl,fssbts,xxts
        /// </summary>
        /// <param name="nodeId">节点ID</param>
        /// <param name="name">属性名称</param>
        /// <returns></returns>
        public string GetNodeProperty(string nodeId, string name)
        {
            // While consecutive calls ask about the same node, the cached row is reused. Loops
            // that read several properties of one node therefore run DataTable.Select only once.
            if (nodeId != nodeProperiesNodeId)
            {
                nodeProperiesNodeId = nodeId;
                //获取节点属性数据表的指定行
                if (NodeProperies.Select("jdid=" + nodeProperiesNodeId).Length != 0)
                {
                    nodeProperiesRow = NodeProperies.Select("jdid=" + nodeProperiesNodeId)[0];
                }
                else
                {
                    throw new Exception("该流程未发现节点ID:" + nodeProperiesNodeId);
                }
            }
            // Looks the column up by name. DataColumnCollection falls back to a case-insensitive
            // match, which is why callers can pass "param", "jdmc" or "tzms1" for upper-case
            // columns. A name missing from the select list throws ArgumentException.
            return nodeProperiesRow[name].ToString();
        }

        /// <summary>
        /// Lazily resolved through GetFlowNodeID when no constructor or caller supplied the id.
        /// </summary>
        public string FlowID { get { if (flowId == null) { GetFlowNodeID(); } return flowId; } }
        public string CurrentNodeID
        {
            get
            {
                if (currentNodeId == null)
                {
                    GetFlowNodeID();
                }
                return currentNodeId;
            }
            // Setting the node changes what every CurrentNodeID-based helper treats as current.
            // CurrentMessageSettings keeps whatever it cached for the earlier node.
            set
            {
                currentNodeId = value;
            }
        }

        /// <summary>
        /// 获取业务表的ZTZ字段值
        /// </summary>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public string GetFlowState(string recordId)
        {
            // Reads ZTZ and ZTMS of the record from the program's edit table through
            // BusinessDataManager. If the record does not exist, it returns "" and leaves
            // stateDescript untouched.
            string stateValue = "";
            string sql = "select ZTZ,ZTMS from " + instance.Program.EditTableName + " where " + instance.Program.PrimaryKey + "=?";
            DataTable dt1 = instance.BusinessDataManager.DmExecuteTable(sql, new object[] { recordId });
            if (dt1.Rows.Count != 0)
            {
                stateValue = dt1.Rows[0][0].ToString();
                stateDescript = dt1.Rows[0][1].ToString();
            }
            return stateValue;
        }


        /// <summary>
        /// 获取当前节点等待状态
        /// </summary>
        /// <param name="state"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public string GetNodeState(string state, string nodeId)
        {
            // Pulls one node's state letters out of a string such as "N12AN15P". The "N" appended
            // below lets a one-letter state at the end still fill the two [A-Z] slots. For node
            // 15, "N12AN15PN" matches "N15PN", and removing the prefix and the "N" leaves "P". For
            // "N12ASN15P", node 12 gives "AS".
            string nodePrefix = "N" + nodeId;
            string nodeState = "";
            if (state != "")
            {
                state = state + "N";//为了防止最后一个字符串特殊处理并避免Match匹配为空
                // A digit right after the prefix stops a match, so node 1 does not match inside
                // "N12A". Only letters immediately after the exact id count.
                Regex regex = new Regex(nodePrefix + "[A-Z][A-Z]");
                nodeState = regex.Match(state).ToString();//可能的返回值是"", "AR", "AH"或"AE"等
                if (nodeState != "")
                {
                    // Replace removes every "N" in the match. That is how a one-letter state
                    // followed by the next segment's N reduces to just that letter.
                    nodeState = nodeState.Replace(nodePrefix, "");
                    nodeState = nodeState.Replace("N", "");
                }
            }
            return nodeState;
        }

        /// <summary>
        /// Refreshes the record's state through GetFlowState, then builds the send or return
        /// expression. CurrNodeAction must be set before the call.
        /// </summary>
        public string GetExpression(string recordId)
        {
            string sendType = CurrNodeAction;
            string flowState = GetFlowState(recordId);
            if (sendType == "发送")
            {
                return SendNodesRelationalExpressions(flowState, recordId);
            }
            else
            {
                return SendbackNodesRelationalExpressions(flowState);
            }
        }

        /*
        * GetFlowState(jlid)
        * 发送时将要发送到的节点
        */
        public String ExpressionNodeIDList
        {
            get { return expressionNodeIdList; }
        }

        /*
         * GetFlowState(jlid)
         * 发送时将要发送到的节点关系，and,or,not,普通节点的话，返回"-"
         */
        public String ExpressionRelation
        {
            get { return expressionRelation; }
        }

        /// <summary>
        /// Builds the return expression from HTJD of the current node. A candidate is kept when its
        /// state is anything except "A" or absent, or always when PARAM has FreeReturn=1. Kept
        /// candidates that are also SJJD parents are joined with the HHLX relation; the others are
        /// appended with " xor ". Example: HTJD "10,11", SJJD "10", HHLX "0", both nodes in "P"
        /// gives "10 xor 11" and a node list of "10,11".
        /// </summary>
        private string SendbackNodesRelationalExpressions(string flowState)
        {
            #region 处理代码
            /* 表达式由返回节点关系(and,or)，当所有返回节点完成时才能继续
             */
            string returnNodes = GetNodeProperty(CurrentNodeID, "HTJD");
            string relation;
            string exprFalse = "";
            string exprTrue = "";
            // Cleared before the early return, so an empty HTJD leaves no stale list from an
            // earlier call. expressionRelation is only set after that point.
            expressionNodeIdList = "";
            if (returnNodes == "")
            {
                return "";
            }
            // HHLX "0" gives and, "1" gives xor, anything else gives or. The relation keeps its
            // surrounding spaces so the trailing copy can be cut off by its length.
            switch (GetNodeProperty(CurrentNodeID, "HHLX"))
            {
                case "0": relation = " and "; expressionRelation = "and"; break;
                case "1": relation = " xor "; expressionRelation = "xor"; break;
                default: relation = " or "; expressionRelation = "or"; break;
            }

            int i;
            string parentNodes = "," + GetNodeProperty(CurrentNodeID, "SJJD") + ",";
            string canFreeReturn = StringHelper.GetParamValue(GetNodeProperty(CurrentNodeID, "PARAM"), "FreeReturn");
            string state;
            string[] returnNodeIds = returnNodes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (i = 0; i < returnNodeIds.Length; i++)
            {
                state = GetNodeState(flowState, returnNodeIds[i]);
                if (canFreeReturn == "1" || (state != "A" && state != ""))
                {
                    if (parentNodes.IndexOf("," + returnNodeIds[i] + ",") != -1)
                    {
                        exprTrue = exprTrue + returnNodeIds[i] + relation;
                    }
                    else
                    {
                        exprFalse = exprFalse + " xor " + returnNodeIds[i];
                    }
                    expressionNodeIdList = expressionNodeIdList + "," + returnNodeIds[i];
                }
            }
            if (expressionNodeIdList != "")
            {
                expressionNodeIdList = expressionNodeIdList.Substring(1);
            }
            if (exprTrue != "")
            {
                // Cuts the trailing relation: "10 and 20 and " minus the five characters of " and
                // " gives "10 and 20".
                exprTrue = exprTrue.Substring(0, exprTrue.Length - relation.Length);
                return exprTrue + exprFalse;
            }
            else if (exprFalse != "")
            {
                // Substring(5) drops the leading " xor ", which is exactly five characters long.
                return exprFalse.Substring(5);
            }
            else
            {
                return "";
            }
            #endregion
        }

        /// <summary>
        /// Expands a comma list of node ids into the nodes that will actually receive work. JDLB
        /// "3" nodes are replaced by the branches GetDecisionNodeNext picks for the record, and
        /// JDLB "4" nodes by their XJJD successors; both are expanded again recursively. Other
        /// nodes are kept. Example: "20,30" where 20 has JDLB "4" and XJJD "21,22" gives
        /// "21,22,30".
        /// </summary>
        public string GetNextNodes(string nodeList, string recordId)
        {
            string newValue = "";
            // After 100 calls in one walk it writes an XT_ERRORLOG row marked as a recursion error
            // and returns "" for this call. This bounds walks that keep finding JDLB "3" or "4"
            // nodes.
            getNextNodesCount++;
            if (getNextNodesCount > 100)
            {
                SysDataManager.DmExecuteNonQuery("insert into XT_ERRORLOG (id,funcode,xml,errdesc) values ('" + SysDataManager.GetNewID() + "','999','GetPreviousNodes," + FlowID + "," + nodeList + "','递归错误')");
                return newValue;
            }
            string nextNodes;
            string[] nodeIdOfNodeList = nodeList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < nodeIdOfNodeList.Length; i++)
            {
                string nodeType = GetNodeProperty(nodeIdOfNodeList[i], "JDLB");
                if (nodeType == "3")
                {
                    nextNodes = GetDecisionNodeNext(nodeIdOfNodeList[i],recordId);
                    nextNodes = GetNextNodes(nextNodes,recordId);//递归
                    // Empty expansions are skipped, so no empty entry appears between commas.
                    if (nextNodes != "")
                    {
                        newValue = newValue + "," + nextNodes;
                    }
                }
                else if (nodeType == "4")
                {
                    nextNodes = GetNextNodes(GetNodeProperty(nodeIdOfNodeList[i], "XJJD"),recordId);//递归
                    if (nextNodes != "")
                    {
                        newValue = newValue + "," + nextNodes;
                    }
                }
                else
                {
                    newValue = newValue + "," + nodeIdOfNodeList[i];
                }
            }
            if (newValue != "")
            {
                newValue = newValue.Substring(1);
            }
            return newValue;
        }

        /// <summary>
        /// Returns FZLX of the node, with one exception: when the first XJJD successor has JDLB "3"
        /// or "4", the split type becomes "0", which SendNodesRelationalExpressions maps to "and".
        /// An empty XJJD makes tempNodeList[0] throw.
        /// </summary>
        private string GetSplitType(string nodeId)
        {
            string ret = GetNodeProperty(nodeId, "FZLX");
            string[] tempNodeList = GetNodeProperty(nodeId, "XJJD").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string nodeType = GetNodeProperty(tempNodeList[0], "JDLB");
            if (nodeType == "3" || nodeType == "4")
            {
                ret = "0";
            }
            return ret;
        }

        /// <summary>
        /// True when the first XJJD successor has JDLB "4". Only the first successor is checked.
        /// </summary>
        public bool IsNodeType4(string nodeId)
        {
            string[] nodes = GetNodeProperty(nodeId, "XJJD").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return GetNodeProperty(nodes[0], "JDLB") == "4";
        }

        /// <summary>
        /// Builds the send expression. Successors come from XJJD, expanded by GetNextNodes, and are
        /// joined by the split relation. Successors already in "A" or "P" are skipped unless PARAM
        /// has FreeSend=1. If every successor is skipped, the expression still lists all of them
        /// while expressionNodeIdList stays empty. Example: successors 20 and 30, FZLX "0", no
        /// states gives "20  and 30" and list "20,30".
        /// </summary>
        private string SendNodesRelationalExpressions(string flowState, string recordId)
        {
            #region 处理代码
            /* 表达式由下一节点的关系(and,or,xor)和所有下一节点是否可到达(N1K)的描述集合
             * N1K:N1节点可到达
             * N1:N1节点可以做也可以不做
             * 获取下一节点的节点ID列表和关系
             */
            getNextNodesCount = 0;
            // getNextNodesCount was reset just before this call, so this walk gets the full
            // 100-call budget.
            string nextIDList = GetNextNodes(GetNodeProperty(CurrentNodeID, "XJJD"),recordId);
            expressionNodeIdList = "";
            string relation;
            switch (GetSplitType(CurrentNodeID))
            {
                case "0": relation = " and"; expressionRelation = "and"; break;
                case "1": relation = " xor"; expressionRelation = "xor"; break;
                case "2": relation = " or"; expressionRelation = "or"; break;
                // Split type "3" replaces the successor list with the nodes whose COM_LCFZTJB
                // conditions hold for this record, and joins them with and.
                case "3":
                    relation = " and";
                    expressionRelation = "and";
                    nextIDList = GetNodeIDFromSplitCondition(recordId);
                    break;
                // For an unknown split type no list is built. expressionRelation becomes "-" and
                // the raw FZLX value itself is returned as the expression.
                default: expressionRelation = "-"; return GetNodeProperty(CurrentNodeID, "FZLX");
            }

            string[] nodeIdArray = nextIDList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string expression = "";
            string state;
            int i;
            string canFreeSend = StringHelper.GetParamValue(GetNodeProperty(CurrentNodeID, "PARAM"), "FreeSend");
            for (i = 0; i < nodeIdArray.Length; i++)
            {
                state = GetNodeState(flowState, nodeIdArray[i]);
                if (canFreeSend == "1" || (state != "A" && state != "P"))
                {
                    // Each kept node appends its id, a space, the relation (which starts with its
                    // own space) and another space, e.g. "20" + "  and ".
                    expression = expression + nodeIdArray[i] + " "+relation+" ";
                    expressionNodeIdList = expressionNodeIdList + "," + nodeIdArray[i];
                }
            }
            if (expression == "")
            {
                for (i = 0; i < nodeIdArray.Length; i++)
                {
                    expression = expression + nodeIdArray[i] + " " + relation + " ";
                }
            }
            if (expressionNodeIdList != "")
            {
                expressionNodeIdList = expressionNodeIdList.Substring(1);
            }
            if (expression != "")
            {
                // Removes the last space + relation + space, i.e. relation length plus two: "20
                // and 30  and " becomes "20  and 30".
                expression = expression.Substring(0, expression.Length - relation.Length - 2);
            }
            return expression;
            #endregion
        }


        /// <summary>
        /// 获取列表的过滤权限条件
        /// </summary>
        /// <param name="nodeId">节点ID</param>
        /// <param name="userId">用户ID</param>
        /// <returns></returns>
        public string GetNodeListSqlWhere(string nodeId, string userId)
        {
            // Returns an extra " and …" filter for a list query, built from GLTJ (with session
            // tags replaced) and GLLX. The named GLLX values compare a column named by GLTJ in the
            // list or edit table with the user. Any other GLLX with a non-empty GLTJ keeps rows
            // where the user shares a keshi_id with the instance starter and the starter's zzdm
            // equals GLTJ. An unknown GLLX with an empty GLTJ returns "", so the caller can always
            // append the result.
            string cond = GetNodeProperty(nodeId, "GLTJ");
            string condType = GetNodeProperty(nodeId, "GLLX");
            cond = instance.Tag.ReplaceExpression(cond, "session");

            switch (condType)
            {
                case "单位名称":
                    cond = " and EXISTS (select * from com_yhb_zz where keshi_mc=" + instance.Program.ListTableName + "." + cond + " and renyuan_id=" + userId + ")";
                    break;
                case "单位ID":
                    cond = " and EXISTS (select * from com_yhb_zz where keshi_id=" + instance.Program.ListTableName + "." + cond + " and renyuan_id=" + userId + ")";
                    break;
                case "人员姓名":
                    cond = " and EXISTS (select * from com_yhb where xingming=" + instance.Program.ListTableName + "." + cond + " and id=" + userId + ")";
                    break;
                case "人员ID":
                    cond = " and " + instance.Program.EditTableName + "." + cond + "=" + userId;
                    break;
                case "本人":
                    // 本人 ignores GLTJ entirely and keeps only records whose XT_LCSL instance was
                    // started by the user.
                    cond = " and " + instance.Program.PrimaryKey + " in (select jlid from xt_lcsl where startoperator='" + userId + "')";
                    break;
                case "自定义":
                    cond = " and " + instance.Program.EditTableName + "." + cond + "=" + userId;
                    break;
                default:
                    if (cond != "")
                    {
                        cond = "select renyuan_id from com_yhb_zz where renyuan_id=" + userId + " and keshi_id in (select keshi_id from com_yhb_zz b,xt_lcsl c where b.renyuan_id=c.startoperator and c.jlid=" + instance.Program.ListTableName + "." + instance.Program.PrimaryKey + " and b.zzdm='" + cond + "')";
                        cond = " and EXISTS (" + cond + ")";
                    }
                    break;
            }
            return cond;
        }

        /// <summary>
        /// 依据流程实例中的内容获取启动流程的字段值
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public string GetFlowStartValue(string recordId, string fieldName)
        {
            // Returns one column of the record's XT_LCSL row, or "0" when there is none. Only
            // STARTOPERATOR is selected, so any other fieldName throws. The table is loaded on the
            // first call and then reused, so later calls return the first record's row even when a
            // different recordId is passed.
            string ret;
            if (xt_lcsl == null)
            {
                string sqlSel = "select STARTOPERATOR from XT_LCSL where JLID=?";
                xt_lcsl = SysDataManager.ExecuteTable(sqlSel, new object[] { recordId });
            }
            ret = "0";
            if (xt_lcsl.Rows.Count != 0)
            {
                ret = xt_lcsl.Rows[0][fieldName].ToString();
            }
            return ret;
        }
        /// <summary>
        /// 保存跳转的节点
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="currNodeId"></param>
        /// <param name="userId"></param>
        /// <param name="skipNodes"></param>
        public void SaveSkipNodes(string recordId, string currNodeId, string userId, string skipNodes)
        {
            // The newest opinion row of this node (highest id) serves as the template. With no
            // such row, nothing is written.
            DataTable dataTable = SysDataManager.ExecuteTable("select * from XT_LCSL_SPYJ where lcid=? and jlid=? and jdid=? order by id desc", new object[] { FlowID, recordId, currNodeId });
            if (dataTable.Rows.Count == 0)
            {
                return;
            }
            // The 1=2 filter returns no rows but gives an empty table with XT_LCSL_SPYJ's schema,
            // used to collect the copies.
            DataTable targetTable = SysDataManager.ExecuteTable("select * from XT_LCSL_SPYJ where 1=2");
            DataRow nodeDataRow;
            // Unlike most splits in this class, empty entries are kept, so skipNodes must not
            // contain empty items; each item goes to GetNodeProperty.
            string[] nodeIdArray = skipNodes.Split(new char[] { ',' });
            foreach (string key in nodeIdArray)
            {
                nodeDataRow = targetTable.NewRow();
                // Every column of the template is cloned before id, jdid and jdms are overwritten,
                // so the opinion text, users and times are copied to each skipped node.
                nodeDataRow.ItemArray = (Object[])dataTable.Rows[0].ItemArray.Clone();
                nodeDataRow["id"] = SysDataManager.GetNewID();
                nodeDataRow["jdid"] = key;
                nodeDataRow["jdms"] = GetNodeProperty(key, "JDMC");
                targetTable.Rows.Add(nodeDataRow);
            }
            SysDataManager.Append(targetTable, "XT_LCSL_SPYJ");
        }

        /// <summary>
        /// 获取符合会签条件的用户列表
        /// </summary>
        /// <param name="recordId">业务记录ID</param>
        /// <returns></returns>
        public IList<Item> GetEndorseUsers(string recordId, string flowId, string nodeId)
        {
            // Lists users who may sign at nodeId. These are users whose COM_YHGWDZB rows match a
            // gwid listed for the node in com_lc_jdyhb with lx=1, narrowed by the JQLX/JQTJ rule
            // and ordered by ganglevel, then name. Each item's Value is "id,ganglevel", so callers
            // must split the level off.
            IList<Item> usersFilterItems = new List<Item>();
            string cond = "1=1";

            // PARAM UserInfo=1 appends the gw column in parentheses to each display name, but only
            // when gw is not empty.
            string userInfo = StringHelper.GetParamValue(GetNodeProperty(nodeId, "PARAM"), "UserInfo");

            string condTemp = GetNodeProperty(nodeId, "JQTJ");
            string condType = GetNodeProperty(nodeId, "JQLX");
            // Session tags in JQTJ are replaced first. For the four column-based JQLX values, JQTJ
            // names a column of the recordId row in the edit table.
            condTemp = instance.Tag.ReplaceExpression(condTemp, "session");

            switch (condType)
            {
                case "单位名称":
                    condTemp = " and u.id in (select zztable1.renyuan_id from " + instance.Program.EditTableName + " businesstable,com_yhb_zz zztable1,com_yhb_zz zztable2 where businesstable." + instance.Program.PrimaryKey + "='" + recordId + "' and zztable1.keshi_id=zztable2.keshi_id and zztable2.keshi_mc=businesstable." + condTemp + ")";
                    break;
                case "单位ID":
                    condTemp = " and u.id in (select zztable1.renyuan_id  from " + instance.Program.EditTableName + " businesstable,com_yhb_zz zztable1 where businesstable." + instance.Program.PrimaryKey + "='" + recordId + "' and zztable1.keshi_id=businesstable." + condTemp + ")";
                    break;
                case "人员姓名":
                    condTemp = " and u.id in (select zztable1.id  from " + instance.Program.EditTableName + " businesstable,com_yhb zztable1 where businesstable." + instance.Program.PrimaryKey + "='" + recordId + "' and zztable1.xingming=businesstable." + condTemp + ")";
                    break;
                case "人员ID":
                    condTemp = " and u.id in (select zztable1.id  from " + instance.Program.EditTableName + " businesstable,com_yhb zztable1 where businesstable." + instance.Program.PrimaryKey + "='" + recordId + "' and zztable1.id=businesstable." + condTemp + ")";
                    break;
                // 自定义 treats JQTJ as a subquery of user ids, with $userid replaced by the instance
                // starter and $recordid by the record key. 本人 below replaces only $userid.
                case "自定义":
                    if (condTemp != "")
                    {
                        condTemp = " and u.id in (" + condTemp.Replace("$userid", GetFlowStartValue(recordId, "STARTOPERATOR")) + ")";
                        condTemp = condTemp.Replace("$recordid", recordId);
                    }
                    break;
                case "本人":
                    if (condTemp != "")
                    {
                        condTemp = " and u.id in (" + condTemp.Replace("$userid", GetFlowStartValue(recordId, "STARTOPERATOR")) + ")";
                    }
                    break;
                // Any other JQLX with a JQTJ keeps users who share a keshi_id with the instance
                // starter, where the starter's zzdm equals JQTJ.
                default:
                    if (condTemp != "")
                    {
                        condTemp = "select a.renyuan_id from com_yhb_zz a ,com_yhb_zz b where a.keshi_id =b.keshi_id and b.renyuan_id=" + GetFlowStartValue(recordId, "STARTOPERATOR") + " and b.zzdm='" + condTemp + "'";
                        condTemp = " and u.id in (" + condTemp + ")";
                    }
                    break;
            }

            cond = "select distinct u.id,u.xingming,u.gw,u.ganglevel from com_yhb u ,COM_YHGWDZB r,com_lc_jdyhb f where f.gwid=r.gangwei_id and f.lcid=" + flowId + " and f.jdid=" + nodeId + " and f.lx=1 and u.id=r.renyuan_id " + condTemp + " order by u.ganglevel,u.xingming";
            DataTable dt = SysDataManager.DmExecuteTable(cond);
            Item item = null;
            int rowsCount = dt.Rows.Count;
            for (int i = 0; i < rowsCount; i++)
            {
                item = new Item();
                item.Value = dt.Rows[i][0].ToString()+ "," + dt.Rows[i][3].ToString();
                if (userInfo == "1")
                {
                    cond = dt.Rows[i][2].ToString();
                    item.Text = dt.Rows[i][1].ToString() + (cond == "" ? "" : ("(" + cond + ")"));
                }
                else
                {
                    item.Text = dt.Rows[i][1].ToString();
                }
                usersFilterItems.Add(item);
            }
            return usersFilterItems;
        }

        /// <summary>
        /// 获取符合节点用户过滤条件的节点用户列表
        /// </summary>
        /// <param name="recordId">业务记录ID</param>
        /// <returns></returns>
        public IList<Item> GetNodeUsers(string sendType, string recordId, string flowId, string nodeId)
        {
            // Lists candidate handlers for nodeId. A return (退回) to a JDLB "2" node offers exactly
            // the users in xt_lcsl_hq rows with nt=3 and zt=1 for this record and node. Every
            // other case lists users of the posts mapped to the node with lx=0, narrowed by
            // GLLX/GLTJ the same way GetEndorseUsers narrows by JQLX/JQTJ.
            IList<Item> usersFilterItems = new List<Item>();
            DataTable dt = null;
            string cond = "1=1";
            string userInfo = StringHelper.GetParamValue(GetNodeProperty(nodeId, "PARAM"), "UserInfo");

            if (sendType == "退回" && GetNodeProperty(nodeId, "JDLB") == "2")
            {
                dt = SysDataManager.DmExecuteTable("select b.id,b.xingming ,b.gw from xt_lcsl_hq a,com_yhb b where a.nt=3 and a.ryid=b.id and a.jlid=? and a.jd1=? and zt=1", new object[] { recordId, nodeId });
                Item item = null;
                int rowCount = dt.Rows.Count;
                int i = 0;
                for (; i < rowCount; i++)
                {
                    DataRow dr;
                    dr = dt.Rows[i];
                    item = new Item();
                    item.Value = dr[0].ToString();
                    if (userInfo == "1")
                    {
                        // In this branch the parentheses are added even when gw is empty.
                        item.Text = dr[1].ToString() + "(" + dr[2].ToString() + ")";
                    }
                    else
                    {
                        item.Text = dr[1].ToString();
                    }
                    usersFilterItems.Add(item);
                }
            }
            else
            {
                //条件
                string condTemp = GetNodeProperty(nodeId, "GLTJ");
                string condType = GetNodeProperty(nodeId, "GLLX");
                condTemp = instance.Tag.ReplaceExpression(condTemp, "session");

                switch (condType)
                {
                    case "单位名称":
                        condTemp = " and u.id in (select zztable1.renyuan_id from " + instance.Program.EditTableName + " businesstable,com_yhb_zz zztable1,com_yhb_zz zztable2 where businesstable." + instance.Program.PrimaryKey + "='" + recordId + "' and zztable1.keshi_id=zztable2.keshi_id and zztable2.keshi_mc=businesstable." + condTemp + ")";
                        break;
                    case "单位ID":
                        condTemp = " and u.id in (select zztable1.renyuan_id  from " + instance.Program.EditTableName + " businesstable,com_yhb_zz zztable1 where businesstable." + instance.Program.PrimaryKey + "='" + recordId + "' and zztable1.keshi_id=businesstable." + condTemp + ")";
                        break;
                    case "人员姓名":
                        condTemp = " and u.id in (select zztable1.id  from " + instance.Program.EditTableName + " businesstable,com_yhb zztable1 where businesstable." + instance.Program.PrimaryKey + "='" + recordId + "' and zztable1.xingming=businesstable." + condTemp + ")";
                        break;
                    case "人员ID":
                        condTemp = " and u.id in (select zztable1.id  from " + instance.Program.EditTableName + " businesstable,com_yhb zztable1 where businesstable." + instance.Program.PrimaryKey + "='" + recordId + "' and zztable1.id=businesstable." + condTemp + ")";
                        break;
                    case "自定义":
                        if (condTemp != "")
                        {
                            condTemp = " and u.id in (" + condTemp.Replace("$userid",GetFlowStartValue(recordId,"STARTOPERATOR")) + ")";
                            condTemp = condTemp.Replace("$recordid", recordId);
                        }
                        break;
                    case "本人":
                        if (condTemp != "")
                        {
                            condTemp = " and u.id in (" + condTemp.Replace("$userid", GetFlowStartValue(recordId, "STARTOPERATOR")) + ")";
                        }
                        break;
                    default:
                        if (condTemp != "")
                        {
                            condTemp = "select a.renyuan_id from com_yhb_zz a ,com_yhb_zz b where a.keshi_id =b.keshi_id and b.renyuan_id=" + GetFlowStartValue(recordId, "STARTOPERATOR") + " and b.zzdm='" + condTemp + "'";
                            condTemp = " and u.id in (" + condTemp + ")";
                        }
                        break;
                }

                // Query failures are rethrown with the filter type and the built filter text in
                // the message, so a faulty GLTJ can be traced.
                try
                {
                    cond = "select u.id,u.xingming,u.gw from com_yhb u where u.id in (select r.renyuan_id from COM_YHGWDZB r,com_lc_jdyhb f where f.gwid=r.gangwei_id and f.lcid=" + flowId + " and f.jdid=" + nodeId + " and f.lx=0) " + condTemp + " order by u.xingming";
                    dt = SysDataManager.DmExecuteTable(cond);
                    Item item = null;
                    int rowCount = dt.Rows.Count;
                    int i = 0;
                    for (; i < rowCount; i++)
                    {
                        DataRow dr;
                        dr = dt.Rows[i];
                        item = new Item();
                        item.Value = dr[0].ToString();
                        if (userInfo == "1")
                        {
                            cond = dr[2].ToString();
                            item.Text = dr[1].ToString() + (cond == "" ? "" : ("(" + cond + ")"));
                        }
                        else
                        {
                            item.Text = dr[1].ToString();
                        }
                        usersFilterItems.Add(item);
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("获取人员列表错误！(过滤类型:" + condType + " 过滤条件:" + condTemp + " info:" + e.Message + ")");
                }
            }
            return usersFilterItems;
        }

        /// <summary>
        /// 获取符合节点用户过滤条件的节点用户循环
        /// </summary>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public IList<Item> GetUsers(string sendType, string recordId, string flowId, string nodeId)
        {
            // User lookup used by AutoSend2016 when FlowVer is not "2013". It finds the program
            // mapped to "flowId.nodeId" in COM_XTCDB and returns users whose posts hold function
            // 011110 of that program, optionally narrowed by that function's TJ condition. A
            // return to a JDLB "2" node uses the xt_lcsl_hq rows instead, as in GetNodeUsers.
            string cxid;
            IList<Item> filterItems = new List<Item>();

            DataTable dt = null;
            if (sendType == "退回" && GetNodeProperty(nodeId, "JDLB") == "2")
            {
                string sql = "select b.id,b.xingming from xt_lcsl_hq a,com_yhb b where a.nt=3 and a.ryid=b.id and a.jlid=? and a.jd1=? and zt=1";
                dt = SysDataManager.DmExecuteTable(sql, new object[] { recordId, nodeId });
                Item item = null;
                int rowCount = dt.Rows.Count;
                for (int i = 0; i < rowCount; i++)
                {
                    item = new Item();
                    item.Value = dt.Rows[i][0].ToString();
                    item.Text = dt.Rows[i][1].ToString();
                    filterItems.Add(item);
                }
            }
            else
            {
                //获取流程节点
                dt = SysDataManager.DmExecuteTable("select ID,CXMC,CXID from COM_XTCDB where LCJD = '" + flowId + "." + nodeId + "'");
                if (dt.Rows.Count != 0)
                {
                    dt.Rows[0][0].ToString();
                    dt.Rows[0][1].ToString();
                    cxid = dt.Rows[0][2].ToString();
                }
                else
                {
                    cxid = "";
                }
                if (cxid != "")
                {

                    string condWhere = "";

                    dt = SysDataManager.DmExecuteTable("select TJ from COM_ASPSJGL_CXGNB where CXID=" + cxid + " and GNID = '011110'");
                    if (dt.Rows.Count != 0)
                    {
                        condWhere = dt.Rows[0][0].ToString();
                    }
                    if (condWhere != "")
                    {
                        string businessTableName = instance.Program.EditTableName;
                        // TJ is a subquery of allowed user ids. It is wrapped so that only ids it
                        // selects, for the joined row of this record, pass.
                        condWhere = " and b.renyuan_id in (select COM_YHB.ID from " + businessTableName + ",COM_YHB where " + businessTableName + "." + instance.Program.PrimaryKey + "=" + recordId + " and COM_YHB.ID in (" + condWhere + "))";
                    }

                    //计算节点操作人员
                    dt = SysDataManager.DmExecuteTable("select ID,XingMing from COM_YHB where ID in (select b.renyuan_id  from COM_ASPSJGL_GNGWB a, COM_YHGWDZB b ,COM_ASPSJGL_CXGNB c where c.gnid='011110' and c.cxid='" + cxid + "' and c.id=a.cxgnid and a.gwid=b.gangwei_id  " + condWhere + ") order by xingming"); // 根据菜单命令权限和人员岗位权限（含限制过滤）
                    Item item = null;
                    int rowCount = dt.Rows.Count;
                    int i = 0;
                    for (; i < rowCount; i++)
                    {
                        item = new Item();
                        item.Value = dt.Rows[i][0].ToString();
                        item.Text = dt.Rows[i][1].ToString();
                        filterItems.Add(item);
                    }
                }
                else
                {
                    // 未发现流程 #.#的定义程序
                    dt = SysDataManager.DmExecuteTable("select * from XT_ErrorLog where 1=2");
                    DataRow dr = dt.NewRow();
                    dt.Rows.Add(dr);
                    dr["id"] = SysDataManager.GetNewID();
                    dr["funCode"] = 1;
                    dr["optUserId"] = instance.Context.Session["userid"].ToString();
                    dr["optUserCnName"] = instance.Context.Session["usercnname"].ToString();
                    dr["optTime"] = DateTime.Now;
                    dr["errDesc"] = "未发现流程 " + flowId + "." + nodeId + "的定义程序";
                    // With no mapped program, the miss is written to XT_ErrorLog with the session
                    // user and the method returns an empty list instead of throwing.
                    SysDataManager.Append(dt, "XT_ErrorLog");
                }
            }
            return filterItems;
        }


        /// <summary>
        /// 验证条件是否成立
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="sqlWhere"></param>
        /// <returns></returns>
        public bool ValidateCondition(string recordId, string sqlWhere)
        {
            // An empty condition passes without any query. Otherwise tags are replaced and the
            // condition must hold for the record: count(*) over rows with this key and the
            // condition must be non-zero. Example: condition "x>1" on a row with x=5 counts 1 and
            // returns true.
            bool ret = false;
            if (sqlWhere == "")
            {
                ret = true;
                sqlWhere = "1=1";
            }
            else
            {
                sqlWhere = instance.Tag.ReplaceExpression(sqlWhere, "");
            }
            if (!ret)
            {
                string sql = "Select count(*) From " + instance.Program.EditTableName +
                  " Where " + instance.Program.PrimaryKey +
                  "=? and (" + sqlWhere + ")";
                DataTable dt = instance.BusinessDataManager.DmExecuteTable(sql, new object[] { recordId });
                if (dt.Rows[0][0].ToString() != "0")
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes one node's segment: deleting node 12 from "N12AN15P" gives "N15P". A node
        /// without a segment leaves the string unchanged.
        /// </summary>
        public string DeleteNodeState(string state, string nodeId)
        {
            string ret;
            string nodeState = GetNodeState(state, nodeId);
            if (nodeState == "")
            {
                ret = state;
            }
            else
            {
                ret = state.Replace("N" + nodeId + nodeState, "");
            }
            return ret;
        }

        /// <summary>
        /// 判断节点是否已经完成
        /// </summary>
        /// <param name="state"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public bool IsAbleToOperate(string state, string nodeId, string nodeType, string operateType)
        {
            // Two-letter states (AS, AW, AR) block a return, and block a send unless the state is
            // exactly "AS". A one-letter or missing state allows both.
            bool ret = true; ;
            string nodeState = GetNodeState(state, nodeId);
            bool isTwoLetterState = nodeState.Length == 2;
            if (isTwoLetterState && operateType == "退回")
            {
                ret = false;
            }
            else if (isTwoLetterState && operateType == "发送")
            {
                if (nodeState != "AS")
                {
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// 发送后修改节点状态为完成
        /// </summary>
        /// <param name="state"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public string UpdateNodeState(string state, string nodeId, string newState)
        {
            // Sets or adds one node's segment. With no segment, the new one is appended: "N12P"
            // plus node 15 set to "A" gives "N12PN15A". Otherwise the old letters are replaced:
            // "N12AS" set to "P" gives "N12P".
            string nodePrefix = "N" + nodeId;
            string nodeState = GetNodeState(state, nodeId);
            string updatedState = "";
            if (nodeState == "")
            {
                updatedState = state + "N" + nodeId + newState;
            }
            else
            {
                updatedState = state.Replace(nodePrefix + nodeState, nodePrefix + newState);
            }
            return updatedState;
        }

        /// <summary>
        /// Completion test used while walking ancestors. "P" counts as complete. A missing state
        /// defers to that node's own parents through IsAllParentComplete. Any other state counts as
        /// incomplete.
        /// </summary>
        bool IsNodeComplete2(string state, string nodeId)
        {
            bool ret = false;
            string nodeState = GetNodeState(state, nodeId);
            if (nodeState == "P")
            {
                ret = true;
            }
            else if (nodeState == "")
            {
                ret = IsAllParentComplete(state, nodeId);
            }
            return ret;
        }

        /// <summary>
        /// Looser test used for group siblings: "P", or no state at all, counts as complete.
        /// </summary>
        bool IsNodeComplete(string state, string nodeId)
        {
            bool ret = false;
            string nodeState = GetNodeState(state, nodeId);
            if (nodeState == "P" || nodeState == "")
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// True only when every node sharing this node's GroupTag, the node itself included, passes
        /// IsNodeComplete.
        /// </summary>
        bool IsAllBrotherComplete(string state, string nodeId)
        {
            string groupTag = GetNodeProperty(nodeId, "GroupTag");
            DataRow[] rows = NodeProperies.Select("GroupTag='" + groupTag + "'");
            bool ret = true;
            for (int i = 0; i < rows.Length; i++)
            {
                ret = ret && IsNodeComplete(state, rows[i]["jdid"].ToString());
            }
            return ret;
        }

        /// <summary>
        /// Comma list of the jdid values that share the node's GroupTag, the node itself included;
        /// "" when the node has no GroupTag.
        /// </summary>
        string GetGroupList(string nodeId)
        {
            string groupTag = GetNodeProperty(nodeId, "GroupTag");
            string ret = "";
            if (groupTag == "")
            {
                return ret;
            }
            DataRow[] rows = NodeProperies.Select("GroupTag='" + groupTag + "'");
            for (int i = 0; i < rows.Length; i++)
            {
                ret = ret + "," + rows[i]["jdid"].ToString();
            }
            if (ret != "")
            {
                ret = ret.Substring(1);
            }
            return ret;
        }

        /// <summary>
        /// Decides whether a node may become active. Its SJJD parents are checked with
        /// IsNodeComplete2 and combined with AND when the node's HHLX is "0" or "1", OR otherwise.
        /// A node without parents is ready. resetNodeTemp records visited nodes as ",id,", and a
        /// revisited node counts as complete so walks end. Example: parents 10 and 11, HHLX "0",
        /// state "N10PN11A": 10 passes and 11 does not, so the result is false.
        /// </summary>
        bool IsAllParentComplete(string state, string nodeId)
        {
            bool ret = true;
            if (resetNodeTemp.LastIndexOf("," + nodeId + ",") != -1)
            { // 有没有被复位到的父节点，遇到了死循环（缺省为真）
                return ret;
            }

            // The node is marked before its parents are checked, so a path that leads back to it
            // stops there.
            resetNodeTemp = resetNodeTemp + "," + nodeId + ",";
            string jd = GetNodeProperty(nodeId, "SJJD");
            if (jd == "")
            {
                return ret;
            }
            string[] shangJi = jd.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            jd = GetNodeProperty(nodeId, "HHLX");
            // The first parent seeds the result. HHLX is read from the node itself, not from its
            // parents.
            ret = IsNodeComplete2(state, shangJi[0]);
            for (int i = 1; i < shangJi.Length; i++)
            {
                if (jd == "0" || jd == "1")
                {
                    ret = ret && IsNodeComplete2(state, shangJi[i]);
                }
                else
                {
                    ret = ret || IsNodeComplete2(state, shangJi[i]);
                }
            }
            return ret;
        }


        /// <summary>
        /// Visit set shared by IsAllParentComplete and ResetNode. Send2016 resets it before each
        /// use: "" before IsAllParentComplete, "," before ResetNode.
        /// </summary>
        string resetNodeTemp = "";
        // 复位不应复位到的节点
        string ResetNode(string state, string beginNodeId, string endNodeId)
        {
            string ret;
            // Clears beginNodeId's segment, then walks up SJJD and recurses into each parent that
            // is itself a descendant of endNodeId (IsNextNode2). Every node strictly between the
            // return target and the start loses its state, while the target keeps its own.
            // Example: chain 10→20→30, returning from 30 to 10 removes N30 and N20 and leaves N10
            // for the caller. The caller seeds resetNodeTemp with ","; this method appends "id,"
            // so ",id," can be searched.
            if (resetNodeTemp.IndexOf("," + beginNodeId + ",") == -1)
            {
                ret = DeleteNodeState(state, beginNodeId);
                resetNodeTemp = resetNodeTemp + beginNodeId + ",";
                // The extra commas are dropped again by RemoveEmptyEntries; the array holds just
                // the parent ids.
                string[] jd = ("," + GetNodeProperty(beginNodeId, "SJJD") + ",").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < jd.Length; i++)
                {
                    if (endNodeId != jd[i] && IsNextNode2(endNodeId, jd[i]))
                    {
                        ret = ResetNode(ret, jd[i], endNodeId);
                    }
                }
            }
            else
            {
                ret = state;
            }
            return ret;
        }


        /// <summary>
        /// True when any SJJD parent of the node is in state "P".
        /// </summary>
        bool IsOneParentPassing(string state, string nodeId)
        {
            bool ret = false;
            string[] shangJi = GetNodeProperty(nodeId, "SJJD").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < shangJi.Length; i++)
            {
                if (GetNodeState(state, shangJi[i]) == "P")
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Depth-first search down XJJD: true when nodeId2 is a successor of nodeId1 at any depth.
        /// </summary>
        bool IsNextNode(string nodeId1, string nodeId2)
        {
            // node1是node2的几代前辈
            bool ret = false;
            string[] nodeIds = GetNodeProperty(nodeId1, "XJJD").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int n = nodeIds.Length;
            for (int i = 0; i < n; i++)
            {
                if (nodeId2 == nodeIds[i])
                {
                    ret = true;
                    break;
                }
                else
                {
                    ret = IsNextNode(nodeIds[i], nodeId2);
                    if (ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Mirror search up SJJD: true when nodeId1 is an ancestor of nodeId2 at any depth.
        /// ResetNode uses it to decide which parents lie between the return target and the start.
        /// </summary>
        bool IsNextNode2(string nodeId1, string nodeId2)
        {
            // node1是node2的几代前辈
            bool ret = false;
            string[] parentNodeIds = GetNodeProperty(nodeId2, "SJJD").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int n = parentNodeIds.Length;
            for (int i = 0; i < n; i++)
            {
                if (nodeId1 == parentNodeIds[i])
                {
                    ret = true;
                    break;
                }
                else
                {
                    ret = IsNextNode2(nodeId1, parentNodeIds[i]);
                    if (ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Task tab label: the flow name cut to its first 10 characters.
        /// </summary>
        public string GetTaskTabName()
        {
            string ret = FlowName;
            if (ret.Length > 10)
            {
                ret = ret.Substring(0, 10);
            }
            return ret;
        }

        //发送工作记录
        public string SendFlowTaskTest(string recordId, string nodeId, string fsrid, string LX, string userId,
        string Desc, string remark, string agentId)
        {
            // Builds one XT_LCRW task row inside send_submit_ds and returns the new id. Nothing is
            // written to the database here.
            string taskId = instance.GetNewID();
            DataRow row = send_submit_ds.Tables["XT_LCRW"].NewRow();
            DateTime newDate = System.DateTime.Now;
            row["ID"] = taskId;
            row["LCID"] = flowId;
            row["JDID"] = nodeId;
            row["JLID"] = recordId;
            row["JSSJ"] = newDate;
            row["JSRID"] = userId;

            row["FSRID"] = fsrid;
            row["jsr"] = GetUserCnName(SysDataManager, userId);
            row["fsr"] = GetUserCnName(SysDataManager, fsrid);
            row["LX"] = LX;
            // The description is cut to 100 characters by StringHelper.GetSubString before it goes
            // into CXMC.
            string trueDesc = StringHelper.GetSubString(Desc, 100);
            row["CXMC"] = trueDesc;
            string nodeDesc = GetNodeProperty(nodeId, "JDMC");
            row["JDMS"] = nodeDesc;
            row["BZ"] = remark;
            row["fl"] = GetTaskTabName();
            string paramString = GetNodeProperty(nodeId, "PARAM");
            //超时处理    param:tasktimeout=60,warning,
            string timeout = StringHelper.GetParamValue(paramString, "tasktimeout");
            // With tasktimeout set, its first comma part is minutes from now
            // (tasktimeout=60,warning gives now + 60 minutes). The whole value goes to
            // timeouthandler, and YC takes taskhidden or "1". Without tasktimeout the row gets a
            // far-future timeout and YC 0.
            if (timeout != "")
            {
                string taskHidden = StringHelper.GetParamValue(paramString, "taskhidden");
                string[] timeoutParts = timeout.Split(new char[] { ',' });
                row["timeout"] = newDate.AddMinutes(int.Parse(timeoutParts[0]));
                row["timeouthandler"] = timeout;
                row["YC"] = taskHidden == "" ? "1" : taskHidden;
            }
            else
            {
                row["timeout"] = "2999-12-31 23:23:59";
                row["YC"] = 0;
            }
            row["tb"] = 1;
            row["qtid"] = 0;
            // dl is 0 when the receiver is agentId and 1 otherwise; bdlrid keeps agentId. In
            // Send2016, userId is the agent from GetWorkAgent (or the chosen user) and agentId is
            // the chosen user, so dl=1 marks a task taken over by an agent.
            row["dl"] = userId == agentId ? 0 : 1;
            row["bdlrid"] = agentId;
            row["cjr"] = FlowInstance.BeginOperatorName;
            row["SYSTEM_ID"] = DataManager.GetSystemID();
            send_submit_ds.Tables["XT_LCRW"].Rows.Add(row);
            return taskId;
        }

        //发送工作记录 （平台2018 取值和操作工作流实例同一个表）
        public string SendFlowTaskTest2018(string recordId, string nodeId, string fsrid, string LX, string userId,
        string Desc, string remark, string agentId)
        {
            // Same task row as SendFlowTaskTest, but added to the in-memory XT_LCRW table from
            // GetFlowData. It reaches the database only through SubmitFlowData. Send2016 uses this
            // version.
            string taskId = instance.GetNewID();
            DataRow row = this.XT_LCRW.NewRow();
            DateTime newDate = System.DateTime.Now;
            row["ID"] = taskId;
            row["LCID"] = flowId;
            row["JDID"] = nodeId;
            row["JLID"] = recordId;
            row["JSSJ"] = newDate;
            row["JSRID"] = userId;

            row["FSRID"] = fsrid;
            row["jsr"] = GetUserCnName(SysDataManager, userId);
            row["fsr"] = GetUserCnName(SysDataManager, fsrid);
            row["LX"] = LX;
            string trueDesc = StringHelper.GetSubString(Desc, 100);
            row["CXMC"] = trueDesc;
            string nodeDesc = GetNodeProperty(nodeId, "JDMC");
            row["JDMS"] = nodeDesc;
            row["BZ"] = remark;
            row["fl"] = GetTaskTabName();
            row["SYSTEM_ID"] = DataManager.GetSystemID();
            string paramString = GetNodeProperty(nodeId, "PARAM");
            //超时处理    param:tasktimeout=60,warning,
            string timeout = StringHelper.GetParamValue(paramString, "tasktimeout");
            if (timeout != "")
            {
                string taskHidden = StringHelper.GetParamValue(paramString, "taskhidden");
                string[] timeoutParts = timeout.Split(new char[] { ',' });
                row["timeout"] = newDate.AddMinutes(int.Parse(timeoutParts[0]));
                row["timeouthandler"] = timeout;
                row["YC"] = taskHidden == "" ? "1" : taskHidden;
            }
            else
            {
                row["timeout"] = "2999-12-31 23:23:59";
                row["YC"] = 0;
            }
            row["tb"] = 1;
            row["qtid"] = 0;
            row["dl"] = userId == agentId ? 0 : 1;
            row["bdlrid"] = agentId;
            row["cjr"] = FlowInstance.BeginOperatorName;
            this.XT_LCRW.Rows.Add(row);
            return taskId;
        }

        //发送工作记录 处理待办工作用，批量处理待办时将工作发送下去
        public string AddFlowTask(string recordId, string nodeId, string fsrid,
        string LX, string users, string Desc, string remark)
        {
            // Creates one XT_LCRW row per id in the comma list and appends them to the database
            // immediately; an empty list writes nothing. Unlike the send variants, every row has
            // dl 0 and bdlrid equal to the receiver, and timeouthandler keeps only the minutes
            // part. The method always returns "".
            if (users == "")
            {
                return "";
            }
            DataTable dt = instance.SystemDataManager.DmExecuteTable("select * from XT_LCRW where 1=2");
            string[] userArray = users.Split(new char[] { ',' });
            string userId;
            string id;
            DataRow row = null;
            string timeout;
            string[] timeoutParts;
            DateTime newDate = System.DateTime.Now;
            string hiddenTask = StringHelper.GetParamValue(GetNodeProperty(nodeId, "PARAM"), "taskhidden");
            for (int i = 0; i < userArray.Length; i++)
            {
                userId = userArray[i];
                row = dt.NewRow();
                id = instance.GetNewID();
                row["ID"] = id;
                row["LCID"] = flowId;
                row["JDID"] = nodeId;
                row["JLID"] = recordId;
                row["JSSJ"] = newDate;
                row["JSRID"] = userId;
                row["FSRID"] = fsrid;
                row["LX"] = LX;
                row["CXMC"] = Desc;
                row["BZ"] = remark;
                row["fl"] = GetTaskTabName();
                timeout = StringHelper.GetParamValue(GetNodeProperty(nodeId, "PARAM"), "tasktimeout");
                //超时处理    param:tasktimeout=60,warning,
                if (timeout != "")
                {
                    timeoutParts = timeout.Split(new char[] { ',' });
                    row["timeout"] = newDate.AddMinutes(int.Parse(timeoutParts[0]));
                    row["timeouthandler"] = timeoutParts[0];
                    row["YC"] = hiddenTask == "" ? "1" : hiddenTask;
                }
                else
                {
                    row["timeout"] = "2999-12-31 23:23:59";
                    row["YC"] = 0;
                }
                row["tb"] = 1;
                row["qtid"] = 0;
                row["dl"] = 0;//无代理
                row["bdlrid"] = userId;
                row["cjr"] = FlowInstance.BeginOperatorName;
                row["SYSTEM_ID"] = DataManager.GetSystemID();
                dt.Rows.Add(row);
            }
            instance.SystemDataManager.Append(dt, "XT_LCRW");
            return "";
        }


        /*
         * 流程节点(public)
         * 获取上级节点的循环，对于鉴别节点则继续向上找到正确的
         * 非节点类型都是无异议的节点
         */
        public string GetPreviousNodes(string nodes)
        {
            // Walks upward from a comma list. JDLB "3" nodes are replaced by their own SJJD
            // parents, recursively; other nodes are kept as they are. It uses the same 100-call
            // guard as GetNextNodes through getPreviousNodesCount, which RecordFlowLogTest2016
            // resets before calling.
            string ret = "";
            getPreviousNodesCount++;
            if (getPreviousNodesCount > 100)
            {
                SysDataManager.DmExecuteNonQuery("insert into XT_ERRORLOG (id,funcode,xml,errdesc) values ('" +
                    instance.SystemDataManager.GetNewID() + "','999','GetPreviousNodes," + FlowID + "," + nodes + "','递归错误')");
                return ret;
            }
            string nodeType, previousNodes;
            string[] nodeArray = nodes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string key in nodeArray)
            {
                nodeType = GetNodeProperty(key, "JDLB");
                if (nodeType == "3")
                {  //判断节点
                    previousNodes = GetPreviousNodes(GetNodeProperty(key, "SJJD"));
                    if (previousNodes != "")
                    {
                        ret = ret + "," + previousNodes;
                    }
                }
                else
                {
                    ret = ret + "," + key;
                }
            }
            if (ret != "")
            {
                ret = ret.Substring(1);
            }
            return ret;
        }

        public void XT_TASKS_DONE_SAVE()
        {
            // Writes one XT_TASKS_DONE row straight to the database for the current user. The row
            // carries the instance description, flow name, starter name and id, the record id as
            // TASK_ID, and an INFO_JSON such as {"flowid":"5" ,"nodeid":"12"}. queryauth is added
            // to the JSON when the session has it. The id comes from the seq_id sequence inside
            // the SQL.
            string USER_ID = instance.CurrentUserID;
            DateTime DONE_TIME = DateTime.Now;
            string instDesc = FlowInstanceDescription;
            string TASK_ID = recordId;
            string TASK_CAT = FlowName; ;
            string userid = FlowInstance.BeginOperatorID;
            string SPONSOR = UserManager.GetUserCnName(instance.SystemDataManager, userid);
            string DISP_PATH = "";
            string INFO_JSON = " {\"flowid\":\"" + FlowID + "\" ,\"nodeid\":\"" + CurrentNodeID + "\"" + (instance.Context.Session["queryauth"]==null ? "" : (",\"queryauth\":\"" + instance.Context.Session["queryauth"].ToString() + "\"")) + "}";
            string sql = "insert into XT_TASKS_DONE (ID,DONE_USER_ID,DONE_TIME,TASK_DESC ,DISP_PATH ,TASK_ID,TASK_CAT,SPONSOR,SPONSOR_ID,SYSTEM_ID,INFO_JSON) values (next value for seq_id,?,?,?,?,?,?,?,?,?,?)";
            instance.SystemDataManager.DmExecuteNonQuery(sql, new object[] { USER_ID, DONE_TIME, instDesc, DISP_PATH, TASK_ID, TASK_CAT, SPONSOR, userid, DataManager.GetSystemID(), INFO_JSON });
        }

        //获取操作日志           
        public string RecordFlowLogTest2016(string sort, string recordId, string man, string remark, string fromNodeId, string toNodeId, string stateValue, string toUsers)
        {
            // Prepares the history entry for one send or return in the in-memory XT_LCRZ table and
            // refreshes xt_lcsl_czr. On a send to a JDLB "2" node it also rebuilds that node's
            // nt=3, lx=0 rows in XT_LCSL_HQ, one per receiving user with zt 0. On a return from a
            // JDLB "4" or "2" node it drops the nt=4 or nt=3 rows whose jd2 is that node. Always
            // returns "".
            string jsOperatorIdValue;
            DataTable dt = null;
            if (sort == "发送")
            {
                getPreviousNodesCount = 0;
                jsOperatorIdValue = GetPreviousNodes(GetNodeProperty(fromNodeId, "SJJD"));
                string nodeType = GetNodeProperty(toNodeId, "JDLB");
                if (nodeType == "2")
                {
                    // The node's earlier rows are deleted first, so a repeated send leaves exactly
                    // one row per current receiver.
                    string[] usersArray = toUsers.Split(new char[] { ',' });
                    DeleteRows(XT_LCSL_HQ, "nt = 3 and jd1 = " + toNodeId + " and lx = 0");
                    for (int i = 0; i < usersArray.Length; i++)
                    {
                        string hqid = instance.SystemDataManager.GetNewID();
                        DataRow dr = XT_LCSL_HQ.NewRow();
                        dr["hqid"] = hqid;
                        dr["jlid"] = recordId;
                        dr["jd1"] = toNodeId;
                        // jd2 is the first XJJD successor of the receiving node; an empty XJJD
                        // throws here.
                        dr["jd2"] = GetNodeProperty(toNodeId, "XJJD").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0];
                        dr["ryid"] = usersArray[i];
                        dr["zt"] = 0;
                        dr["lx"] = 0;
                        dr["fromid"] = 0;
                        dr["nt"] = 3;
                        XT_LCSL_HQ.Rows.Add(dr);
                    }
                }
            }
            else
            {
                jsOperatorIdValue = GetNodeProperty(fromNodeId, "HTJD");
                string fromNodeType = GetNodeProperty(fromNodeId, "JDLB");
                if (fromNodeType == "4")
                {
                    DeleteRows(XT_LCSL_HQ, "nt=4 and jd2=" + fromNodeId);
                }
                else if (fromNodeType == "2")
                {
                    DeleteRows(XT_LCSL_HQ, "nt=3 and jd2=" + fromNodeId);
                }
            }
            DataRow row;
            string toOperator = "";
            jsOperatorIdValue = jsOperatorIdValue.Trim(new char[] { ',' });
            string jsOperatorNameValue = "";
            if (toUsers != "")
            {
                string[] toUserIds = toUsers.Split(new char[] { ',' });
                // One "?" marker per id keeps the ids as query parameters. Names are joined with
                // "、" in the order the query returns them.
                dt = instance.SystemDataManager.DmExecuteTable("select xingming from com_yhb where id in (" + GetParameterMarkers(toUserIds.Length) + ")", toUserIds);
                int rowCount = dt.Rows.Count;
                for (int i = 0; i < rowCount; i++)
                {
                    jsOperatorNameValue = jsOperatorNameValue + "、" + dt.Rows[i][0].ToString();
                }
                if (jsOperatorNameValue != "")
                {
                    // The leading separator is dropped and the list is capped at 50 characters:
                    // Substring(1, 50) for long lists, Substring(1) otherwise.
                    if (jsOperatorNameValue.Length > 50)
                    {
                        jsOperatorNameValue = jsOperatorNameValue.Substring(1, 50);
                    }
                    else
                    {
                        jsOperatorNameValue = jsOperatorNameValue.Substring(1);
                    }
                }
            }
            //记录活动者时间
            int updatedCount = instance.SystemDataManager.DmExecuteNonQuery("update xt_lcsl_czr set lasttime=? where jlid=? and ryid=?", new object[] { nowString, recordId, man });
            // Update-then-insert: zero updated rows means the user has no activity row for this
            // record yet.
            if (updatedCount == 0)
            {
                instance.SystemDataManager.DmExecuteNonQuery("insert into xt_lcsl_czr (id,jlid,ryid,lasttime) values (?,?,?,?)",
                  new object[] { instance.GetNewID(), recordId, man, nowString });
            }
            //添加操作记录
            row = XT_LCRZ.NewRow();
            row["ID"] = instance.GetNewID();
            row["CXMC"] = StringHelper.GetSubString(FlowInstanceDescription, 100);
            row["LCID"] = flowId;
            row["JDID"] = fromNodeId;
            row["JDMC"] = GetNodeProperty(fromNodeId, "JDMC");
            row["JLID"] = recordId;
            row["LX"] = sort;

            if (toOperator == "")
            {
                row["JSSJ"] = DBNull.Value;
            }
            else
            {
                row["JSSJ"] = toOperator;
            }
            row["CZSJ"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            row["CZRID"] = man;
            row["BZ"] = remark;
            if (toNodeId == "")
            {
                row["JDID_D"] = DBNull.Value;
            }
            else
            {
                row["JDID_D"] = toNodeId;
                row["JDMC_D"] = GetNodeProperty(toNodeId, "JDMC");
            }

            // ZT is 1 for a send and 0 for anything else. FlowLogs reads only zt=1 rows.
            if (sort == "发送")
            {
                row["ZT"] = 1;
            }
            else
            {
                row["ZT"] = 0;
            }
            row["JSR"] = jsOperatorNameValue;
            string czr;
            czr = instance.Context.Session["usercnname"].ToString();
            // dl marks actions done for someone else: 0 when the acting user man equals
            // PopedomUserID, otherwise 1, with dlr resolved from PopedomUserID.
            int dl = man == instance.PopedomUserID ? 0 : 1;
            row["dl"] = dl;
            row["dlrid"] = instance.PopedomUserID;
            row["dlr"] = dl == 0 ? czr : UserManager.GetUserCnName(instance.SystemDataManager, instance.PopedomUserID);
            row["czr"] = czr;
            row["SYSTEM_ID"] = DataManager.GetConfigValue("SystemID");
            XT_LCRZ.Rows.Add(row);
            return "";
        }


        /// <summary>
        /// Marks every matching row as deleted. DataRow.Delete removes rows added since the last
        /// AcceptChanges outright; other rows stay in the Deleted state until the table is saved.
        /// </summary>
        public void DeleteRows(DataTable table, string sqlWhere)
        {
            DataRow[] rows = table.Select(sqlWhere);
            foreach (DataRow dr in rows)
            {
                dr.Delete();
            }
        }

        /// <summary>
        /// Same as DeleteRows, but for the first matching row only.
        /// </summary>
        public void DeleteRow(DataTable table, string sqlWhere)
        {
            DataRow[] rows = table.Select(sqlWhere);
            if (rows.Length != 0)
            {
                rows[0].Delete();
            }
        }

        //保存审批意见
        //approveType:0-可签批,1-不可签批
        public string SaveApprovalOpinion2016(string actionType, string recordId, string fromUserId, string fromNodeId, string toNodeId,
          string toUsersId, string opinion, string result, int approveType, string toNodeDesc, string parentId, string stateId)
        {
            // Maintains opinion rows in the in-memory XT_LCSL_SPYJ table. With toNodeId, each
            // receiving user gets a pending row (zt 0, spjg 待处理) unless one already exists at that
            // node. With fromNodeId, the sender's pending row at that node is closed with time,
            // opinion, result and the receiver names gathered in this same call. Send2016 makes
            // separate calls for each side, so jsr is filled only when both ids come in one call.
            DataRow dr = null; ;
            string userCnName;
            string toUserCnNames = "";
            //如果目标节点存在则添加新的保存行
            if (toNodeId != null)
            {
                string[] toUsers = toUsersId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                DataRow[] existRows;
                for (int i = 0; i < toUsers.Length; i++)
                {
                    // Duplicate guard: an existing pending row for the same node and user is kept,
                    // not added again.
                    existRows = XT_LCSL_SPYJ.Select("zt = 0 and jdid = " + toNodeId + " and fsrid = " + toUsers[i]);
                    if (existRows.Length == 0)
                    {
                        dr = XT_LCSL_SPYJ.NewRow();
                        dr["id"] = instance.GetNewID();
                        dr["lcid"] = FlowID;
                        dr["lcms"] = GetMaxLenthString(FlowInstanceDescription, 50);
                        dr["jdms"] = GetMaxLenthString(toNodeDesc, 50);
                        dr["jdid"] = toNodeId;
                        dr["jlid"] = recordId;
                        dr["fsrid"] = toUsers[i];
                        userCnName = UserManager.GetUserCnName(instance.SystemDataManager, toUsers[i]);
                        dr["fsr"] = GetMaxLenthString(userCnName, 10);
                        dr["jssj"] = DateTime.Now;
                        dr["spjg"] = "待处理";
                        dr["zt"] = 0;
                        // Rows for a JDLB "2" target get lx 3 regardless of approveType. ck is set
                        // only when approveType is 0, based on whether the target node has a QZZD
                        // value.
                        dr["lx"] = GetNodeProperty(toNodeId, "JDLB") == "2" ? 3 : approveType;
                        dr["pid"] = parentId;
                        dr["hqid"] = stateId;
                        if (approveType == 0)
                        {
                            dr["ck"] = GetNodeProperty(toNodeId, "QZZD") == "" ? "0" : "1";
                        }
                        toUserCnNames = toUserCnNames + "," + userCnName;
                        XT_LCSL_SPYJ.Rows.Add(dr);
                    }
                }
            }
            //如果当前节点存在，更新更新现有行
            if (fromNodeId != null)
            {
                DataRow[] existRows = XT_LCSL_SPYJ.Select("zt = 0 and jdid = " + fromNodeId + " and fsrid = " + fromUserId);
                if (existRows.Length != 0)
                {
                    dr = existRows[0];
                    dr["czsj"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    dr["jsr"] = GetMaxLenthString(toUserCnNames, 50);
                    dr["spyj"] = GetMaxLenthString(opinion, SystemConstant.max_XT_LCSL_SPYJ_spyj);
                    dr["zt"] = 1;
                    dr["spjg"] = GetMaxLenthString(result, 10);
                    string lx = dr["lx"].ToString();
                    // Closing an lx "0" row also removes the node's other pending lx 0 rows,
                    // except those that some row points to through pid. The row just closed is no
                    // longer zt 0, so it survives.
                    if (lx == "0")
                    {
                        XT_LCSL_SPYJ_DELETE("lx=0 and zt=0 and jdid=" + fromNodeId);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Deletes a row matching cond only when no row in the table refers to it through pid, so
        /// parent/child opinion chains stay intact.
        /// </summary>
        public void XT_LCSL_SPYJ_DELETE(string cond)
        {
            DataRow[] dataRowArray = XT_LCSL_SPYJ.Select(cond);
            foreach (DataRow dr in dataRowArray)
            {
                if (XT_LCSL_SPYJ.Select("pid=" + dr["id"].ToString()).Length == 0)
                {
                    dr.Delete();
                }
            }
        }

        //添加审批意见
        public string AddNewApproval(string recordId, string fromUserId, string nodeId,
          string usersId, string approveType, string nodeDesc, string parentId, string stateId)
        {
            // Appends one pending opinion row per user straight to the database. The 1=2 select
            // returns an empty table with the right schema, so the Rows.Count check always passes
            // and each user gets its own append.
            DataTable dt = null;
            DataRow dr = null;
            string userCnName;
            string[] users = usersId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < users.Length; i++)
            {
                dt = instance.SystemDataManager.DmExecuteTable("select * from XT_LCSL_SPYJ where 1=2");
                if (dt.Rows.Count == 0)
                {
                    dr = dt.NewRow();
                    dr["id"] = instance.GetNewID();
                    dr["lcid"] = FlowID;
                    dr["lcms"] = GetMaxLenthString(FlowInstanceDescription, 50);
                    dr["jdms"] = GetMaxLenthString(nodeDesc, 50);
                    dr["jdid"] = nodeId;
                    dr["jlid"] = recordId;
                    dr["fsrid"] = users[i];
                    userCnName = UserManager.GetUserCnName(instance.SystemDataManager, users[i]);
                    dr["fsr"] = GetMaxLenthString(userCnName, 10);
                    dr["jssj"] = DateTime.Now;
                    dr["spjg"] = "待处理";
                    dr["zt"] = 0;
                    dr["lx"] = GetNodeProperty(nodeId, "JDLB") == "2" ? "3" : approveType;
                    dr["pid"] = parentId;
                    dr["hqid"] = stateId;
                    if (approveType == "0")
                    {
                        dr["ck"] = GetNodeProperty(nodeId, "QZZD") == "" ? "0" : "1";
                    }
                    dt.Rows.Add(dr);
                    instance.SystemDataManager.Append(dt, "XT_LCSL_SPYJ");
                }
            }
            return "";
        }

        /// <summary>
        /// In-memory version of AddNewApproval: rows go into the given table and nothing is saved
        /// here.
        /// </summary>
        public string AddNewApproval2(DataTable XT_LCSL_SPYJ, string recordId, string fromUserId, string nodeId,
          string usersId, string approveType, string nodeDesc, string parentId, string stateId)
        {
            DataRow dr = null;
            string userCnName;
            string[] users = usersId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < users.Length; i++)
            {
                dr = XT_LCSL_SPYJ.NewRow();
                dr["id"] = instance.GetNewID();
                dr["lcid"] = FlowID;
                dr["lcms"] = GetMaxLenthString(FlowInstanceDescription, 50);
                dr["jdms"] = GetMaxLenthString(nodeDesc, 50);
                dr["jdid"] = nodeId;
                dr["jlid"] = recordId;
                dr["fsrid"] = users[i];
                userCnName = UserManager.GetUserCnName(instance.SystemDataManager, users[i]);
                dr["fsr"] = GetMaxLenthString(userCnName, 10);
                dr["jssj"] = DateTime.Now;
                dr["spjg"] = "待处理";
                dr["zt"] = 0;
                dr["lx"] = GetNodeProperty(nodeId, "JDLB") == "2" ? "3" : approveType;
                dr["pid"] = parentId;
                dr["hqid"] = stateId;
                if (approveType == "0")
                {
                    dr["ck"] = GetNodeProperty(nodeId, "QZZD") == "" ? "0" : "1";
                }
                XT_LCSL_SPYJ.Rows.Add(dr);
            }
            return "";
        }


        /// <summary>
        /// Writes one already-closed opinion row (zt 1) for fromUserId straight to the database,
        /// with jsr built from the names of toUsersId. Returns the new id so the caller can use it
        /// as a parent id.
        /// </summary>
        public string AddNewApprovalOpinion(string recordId, string fromUserId, string nodeId, string toUsersId, string opinion,
          string result, string approveType, string nodeDesc, string parentId, string stateId)
        {
            DataTable dt = null;
            DataRow dr = null;
            string[] users = toUsersId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            dt = instance.SystemDataManager.DmExecuteTable("select * from XT_LCSL_SPYJ where 1=2");
            string id = instance.GetNewID();
            dr = dt.NewRow();
            dr["id"] = id;
            dr["lcid"] = FlowID;
            dr["lcms"] = GetMaxLenthString(FlowInstanceDescription, 50);
            dr["jdms"] = GetMaxLenthString(nodeDesc, 50);
            dr["jdid"] = nodeId;
            dr["jlid"] = recordId;
            dr["fsrid"] = fromUserId;
            string userCnName = UserManager.GetUserCnName(instance.SystemDataManager, fromUserId);
            dr["fsr"] = GetMaxLenthString(userCnName, 10);
            dr["jssj"] = DateTime.Now;
            dr["lx"] = approveType;
            dr["czsj"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            dr["jsr"] = GetMaxLenthString(UserManager.GetUsersCnName(instance.SystemDataManager, toUsersId), 50);
            dr["spyj"] = GetMaxLenthString(opinion, SystemConstant.max_XT_LCSL_SPYJ_spyj);
            dr["zt"] = 1;
            dr["spjg"] = GetMaxLenthString(result, 10);
            dr["pid"] = parentId;
            dr["hqid"] = stateId;
            if (approveType == "0")
            {
                dr["ck"] = GetNodeProperty(nodeId, "QZZD") == "" ? "0" : "1";
            }
            dt.Rows.Add(dr);
            instance.SystemDataManager.Append(dt, "XT_LCSL_SPYJ");
            return id;
        }

        //添加审批意见
        public string AddNewApprovalOpinion2(DataTable XT_LCSL_SPYJ, string recordId, string fromUserId, string nodeId, string toUsersId, string opinion,
          string result, string approveType, string nodeDesc, string parentId, string stateId)
        {
            // Same closed row as AddNewApprovalOpinion, but added to the given table only.
            DataRow dr = null;
            string[] users = toUsersId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string id = instance.GetNewID();
            dr = XT_LCSL_SPYJ.NewRow();
            dr["id"] = id;
            dr["lcid"] = FlowID;
            dr["lcms"] = GetMaxLenthString(FlowInstanceDescription, 50);
            dr["jdms"] = GetMaxLenthString(nodeDesc, 50);
            dr["jdid"] = nodeId;
            dr["jlid"] = recordId;
            dr["fsrid"] = fromUserId;
            string userCnName = UserManager.GetUserCnName(instance.SystemDataManager, fromUserId);
            dr["fsr"] = GetMaxLenthString(userCnName, 10);
            dr["jssj"] = DateTime.Now;
            dr["lx"] = approveType;
            dr["czsj"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            dr["jsr"] = GetMaxLenthString(UserManager.GetUsersCnName(instance.SystemDataManager, toUsersId), 50);
            dr["spyj"] = GetMaxLenthString(opinion, SystemConstant.max_XT_LCSL_SPYJ_spyj);
            dr["zt"] = 1;
            dr["spjg"] = GetMaxLenthString(result, 10);
            dr["pid"] = parentId;
            dr["hqid"] = stateId;
            if (approveType == "0")
            {
                dr["ck"] = GetNodeProperty(nodeId, "QZZD") == "" ? "0" : "1";
            }
            XT_LCSL_SPYJ.Rows.Add(dr);
            return id;
        }


        //更新审批意见
        public string UpdateApprovalOpinion(string stateId, string opinion, string result)
        {
            // Closes the first opinion row with this hqid and saves it immediately, keyed on id.
            DataTable dt = null;
            DataRow dr = null;
            dt = instance.SystemDataManager.DmExecuteTable("select * from XT_LCSL_SPYJ where hqid=?", new object[] { stateId });
            if (dt.Rows.Count != 0)
            {
                dr = dt.Rows[0];
                dr["czsj"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                dr["spyj"] = GetMaxLenthString(opinion, SystemConstant.max_XT_LCSL_SPYJ_spyj);
                dr["zt"] = 1;
                dr["spjg"] = GetMaxLenthString(result, 10);
                // AcceptChanges followed by SetModified turns the edited row into a Modified row
                // whose original values equal the new ones, which is what Update receives.
                // SetModified only works on an Unchanged row, hence the AcceptChanges first.
                dr.AcceptChanges();
                dr.SetModified();
                instance.SystemDataManager.Update(dr, "XT_LCSL_SPYJ", "id");
            }
            return "";
        }

        /// <summary>
        /// Id of the opinion row whose hqid equals the fromid of XT_LCSL_HQ row stateId; "0" when
        /// there is none.
        /// </summary>
        public string GetApprovalID(string stateId)
        {
            string ret = "0";
            object approvalId = SysDataManager.ExecuteScalar("select a.id from XT_LCSL_SPYJ a,XT_LCSL_HQ b where a.hqid=b.fromid and b.id=" + stateId);
            if (approvalId != null && approvalId.ToString() != "")
            {
                ret = approvalId.ToString();
            }
            return ret;
        }

        /// <summary>
        /// pid of the opinion row with this hqid; "0" when the row is missing or pid is empty.
        /// </summary>
        public string GetApprovalParentID(string stateId)
        {
            string ret = "0";
            object parentId = SysDataManager.ExecuteScalar("select pid from XT_LCSL_SPYJ  where hqid=" + stateId);
            if (parentId != null && parentId.ToString() != "")
            {
                ret = parentId.ToString();
            }
            return ret;
        }

        public DataTable MessageSettings
        {
            // Every notification setting row of the flow, loaded once.
            get
            {
                if (messageSettings == null)
                {
                    messageSettings = instance.SystemDataManager.DmExecuteTable("select * from com_lctzb where lcid=" + FlowID);
                }
                return messageSettings;
            }
        }

        public string[] CurrentMessageSettings
        {
            get { 
                // Four flags from the current node's lx=0, dxlx=1 row, in the order xx, yj, dx,
                // xz. Each one defaults to SystemConstant.Send_Message_Default when the node has
                // no such row. The array is cached, so a later change of CurrentNodeID does not
                // refresh it.
                if (currentMessageSettings == null){
                    DataRow[] rows = MessageSettings.Select("lx=0 and dxlx=1 and jdid=" + CurrentNodeID);
                    string defaultValue = SystemConstant.Send_Message_Default;
                    currentMessageSettings = new string[] { defaultValue, defaultValue, defaultValue, defaultValue };
                    if (rows.Length != 0)
                    {
                        currentMessageSettings[0] = rows[0]["xx"].ToString();
                        currentMessageSettings[1] = rows[0]["yj"].ToString();
                        currentMessageSettings[2] = rows[0]["dx"].ToString();
                        currentMessageSettings[3] = rows[0]["xz"].ToString();
                    }

                }
                return currentMessageSettings; 
            }
        }

        public string[] GetNodeClientMessageSetting(string nodeId)
        {
            return CurrentMessageSettings;
        }

        /// <summary>
        /// 32 hex digits without hyphens (Guid format "N").
        /// </summary>
        public string GetGuid6()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Mirrors a task into another system. It looks up the receiver's login, stores an XT_LCRW
        /// insert for system systemId through ExecuteSqlBySystemID (the receiver is resolved by
        /// login inside that statement), adds systemId to the local task's copyto, and stores an
        /// XT_WX_Outbox insert carrying the link text. Nothing happens when the user has no login.
        /// </summary>
        public void SynchronizeTask(string systemId, string title, string taskId, string userid, string action, string toNodeName, string remark)
        {
            string dlguid = "";
            object obj = instance.SystemDbOperator.ExecuteScalar("select login from com_yhb where id='" + userid + "'");
            if (obj != null)
            {
                dlguid = obj.ToString();
            }
            if (dlguid != "")
            {
                // The <#newid#> placeholder is kept in the stored text and not filled here. Quotes
                // in the title, node name and remark are doubled because the values are embedded
                // as SQL literals.
                string sql = "insert into XT_LCRW (ID,JLID,JSSJ,JSRID,JSR,FSR,LX,CXMC,JDMS,BZ,fl,sysid,cjr) select <#newid#>," + taskId + ",'" + nowString + "',(select id from com_yhb where login='" + dlguid + "'),(select xingming from com_yhb where login='" + dlguid + "'),'" + instance.Context.Session["usercnname"].ToString() + "','" + action + "','" + title.Replace("'", "''") + "','" + toNodeName.Replace("'", "''") + "','" + remark.Replace("'", "''") + "','" + GetTaskTabName() + "'," + DataManager.GetSystemID()  + ",'" + FlowInstance.BeginOperatorName + "'";
                ExecuteSqlBySystemID(systemId, sql);
                DataRow[] rows = XT_LCRW.Select("id=" + taskId);
                if (rows.Length != 0)
                {
                    string copyto = rows[0]["copyto"].ToString();
                    // copyto is a comma list of system ids. The id is appended only when a
                    // Contains test does not already find it.
                    if (copyto == "" || !copyto.Contains(systemId))
                    {
                        rows[0]["copyto"] = copyto + (copyto != "" ? "," : "") + systemId;
                    }
                }
                int maxLengthOfWeiChat = 500;
                string content = GetTaskWeiChatContent(title, taskId, userid);
                // The content is cut to 500 characters before quotes are doubled, so the stored
                // literal can end up longer than 500.
                if (content.Length > maxLengthOfWeiChat)
                {
                    content = content.Substring(0, maxLengthOfWeiChat);
                }
                content = content.Replace("'", "''");
                sql = "insert into XT_WX_Outbox (SENDTO,WXCONTENT) select '" + dlguid + "','" + content + "'";
                ExecuteSqlBySystemID(systemId, sql);
            }
        }

        /// <summary>
        /// Returns tb of the last lx=1 row of the node whose dxlx is "1"; "" when there is none.
        /// </summary>
        public string GetSynchronizeSystemID(string nodeId)
        {
            string systemId = "";
            DataRow[] rows = COM_LCTZB.Select("lx=1 and jdid=" + nodeId);
            foreach (DataRow dr in rows)
            {
                if (dr["dxlx"].ToString() == "1")
                {
                    systemId = dr["tb"].ToString();
                }
            }
            return systemId;
        }

        /// <summary>
        /// Row-based variant. It uses taskRow when given; otherwise it loads the task by id and
        /// stops if the task no longer exists. copyto is written back to the database only for a
        /// row loaded here; a supplied row is changed in memory, so the owner of that row must save
        /// it.
        /// </summary>
        public void SynchronizeTask2(string systemId, string taskId, DataRow taskRow)
        {
            DataRow dr = taskRow;
            bool taskRowSupplied = false;
            if (dr == null)
            {
                DataTable dt = instance.SystemDataManager.ExecuteTable("select * from xt_lcrw where id=?",new object[] { taskId});
                if (dt.Rows.Count != 0)
                {
                    dr = dt.Rows[0];
                }
                else
                {
                    return;
                }
            }
            else
            {
                taskRowSupplied = true;
            }
            string userid = dr["jsrid"].ToString();
            string nodeDescription = dr["JDMS"].ToString();          
            string action = dr["LX"].ToString();
            string title = dr["CXMC"].ToString();
            string remark = dr["BZ"].ToString();
            string dlguid = "";
            object obj = instance.SystemDbOperator.ExecuteScalar("select login from com_yhb where id='" + userid + "'");
            if (obj != null)
            {
                dlguid = obj.ToString();
            }
            if (dlguid != "")
            {
                string sql = "insert into XT_LCRW (ID,JLID,JSSJ,JSRID,JSR,FSR,LX,CXMC,JDMS,BZ,fl,sysid,cjr) select <#newid#>," + taskId + ",'" + nowString + "',(select id from com_yhb where login='" + dlguid + "'),(select xingming from com_yhb where login='" + dlguid + "'),'" + instance.Context.Session["usercnname"].ToString() + "','" + action + "','" + title.Replace("'", "''") + "','" + nodeDescription.Replace("'", "''") + "','" + remark.Replace("'", "''") + "','" + GetTaskTabName() + "'," + DataManager.GetSystemID() + ",'" + FlowInstance.BeginOperatorName + "'";
                ExecuteSqlBySystemID(systemId, sql);
                string copyto = dr["copyto"].ToString();
                if (copyto == "" || !copyto.Contains(systemId))
                {
                    dr["copyto"] = copyto + (copyto != "" ? "," : "") + systemId;
                }
                if (!taskRowSupplied)
                {
                    instance.SystemDbOperator.ExecuteNonQuery("update xt_lcrw set copyto='" + dr["copyto"].ToString() + "' where id='" + taskId + "'");
                }
                int maxLengthOfWeiChat = 500;
                string content = GetTaskWeiChatContent(title, taskId, userid);
                if (content.Length > maxLengthOfWeiChat)
                {
                    content = content.Substring(0, maxLengthOfWeiChat);
                }
                content = content.Replace("'", "''");
                sql = "insert into XT_WX_Outbox (SENDTO,WXCONTENT) select '" + dlguid + "','" + content + "'";
                ExecuteSqlBySystemID(systemId, sql);
            }
        }

        /// <summary>
        /// Returns an HTML anchor around title. Its target is built from SystemConstant.Domain_Name
        /// and Web_Root plus App_WX/w.aspx, with taskId as params and the current tick count as t.
        /// </summary>
        public string GetTaskEmailContent(string title, string taskId, string userid)
        {
            DateTime currentTime = System.DateTime.Now;//时间方法
            FormsAuthentication.HashPasswordForStoringInConfigFile(userid + taskId + currentTime.ToString("yyyyMMddHHmmss") + "SALT_PLACEHOLDER", "SHA1");
            string time = currentTime.ToString("yyyy-MM-dd HH:mm:ss");
            time = time.Replace(" ", "%20");
            return "<a href='http://" + SystemConstant.Domain_Name + SystemConstant.Web_Root + "/App_WX/w.aspx?flag=task&params=" + taskId + "&t=" + System.DateTime.Now.Ticks.ToString() + "'>" + title + "</a>";
        }

        /// <summary>
        /// This and every other content helper below return the same anchor from
        /// GetTaskEmailContent, so email, WeChat, message and SMS content are identical.
        /// </summary>
        public string GetTaskEmailContent2016(string title, string taskId, string userid)
        {
            return GetTaskEmailContent(title, taskId, userid);
        }
        public string GetTaskWeiChatContent(string title, string taskId, string userid)
        {
            return GetTaskEmailContent(title, taskId, userid);
        }

        public string GetTaskWeiChatContent2016(string title, string taskId, string userid)
        {
            return GetTaskEmailContent(title, taskId, userid);
        }

        public string GetMessageEmailContent(string title, string taskId, string userid)
        {
            return GetTaskEmailContent(title, taskId, userid);
        }

        public string GetMessageEmailContent2016(string title, string taskId, string userid)
        {
            return GetTaskEmailContent(title, taskId, userid);
        }




        public string GetTaskSmsContent(string title, string taskId, string userid)
        {
            return GetTaskEmailContent(title, taskId, userid);
        }

        public string GetTaskSmsContent2016(string title, string taskId, string userid)
        {
            return GetTaskEmailContent(title, taskId, userid);
        }

        public string GetMessageSmsContent(string title, string taskId, string userid)
        {
            return GetTaskEmailContent(title, taskId, userid);
        }

        /// <summary>
        /// Deletes the validation rows for guid whose action is not '2'. Only when none were
        /// deleted does it look for an action '2' row; for that row it stores a DELETE of the
        /// remote task (using keyvalue as id) in XT_LCRW_SQL for the row's system.
        /// </summary>
        public void DeleteTaskValidate(string guid)
        {
            if (SysDataManager.DmExecuteNonQuery("delete XT_LCRWYZ where guid=? and action<>'2'", new object[] { guid }) == 0)
            {
                DataTable dt = SysDataManager.DmExecuteTable("select systemid,keyvalue from XT_LCRWYZ where guid=? and action='2'", new object[] { guid });
                if (dt.Rows.Count != 0)
                {
                    string sql = "delete xt_lcrw where id='" + dt.Rows[0][1].ToString() + "';";
                    SysDataManager.DmExecuteNonQuery("insert into XT_LCRW_SQL (id,sysid,sql) values (" + instance.GetNewID() + "," + dt.Rows[0][0].ToString() + ",'" + sql.Replace("'", "''") + "')");
                }
            }
        }

        /// <summary>
        /// Same cleanup keyed by task id. Non-'2' rows are deleted. For an action '2' row, the
        /// remote task with that jlguid is deleted at once through a DataManager built from the
        /// stored system id; the statement is also recorded in XT_LCRW_SQL and the validation row
        /// removed.
        /// </summary>
        public void DeleteTaskValidate2(string taskId)
        {
            SysDataManager.DmExecuteNonQuery("delete XT_LCRWYZ where keyvalue=? and action<>'2'", new object[] { taskId });
            DataTable dt = SysDataManager.DmExecuteTable("select systemid ,guid from XT_LCRWYZ where keyvalue=? and action='2'", new object[] { taskId });
            if (dt.Rows.Count != 0)
            {
                string sql = "delete xt_lcrw where jlguid='" + dt.Rows[0][1].ToString() + "';";
                DataManager dataManager = new DataManager(dt.Rows[0][0].ToString());
                dataManager.DmExecuteNonQuery(sql);
                SysDataManager.DmExecuteNonQuery("insert into XT_LCRW_SQL (id,sysid,sql) values (" + instance.GetNewID()
                  + "," + dt.Rows[0][0].ToString() + ",'" + sql.Replace("'", "''") + "');"
                  + "delete XT_LCRWYZ where guid='" + dt.Rows[0][1].ToString() + "'");
            }
        }


        /// <summary>
        /// SMS preference from xt_user_setting item 3. A missing value or "0" allows SMS and "2"
        /// refuses it. Any other value allows SMS only while the user has no XT_OnlineUsers row.
        /// </summary>
        public bool AllowSendSms(string userId)
        {
            object obj = SysDataManager.ExecuteScalar("select itemval from xt_user_setting where itemid=3 and userid=" + userId);
            if (obj == null)
            {
                return true;
            }
            string setting = obj.ToString();
            if (setting == "0")
            {
                return true;
            }
            else if (setting == "2")
            {
                return false;
            }
            else
            {
                return SysDataManager.ExecuteScalar("select count(*) from XT_OnlineUsers where userid=" + userId).ToString() == "0";
            }
        }

        /// <summary>
        /// Same query as MessageSettings but a separate cache; SendMessage and
        /// GetSynchronizeSystemID read this one.
        /// </summary>
        public DataTable COM_LCTZB
        {
            get
            {
                if (com_lctzb == null)
                {
                    com_lctzb = SysDataManager.DmExecuteTable("select * from com_lctzb where lcid=" + FlowID);
                }
                return com_lctzb;
            }
        }

        /// <summary>
        /// Sends notifications for one move from fromNodeId to toNodeId. The first pass reads lx=0
        /// rows of the source node: dxlx "0" notifies the flow starter, and "1" notifies userId
        /// when both userId and taskId are given. Each row can use internal message (xx), email or
        /// WeChat (yj), SMS (dx) and task mirroring (tb). The second pass reads lx=1 rows of the
        /// target node, with the title replaced from its tzms3 template.
        /// </summary>
        public void SendMessage(string title, string fromNodeId, string toNodeId,
          string recordId, string userId, string settings, string taskId, string sendType, string remark, string flowDescription)
        {
            DataRow[] rows = COM_LCTZB.Select("lx=0 and jdid=" + fromNodeId);
            int len = rows.Length;
            // With Send_Message_Default "1" the configured rows are ignored. len is forced to 999,
            // so the first iteration takes built-in defaults: xz "1", and yj from
            // SystemConstant.Dingtalk_Enabled or Wechat_Enabled. That iteration then sets len to
            // 0, so the loop runs exactly once.
            if (SystemConstant.Send_Message_Default == "1")
            {
                len = 999;
            }
            string userid, xx, yj, dx, xz;
            int i = 0;
            string syncSystemId;
            string notice;
            for (; i < len; i++)
            {
                if (len == 999)
                {
                    xz = "1";
                    xx = "0";
                    yj = SystemConstant.Dingtalk_Enabled || SystemConstant.Wechat_Enabled ? "1" : "0";
                    dx = "0";
                    syncSystemId = "";
                    len = 0;
                }
                else
                {
                    xz = rows[i]["dxlx"].ToString();
                    xx = rows[i]["xx"].ToString();
                    yj = rows[i]["yj"].ToString();
                    dx = rows[i]["dx"].ToString();
                    syncSystemId = rows[i]["tb"].ToString();
                }
                switch (xz)
                {
                    case "0":
                        userid = FlowInstance.BeginOperatorID;
                        if (xx == "1")
                        {
                            instance.Messaging.MisSend(title, GetMessageEmailContent(title, BusinessFunctionID + "," + taskId, userid), userid, "系统", "0");
                        }
                        if (yj == "1")
                        {
                            // tzms1 is the template for a send and tzms2 for anything else. A
                            // non-empty template replaces title with its filled-in <#field#> text,
                            // and that new title stays for every later channel and row.
                            if (sendType == "发送")
                            {
                                notice = GetNodeProperty(fromNodeId, "tzms1");
                            }
                            else
                            {
                                notice = GetNodeProperty(fromNodeId, "tzms2");
                            }
                            if (notice != "")
                            {
                                title = ReplaceFieldsValue(notice, recordId);
                            }
                            instance.Messaging.EmailSend(title, GetMessageEmailContent(title, BusinessFunctionID + "," + taskId, userid), userid);
                        }
                        if (dx == "1")
                        {
                            if (sendType == "发送")
                            {
                                notice = GetNodeProperty(fromNodeId, "tzms1");
                            }
                            else
                            {
                                notice = GetNodeProperty(fromNodeId, "tzms2");
                            }
                            if (notice != "")
                            {
                                title = ReplaceFieldsValue(notice, recordId);
                            }
                            if (AllowSendSms(userid))
                            {
                                instance.Messaging.SmsSend(GetMessageSmsContent(title, BusinessFunctionID + "," + taskId, userid), userid, "系统", "sys", "0");
                            }
                        }
                        break;
                    case "1":
                        // Receiver rows need both a user and a task id, so the end-node call from
                        // Send2016, which passes empty ones, skips them.
                        if (userId != "" && taskId != "")
                        {
                            userid = userId;

                            if (xx == "1")
                            {
                                instance.Messaging.MisSend(title, GetTaskEmailContent(title, taskId, userid), userid, "系统", "0");
                            }

                            if (yj == "1")
                            {
                                if (sendType == "发送")
                                {
                                    notice = GetNodeProperty(fromNodeId, "tzms1");
                                }
                                else
                                {
                                    notice = GetNodeProperty(fromNodeId, "tzms2");
                                }
                                if (notice != "")
                                {
                                    title = ReplaceFieldsValue(notice, recordId);
                                }
                                instance.Messaging.WeChatSend(UserManager.GetUsersName(SysDataManager, userId, "|"), GetTaskWeiChatContent(title, taskId, userId), flowDescription, title, taskId);
                            }
                            if (dx == "1")
                            {
                                if (sendType == "发送")
                                {
                                    notice = GetNodeProperty(fromNodeId, "tzms1");
                                }
                                else
                                {
                                    notice = GetNodeProperty(fromNodeId, "tzms2");
                                }
                                if (notice != "")
                                {
                                    title = ReplaceFieldsValue(notice, recordId);
                                }
                                if (AllowSendSms(userid))
                                {
                                    instance.Messaging.SmsSend(GetTaskSmsContent(title, taskId, userid), userid, "系统", "sys", "0");
                                }
                            }

                            if (syncSystemId != "")
                            {
                                SynchronizeTask(syncSystemId, flowDescription, taskId, userid, sendType, GetNodeProperty(toNodeId, "jdmc"), remark);
                            }
                        }
                        break;
                    default:
                        userid = "";
                        break;
                }
            }

            //发送到下一节点
            rows = COM_LCTZB.Select("lx=1 and jdid=" + toNodeId);
            len = rows.Length;
            // tzms3 of the target replaces the title for the whole second pass, even after the
            // first pass changed it.
            notice = GetNodeProperty(toNodeId, "tzms3");
            if (notice != "")
            {
                title = ReplaceFieldsValue(notice, recordId);
            }
            i = 0;
            for (; i < len; i++)
            {
                xz = rows[i]["dxlx"].ToString();
                xx = rows[i]["xx"].ToString();
                yj = rows[i]["yj"].ToString();
                dx = rows[i]["dx"].ToString();
                syncSystemId = rows[i]["tb"].ToString();
                switch (xz)
                {
                    case "0":
                        userid = FlowInstance.BeginOperatorID;
                        if (xx == "1")
                        {
                            instance.Messaging.MisSend(title, GetMessageEmailContent(title, BusinessFunctionID + "," + taskId, userid), userid, "系统", "0");
                        }
                        break;
                    case "1":
                        if (userId != "" && taskId != "")
                        {
                            userid = userId;
                            if (xx == "1")
                            {
                                instance.Messaging.MisSend(title, GetTaskEmailContent(title, taskId, userid), userid, "系统", "0");
                            }
                            if (yj == "1")
                            {
                                instance.Messaging.WeChatSend(UserManager.GetUsersName(instance.SystemDataManager, userid, "|"), GetTaskWeiChatContent(title, taskId, userid), flowDescription, title, taskId);
                            }

                            if (syncSystemId != "")
                            {
                                SynchronizeTask(syncSystemId, flowDescription, taskId, userid, sendType, GetNodeProperty(toNodeId, "jdmc"), remark);
                            }
                        }
                        break;
                    default:
                        userid = "";
                        break;
                }
            }
        }

        /// <summary>
        /// Notifies userId about a task. An email is always sent first. Then the current node's
        /// first lx=0, dxlx=2 setting row may add an internal message, another email, and SMS when
        /// AllowSendSms agrees.
        /// </summary>
        public void EndorseSendMessage(string title, string recordId, string userId, string taskId)
        {

            DataTable dt = SysDataManager.DmExecuteTable("select * from com_lctzb where lx=0 and dxlx=2 and lcid=" + FlowID + " and jdid=" + CurrentNodeID);
            int count = dt.Rows.Count;
            instance.Messaging.EmailSend(title, GetTaskEmailContent(title, taskId, userId), userId);
            if (count != 0)
            {
                string xz = dt.Rows[0]["dxlx"].ToString();
                string xx = dt.Rows[0]["xx"].ToString();
                string yj = dt.Rows[0]["yj"].ToString();
                string dx = dt.Rows[0]["dx"].ToString();
                string sendToUserid = FlowInstance.BeginOperatorID;
                if (xx == "1")
                {
                    instance.Messaging.MisSend(title, GetTaskEmailContent(title, taskId, userId), userId, "系统", "0");
                }
                if (yj == "1")
                {
                    instance.Messaging.EmailSend(title, GetTaskEmailContent(title, taskId, userId), userId);
                }
                if (dx == "1" && AllowSendSms(userId))
                {
                    instance.Messaging.SmsSend(GetTaskSmsContent(title, taskId, userId), userId, "系统", "sys", "0");
                }
            }
        }

        /// <summary>
        /// Same as EndorseSendMessage, with the setting rows supplied by the caller instead of
        /// queried.
        /// </summary>
        public void EndorseSendMessage2(DataTable com_lctzb, string title, string recordId, string userId, string taskId)
        {
            int count = com_lctzb.Rows.Count;
            instance.Messaging.EmailSend(title, GetTaskEmailContent(title, taskId, userId), userId);
            if (count != 0)
            {
                string xz = com_lctzb.Rows[0]["dxlx"].ToString();
                string xx = com_lctzb.Rows[0]["xx"].ToString();
                string yj = com_lctzb.Rows[0]["yj"].ToString();
                string dx = com_lctzb.Rows[0]["dx"].ToString();
                string sendToUserid = FlowInstance.BeginOperatorID;
                if (xx == "1")
                {
                    instance.Messaging.MisSend(title, GetTaskEmailContent(title, taskId, userId), userId, "系统", "0");
                }
                if (yj == "1")
                {
                    instance.Messaging.EmailSend(title, GetTaskEmailContent(title, taskId, userId), userId);
                }
                if (dx == "1" && AllowSendSms(userId))
                {
                    instance.Messaging.SmsSend(GetTaskSmsContent(title, taskId, userId), userId, "系统", "sys", "0");
                }
            }
        }

        /// <summary>
        /// 替换标签中的数据
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public string ReplaceFieldsValue(string fields, string recordId)
        {
            // Points the instance at the record (PrimaryKeyValue, EditDataRow), then replaces each
            // "<#control description#>" in fields with that edit control's Text. Example:
            // "<#Title#> pending", with a control described as Title whose text is "Trip", gives
            // "Trip pending". Placeholders that match no control stay as they are.
            string result = fields;
            instance.PrimaryKeyValue = recordId;
            ControlManager controlObject = null;
            int n = instance.EditControls.Count;
            instance.Tag.BusinessDataRow = instance.EditDataRow;
            for (int i = 0; i < n; i++)
            {
                controlObject = instance.EditControls[i];
                if (fields.IndexOf("<#" + controlObject.ControlDescription + "#>") != -1)
                {
                    result = result.Replace("<#" + controlObject.ControlDescription + "#>", controlObject.Text);
                }
            }
            return result;
        }

        /*
        * 流程节点(public)
        * 处理工作，根据状态最终返回操作结果:成功，失败
        * 【主题业务逻辑】
        * 流程节点：处理工作，转换状态
        */
        //处理工作-发送-退回
        public string ApproveSend2016(string sendUserId, string sendType, string nodes, string users,
          string subNodes, string sessionValue, string remark, string m1, string param)
        {
            // Approval version of a send. It checks FSTJ conditions and records the user's
            // approveresult from param as sp in an nt=4 XT_LCSL_HQ row. It deletes the node's
            // tasks in the database and marks the node P, or AS while a JDLB "2" node still has
            // tasks. It then saves the opinion, state, instance and log. When a result was given
            // and every group member is complete, it continues with AutoSend2016: a send if every
            // sp is 1, a return otherwise.
            string errorMessage = "";
            DataTable dt = null;
            DataTable dt_task = null;
            string sql;
            int NumOfRows;
            string desc;
            int i;
            string recordStateDescription;
            string stateValue;
            string nodeType = GetNodeProperty(CurrentNodeID, "JDLB");
            // endNode is the first XJJD successor; the method throws here when the current node
            // has none.
            string endNode = GetNodeProperty(CurrentNodeID, "XJJD").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0];
            //验证发送条件
            desc = "";
            string condition = "";
            try
            {
                // FSTJ and FSSBTS are parallel "^" lists. Each failing condition adds the message
                // at the same index, and all messages are returned together, one per line.
                // Example: FSTJ "a>0^b>0" with only b failing returns the second FSSBTS part.
                string[] fssbts = GetNodeProperty(CurrentNodeID, "FSSBTS").Split(new char[] { '^' });
                string[] fstjs = GetNodeProperty(CurrentNodeID, "FSTJ").Split(new char[] { '^' });
                for (i = 0; i < fstjs.Length; i++)
                {
                    condition = fstjs[i];
                    if (!ValidateCondition(recordId, condition))
                    {
                        errorMessage = errorMessage + (errorMessage == "" ? "" : "\r\n") + fssbts[i];
                    }
                }
                if (errorMessage != "")
                {
                    return errorMessage;
                }
            }
            catch (Exception)
            {
                // An exception while evaluating conditions becomes a returned message naming the
                // condition being checked, not a thrown error.
                return "发送条件(" + condition + ")错误！";
            }

            sql = "Select ZTZ,ZTMS," + instance.Program.PrimaryKey + " From " + instance.Program.EditTableName +
                " Where " + instance.Program.PrimaryKey + "=?";
            dt = SysDataManager.DmExecuteTable(sql, new object[] { recordId });
            stateValue = dt.Rows[0][0].ToString();
            // JDLB "2" nodes skip the waiting-state check here; every other node must pass
            // IsAbleToOperate.
            if (nodeType != "2" && !IsAbleToOperate(stateValue, currentNodeId, nodeType, sendType))
            {
                return "等待状态不能发送！";
            }

            bool allBrothersComplete = false;
            bool allAgreed = false;
            string hqResult = StringHelper.GetParamValue(param, "approveresult");
            // One nt=4 row per user and node holds the verdict in sp; a repeated action updates
            // that row instead of adding a second one.
            DataRow [] hqRows = XT_LCSL_HQ.Select("nt=4 and jd1=" + CurrentNodeID + " and ryid=" + instance.PopedomUserID);
            if (hqRows.Length == 0)
            {
                DataRow hqdr = XT_LCSL_HQ.NewRow();
                hqdr["hqid"] = instance.SystemDataManager.GetNewID();
                hqdr["lx"] = 0;
                hqdr["zt"] = 1;
                hqdr["sp"] = hqResult;
                hqdr["jd1"] = CurrentNodeID;
                hqdr["jlid"] = recordId;
                hqdr["ryid"] = instance.PopedomUserID;
                hqdr["jd2"] = GetNodeProperty(CurrentNodeID, "XJJD").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0]; ;
                hqdr["fromid"] = 0;
                hqdr["nt"] = 4;
                XT_LCSL_HQ.Rows.Add(hqdr);
            }
            else
            {
                hqRows[0]["zt"] = 1;
                hqRows[0]["sp"] = hqResult;
            }

            if (nodeType == "2")//会签节点处理工作
            {
                // For JDLB "2" only this user's tasks are removed, and finding none throws. For
                // other nodes every task of the node is removed. Both branches delete in the
                // database directly, not in the in-memory XT_LCRW table.
                dt_task = SysDataManager.DmExecuteTable("select id from XT_LCRW where tb=1 and jsrid=? and LCID=? and JDID=? and JLID=?", new object[] { instance.CurrentUserID, flowId, CurrentNodeID, recordId });
                NumOfRows = dt_task.Rows.Count;
                if (NumOfRows == 0)
                {
                    throw new Exception("该工作已经处理！");
                }
                for (i = 0; i < NumOfRows; i++)
                {
                    desc = dt_task.Rows[i][0].ToString();
                    SysDataManager.DmExecuteNonQuery("delete from XT_LCRW where id='" + desc + "'");
                    DeleteTaskValidate2(desc);
                }
            }
            else
            {
                dt_task = SysDataManager.DmExecuteTable("select id from XT_LCRW where tb=1 and LCID=? and JDID=? and JLID=?", new object[] { flowId, CurrentNodeID, recordId });
                NumOfRows = dt_task.Rows.Count;
                for (i = 0; i < NumOfRows; i++)
                {
                    desc = dt_task.Rows[i][0].ToString();
                    SysDataManager.DmExecuteNonQuery("delete from XT_LCRW where id='" + desc + "'");
                    DeleteTaskValidate2(desc);
                }
            }

            if (nodeType == "2")//会签节点
            {
                // The JDLB "2" node becomes P only when no tb=1 task of the node remains after
                // this user's deletion; otherwise it is set to AS.
                if (SysDataManager.ExecuteScalar("select count(*) from xt_lcrw where lcid=" + FlowID + " and jdid=" + CurrentNodeID + " and jlid=" + recordId + " and tb=1").ToString() == "0")
                {
                    stateValue = UpdateNodeState(stateValue, CurrentNodeID, "P");
                }
                else
                {
                    stateValue = UpdateNodeState(stateValue, CurrentNodeID, "AS");
                }
            }
            else
            {
                stateValue = UpdateNodeState(stateValue, CurrentNodeID, "P");
            }


            // Only a call that carries approveresult can trigger the follow-on send.
            if (hqResult != "")
            {
                allBrothersComplete = IsAllBrotherComplete(stateValue, CurrentNodeID);
                if (allBrothersComplete)//确定最后发送的会签节点，占另外一个下节点的位置
                {
                    // Activates endNode and opens a pending opinion there for user "1" before the
                    // verdicts are counted.
                    stateValue = UpdateNodeState(stateValue, endNode, "A");

                    SaveApprovalOpinion2016("发送", recordId, sendUserId, null, endNode, "1", remark, hqResult == "1" ? "同意" : "拒绝", 0, GetNodeProperty(endNode, "JDMC"), "0", "0");
                    //判断会签是否成功
                    hqRows = XT_LCSL_HQ.Select("nt=4 and jd2='" + endNode + "'");

                    int hqTotal = 0;
                    for (int j = 0; j < hqRows.Length; j++)
                    {
                        // Each sp is parsed as an integer, and the sum equals the row count only
                        // when every verdict is 1. Example: sp values 1, 1, 0 sum to 2 of 3, so
                        // the group is returned instead of sent on.
                        hqTotal += int.Parse(hqRows[j]["sp"].ToString());
                    }
                    if (hqTotal == hqRows.Length)
                    {
                        allAgreed = true;
                    }
                }
            }
            desc = remark;
            // The remark names the user acted for when someone acts on another's behalf and the
            // sender is not user "1".
            if (instance.PopedomUserID != sendUserId && sendUserId!="1")
            {
                desc = desc + "(代" + GetUserCnName(SysDataManager, instance.PopedomUserID) + ")";
            }
            SaveApprovalOpinion2016("发送", recordId, sendUserId, currentNodeId, null, "1", desc, hqResult == "1" ? "同意" : "拒绝", 0, null, "0", "0");
            recordStateDescription = GetStateDescription(stateValue);
            // Writes the new ZTZ and ZTMS immediately, using the AcceptChanges/SetModified pattern
            // so Update receives a modified row.
            dt.Rows[0][0] = stateValue;
            dt.Rows[0][1] = recordStateDescription;
            dt.Rows[0].AcceptChanges();
            dt.Rows[0].SetModified();
            SysDataManager.Update(dt.Rows[0], instance.Program.EditTableName, instance.Program.PrimaryKey);
            //修改获取保存流程实例
            FlowInstance.StateValue = stateValue;
            FlowInstance.StateDescription = recordStateDescription;
            FlowInstanceSave();
            string jsOperatorIdValue = "";
            //记录活动者时间
            NumOfRows = instance.SystemDataManager.DmExecuteNonQuery("update xt_lcsl_czr set lasttime=? where jlid=? and ryid=?", new object[] { nowString, recordId, sendUserId });
            if (NumOfRows == 0)
            {
                instance.SystemDataManager.DmExecuteNonQuery("insert into xt_lcsl_czr (id,jlid,ryid,lasttime) values (?,?,?,?)",
                  new object[] { instance.GetNewID(), recordId, sendUserId, nowString });
            }

            XT_TASKS_DONE_SAVE();

            DataRow row;

            //添加操作记录
            row = XT_LCRZ.NewRow();
            // This log entry names the system as receiver and endNode as target, whether or not a
            // follow-on send happens.
            row["ID"] = instance.GetNewID();
            row["CXMC"] = FlowInstanceDescription;
            row["LCID"] = FlowID;
            row["JDID"] = CurrentNodeID;
            row["JDMC"] = GetNodeProperty(CurrentNodeID, "JDMC");
            row["JLID"] = recordId;
            row["LX"] = "发送";

            if (jsOperatorIdValue == "")
            {
                row["JSSJ"] = DBNull.Value;
            }
            else
            {
                row["JSSJ"] = jsOperatorIdValue;
            }
            row["CZSJ"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            row["CZRID"] = sendUserId;
            row["BZ"] = GetMaxLenthString(remark,800);
            row["JDID_D"] = endNode;
            row["JDMC_D"] = "系统";
            row["ZT"] = 1;
            row["JSR"] = "系统";
            XT_LCRZ.Rows.Add(row);

            //发送下一节点
            if (allBrothersComplete)
            {
                // AutoSend2016 runs as user "1" from endNode, and its message becomes this
                // method's result. The Send2016 call inside it needs the GetFlowData tables.
                if (allAgreed)
                {
                    errorMessage = AutoSend2016("1", "发送", endNode);
                }
                else
                {
                    errorMessage = AutoSend2016("1", "退回", endNode);
                }
            }

            return errorMessage;
        }

        /// <summary>
        /// Sends from sendNodeId as user "1". Targets are the XJJD successors expanded by
        /// GetNextNodes for 发送, or HTJD otherwise. Every candidate user of each target is collected
        /// with GetNodeUsers (FlowVer "2013") or GetUsers and passed to Send2016 as "u1,u2|u3",
        /// aligned with the target list. A target with no users throws unless it has no XJJD, in
        /// which case its slot stays empty.
        /// </summary>
        public string AutoSend2016(string sendUserId, string sendType, string sendNodeId)
        {
            string to = null;

            // 计算发送下级节点 nextNodeIdList
            getNextNodesCount = 0;
            if (sendType == "发送")
            {
                to = GetNextNodes(GetNodeProperty(sendNodeId, "XJJD"),recordId);
            }
            else
            {
                to = GetNodeProperty(sendNodeId, "HTJD");
            }

            string[] nodeArray = to.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string nodeId;
            string users = "";
            for (int i = 0; i < nodeArray.Length; i++)
            {
                nodeId = nodeArray[i];
                //计算节点操作员
                IList<Item> usersAndId;
                if (FlowVer == "2013")
                {
                    usersAndId = GetNodeUsers(sendType, recordId, flowId, nodeId);
                }
                else
                {
                    usersAndId = GetUsers(sendType, recordId, flowId, nodeId);
                }
                int itemCount = usersAndId.Count;
                string userIds = "";

                for (int j = 0; j < itemCount; j++)
                {
                    userIds = userIds + "," + usersAndId[j].Value;
                }

                if (userIds != "")
                {
                    users = users + "|" + userIds.Substring(1);
                }
                else if (GetNodeProperty(nodeId, "XJJD") != "")
                {
                    throw new Exception("发送失败！(节点ID" + nodeId + "没有接收待办的用户)");
                }
                else
                {
                    users = users + "|";
                }
            }

            if (users != "")
            {
                users = users.Substring(1);
            }

            // Send2016 works from the current node, so the current node is moved to sendNodeId
            // first; the change remains after the call.
            currentNodeId = sendNodeId;
            return Send2016(sendUserId, sendType, to, users, "", "", "", "", "");
        }


        /// <summary>
        /// Loads every opinion, XT_LCSL_HQ, log and task row of the record into memory. It sets
        /// table names and primary keys so SubmitFlowData can save them. It must run after Init and
        /// before Send2016, ApproveSend2016 or RecordFlowLogTest2016, which read these tables.
        /// </summary>
        public void GetFlowData()
        {
            xt_lcsl_spyj = SysDataManager.DmExecuteTable("select * from XT_LCSL_SPYJ where jlid=?",new object[] {recordId});
            xt_lcsl_spyj.TableName = "XT_LCSL_SPYJ";
            xt_lcsl_spyj.PrimaryKey = new DataColumn[] { xt_lcsl_spyj.Columns["ID"] };
            xt_lcsl_hq = SysDataManager.DmExecuteTable("select * from XT_LCSL_HQ where jlid=?", new object[] { recordId });
            xt_lcsl_hq.TableName = "XT_LCSL_HQ";
            xt_lcsl_hq.PrimaryKey = new DataColumn[] { xt_lcsl_hq.Columns["hqid"] };
            xt_lcrz = SysDataManager.DmExecuteTable("select * from XT_LCRZ where jlid=?", new object[] { recordId });
            xt_lcrz.TableName = "XT_LCRZ";
            xt_lcrz.PrimaryKey = new DataColumn[] { xt_lcrz.Columns["ID"] };

            xt_lcrw = SysDataManager.DmExecuteTable("select * from XT_LCRW where jlid=?", new object[] { recordId });
            xt_lcrw.TableName = "XT_LCRW";
            xt_lcrw.PrimaryKey = new DataColumn[] { xt_lcrw.Columns["ID"] };
        }

        /// <summary>
        /// Null until GetFlowData runs; the same holds for the three table properties below.
        /// </summary>
        public DataTable XT_LCRW
        {
            get { return xt_lcrw; }
        }

        public DataTable XT_LCSL_SPYJ
        {
            get { return xt_lcsl_spyj; }
        }

        public DataTable XT_LCRZ
        {
            get { return xt_lcrz; }
        }

        public DataTable XT_LCSL_HQ
        {
            get { return xt_lcsl_hq; }
        }

        /// <summary>
        /// Stores a remote delete for each system listed in copyto, then marks the local row as
        /// deleted.
        /// </summary>
        public void Delete_Task(DataRow row)
        {
            if (row["copyto"].ToString() != "")
            {
                Delete_Task_Copyto(row["copyto"].ToString(),row["id"].ToString());
            }
            row.Delete();
        }
            
        /// <summary>
        /// copyto is a comma list; each system gets a stored DELETE of the xt_lcrw rows whose jlid
        /// is this task id.
        /// </summary>
        public void Delete_Task_Copyto(string copyto,string taskid)
        {
            if (copyto.Contains(","))
            {
                string[] sysids = copyto.Split(',');
                for (int i = 0; i < sysids.Length; i++)
                {
                    ExecuteSqlBySystemID(sysids[i],("delete xt_lcrw where jlid=" + taskid));
                }
            }
            else
            {
                ExecuteSqlBySystemID(copyto, ("delete xt_lcrw where jlid=" + taskid));
            }
        }

        //2016业务数据保存
        public void SubmitData(DataSet dataSet)
        {
            // Saves every table of the given set through the system data manager.
            SysDataManager.Save(dataSet);
        }

        //2016最新发送
        public string Send2016(string sendUserId, string sendType, string nodes, string users,
          string subNodes, string sessionValue, string remark, string m1, string param)
        {
            // Main send and return path. A send first validates FSTJ and each target's
            // ActionCondition. The method then reads ZTZ, refuses waiting states, checks this user
            // still holds a task and, on a send, marks the current node P. For each target i, with
            // the users in "|"-slot i, it updates the state, closes the opinion, creates tasks and
            // messages, and logs the move. Finally it writes ZTZ/ZTMS, removes the node's tasks,
            // ends the flow when no "A" is left, saves the instance and appends send_submit_ds.
            send_submit_ds = new DataSet();
            DataTable dt = null;
            send_submit_sql = "";
            string errorMessage = "";
            string sql;
            string desc;
            string[] nodeArray = nodes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // users has one "|" slot per target, in the same order as nodes; a missing slot makes
            // userArray[i] throw below.
            string[] userArray = users.Split(new char[] { '|' });
            int i;
            string recordStateDescription;
            string stateValue;
            string nodeType = GetNodeProperty(CurrentNodeID, "JDLB");

            string[] expression;
            int j;
            string nodeId;
            string nodeSendTaskDescription;
            string nextNodes;
            string taskParam;
            DataRow[] rows;
            int rowCount;

            string condition;
            string userId;
            string userDesc;
            string taskId;

            //验证发送条件
            if (sendType == "发送")
            {
                // Makes later expression builders on this object treat the action as a send.
                CurrNodeAction = "发送";
                desc = "";
                condition = "";
                try
                {
                    string[] fssbts = GetNodeProperty(CurrentNodeID, "FSSBTS").Split(new char[] { '^' });
                    expression = GetNodeProperty(CurrentNodeID, "FSTJ").Split(new char[] { '^' });
                    for (i = 0; i < expression.Length; i++)
                    {
                        condition = expression[i];
                        if (!ValidateCondition(recordId, condition))
                        {
                            errorMessage = errorMessage + (errorMessage == "" ? "" : "\r\n") + fssbts[i];
                        }
                    }
                    if (errorMessage != "")
                    {
                        return errorMessage;
                    }
                }
                catch (Exception)
                {
                    // Unlike ApproveSend2016, a condition error is thrown here rather than
                    // returned.
                    throw new Exception("发送条件(" + condition + ")错误！");
                }
                for (j = 0; j < nodeArray.Length; j++)
                {
                    // A target's PARAM ActionCondition has the form "condition|message". The first
                    // failing condition returns its message and the send stops there.
                    condition = StringHelper.GetParamValue(GetNodeProperty(nodeArray[j], "PARAM"), "ActionCondition");
                    if (condition != "")
                    {
                        expression = condition.Split(new char[] { '|' });
                        if (!ValidateCondition(recordId, expression[0]))
                        {
                            return expression[1];
                        }
                    }
                }
            }

            sql = "Select ZTZ,ZTMS," + instance.Program.PrimaryKey + " From " + instance.Program.EditTableName +
                " Where " + instance.Program.PrimaryKey + "=?";
            dt = SysDataManager.DmExecuteTable(sql, new object[] { recordId });
            stateValue = dt.Rows[0][0].ToString();
            // Checks the current node's segment: two-letter states stop a return, and stop a send
            // unless the node is in AS.
            if (!IsAbleToOperate(stateValue, currentNodeId, nodeType, sendType))
            {
                return "等待状态不能发送！";
            }
            if (nodeType == "2")//会签节点
            {
                // At a JDLB "2" node, this user (matched by BDLRID) must still have an open task.
                // At other nodes without PARAM taskfilter, an open task whose JSRID is the sender
                // is required, except for JDLB "4" nodes. Otherwise the work counts as already
                // handled.
                if (XT_LCRW.Select("tb = 1 and BDLRID = " + instance.PopedomUserID + " and LCID = " + flowId + " and JDID = " + CurrentNodeID).Length == 0)
                {
                    throw new Exception("该工作已经处理！");
                }
            }
            else if (StringHelper.GetParamValue(GetNodeProperty(CurrentNodeID, "PARAM"), "taskfilter") == "")
            {
                rows = XT_LCRW.Select("tb=1 and JSRID='" + sendUserId + "' and LCID=" + flowId + " and JDID=" + CurrentNodeID);
                if (nodeType != "4" && rows.Length == 0)
                {
                    throw new Exception("该工作已经处理！");
                }
            }
            if (sendType == "发送")
            {
                // The current node is marked P before the targets are evaluated, so
                // IsAllParentComplete sees it as done. Example: "N10A" becomes "N10P", then target
                // 20 with SJJD "10" becomes "N10PN20A".
                stateValue = UpdateNodeState(stateValue, CurrentNodeID, "P");
            }
            for (i = 0; i < nodeArray.Length; i++)
            {
                nodeId = nodeArray[i];
                users = userArray[i];

                nodeSendTaskDescription = GetNodeProperty(nodeId, "XXTS");

                nextNodes = GetNodeProperty(nodeId, "XJJD");

                taskParam = StringHelper.GetParamValue(GetNodeProperty(nodeId, "PARAM"), "SendTask");

                bool statusBecomeA = false;
                if (sendType == "发送")
                {
                    if (nodeType == "2")//会签节点处理工作
                    {
                        // At a JDLB "2" node this user's nt=3 rows are closed. While any nt=3 row
                        // of the node is still zt 0, the node stays AS and the target is parked as
                        // AR instead of being activated.
                        rows = XT_LCSL_HQ.Select("nt=3 and ryid='" + instance.PopedomUserID + "' and jd1='" + CurrentNodeID + "'");
                        for (j = 0; j < rows.Length; j++)
                        {
                            rows[j]["zt"] = 1;
                        }
                        rows = XT_LCSL_HQ.Select("nt = 3 and Jd1 = " + CurrentNodeID + " and zt = 0");
                        if (rows.Length.ToString() != "0")
                        {
                            stateValue = UpdateNodeState(stateValue, CurrentNodeID, "AS");
                            stateValue = UpdateNodeState(stateValue, nodeId, "AR");
                        }
                        else
                        {
                            // A target without XJJD is an end node and gets E. Otherwise it gets A
                            // when its parents are complete, and AW while it still waits.
                            if (nextNodes == "")//遇到虚拟结束节点发送的时候
                            {
                                stateValue = UpdateNodeState(stateValue, nodeId, "E");
                            }
                            else
                            {
                                resetNodeTemp = "";
                                if (IsAllParentComplete(stateValue, nodeId))
                                {
                                    stateValue = UpdateNodeState(stateValue, nodeId, "A");
                                    statusBecomeA = true;
                                }
                                else
                                {
                                    stateValue = UpdateNodeState(stateValue, nodeId, "AW");
                                }
                            }
                        }
                    }
                    else
                    {
                        resetNodeTemp = "";
                        if (IsAllParentComplete(stateValue, nodeId))
                        {
                            if (nextNodes == "" )//遇到虚拟结束节点发送的时候
                            {
                                stateValue = UpdateNodeState(stateValue, nodeId, "E");
                            }
                            else
                            {
                                stateValue = UpdateNodeState(stateValue, nodeId, "A");
                            }
                            statusBecomeA = true;
                            // PARAM arrivaltime names an edit-table column that receives nowString
                            // when the target becomes active.
                            string timeField = StringHelper.GetParamValue(GetNodeProperty(nodeId, "param"), "arrivaltime");
                            if (timeField != "")
                            {
                                SysDataManager.DmExecuteNonQuery("update " + instance.Program.EditTableName + " set " + timeField + "=? Where " + instance.Program.PrimaryKey + "=?", new object[] { nowString, recordId });
                            }
                        }
                        else
                        {
                            stateValue = UpdateNodeState(stateValue, nodeId, "AW");
                        }
                    }
                }
                else
                {
                    //退回，用户可以自行选择所有节点
                    statusBecomeA = true;
                    // A return to a JDLB "2" node reopens (zt 0) the chosen users' nt=3 rows. If
                    // rows whose jd2 is the current node are still zt 1, the current node waits as
                    // AR and the target shows AS. Otherwise ResetNode clears the states between
                    // them and the target is set to A.
                    if (GetNodeProperty(nodeId, "JDLB") == "2")
                    {
                        string[] uArray = users.Split(new char[] { ',' });
                        for (int yy = 0; yy < uArray.Length; yy++)
                        {
                            rows = XT_LCSL_HQ.Select("nt = 3 and ryid = '" + uArray[yy] + "' and jlid = " + recordId + " and jd1 = '" + nodeId + "'");
                            if (rows.Length != 0)
                            {
                                rows[0]["zt"] = 0;
                            }
                        }
                        rows = XT_LCSL_HQ.Select("nt=3 and JD2=" + CurrentNodeID + " and zt=1");
                        if (rows.Length.ToString() != "0")
                        {
                            stateValue = UpdateNodeState(stateValue, currentNodeId, "AR");
                            stateValue = UpdateNodeState(stateValue, nodeId, "AS");
                        }
                        else
                        {
                            // Starts with "," because ResetNode appends "id," and searches for
                            // ",id,".
                            resetNodeTemp = ",";
                            stateValue = ResetNode(stateValue, CurrentNodeID, nodeId);
                            stateValue = UpdateNodeState(stateValue, nodeId, "A");
                        }
                    }
                    else
                    {
                        // Plain return: the target becomes A, and ResetNode clears the path from
                        // the current node back to it. If any parent of the current node is still
                        // P afterwards, the target is set to W instead.
                        stateValue = UpdateNodeState(stateValue, nodeId, "A");
                        resetNodeTemp = ",";
                        stateValue = ResetNode(stateValue, CurrentNodeID, nodeId);
                        if (IsOneParentPassing(stateValue, CurrentNodeID))
                        {
                            stateValue = UpdateNodeState(stateValue, nodeId, "W");
                        }
                        
                    }
                }
                // The opinion's result text is TGXX of the current node for a send and HTXX for a
                // return.
                string toNodeDescription = sendType == "发送" ? GetNodeProperty(currentNodeId, "TGXX") : GetNodeProperty(currentNodeId, "HTXX");
                desc = remark;
                // User "1" (AutoSend2016) is never annotated. Otherwise an action done for someone
                // else names PopedomUserID; when the sender acts on a task whose BDLRID is another
                // user, that user is named.
                if (sendUserId != "1")
                {
                    if (instance.PopedomUserID != sendUserId)
                    {
                        desc = desc + "(代" + GetUserCnName(SysDataManager, instance.PopedomUserID) + ")";
                    }
                    else
                    {
                        rows = XT_LCRW.Select("JSRID='" + sendUserId + "' and JDID=" + CurrentNodeID);
                        userDesc = rows.Length == 0 ? "" : rows[0]["BDLRID"].ToString();
                        if (userDesc != "" && userDesc != sendUserId)
                        {
                            desc = desc + "(代" + GetUserCnName(SysDataManager, userDesc) + ")";
                        }
                    }
                }

                SaveApprovalOpinion2016(sendType, recordId, sendUserId, CurrentNodeID, null, null, desc, toNodeDescription, 0, null, "0", "0");

                // Tasks are created only when the target has successors or this is a return, the
                // target actually became active, PARAM SendTask is not "0", and the slot lists at
                // least one user.
                if (nextNodes != "" || sendType == "退回")
                {
                    if (statusBecomeA)
                    {
                        if (taskParam != "0")
                        {
                            if (users != "")
                            {
                                // XXTS of the target, when set, is appended to the instance
                                // description to form the message text; otherwise a default text
                                // names the starter and the description.
                                if (nodeSendTaskDescription == "")
                                {
                                    desc = FlowInstance.BeginOperatorName + "提交的《" + FlowInstance.Description + "》等待您处理";
                                }
                                else
                                {
                                    desc = FlowInstance.Description + nodeSendTaskDescription;
                                }

                                expression = users.Split(new char[] { ',' });
                                for (j = 0; j < expression.Length; j++)
                                {
                                    // Each chosen user may be replaced by an active agent from
                                    // GetWorkAgent. The task then goes to the agent, BDLRID keeps
                                    // the chosen user, and the remark notes whom the agent acts
                                    // for.
                                    userId = GetWorkAgent(SysDataManager, FlowID, expression[j], nodeId);
                                    if (userId == "")
                                    {
                                        userId = expression[j];
                                        userDesc = remark;
                                    }
                                    else
                                    {
                                        userDesc = remark + "(代" + GetUserCnName(SysDataManager, expression[j]) + ")";
                                    }
                                    taskId = SendFlowTaskTest2018(recordId, nodeId, sendUserId, sendType, userId, FlowInstance.Description, userDesc, expression[j]);
                                    SendMessage(desc, currentNodeId, nodeId, recordId, userId, "", taskId, sendType, userDesc, FlowInstance.Description);

                                    SaveApprovalOpinion2016(sendType, recordId, sendUserId, null, nodeId, userId, userDesc, toNodeDescription, 0, GetNodeProperty(nodeId, "JDMC"), "0", "0");
                                }
                            }
                        }                        
                    }
                }
                // Reaching an end node still sends the configured notices, but without a user or
                // task, so only starter-targeted settings apply.
                if (nextNodes == "")
                {
                    SendMessage(FlowInstance.Description, currentNodeId, nodeId, recordId, "", "", "", sendType, remark, FlowInstance.Description);
                }
                // Log and XT_LCSL_HQ rows are prepared for every target, whether it became active
                // or not.
                RecordFlowLogTest2016(sendType, recordId, sendUserId, remark, CurrentNodeID, nodeId, stateValue, users);
            }


            XT_TASKS_DONE_SAVE();

            if (sendType == "发送")
            {
                // Send descriptions list pending (待) and finished (已) nodes. Return descriptions
                // show the returned-to targets as 退回到 entries.
                recordStateDescription = GetStateDescription(stateValue);
            }
            else
            {
                recordStateDescription = GetStateDescription(stateValue,nodes);
            }
            dt.Rows[0][0] = stateValue;
            dt.Rows[0][1] = recordStateDescription;
            dt.Rows[0].AcceptChanges();
            dt.Rows[0].SetModified();
            try
            {
                SysDataManager.Update(dt.Rows[0], instance.Program.EditTableName, instance.Program.PrimaryKey);
            }
            catch (Exception)
            {
                throw new Exception("修改业务表状态值、状态描述或触发器错误！");
            }
            // After the state is written, the current node's open tasks leave memory, along with
            // their copies in other systems through Delete_Task. At JDLB "2" nodes only this
            // user's tasks are removed.
            if (nodeType == "2")//会签节点删除工作
            {
                rows = XT_LCRW.Select("tb = 1 and BDLRID = " + instance.PopedomUserID + " and LCID = " + flowId + " and JDID = " + CurrentNodeID);
                rowCount = rows.Length;
                for (j = 0; j < rowCount; j++)
                {
                    desc = rows[j]["id"].ToString();
                    Delete_Task(rows[j]);
                    // An action '2' validation row points at a copy in another system. Its DELETE
                    // is stored through ExecuteSqlBySystemID and the validation row is then
                    // removed.
                    SysDataManager.DmExecuteNonQuery("delete XT_LCRWYZ where keyvalue='" + desc + "' and action<>'2'");
                    dt = SysDataManager.DmExecuteTable("select systemid ,guid from XT_LCRWYZ where keyvalue='" + desc + "' and action='2'");
                    if (dt.Rows.Count != 0)
                    {
                        sql = "delete xt_lcrw where  jlid='" + desc + "' or jlguid='" + dt.Rows[0][1].ToString() + "'";
                        ExecuteSqlBySystemID(dt.Rows[0][0].ToString(),sql);
                        SysDataManager.DmExecuteNonQuery("delete XT_LCRWYZ where guid='" + dt.Rows[0][1].ToString() + "'");
                    }
                }
            }
            else
            {
                //删除工作.解决代理情况下发送工作删除不掉的问题.
                rows = XT_LCRW.Select("LCID = " + flowId + " and JDID = " + CurrentNodeID + " and tb = 1");
                rowCount = rows.Length;
                for (j = 0; j < rowCount; j++)
                {
                    desc = rows[j]["ID"].ToString();
                    Delete_Task(rows[j]);
                    SysDataManager.DmExecuteNonQuery("delete XT_LCRWYZ where keyvalue='" + desc + "' and action<>'2'");
                    dt = SysDataManager.DmExecuteTable("select systemid ,guid from XT_LCRWYZ where keyvalue='" + desc + "' and action='2'");
                    if (dt.Rows.Count != 0)
                    {
                        // Here the stored remote DELETE and the removal of the validation row run
                        // together as one batch through DmExecuteNonQuery.
                        sql = "delete xt_lcrw where jlid='" + desc + "' or jlguid='" + dt.Rows[0][1].ToString() + "'";
                        SysDataManager.DmExecuteNonQuery("insert into XT_LCRW_SQL (id,sysid,sql) values (" + instance.GetNewID() + ","
                          + dt.Rows[0][0].ToString() + ",'" + sql.Replace("'", "''") + "');delete XT_LCRWYZ where guid='" + dt.Rows[0][1].ToString() + "'");
                    }
                }
            }
            // No "A" anywhere in the state, which also rules out AS, AW and AR, means the flow is
            // finished, e.g. "N10PN20PN30E". End time, end user and STATE 1 are then recorded.
            if (stateValue.IndexOf("A") == -1)
            {
                // 流程已经正常结束 一切正常
                FlowInstance.EndTime = System.DateTime.Now.ToString();
                FlowInstance.EndOperatorID = sendUserId;
                FlowInstance.EndOperatorName = instance.Context.Session["usercnname"].ToString();
                FlowInstance.State = "1";
            }
            FlowInstance.StateValue = stateValue;
            FlowInstance.StateDescription = recordStateDescription;
            try
            {
                FlowInstanceSave();
            }
            catch (Exception se)
            {
                throw new Exception("保存流程实例出错！" + se.Message);
            }
                
            // send_submit_ds was created empty at the start of this call, so this loop appends
            // only tables added to it during the call; send_submit_sql runs only when it was set.
            lock (thisLock)
            {
                for (i = 0; i < send_submit_ds.Tables.Count; i++)
                {
                    SysDataManager.Append(send_submit_ds.Tables[i]);
                }
                if (send_submit_sql != "")
                {
                    SysDataManager.DmExecuteNonQuery(send_submit_sql);
                }
            }

            return errorMessage;
        }

        /// <summary>
        /// Does not run sql. It stores the statement text, with single quotes doubled, as an
        /// XT_LCRW_SQL row for system sysid, with an id from seq_id.
        /// </summary>
        private void ExecuteSqlBySystemID(string  sysid,string sql)
        {
            SysDataManager.DmExecuteNonQuery("insert into XT_LCRW_SQL (id,sysid,sql) values (next value for seq_id," + 
                  sysid + ",'" + sql.Replace("'", "''") + "')");
        }


        /// <summary>
        /// Clears the state of every node in the current node's group back towards descNodeId
        /// through ResetNode. It uses resetNodeTemp as it stands, so the caller prepares it. An
        /// ungrouped node returns the input unchanged.
        /// </summary>
        string Group_Back_Set_State(string stateVal, string curNodeId, string descNodeId)
        {
            string ret = stateVal;
            string[] list;
            string groupList = GetGroupList(curNodeId);
            if (groupList == "")
            {
                return ret;
            }
            list = groupList.Split(new char[] { ',' });
            foreach (string key in list)
            {
                ret = ResetNode(ret, key, descNodeId);
            }
            return ret;
        }

        /// <summary>
        /// Removes every task of every node in the current node's group, together with copies in
        /// other systems and their validation rows.
        /// </summary>
        void Group_Back_Delete_Task(string curNodeId)
        {
            string[] list;
            DataRow[] tRows;
            int NumOfRows;
            int i;
            string taskId;
            DataTable dt;
            string sql;
            string groupList = GetGroupList(curNodeId);
            if (groupList == "")
            {
                return;
            }
            list = groupList.Split(new char[] { ',' });
            foreach (string key in list)
            {
                tRows = XT_LCRW.Select("LCID = " + flowId + " and JDID = " + key);
                NumOfRows = tRows.Length;
                for (i = 0; i < NumOfRows; i++)
                {
                    taskId = tRows[i]["ID"].ToString();
                    Delete_Task(tRows[i]);
                    SysDataManager.DmExecuteNonQuery("delete XT_LCRWYZ where keyvalue='" + taskId + "'");
                    dt = SysDataManager.DmExecuteTable("select systemid ,guid from XT_LCRWYZ where keyvalue='" + taskId + "'");
                    if (dt.Rows.Count != 0)
                    {
                        sql = "delete xt_lcrw where jlguid='" + dt.Rows[0][1].ToString() + "'";
                        SysDataManager.DmExecuteNonQuery("insert into XT_LCRW_SQL (id,sysid,sql) values (" + instance.GetNewID() + ","
                          + dt.Rows[0][0].ToString() + ",'" + sql.Replace("'", "''") + "');delete XT_LCRWYZ where guid='" + dt.Rows[0][1].ToString() + "'");
                    }
                }
            }
        }

        /// <summary>
        /// Writes the in-memory tables back. The XT_LCSL table from FlowInstance2016 goes through
        /// the business data manager, the other four through the system data manager. GetFlowData
        /// must have run first, since those four tables are passed as they are.
        /// </summary>
        public void SubmitFlowData()
        {
            if (XT_LCSL != null)
            {
                XT_LCSL.TableName = "XT_LCSL";
                XT_LCSL.PrimaryKey = new DataColumn[] { XT_LCSL.Columns["JLID"] };
                instance.BusinessDataManager.Save(XT_LCSL);
            }
            SysDataManager.Save(XT_LCSL_SPYJ);
            SysDataManager.Save(XT_LCSL_HQ);
            SysDataManager.Save(XT_LCRZ);
            SysDataManager.Save(XT_LCRW);
        }

        // 人员委托：返回当前有效的代理人ID，无代理时返回空
        public string GetWorkAgent(DataManager SysDataManager, string flowId, string userId, string currentNodeId)
        {
            // Returns the first matching active delegation for userId, or "" when there is none. A
            // row matches when zt=1, the current time lies within kssj..jssj, lcid is the flow or
            // 1, and jdid is the node or null. A row with a tj condition applies only when
            // ValidateCondition holds for the current record, meaning the recordId field, not a
            // parameter.
            string ret = "";
            DataTable agentTable;
            string dateTimeNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string tj;
            string sql = "select dlrid,tj,jdid from XT_LCRW_DLSZ where ryid=? and kssj<=? and jssj>=? and (lcid=? or lcid=1) and (jdid=? or jdid is null) and zt=1";
            agentTable = SysDataManager.ExecuteTable(sql, new object[] { userId, dateTimeNow, dateTimeNow, flowId, currentNodeId });
            foreach (DataRow row in agentTable.Rows)
            {
                tj = row["tj"].ToString();
                if (tj == "")
                {
                    ret = row["dlrid"].ToString();
                    break;
                }
                else if (ValidateCondition(recordId,tj))
                {
                    ret = row["dlrid"].ToString();
                    break;
                }
            }
            return ret;
        }


        //管理员发送(adminSend)
        public string AdministratorSend(string sendUserId, string nodes,
          string users, string remark, string m1)
        {
            // Administrator move. It deletes the current node's open tasks and builds a new state
            // holding only the chosen nodes in state A, so earlier progress is dropped: nodes
            // "20,30" give "N20AN30A". It then creates tasks with AddFlowTask, logs each move and
            // saves the state. A failed save of the business row is written to XT_ErrorLog and
            // returned as "操作失败！".
            string errorMessage;
            string sql;
            int i;
            string desc;
            // nodes is split without dropping empty entries, and users needs one "|" slot per
            // node.
            string[] nodeArray = nodes.Split(new char[] { ',' });
            string[] userArray = users.Split(new char[] { '|' });
            string recordStateDescription;
            DataTable dt = null;
            string nodeType = GetNodeProperty(CurrentNodeID, "JDLB");
            string nodeId;
            string nodeState;
            string nodeSendTaskDescription;


            string sendType = "发送";
            CurrNodeAction = "发送";
            instance.BusinessDataManager.DmExecuteNonQuery("delete from XT_LCRW where tb=1 and LCID=? and JDID=? and JLID=?", new object[] { flowId, CurrentNodeID, recordId });
            
            nodeState = "";
            for (i = 0; i < nodeArray.Length; i++)
            {
                nodeId = nodeArray[i];
                users = userArray[i];
                nodeSendTaskDescription = GetNodeProperty(nodeId, "XXTS");
                nodeState = UpdateNodeState(nodeState, nodeId, "A");
                if (users != "")
                {
                    desc = nodeSendTaskDescription;
                    if (desc == "")
                    {
                        desc = FlowName + "-" + GetNodeProperty(nodeId, "JDMC") + "(" + recordId + ")";
                    }
                    desc = AddFlowTask(recordId, nodeId, sendUserId, sendType, users, desc, remark);
                }
                RecordFlowLogTest2016(sendType, recordId, sendUserId, remark, CurrentNodeID, nodeId, nodeState, users);
            }
            sql = "Select ZTZ,ZTMS," + instance.Program.PrimaryKey + " From " + instance.Program.EditTableName + " Where " + instance.Program.PrimaryKey + "=?";
            dt = instance.BusinessDataManager.DmExecuteTable(sql, new object[] { recordId });
            recordStateDescription = GetStateDescription(nodeState);
            dt.Rows[0][0] = nodeState;
            dt.Rows[0][1] = recordStateDescription;
            dt.Rows[0].AcceptChanges();
            dt.Rows[0].SetModified();
            try
            {
                instance.BusinessDataManager.Update(dt.Rows[0], instance.Program.EditTableName, instance.Program.PrimaryKey);
            }
            catch (Exception sendSaveException)
            {
                dt = instance.SystemDataManager.DmExecuteTable("select * from XT_ErrorLog where 1=2");
                DataRow dr = dt.NewRow();
                dt.Rows.Add(dr);
                dr["id"] = instance.SystemDataManager.GetNewID();
                dr["funCode"] = 1;
                dr["optUserId"] = instance.Context.Session["userid"].ToString();
                dr["optUserCnName"] = instance.Context.Session["usercnname"].ToString();
                dr["optTime"] = DateTime.Now;
                dr["xml"] = FlowName + "-" + GetNodeProperty(currentNodeId, "JDMC") + sendType + "(" + recordId + ")";
                dr["errDesc"] = sendSaveException.Message;
                instance.SystemDataManager.Append(dt, "XT_ErrorLog");
                return "操作失败！";
            }

            if (nodeState.IndexOf("A") == -1)
            {
                // 流程已经正常结束 一切正常
                FlowInstance.EndTime = System.DateTime.Now.ToString();
                FlowInstance.EndOperatorID = sendUserId;
                FlowInstance.EndOperatorName = instance.Context.Session["usercnname"].ToString();
                FlowInstance.State = "1";
            }
            FlowInstance.StateValue = nodeState;
            FlowInstance.StateDescription = recordStateDescription;
            FlowInstanceSave();
            errorMessage = "";
            return errorMessage;
        }

        // 保存记录状态
        public string RecordStateSave(string recordId, string stateValue, string stateDesciption, string sendType)
        {

            // Writes the given ZTZ and ZTMS directly. Returns "" on success, or "失败" after writing
            // the exception to XT_ErrorLog.
            string sql = "Select ZTZ,ZTMS," + instance.Program.PrimaryKey + " From " + instance.Program.EditTableName +
              " Where " + instance.Program.PrimaryKey + "=?";
            DataTable dt = instance.BusinessDataManager.DmExecuteTable(sql, new object[] { recordId });
            dt.Rows[0][0] = stateValue;
            dt.Rows[0][1] = stateDesciption;
            dt.Rows[0].AcceptChanges();
            dt.Rows[0].SetModified();

            try
            {
                instance.BusinessDataManager.Update(dt.Rows[0], instance.Program.EditTableName, instance.Program.PrimaryKey);
                return "";
            }
            catch (Exception sendSaveException)
            {
                dt = instance.SystemDataManager.DmExecuteTable("select * from XT_ErrorLog where 1=2");
                DataRow dr = dt.NewRow();
                dt.Rows.Add(dr);
                dr["id"] = instance.SystemDataManager.GetNewID();
                dr["funCode"] = 1;
                dr["optUserId"] = instance.Context.Session["userid"].ToString();
                dr["optUserCnName"] = instance.Context.Session["usercnname"].ToString();
                dr["optTime"] = DateTime.Now;
                dr["xml"] = FlowName + "-" + GetNodeProperty(currentNodeId, "JDMC") + sendType + "(" + recordId + ")";
                dr["errDesc"] = sendSaveException.Message;
                instance.SystemDataManager.Append(dt, "XT_ErrorLog");
                return "失败";
            }
        }

        /// <summary>
        /// Builds the readable status. Any AS segment yields 会签中 alone. Otherwise the string is
        /// split at each "N": segments ending in A add " 待" plus the node name, segments ending in
        /// E add " 已" plus the name, and other endings are skipped. Example: "N10PN20AN30A" gives
        /// "待" + name of 20 + " 待" + name of 30.
        /// </summary>
        public string GetStateDescription(string stateValue)
        {
            string[] nodeStates = stateValue.Split(new char[] { 'N' });
            string state = "";
            string temp;
            if (stateValue.IndexOf("AS") != -1)
            {
                state = "会签中";
            }
            else
            {
                for (int i = 1; i < nodeStates.Length; i++)
                {
                    temp = nodeStates[i];
                    if (temp.Substring(temp.Length - 1) == "A")
                    {
                        temp = temp.Substring(0, temp.Length - 1);
                        state = state + " 待" + GetNodeProperty(temp, "JDMC");
                    }
                    else if (temp.Substring(temp.Length - 1) == "E")
                    {
                        temp = temp.Substring(0, temp.Length - 1);
                        state = state + " 已" + GetNodeProperty(temp, "JDMC");
                        temp = temp.Substring(0, temp.Length - 1);
                    }
                }
                if (state != "")
                {
                    state = state.Substring(1);
                }
            }
            return state;
        }

        /// <summary>
        /// Return variant. Segments ending in A whose node is among the returned-to nodes read
        /// "&lt;current node name&gt;退回到&lt;target name&gt;", without the current name when the
        /// current node has JDLB "4". Other A segments read 待 plus the name. E segments and AS are
        /// not described.
        /// </summary>
        public string GetStateDescription(string stateValue, string nodes)
        {
            string[] nodeStates = stateValue.Split(new char[] { 'N' });
            string state = "";
            string temp;
            for (int i = 1; i < nodeStates.Length; i++)
            {
                temp = nodeStates[i];
                if (temp.Substring(temp.Length - 1) == "A")
                {
                    temp = temp.Substring(0, temp.Length - 1);
                    if (("," + nodes + ",").IndexOf("," + temp + ",") == -1)
                    {
                        state = state + " 待" + GetNodeProperty(temp, "JDMC");
                    }
                    else
                    {
                        state = state + " " + (GetNodeProperty(CurrentNodeID, "JDLB") == "4" ? "" : GetNodeProperty(CurrentNodeID, "JDMC")) + "退回到" + GetNodeProperty(temp, "JDMC");
                    }
                }
            }
            if (state != "")
            {
                state = state.Substring(1);
            }
            return state;
        }

        /// <summary>
        /// Finds the first node with this jdmc and also primes GetNodeProperty's one-row cache with
        /// it. An unknown name throws because the Select result is empty.
        /// </summary>
        public string GetNodeIdByDescription(string nodeDescription)
        {
            nodeProperiesRow = NodeProperies.Select("jdmc='" + nodeDescription + "'")[0];
            nodeProperiesNodeId = nodeProperiesRow["jdid"].ToString();
            return nodeProperiesNodeId;
        }


        //历史审批意见
        public IDictionary<string, FlowLogInfo> FlowLogs
        {
            // Maps each jdid to a log of zt=1 entries for the record in instance.PrimaryKeyValue.
            // Each assignment through the indexer overwrites an earlier row for the same node, and
            // the query has no ORDER BY, so which row survives depends on row order. The
            // dictionary is built once.
            get
            {
                if (flowLogs == null)
                {
                    DataTable dt = instance.BusinessDataManager.DmExecuteTable("select a.jdid,a.czsj,a.bz,a.czrid,b.xingming from XT_LCRZ a,com_yhb b where a.lcid='" + FlowID + "' and a.jlid='"
                      + instance.PrimaryKeyValue + "' and a.zt=1 and a.czrid=b.id");
                    flowLogs = new Dictionary<string, FlowLogInfo>();
                    FlowLogInfo log = null;
                    int len = dt.Rows.Count;
                    for (int i = 0; i < len; i++)
                    {
                        log = new FlowLogInfo();
                        log.Content = dt.Rows[i][2].ToString();
                        log.Operator = dt.Rows[i][4].ToString();
                        log.Time = dt.Rows[i][1].ToString();
                        flowLogs[dt.Rows[i][0].ToString()] = log;
                    }
                }
                return flowLogs;
            }
        }

        /// <summary>
        /// Writes the cached FlowInstance values to the record's XT_LCSL row, with empty strings
        /// stored as NULL. FlowInstance or FlowInstance2016 must have been read first, since
        /// flowInstanceInfo is used as is.
        /// </summary>
        public void FlowInstanceSave()
        {
            string sql = "update XT_LCSL set ENDTIME=?,ENDOPERATOR=?,ENDOPERATORCN=?,ZTZ=?,ZTMS=?,STATE=?,MS=?,LASTTIME=? where jlid=?";
            instance.BusinessDataManager.DmExecuteNonQuery(sql, new object[] {
                flowInstanceInfo.EndTime == "" ? (object)DBNull.Value : flowInstanceInfo.EndTime,
                flowInstanceInfo.EndOperatorID == "" ? (object)DBNull.Value : flowInstanceInfo.EndOperatorID,
                flowInstanceInfo.EndOperatorName == "" ? (object)DBNull.Value : flowInstanceInfo.EndOperatorName,
                flowInstanceInfo.StateValue == "" ? (object)DBNull.Value : flowInstanceInfo.StateValue,
                flowInstanceInfo.StateDescription == "" ? (object)DBNull.Value : flowInstanceInfo.StateDescription,
                flowInstanceInfo.State,
                StringHelper.GetSubString(FlowInstanceDescription, 100),
                nowString,
                recordId });
        }

        //2016最新
        public void FlowInstanceSave2016()
        {
            // 2016 variant: copies the same values into the in-memory XT_LCSL row from
            // FlowInstance2016, for SubmitFlowData to save. LASTTIME takes the current time here,
            // not nowString.
            if (flowInstanceInfo.EndTime == "")
            {
                XT_LCSL.Rows[0]["ENDTIME"] = DBNull.Value;
            }
            else
            {
                XT_LCSL.Rows[0]["ENDTIME"] = flowInstanceInfo.EndTime;
            }
            if (flowInstanceInfo.EndTime == "")
            {
                XT_LCSL.Rows[0]["ENDOPERATOR"] = DBNull.Value;
            }
            else
            {
                XT_LCSL.Rows[0]["ENDOPERATOR"] = flowInstanceInfo.EndOperatorID;
            }
            XT_LCSL.Rows[0]["ENDOPERATORCN"] = flowInstanceInfo.EndOperatorName;
            XT_LCSL.Rows[0]["ZTZ"] = flowInstanceInfo.StateValue;
            XT_LCSL.Rows[0]["ZTMS"] = flowInstanceInfo.StateDescription;
            XT_LCSL.Rows[0]["STATE"] = flowInstanceInfo.State;
            XT_LCSL.Rows[0]["MS"] = StringHelper.GetSubString(FlowInstanceDescription, 100);
            XT_LCSL.Rows[0]["LASTTIME"] = DateTime.Now;
        }

        /// <summary>
        /// Loads the record's XT_LCSL row. When it is missing, a row is created and inserted right
        /// away, with the current user as starter and State "0": on SQL Server through the business
        /// data manager, otherwise through OracleInsert on the system data manager. The cached
        /// object is shared by the send paths, which change it and persist it with
        /// FlowInstanceSave.
        /// </summary>
        public FlowInstanceInfo FlowInstance
        {
            get
            {
                if (flowInstanceInfo == null)
                {
                    DataTable dt = instance.BusinessDataManager.DmExecuteTable("select * from XT_LCSL where jlid=?", new object[] { recordId });
                    flowInstanceInfo = new FlowInstanceInfo();
                    if (dt.Rows.Count != 0)
                    {
                        DataRow dr = dt.Rows[0];
                        flowInstanceInfo.Description = dr["MS"].ToString();
                        flowInstanceInfo.StateValue = dr["ZTZ"].ToString();
                        flowInstanceInfo.StateDescription = dr["ZTMS"].ToString();
                        flowInstanceInfo.BeginOperatorID = dr["STARTOPERATOR"].ToString();
                        flowInstanceInfo.BeginOperatorName = dr["STARTOPERATORCN"].ToString();
                        flowInstanceInfo.BeginTime = dr["STARTTIME"].ToString();
                        flowInstanceInfo.EndOperatorID = dr["ENDOPERATOR"].ToString();
                        flowInstanceInfo.EndOperatorName = dr["ENDOPERATORCN"].ToString();
                        flowInstanceInfo.EndTime = dr["ENDTIME"].ToString();
                        flowInstanceInfo.State = dr["STATE"].ToString();
                    }
                    else
                    {
                        dt = instance.BusinessDataManager.DmExecuteTable("select * from XT_LCSL where 1=2");
                        DataRow dr = dt.NewRow();
                        dr["LCID"] = FlowID;
                        dr["JLID"] = recordId;
                        dr["STARTTIME"] = DateTime.Now;
                        dr["MS"] = StringHelper.GetSubString(FlowInstanceDescription, 50);
                        dr["STARTOPERATOR"] = instance.CurrentUserID;
                        dr["STARTOPERATORCN"] = instance.Context.Session["usercnname"].ToString();
                        if (BusinessObjectID != null)
                        {
                            dr["OBJECTID"] = BusinessObjectID;
                        }
                        dt.Rows.Add(dr);
                        if (instance.SystemDataManager.IsSqlServer)
                        {
                            instance.BusinessDataManager.Append(dt, "XT_LCSL");
                        }
                        else
                        {
                            dt.TableName = "XT_LCSL";
                            instance.SystemDataManager.OracleInsert(dt);
                        }
                        flowInstanceInfo.Description = FlowInstanceDescription;
                        // Reading FlowInstance inside its own getter does not recurse:
                        // flowInstanceInfo is already assigned, so the getter returns the object
                        // being filled.
                        FlowInstance.State = "0";
                        flowInstanceInfo.StateValue = "";
                        flowInstanceInfo.StateDescription = "";
                        flowInstanceInfo.BeginOperatorID = instance.CurrentUserID;
                        flowInstanceInfo.BeginOperatorName = dr["STARTOPERATORCN"].ToString();
                        flowInstanceInfo.BeginTime = dr["STARTTIME"].ToString();
                        flowInstanceInfo.EndOperatorID = "";
                        flowInstanceInfo.EndOperatorName = "";
                        flowInstanceInfo.EndTime = "";
                    }
                }
                return flowInstanceInfo;
            }
        }

        //2015流程实例
        public FlowInstanceInfo FlowInstance2016
        {
            // Same load as FlowInstance, but a missing row is only prepared in memory and kept,
            // like a loaded table, in XT_LCSL for SubmitFlowData. Both properties share
            // flowInstanceInfo, so whichever is read first decides whether XT_LCSL gets set.
            get
            {
                if (flowInstanceInfo == null)
                {
                    DataTable dt = instance.BusinessDataManager.DmExecuteTable("select * from XT_LCSL where jlid=?", new object[] { recordId });
                    flowInstanceInfo = new FlowInstanceInfo();
                    if (dt.Rows.Count != 0)
                    {
                        DataRow dr = dt.Rows[0];
                        flowInstanceInfo.Description = dr["MS"].ToString();
                        flowInstanceInfo.StateValue = dr["ZTZ"].ToString();
                        flowInstanceInfo.StateDescription = dr["ZTMS"].ToString();
                        flowInstanceInfo.BeginOperatorID = dr["STARTOPERATOR"].ToString();
                        flowInstanceInfo.BeginOperatorName = dr["STARTOPERATORCN"].ToString();
                        flowInstanceInfo.BeginTime = dr["STARTTIME"].ToString();
                        flowInstanceInfo.EndOperatorID = dr["ENDOPERATOR"].ToString();
                        flowInstanceInfo.EndOperatorName = dr["ENDOPERATORCN"].ToString();
                        flowInstanceInfo.EndTime = dr["ENDTIME"].ToString();
                        flowInstanceInfo.State = dr["STATE"].ToString();
                        XT_LCSL = dt;

                    }
                    else
                    {
                        dt = instance.BusinessDataManager.DmExecuteTable("select * from XT_LCSL where 1=2");
                        DataRow dr = dt.NewRow();
                        dr["LCID"] = FlowID;
                        dr["JLID"] = recordId;
                        dr["STARTTIME"] = DateTime.Now;
                        dr["MS"] = StringHelper.GetSubString(FlowInstanceDescription, 50);
                        dr["STARTOPERATOR"] = instance.CurrentUserID;
                        dr["STARTOPERATORCN"] = instance.Context.Session["usercnname"].ToString();
                        if (BusinessObjectID != null)
                        {
                            dr["OBJECTID"] = BusinessObjectID;
                        }
                        dt.Rows.Add(dr);
                        flowInstanceInfo.Description = FlowInstanceDescription;
                        FlowInstance.State = "0";
                        flowInstanceInfo.StateValue = "";
                        flowInstanceInfo.StateDescription = "";
                        flowInstanceInfo.BeginOperatorID = instance.CurrentUserID;
                        flowInstanceInfo.BeginOperatorName = dr["STARTOPERATORCN"].ToString();
                        flowInstanceInfo.BeginTime = dr["STARTTIME"].ToString();
                        flowInstanceInfo.EndOperatorID = "";
                        flowInstanceInfo.EndOperatorName = "";
                        flowInstanceInfo.EndTime = "";
                        XT_LCSL = dt;
                    }
                }
                return flowInstanceInfo;
            }
        }

        /// <summary>
        /// Targets for split type "3": the targets of every COM_LCFZTJB row of the current node
        /// whose condition holds, comma-joined. The "default" row is used only when none holds.
        /// Example: rows (a&gt;0 → 20), (b&gt;0 → 30), (default → 40) with only b&gt;0 true give
        /// "30". No match and no default is an error; that throw sits inside the try, so callers
        /// receive the catch's 鉴别条件错误 message in that case too.
        /// </summary>
        public string GetNodeIDFromSplitCondition(string recordId)
        {
            string ret = "";
            string condition;
            string conditionNode = "";
            try
            {
                DataTable dt = instance.SystemDataManager.DmExecuteTable("select FZTJ,XJJDID from COM_LCFZTJB where LCID=" + FlowID + " and JDID=" + CurrentNodeID);
                int len = dt.Rows.Count;
                for (int i = 0; i < len; i++)
                {
                    condition = dt.Rows[i][0].ToString();
                    if (condition.ToLower() == "default")
                    {
                        conditionNode = dt.Rows[i][1].ToString();
                    }
                    else if (ValidateCondition(recordId, condition))
                    {
                        ret = ret + "," + dt.Rows[i][1].ToString();
                    }
                }
                if (ret != "")
                {
                    ret = ret.Substring(1);
                }
                else
                {
                    ret = conditionNode;
                }
                if (ret == "")
                {
                    throw new Exception("节点ID" + currentNodeId + "鉴别条件全不满足！");
                }
            }
            catch (Exception)
            {
                throw new Exception("节点ID" + currentNodeId + "鉴别条件错误！");
            }
            return ret;
        }

        /// <summary>
        /// Chooses the branches of a JDLB "3" node, reading rows in xh order. A row with an empty
        /// condition ends the scan. "default" is kept as the fallback, and other rows add their
        /// target when ValidateCondition holds; PARAM else=1 stops at the first match. Example:
        /// (x&gt;0 → 20), (y&gt;0 → 30), both true: "20" with else=1, "20,30" without. Unlike
        /// GetNodeIDFromSplitCondition, no match and no default returns "".
        /// </summary>
        public string GetDecisionNodeNext(string nodeId, string recordId)
        {
            bool stopAtFirstMatch = StringHelper.GetParamValue(GetNodeProperty(nodeId, "param"), "else") == "1";
            string condition;
            string ret = "";
            try
            {
                DataTable dt = instance.SystemDataManager.DmExecuteTable("select FZTJ,XJJDID from COM_LCFZTJB where LCID=" + FlowID + " and JDID=" + nodeId + " order by xh");
                int len = dt.Rows.Count;
                bool result;
                string conditionNode = "";
                for (int i = 0; i < len; i++)
                {
                    condition = dt.Rows[i][0].ToString();
                    if (condition == "")
                    {
                        // Assignment, not append: matches found earlier are discarded and this
                        // row's target becomes the only result.
                        ret = "," + dt.Rows[i][1].ToString();
                        break;
                    }
                    if (condition.ToLower() == "default")
                    {
                        conditionNode = dt.Rows[i][1].ToString();
                    }
                    else
                    {
                        result = ValidateCondition(recordId, condition);
                        if (result)
                        {
                            ret = ret + "," + dt.Rows[i][1].ToString();
                        }
                        if (stopAtFirstMatch && result)
                        {
                            break;
                        }
                    }
                }
                if (ret != "")
                {
                    ret = ret.Substring(1);
                }
                else
                {
                    ret = conditionNode;
                }
            }
            catch (Exception)
            {
                throw new Exception("节点ID" + nodeId + "鉴别条件错误！");
            }
            return ret;
        }


        //收回(sendRec)
        public void SendCancel(BusinessObjectManager businessObject, string nodeId,
          string recordId, string state, string userId, string[] fromNodes)
        {
            // Recall: deletes every task of the record in this flow and puts the record back to
            // "N<nodeId>A" with ZTMS 收回. It logs one 收回 entry per node in fromNodes and gives
            // userId a fresh task at nodeId. businessObject supplies the table and key column, and
            // all writes go straight to the database.
            instance.BusinessDataManager.DmExecuteNonQuery("delete from XT_LCRW where LCID=? and JLID=?", new object[] { FlowID, recordId });
            string sql = "update " + businessObject.TableName + " set ztz=?,ztms='收回' where " + businessObject.PrimaryKeyField + "=?";
            instance.BusinessDataManager.DmExecuteNonQuery(sql, new object[] { "N" + nodeId + "A", recordId });
            DataTable dt = instance.SystemDataManager.DmExecuteTable("select * from XT_LCRZ where 1=2");
            DataRow dr = null;
            for (int i = 0; i < fromNodes.Length; i++)
            {
                dr = dt.NewRow();
                dr["ID"] = instance.GetNewID();
                dr["CXMC"] = FlowInstanceDescription;
                dr["LCID"] = flowId;
                dr["JLID"] = recordId;
                dr["JDID"] = fromNodes[i];
                dr["LX"] = "收回";
                dr["CZSJ"] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); ;
                dr["CZRID"] = userId;
                dr["BZ"] = "";
                dr["JDID_D"] = nodeId;
                dr["ZT"] = 0;
                dt.Rows.Add(dr);
            }
            instance.SystemDataManager.Append(dt, "XT_LCRZ");
            AddFlowTask(recordId, nodeId, userId, "收回", userId, FlowInstanceDescription, "");
        }


        /// <summary>
        /// Truncates to length characters; a null str throws NullReferenceException.
        /// </summary>
        private string GetMaxLenthString(string str, int length)
        {
            if (str.Length <= length) return str;
            else return str.Substring(0, length);
        }

        /// <summary>
        /// One "?" per parameter joined by commas: count 3 gives "?,?,?", count 0 gives "".
        /// </summary>
        private static string GetParameterMarkers(int count)
        {
            string[] markers = new string[count];
            for (int i = 0; i < count; i++)
            {
                markers[i] = "?";
            }
            return string.Join(",", markers);
        }
    }
}
