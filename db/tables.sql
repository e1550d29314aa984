-- =====================================================================================
-- Schema of the platform database (T-SQL for SQL Server; batches separated by GO).
-- Every table, view and sequence the code in src/ uses, with only the columns it uses.
-- Plain types both SQL Server and the PostgreSQL stand-in accept: bigint (ids), int
-- (flags, numbers), varchar(n), text, datetime. No foreign keys.
-- Text lengths are generous (Chinese text; SQL Server counts varchar bytes): where the
-- code cuts a value to n characters the column is wider than n.
-- Columns the code leaves unset on insert have default (next value for seq_id).
-- =====================================================================================

-- Ids: GetNewID() (procedure GetID) and "next value for seq_id" (XT_TASKS_DONE, XT_LCRW_SQL).
-- Starts at 1000 so that hand-made test ids (< 1000) never clash.
create sequence seq_id as bigint start with 100000 increment by 1;
GO

-- ---------------------------------------------------------------- menus
-- 系统菜单表: a menu entry opens a program (CXID); a flow-node menu also names LCID/JDID.
create table COM_XTCDB (
    ID bigint not null primary key,
    CXID bigint,                 -- program id (COM_ASPSJGL_ZB.ID)
    LCID bigint,                 -- flow id (COM_LCDYB.LCID), flow-node menus only
    JDID bigint,                 -- node id (COM_LCJDB.JDID)
    LCJD varchar(50),            -- 'LCID.JDID'
    CXMC varchar(200),           -- program/menu name
    JSTJ text                    -- list condition (SQL WHERE fragment)
);
GO

-- 菜单角色条件: per-role conditions on a menu
create table COM_XTCDB_JSTJ (
    CAIDAN_ID bigint,            -- menu id
    GANGWEI_ID bigint,           -- role id
    TJ text,                     -- list condition
    SCTJ text,                   -- delete condition
    BJTJ text,                   -- edit condition
    ZJTJ text,                   -- add condition
    CX int                       -- order (first row per user wins)
);
GO

-- ---------------------------------------------------------------- programs
-- 程序主表
create table COM_ASPSJGL_ZB (
    ID bigint not null primary key,
    GJZD varchar(50),            -- primary-key column of the business table
    FWB varchar(100),            -- business (edit) table
    CFGVAL int,                  -- 1 = sysrowindex column already added
    JSON text,                   -- JSON body without braces (EditPageTabName, ...)
    XML text,                    -- pseudo-XML (mobileTemplate, popFormSize, ...)
    SJKLJID bigint,              -- database connection id, 0 = system database
    DZBJYM varchar(200),         -- custom edit page
    DZDYYM varchar(200),         -- custom print page
    MRPX varchar(200),           -- default ORDER BY list
    MYHS int,                    -- rows per page
    GLBJDYCXID varchar(200),     -- linked print program ids (comma list)
    LJGJZD text                  -- JS object body
);
GO

-- 程序控件表: the fields/controls of a program; key in practice (CXID, KJID)
create table COM_ASPSJGL_CB (
    CXID bigint,                 -- program id
    KJID int,                    -- control id
    KJCX int,                    -- order
    LBXS int,                    -- 1 = in the list
    CXXS int,                    -- 1 = in the query form
    WHXS int,                    -- 1 = in the edit form
    LBKJCX int,                  -- 1 = list-settings query
    DYZD varchar(200),           -- bound field TABLE.column
    KJLX int,                    -- control type (1 text, 2 select, 4 textarea, 12 date, 18 auto-number, 25 user, 141 file, ...)
    MRZ varchar(500),            -- default value (macro expression)
    QZZD varchar(500),           -- value source: T.col, 'v$text,...' list, object id, auto-number pattern
    QZZDTJ text,                 -- value-source condition, 'items:<sql>;', 'value:<sql>;', 'js ...'
    QZZDLX int,                  -- data type (2 numeric, 3/4 date, ...)
    GXZD varchar(200),           -- value/key column T.col
    ZDXS int,                    -- 1 = read-only
    KJMS varchar(100),           -- label
    YC int,                      -- 1 = hidden
    YXWK int,                    -- 1 = may be empty
    YS varchar(500),             -- style, 'format:(...)', 'stamp:(...)'
    BQMC varchar(100),           -- tab/group name
    SX text,                     -- parameters 'k:v;k:v'
    EXTATTR text,
    QZFW varchar(200)            -- bound (range)
);
GO

-- 关联程序: sub-programs of a menu; CXID holds the parent MENU id, GLCXID the child menu (= program) id
create table COM_ASPSJGL_GLCX (
    CXID bigint,                 -- parent menu id
    CX int,                      -- order
    GLCXID bigint,               -- child menu id (= child program id)
    XML text,                    -- <主键>..</主键><外键>..</外键><同页编辑>..</同页编辑><height>..</height>
    GLTJ text,                   -- link condition
    SC int,                      -- 1 = cascade delete
    GLMS varchar(100),           -- tab caption
    ZD varchar(200),             -- sort info for the client
    GLCX varchar(500)            -- URL with 'anzid=<button group>&'
);
GO

-- 打印模板
create table COM_ASPSJGL_DY (
    ID bigint not null primary key,
    MC varchar(100),             -- name
    FL int,                      -- 0 record print, 1 list print
    MR int,                      -- 1 = default
    CXID bigint                  -- program id
);
GO

-- 自定义模板表
create table COM_ZDYMBB (
    ID bigint not null primary key,
    MBLJ varchar(200)            -- template path
);
GO

-- 对象表: business objects
create table COM_DXB (
    ID bigint not null primary key,
    CXID bigint,                 -- menu id
    ZJZD varchar(100),           -- primary-key field
    MSZD varchar(200),           -- description field
    FWB varchar(100),            -- table
    MS varchar(100),             -- description of the object
    QZZD varchar(100)            -- value field
);
GO

-- ---------------------------------------------------------------- field and node rights
-- 字段权限: field-permission rows by role. The code reads only the view VIEW_FIELD_POPEDOM;
-- this plain table (name chosen here, none is named in the code) holds exactly its columns.
create table COM_FIELD_POPEDOM (
    TableName varchar(100),      -- the program's list table
    FieldName varchar(100),      -- column name
    RoleID bigint,               -- role (= COM_YHGWDZB.GangWei_ID)
    Access int                   -- 1 = read restricted to these roles, 2 = write restricted to these roles
);
GO

create view VIEW_FIELD_POPEDOM as
select FieldName, RoleID, Access, TableName from COM_FIELD_POPEDOM;
GO

-- 节点权限: per-node control rights
create table COM_LC_JDQXB (
    LCID bigint,
    JDID bigint,
    CXID bigint,                 -- program id
    KJID int,                    -- control id; 0 whole program, -1 add, -2 delete
    QX int                       -- 0/2 deny (read-only), 1 write, 3 default
);
GO

-- ---------------------------------------------------------------- buttons and functions
-- 按钮表
create table COM_ANB (
    ID bigint not null primary key,
    FL int,                      -- 1 query (list) page, 0 edit page
    GNID varchar(20),            -- function code (COM_ASPSJGL_CXGNB.GNID); NULL = shown to everyone
    CX bigint,                   -- click script (COM_ANCXB.ID)
    YCTJ bigint,                 -- hide-condition script (COM_ANCXB.ID)
    MR bigint,                   -- default (double-click) script (COM_ANCXB.ID)
    MS varchar(100),             -- caption
    TB varchar(100),             -- icon file
    LX int                       -- type
);
GO

-- 按钮组: group membership
create table COM_ANZB (
    ZID bigint,                  -- group id
    ANID bigint,                 -- button id
    ANCX int                     -- order
);
GO

-- 按钮程序
create table COM_ANCXB (
    ID bigint not null primary key,
    CX text,                     -- JS code
    FL int                       -- 1 click handler, 3 hide condition, 6 double-click
);
GO

-- 程序功能: a function (right) of a menu's program
create table COM_ASPSJGL_CXGNB (
    ID bigint not null primary key,
    GNID varchar(20),            -- function code; '011110' = edit/handle
    CDID bigint,                 -- menu id
    CXID bigint,                 -- program id
    TJ text                      -- SQL list of user ids (COM_YHB.ID in (<TJ>))
);
GO

-- 功能岗位: function <-> role
create table COM_ASPSJGL_GNGWB (
    CXGNID bigint,               -- COM_ASPSJGL_CXGNB.ID
    GWID bigint                  -- role id
);
GO

-- ---------------------------------------------------------------- users, organisation, roles
-- 用户表
create table COM_YHB (
    ID bigint not null primary key,
    Login varchar(50),
    XingMing varchar(50),        -- name
    Phone varchar(50),
    SuoShuKeShi_ID bigint,       -- department (COM_KSB.KeShi_ID)
    GW varchar(50),              -- post name
    GangLevel int                -- post level
);
GO

-- 科室表: departments
create table COM_KSB (
    KeShi_ID bigint not null primary key,
    KeShiMing varchar(100)       -- name
);
GO

-- 用户组织: org membership of users
create table COM_YHB_ZZ (
    RenYuan_ID bigint,           -- user id
    ZZDM varchar(50),            -- organisation code
    KeShi_ID bigint,             -- department id
    KeShi_MC varchar(100)        -- department name
);
GO

-- 用户岗位对照表: user <-> role (there is no role master table in the code)
create table COM_YHGWDZB (
    RenYuan_ID bigint,           -- user id
    GangWei_ID bigint            -- role id
);
GO

create table XT_USER_SETTING (
    UserID bigint,
    ItemID int,                  -- 3 = SMS preference
    ItemVal int                  -- 0 always, 1 when offline, 2 never
);
GO

create table XT_ONLINEUSERS (
    UserID bigint
);
GO

-- 系统变量: <#MS#> in conditions = Session[BLM]
create table COM_XTBL (
    BLM varchar(50),             -- Session key
    MS varchar(100),             -- label used in conditions
    FL int                       -- 0 = substitutable
);
GO

-- ---------------------------------------------------------------- workflow definition
-- 流程定义表
create table COM_LCDYB (
    LCID bigint not null primary key,
    LCMC varchar(100),           -- flow name
    DXID bigint,                 -- business object (COM_DXB.ID)
    VER varchar(20),             -- '2013' = users from COM_LC_JDYHB, else from menu functions
    CXID bigint                  -- business function (menu) id
);
GO

-- 流程节点表; key in practice (LCID, JDID)
create table COM_LCJDB (
    LCID bigint,
    JDID bigint,
    JDMC varchar(100),           -- node name
    JDMS varchar(200),           -- description
    SJJD varchar(200),           -- previous nodes (comma list)
    XJJD varchar(200),           -- next nodes; empty = (virtual) end node
    HTJD varchar(200),           -- send-back nodes
    TGXX varchar(100),           -- pass message
    HTXX varchar(100),           -- send-back message
    XXTS varchar(200),           -- task text
    FZLX int,                    -- split type: 0 and, 1 xor, 2 or, 3 conditional
    HHLX int,                    -- join type
    HTLX int,                    -- send-back type
    FSTJ text,                   -- send conditions, '^'-separated
    FSSBTS text,                 -- send-failure messages, '^'-separated
    JDLB int,                    -- node kind: 2 countersign, 3 decision, 4 pass-through, else ordinary
    PARAM text,                  -- 'k:v;' (taskfilter, tasktimeout, SendTask, ActionCondition, arrivaltime, ...)
    GLTJ text,                   -- user/list filter
    GLLX varchar(50),            -- filter type (单位名称, 单位ID, 人员姓名, 人员ID, 本人, 自定义)
    JQTJ text,                   -- endorse filter
    JQLX varchar(50),            -- endorse filter type
    TZMS1 text,                  -- notice template on send
    TZMS2 text,                  -- on send back
    TZMS3 text,                  -- on arrival
    GroupTag varchar(50),        -- node group
    QZZD varchar(100),           -- signature field
    QZTJ text,                   -- its condition
    FLZD varchar(100),           -- selected, not used
    FLBL varchar(100),           -- selected, not used
    DXTSPL varchar(100),         -- selected, not used
    WCSX varchar(100)            -- selected, not used
);
GO

-- 分支条件
create table COM_LCFZTJB (
    LCID bigint,
    JDID bigint,
    FZTJ text,                   -- SQL condition or 'default'
    XJJDID bigint,               -- next node
    XH int                       -- order
);
GO

-- 节点用户: node handlers by role
create table COM_LC_JDYHB (
    LCID bigint,
    JDID bigint,
    GWID bigint,                 -- role id
    LX int                       -- 0 handlers, 1 endorsers (加签)
);
GO

-- 流程通知
create table COM_LCTZB (
    LCID bigint,
    JDID bigint,
    LX int,                      -- 0 on leaving the node, 1 on arriving
    DXLX int,                    -- recipient: 0 starter, 1 task receiver, 2 endorser
    XX int,                      -- internal message
    YJ int,                      -- mail (drives WeChat/DingTalk)
    DX int,                      -- SMS
    XZ int,
    TB varchar(100)              -- sync target system id
);
GO

-- ---------------------------------------------------------------- workflow runtime
-- 流程实例: one per business record (JLID); ID is not set by the code
create table XT_LCSL (
    ID bigint not null default (next value for seq_id) primary key,
    LCID bigint,
    JLID bigint,                 -- business record key
    OBJECTID bigint,             -- COM_DXB.ID
    MS varchar(400),             -- description (cut to 100)
    STARTTIME datetime,
    STARTOPERATOR bigint,
    STARTOPERATORCN varchar(50),
    ENDTIME datetime,
    ENDOPERATOR bigint,
    ENDOPERATORCN varchar(50),
    ZTZ varchar(200),
    ZTMS varchar(200),
    STATE int default 0,         -- 0 running, 1 ended
    LASTTIME datetime
);
GO

-- 流程任务: to-do tasks
create table XT_LCRW (
    ID bigint not null primary key,
    LCID bigint,
    JDID bigint,
    JLID bigint,                 -- business record key (on a remote system: the source task id)
    JSSJ datetime,               -- receive time
    JSRID bigint,                -- receiver
    FSRID bigint,                -- sender
    JSR varchar(50),
    FSR varchar(50),
    LX varchar(20),              -- 发送 / 退回
    CXMC varchar(400),           -- task description (cut to 100)
    JDMS varchar(200),
    BZ varchar(2000),            -- remark
    FL varchar(50),              -- tab (flow name, cut to 10)
    TIMEOUT datetime,
    TIMEOUTHANDLER varchar(100),
    YC int,                      -- hidden
    TB int,                      -- 1 = open task
    QTID bigint,
    DL int,                      -- 1 = delegated
    BDLRID bigint,               -- original assignee
    CJR varchar(50),             -- flow starter name
    SYSTEM_ID int,
    COPYTO varchar(200),         -- synchronised system ids
    SYSID int,
    JLGUID varchar(50)
);
GO

-- 审批意见
create table XT_LCSL_SPYJ (
    ID bigint not null primary key,
    LCID bigint,
    LCMS varchar(200),           -- flow description (cut to 50)
    JDID bigint,
    JDMS varchar(200),           -- node description (cut to 50)
    JLID bigint,
    FSRID bigint,                -- approver
    FSR varchar(50),             -- approver name (cut to 10)
    JSSJ datetime,
    CZSJ datetime,
    SPJG varchar(50),            -- result (cut to 10): 待处理 / 同意 / 拒绝 / ...
    SPYJ varchar(4000),          -- opinion (cut to 800)
    ZT int,                      -- 0 pending, 1 done
    LX int,                      -- 0 signable, 1 not signable, 3 countersign
    PID bigint,                  -- parent opinion
    HQID bigint,                 -- state id
    CK int,                      -- check-list flag
    JSR varchar(200)             -- receivers (cut to 50)
);
GO

-- 会签: countersign state; HQID is the key the code writes, ID is read (FM 1886) but never set
create table XT_LCSL_HQ (
    HQID bigint not null primary key,
    ID bigint default (next value for seq_id),
    JLID bigint,
    JD1 bigint,                  -- countersign node
    JD2 bigint,                  -- next node
    RYID bigint,                 -- user
    ZT int,
    LX int,
    FROMID bigint,
    NT int,                      -- 3 per-user row, 4 node-group vote
    SP varchar(10)               -- vote '1' agree / '0' reject (the code may store '')
);
GO

-- 流程日志
create table XT_LCRZ (
    ID bigint not null primary key,
    CXMC varchar(400),
    LCID bigint,
    JDID bigint,
    JDMC varchar(100),
    JLID bigint,
    LX varchar(20),              -- 发送 / 退回 / 收回
    JSSJ datetime,
    CZSJ datetime,
    CZRID bigint,                -- operator
    BZ varchar(2000),            -- remark
    JDID_D bigint,               -- target node
    JDMC_D varchar(100),
    ZT int,                      -- 1 send, 0 back
    JSR varchar(200),
    DL int,
    DLRID bigint,
    DLR varchar(50),
    CZR varchar(50),
    SYSTEM_ID int
);
GO

-- last activity per operator and record
create table XT_LCSL_CZR (
    ID bigint not null primary key,
    JLID bigint,
    RYID bigint,
    LASTTIME datetime
);
GO

-- 代理设置: delegation
create table XT_LCRW_DLSZ (
    RYID bigint,                 -- user
    DLRID bigint,                -- delegate
    TJ text,                     -- condition
    LCID bigint,                 -- 1 = all flows
    JDID bigint,                 -- NULL = all nodes
    KSSJ datetime,
    JSSJ datetime,
    ZT int                       -- 1 active
);
GO

-- task sync/validation
create table XT_LCRWYZ (
    GUID varchar(50),
    ACTION varchar(10),
    SYSTEMID int,
    KEYVALUE varchar(50)         -- XT_LCRW.ID
);
GO

-- cross-system SQL outbox (T-SQL text stored as data)
create table XT_LCRW_SQL (
    ID bigint not null primary key,
    SYSID int,
    SQL text
);
GO

create table XT_TASKS_DONE (
    ID bigint not null primary key,
    DONE_USER_ID bigint,
    DONE_TIME datetime,
    TASK_DESC varchar(400),
    DISP_PATH varchar(500),
    TASK_ID varchar(50),         -- gets the record id
    TASK_CAT varchar(100),       -- gets the flow name
    SPONSOR varchar(50),         -- gets the starter's name
    SPONSOR_ID bigint,
    SYSTEM_ID int,
    INFO_JSON text
);
GO

-- ---------------------------------------------------------------- logs
create table XT_OPERATELOG (
    ID bigint not null primary key,
    Operate varchar(20),
    OperateUserId bigint,
    OperateTime datetime,
    ProgId bigint,
    RecordId bigint
);
GO

create table XT_ERRORLOG (
    ID bigint not null primary key,
    funCode int,                 -- 1, or 999 for recursion
    xml text,
    errDesc text,
    optUserId bigint,
    optUserCnName varchar(50),
    optTime datetime
);
GO

create table XT_FILE_LOG (
    file_md5 varchar(50),
    file_path varchar(500),
    file_name varchar(200),
    file_dt datetime,
    opt_user varchar(50),
    id_bak varchar(50),
    file_size bigint,
    file_full varchar(500)
);
GO

-- ---------------------------------------------------------------- messaging
-- 消息
create table XT_XX (
    ID bigint not null primary key,
    FSR varchar(50),             -- sender name
    FSYHM varchar(50),           -- sender login
    JSR text,                    -- receivers' names
    FSSJ datetime,
    ZT varchar(200),             -- subject (cut to 60)
    NR text,                     -- content
    ZTT int                      -- status
);
GO

-- 消息状态
create table XT_XXZT (
    XXID bigint,                 -- XT_XX.ID
    YHM varchar(50),             -- login
    YY int                       -- read flag
);
GO

create table XT_WX_OUTBOX (
    SENDTO varchar(4000),        -- logins
    WXCONTENT varchar(2000)      -- content (cut to 500)
);
GO

create table XT_DINGTALK_OUTBOX (
    SENDTO varchar(4000),
    DCONTENT text,
    msgtype varchar(20),
    msgtitle varchar(200),
    msgUrl varchar(500),
    picurl varchar(500)
);
GO

-- 邮件发件箱 (MessagingManager.EmailSend), read by the mail gateway
create table XT_EMAIL_OUTBOX (
    SENDTO varchar(4000),        -- receivers' logins, ','-separated
    TITLE varchar(400),
    CONTENT text
);
GO

-- 短信发件箱 (MessagingManager.SmsSend), read by the SMS gateway: one row per receiver with a phone
create table XT_SMS_OUTBOX (
    PHONE varchar(50),           -- COM_YHB.Phone
    RECEIVER varchar(50),        -- receiver's name
    SMSCONTENT text,
    SIGNATURE varchar(50),
    USERNAME varchar(50),        -- sender
    USERID bigint                -- sender id
);
GO
