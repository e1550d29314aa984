-- =====================================================================================
-- Base test data: one small coherent set that later test data extends (T-SQL compatible).
-- All hand-made ids are < 1000 (seq_id starts at 1000). Keep text in this exact case:
-- PostgreSQL compares text case-sensitively.
--
-- Organisation
--   departments COM_KSB       1 办公室, 2 财务部
--   users COM_YHB (login)     1 admin 系统管理员 (dept 1, role 10)
--                             2 zhangsan 张三 (dept 1, role 11 clerk)
--                             3 lisi 李四 (dept 2, role 12 approver)
--                             4 wangwu 王五 (dept 2, role 13 viewer)
--   roles (GangWei_ID only; no role table in the code)
--                             10 系统管理员, 11 经办人 clerk, 12 审批人 approver, 13 查询人 viewer
--   COM_XTBL                  <#系统部门#> = Session["deptid"], <#系统用户#> = Session["userid"]
-- Menus (COM_XTCDB) and programs (COM_ASPSJGL_ZB)
--   menu 100 测试申请          -> program 200 on YW_TEST (key ID), list of all records
--   menu 110 flow 300 node 31 -> program 200 (start-node work list)
--   menu 111 flow 300 node 32 -> program 200 (approval-node work list)
--   menu 201 = program 201     on YW_TEST_MX (key ID, FK ZBID -> YW_TEST.ID); sub-program
--                              (COM_ASPSJGL_GLCX) of menus 100, 110, 111, tab 明细, button group 501
--   program 200 controls (COM_ASPSJGL_CB, KJID: field, KJLX type)
--     1 BH 编号 18 auto-number 'SQ#YYYY##MM##0000#'    2 MC 名称 1 text (required)
--     3 BMID 部门 2 select, items from SQL on COM_KSB  4 JJCD 紧急程度 2 select, list '1$普通,2$紧急'
--     5 SQRQ 申请日期 12 date (default today)           6 JE 金额 1 text, numeric, format 0.00
--     7 SQSM 申请说明 4 textarea                        8 SQR 申请人 25 user (default user name)
--     9 SQRID 申请人ID 1 hidden (default Session userid) 10 FJ 附件 141 file
--     11 ZTMS 状态 1 list/query only (flow state description)
--   program 201 controls      1 MXMC 明细名称 1, 2 SL 数量 1 numeric, 3 BZ 备注 4
--   print templates COM_ASPSJGL_DY 600 (record, default), 601 (list); COM_ZDYMBB 610
--   business object COM_DXB   400 = YW_TEST (ID, description MC), menu 100
-- Rights
--   functions COM_ASPSJGL_CXGNB (GNID '011110' edit, '011120' delete)
--     530 edit menu 100, 531 delete menu 100, 532 edit menu 201, 533 edit menu 110,
--     534 edit menu 111, 535 delete menu 201
--   COM_ASPSJGL_GNGWB         role 10: all; role 11: 530-533, 535; role 12: 534; role 13: none
--   menu role conditions COM_XTCDB_JSTJ (menu 100)
--     role 10: none (cx 0); role 11: delete only unsent records, edit only own records (SQRID);
--     role 13: list only own department (Session deptid), no delete/edit/add
--   field rights COM_FIELD_POPEDOM (view VIEW_FIELD_POPEDOM), YW_TEST.JE:
--     write restricted to roles 10, 11 (Access 2); read restricted to roles 10, 11, 12 (Access 1)
-- Buttons
--   group 500 (program 200): 510 新增 (query page, everyone, icon), 511 修改 (query, '011110',
--     double-click script 525), 512 删除 (query, '011120'), 513 保存 (edit page, '011110',
--     hide condition 526), 514 发送 (edit page, everyone)
--   group 501 (program 201): 515 新增明细 (query, everyone), 516 删除明细 (query, '011120')
--   scripts COM_ANCXB 520-526 (FL 1 click, 3 hide condition, 6 double-click)
-- Flow 300 测试申请流程 (COM_LCDYB; VER '2013': node users from COM_LC_JDYHB by role;
--   business object 400)
--   node 31 申请 start: next 32, send condition MC is not null, PARAM taskfilter:1,
--     list/user filter GLLX 人员ID on YW_TEST.SQRID; handlers role 11 (so: the applicant)
--   node 32 审批 approval: previous 31, next 33, send back to 31; handlers role 12,
--     endorsers (加签) role 10; node rights: MC and JE read-only, no add, no delete
--   node 33 结束 end: empty XJJD (virtual end node, state E)
--   notifications COM_LCTZB: leaving 31 -> task receiver; leaving 32 -> starter
-- Business data (YW_TEST / YW_TEST_MX)
--   701 办公用品采购 by 张三, at the start node (ZTZ N31A), details 711, 712; no flow instance yet
--   702 差旅申请 by 张三, sent 31 -> 32 (ZTZ N31PN32A, 待审批), detail 713, with its runtime rows:
--     XT_LCSL 801, XT_LCRW 811 (open task of 李四 at node 32), XT_LCSL_SPYJ 821 (pending opinion
--     of 李四), XT_LCRZ 831 (send log), XT_LCSL_CZR 841, XT_TASKS_DONE 851; file FJ logged in
--     XT_FILE_LOG (md5 0cc175b9c0f1b6a831c399e269772661)
-- =====================================================================================

-- ---------------------------------------------------------------- business tables
create table YW_TEST (
    ID bigint not null primary key,
    BH varchar(50),              -- 编号 auto-number
    MC varchar(100),             -- 名称
    BMID bigint,                 -- 部门 (COM_KSB.KeShi_ID)
    JJCD varchar(10),            -- 紧急程度 1 普通 / 2 紧急
    SQRQ datetime,               -- 申请日期
    JE int,                      -- 金额
    SQSM varchar(2000),          -- 申请说明
    SQR varchar(50),             -- 申请人 (name)
    SQRID bigint,                -- 申请人 id (COM_YHB.ID)
    FJ varchar(1000),            -- 附件 'md5*path*version*date|...'
    ZTZ varchar(200),            -- flow state value
    ZTMS varchar(200)            -- flow state description
);
GO

create table YW_TEST_MX (
    ID bigint not null primary key,
    ZBID bigint,                 -- YW_TEST.ID
    MXMC varchar(100),           -- 明细名称
    SL int,                      -- 数量
    BZ varchar(500)              -- 备注
);
GO

-- ---------------------------------------------------------------- organisation
insert into COM_KSB (KeShi_ID, KeShiMing) values (1, '办公室');
insert into COM_KSB (KeShi_ID, KeShiMing) values (2, '财务部');

insert into COM_YHB (ID, Login, XingMing, Phone, SuoShuKeShi_ID, GW, GangLevel) values (1, 'admin', '系统管理员', '13800000001', 1, '管理员', 1);
insert into COM_YHB (ID, Login, XingMing, Phone, SuoShuKeShi_ID, GW, GangLevel) values (2, 'zhangsan', '张三', '13800000002', 1, '科员', 3);
insert into COM_YHB (ID, Login, XingMing, Phone, SuoShuKeShi_ID, GW, GangLevel) values (3, 'lisi', '李四', '13800000003', 2, '科长', 2);
insert into COM_YHB (ID, Login, XingMing, Phone, SuoShuKeShi_ID, GW, GangLevel) values (4, 'wangwu', '王五', '13800000004', 2, '科员', 3);

insert into COM_YHB_ZZ (RenYuan_ID, ZZDM, KeShi_ID, KeShi_MC) values (1, '01', 1, '办公室');
insert into COM_YHB_ZZ (RenYuan_ID, ZZDM, KeShi_ID, KeShi_MC) values (2, '01', 1, '办公室');
insert into COM_YHB_ZZ (RenYuan_ID, ZZDM, KeShi_ID, KeShi_MC) values (3, '01', 2, '财务部');
insert into COM_YHB_ZZ (RenYuan_ID, ZZDM, KeShi_ID, KeShi_MC) values (4, '01', 2, '财务部');

insert into COM_YHGWDZB (RenYuan_ID, GangWei_ID) values (1, 10);
insert into COM_YHGWDZB (RenYuan_ID, GangWei_ID) values (2, 11);
insert into COM_YHGWDZB (RenYuan_ID, GangWei_ID) values (3, 12);
insert into COM_YHGWDZB (RenYuan_ID, GangWei_ID) values (4, 13);

insert into COM_XTBL (BLM, MS, FL) values ('deptid', '系统部门', 0);
insert into COM_XTBL (BLM, MS, FL) values ('userid', '系统用户', 0);

insert into XT_USER_SETTING (UserID, ItemID, ItemVal) values (3, 3, 1);
insert into XT_ONLINEUSERS (UserID) values (1);
GO

-- ---------------------------------------------------------------- menus and programs
insert into COM_XTCDB (ID, CXID, LCID, JDID, LCJD, CXMC, JSTJ) values (100, 200, null, null, null, '测试申请', null);
insert into COM_XTCDB (ID, CXID, LCID, JDID, LCJD, CXMC, JSTJ) values (110, 200, 300, 31, '300.31', '测试申请-申请', null);
insert into COM_XTCDB (ID, CXID, LCID, JDID, LCJD, CXMC, JSTJ) values (111, 200, 300, 32, '300.32', '测试申请-审批', null);
insert into COM_XTCDB (ID, CXID, LCID, JDID, LCJD, CXMC, JSTJ) values (201, 201, null, null, null, '测试申请明细', null);

insert into COM_ASPSJGL_ZB (ID, GJZD, FWB, CFGVAL, JSON, XML, SJKLJID, DZBJYM, DZDYYM, MRPX, MYHS, GLBJDYCXID, LJGJZD)
    values (200, 'ID', 'YW_TEST', 0, '"EditPageTabName":"基本信息,明细"', '<popFormSize>800,600</popFormSize>', 0, null, null, 'ID desc', 20, null, null);
insert into COM_ASPSJGL_ZB (ID, GJZD, FWB, CFGVAL, JSON, XML, SJKLJID, DZBJYM, DZDYYM, MRPX, MYHS, GLBJDYCXID, LJGJZD)
    values (201, 'ID', 'YW_TEST_MX', 0, null, null, 0, null, null, 'ID', 10, null, null);

-- program 200 on YW_TEST
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (200, 1, 1, 1, 1, 1, 1, 'YW_TEST.BH', 18, null, 'SQ#YYYY##MM##0000#', null, 1, null, 0, '编号', 0, 1, null, '基本信息', null, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (200, 2, 2, 1, 1, 1, 1, 'YW_TEST.MC', 1, null, null, null, 1, null, 0, '名称', 0, 0, null, '基本信息', 'prompt:请输入名称', null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (200, 3, 3, 1, 1, 1, 1, 'YW_TEST.BMID', 2, null, 'COM_KSB.KeShiMing', 'items:select KeShiMing,KeShi_ID from COM_KSB order by KeShi_ID;', 2, 'COM_KSB.KeShi_ID', 0, '部门', 0, 1, null, '基本信息', null, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (200, 4, 4, 1, 1, 1, 0, 'YW_TEST.JJCD', 2, '1', '1$普通,2$紧急', null, 1, null, 0, '紧急程度', 0, 1, null, '基本信息', null, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (200, 5, 5, 1, 1, 1, 1, 'YW_TEST.SQRQ', 12, '<#系统当日#>', null, null, 3, null, 0, '申请日期', 0, 1, null, '基本信息', null, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (200, 6, 6, 1, 0, 1, 0, 'YW_TEST.JE', 1, null, null, null, 2, null, 0, '金额', 0, 1, 'format:(number,0.00)', '基本信息', null, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (200, 7, 7, 0, 0, 1, 0, 'YW_TEST.SQSM', 4, null, null, null, 1, null, 0, '申请说明', 0, 1, null, '基本信息', null, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (200, 8, 8, 1, 1, 1, 0, 'YW_TEST.SQR', 25, '<#系统姓名#>', null, null, 1, null, 0, '申请人', 0, 1, null, '基本信息', null, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (200, 9, 9, 0, 0, 1, 0, 'YW_TEST.SQRID', 1, '<#SESSION.userid#>', null, null, 2, null, 0, '申请人ID', 1, 1, null, '基本信息', null, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (200, 10, 10, 0, 0, 1, 0, 'YW_TEST.FJ', 141, '/App_Files/Test', null, null, 1, null, 0, '附件', 0, 1, null, '基本信息', null, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (200, 11, 11, 1, 1, 0, 0, 'YW_TEST.ZTMS', 1, null, null, null, 1, null, 1, '状态', 0, 1, null, '基本信息', null, null, null);

-- program 201 on YW_TEST_MX
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (201, 1, 1, 1, 1, 1, 1, 'YW_TEST_MX.MXMC', 1, null, null, null, 1, null, 0, '明细名称', 0, 0, null, null, null, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (201, 2, 2, 1, 0, 1, 0, 'YW_TEST_MX.SL', 1, null, null, null, 2, null, 0, '数量', 0, 1, null, null, null, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, YS, BQMC, SX, EXTATTR, QZFW)
    values (201, 3, 3, 1, 0, 1, 0, 'YW_TEST_MX.BZ', 4, null, null, null, 1, null, 0, '备注', 0, 1, null, null, null, null, null);

-- sub-program 201 (menu id = program id) under menus 100, 110, 111
insert into COM_ASPSJGL_GLCX (CXID, CX, GLCXID, XML, GLTJ, SC, GLMS, ZD, GLCX)
    values (100, 1, 201, '<主键>ID</主键><外键>ZBID</外键><同页编辑>1</同页编辑><height>200</height>', null, 1, '明细', null, 'list.aspx?anzid=501&menuid=201');
insert into COM_ASPSJGL_GLCX (CXID, CX, GLCXID, XML, GLTJ, SC, GLMS, ZD, GLCX)
    values (110, 1, 201, '<主键>ID</主键><外键>ZBID</外键><同页编辑>1</同页编辑><height>200</height>', null, 1, '明细', null, 'list.aspx?anzid=501&menuid=201');
insert into COM_ASPSJGL_GLCX (CXID, CX, GLCXID, XML, GLTJ, SC, GLMS, ZD, GLCX)
    values (111, 1, 201, '<主键>ID</主键><外键>ZBID</外键><同页编辑>1</同页编辑><height>200</height>', null, 1, '明细', null, 'list.aspx?anzid=501&menuid=201');

insert into COM_ASPSJGL_DY (ID, MC, FL, MR, CXID) values (600, '申请单', 0, 1, 200);
insert into COM_ASPSJGL_DY (ID, MC, FL, MR, CXID) values (601, '申请清单', 1, 1, 200);
insert into COM_ZDYMBB (ID, MBLJ) values (610, 'test/edit.htm');

insert into COM_DXB (ID, CXID, ZJZD, MSZD, FWB, MS, QZZD) values (400, 100, 'ID', 'MC', 'YW_TEST', '测试申请', 'ID');
GO

-- ---------------------------------------------------------------- rights
insert into COM_ASPSJGL_CXGNB (ID, GNID, CDID, CXID, TJ) values (530, '011110', 100, 200, null);
insert into COM_ASPSJGL_CXGNB (ID, GNID, CDID, CXID, TJ) values (531, '011120', 100, 200, null);
insert into COM_ASPSJGL_CXGNB (ID, GNID, CDID, CXID, TJ) values (532, '011110', 201, 201, null);
insert into COM_ASPSJGL_CXGNB (ID, GNID, CDID, CXID, TJ) values (533, '011110', 110, 200, null);
insert into COM_ASPSJGL_CXGNB (ID, GNID, CDID, CXID, TJ) values (534, '011110', 111, 200, null);
insert into COM_ASPSJGL_CXGNB (ID, GNID, CDID, CXID, TJ) values (535, '011120', 201, 201, null);

insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (530, 10);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (531, 10);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (532, 10);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (533, 10);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (534, 10);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (535, 10);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (530, 11);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (531, 11);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (532, 11);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (533, 11);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (535, 11);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (534, 12);

insert into COM_XTCDB_JSTJ (CAIDAN_ID, GANGWEI_ID, TJ, SCTJ, BJTJ, ZJTJ, CX) values (100, 10, null, null, null, null, 0);
insert into COM_XTCDB_JSTJ (CAIDAN_ID, GANGWEI_ID, TJ, SCTJ, BJTJ, ZJTJ, CX) values (100, 11, null, '(ZTZ is null or ZTZ=''N31A'')', 'SQRID=<#SESSION.userid#>', null, 1);
insert into COM_XTCDB_JSTJ (CAIDAN_ID, GANGWEI_ID, TJ, SCTJ, BJTJ, ZJTJ, CX) values (100, 13, 'BMID=<#SESSION.deptid,0#>', '1=2', '1=2', '1=2', 3);

insert into COM_FIELD_POPEDOM (TableName, FieldName, RoleID, Access) values ('YW_TEST', 'JE', 10, 2);
insert into COM_FIELD_POPEDOM (TableName, FieldName, RoleID, Access) values ('YW_TEST', 'JE', 11, 2);
insert into COM_FIELD_POPEDOM (TableName, FieldName, RoleID, Access) values ('YW_TEST', 'JE', 10, 1);
insert into COM_FIELD_POPEDOM (TableName, FieldName, RoleID, Access) values ('YW_TEST', 'JE', 11, 1);
insert into COM_FIELD_POPEDOM (TableName, FieldName, RoleID, Access) values ('YW_TEST', 'JE', 12, 1);
GO

-- ---------------------------------------------------------------- buttons
insert into COM_ANCXB (ID, CX, FL) values (520, 'AddNew();', 1);
insert into COM_ANCXB (ID, CX, FL) values (521, 'EditRecord();', 1);
insert into COM_ANCXB (ID, CX, FL) values (522, 'DeleteRecord();', 1);
insert into COM_ANCXB (ID, CX, FL) values (523, 'SaveRecord();', 1);
insert into COM_ANCXB (ID, CX, FL) values (524, 'FlowSend();', 1);
insert into COM_ANCXB (ID, CX, FL) values (525, 'EditRecord();', 6);
insert into COM_ANCXB (ID, CX, FL) values (526, 'allowEdit==''False''', 3);

insert into COM_ANB (ID, FL, GNID, CX, YCTJ, MR, MS, TB, LX) values (510, 1, null, 520, null, null, '新增', 'add.gif', 1);
insert into COM_ANB (ID, FL, GNID, CX, YCTJ, MR, MS, TB, LX) values (511, 1, '011110', 521, null, 525, '修改', null, 1);
insert into COM_ANB (ID, FL, GNID, CX, YCTJ, MR, MS, TB, LX) values (512, 1, '011120', 522, null, null, '删除', null, 1);
insert into COM_ANB (ID, FL, GNID, CX, YCTJ, MR, MS, TB, LX) values (513, 0, '011110', 523, 526, null, '保存', null, 1);
insert into COM_ANB (ID, FL, GNID, CX, YCTJ, MR, MS, TB, LX) values (514, 0, null, 524, null, null, '发送', null, 1);
insert into COM_ANB (ID, FL, GNID, CX, YCTJ, MR, MS, TB, LX) values (515, 1, null, 520, null, null, '新增明细', null, 1);
insert into COM_ANB (ID, FL, GNID, CX, YCTJ, MR, MS, TB, LX) values (516, 1, '011120', 522, null, null, '删除明细', null, 1);

insert into COM_ANZB (ZID, ANID, ANCX) values (500, 510, 1);
insert into COM_ANZB (ZID, ANID, ANCX) values (500, 511, 2);
insert into COM_ANZB (ZID, ANID, ANCX) values (500, 512, 3);
insert into COM_ANZB (ZID, ANID, ANCX) values (500, 513, 4);
insert into COM_ANZB (ZID, ANID, ANCX) values (500, 514, 5);
insert into COM_ANZB (ZID, ANID, ANCX) values (501, 515, 1);
insert into COM_ANZB (ZID, ANID, ANCX) values (501, 516, 2);
GO

-- ---------------------------------------------------------------- flow 300
insert into COM_LCDYB (LCID, LCMC, DXID, VER, CXID) values (300, '测试申请流程', 400, '2013', 100);

insert into COM_LCJDB (LCID, JDID, JDMC, JDMS, SJJD, XJJD, HTJD, TGXX, HTXX, XXTS, FZLX, HHLX, HTLX, FSTJ, FSSBTS, JDLB, PARAM, GLTJ, GLLX, JQTJ, JQLX, TZMS1, TZMS2, TZMS3, GroupTag, QZZD, QZTJ, FLZD, FLBL, DXTSPL, WCSX)
    values (300, 31, '申请', '提交申请', null, '32', null, '提交', null, null, 0, 0, 0, 'MC is not null', '名称不能为空', 1, 'taskfilter:1;', 'SQRID', '人员ID', null, null, null, null, null, null, null, null, null, null, null, null);
insert into COM_LCJDB (LCID, JDID, JDMC, JDMS, SJJD, XJJD, HTJD, TGXX, HTXX, XXTS, FZLX, HHLX, HTLX, FSTJ, FSSBTS, JDLB, PARAM, GLTJ, GLLX, JQTJ, JQLX, TZMS1, TZMS2, TZMS3, GroupTag, QZZD, QZTJ, FLZD, FLBL, DXTSPL, WCSX)
    values (300, 32, '审批', '部门审批', '31', '33', '31', '同意', '退回', null, 0, 0, 0, null, null, 1, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
insert into COM_LCJDB (LCID, JDID, JDMC, JDMS, SJJD, XJJD, HTJD, TGXX, HTXX, XXTS, FZLX, HHLX, HTLX, FSTJ, FSSBTS, JDLB, PARAM, GLTJ, GLLX, JQTJ, JQLX, TZMS1, TZMS2, TZMS3, GroupTag, QZZD, QZTJ, FLZD, FLBL, DXTSPL, WCSX)
    values (300, 33, '结束', '流程结束', '32', null, null, null, null, null, 0, 0, 0, null, null, 1, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

insert into COM_LC_JDYHB (LCID, JDID, GWID, LX) values (300, 31, 11, 0);
insert into COM_LC_JDYHB (LCID, JDID, GWID, LX) values (300, 32, 12, 0);
insert into COM_LC_JDYHB (LCID, JDID, GWID, LX) values (300, 32, 10, 1);

insert into COM_LCTZB (LCID, JDID, LX, DXLX, XX, YJ, DX, XZ, TB) values (300, 31, 0, 1, 1, 0, 0, null, null);
insert into COM_LCTZB (LCID, JDID, LX, DXLX, XX, YJ, DX, XZ, TB) values (300, 32, 0, 0, 1, 0, 0, null, null);

insert into COM_LC_JDQXB (LCID, JDID, CXID, KJID, QX) values (300, 31, 200, 0, 1);
insert into COM_LC_JDQXB (LCID, JDID, CXID, KJID, QX) values (300, 32, 200, 0, 1);
insert into COM_LC_JDQXB (LCID, JDID, CXID, KJID, QX) values (300, 32, 200, -1, 0);
insert into COM_LC_JDQXB (LCID, JDID, CXID, KJID, QX) values (300, 32, 200, -2, 0);
insert into COM_LC_JDQXB (LCID, JDID, CXID, KJID, QX) values (300, 32, 200, 2, 2);
insert into COM_LC_JDQXB (LCID, JDID, CXID, KJID, QX) values (300, 32, 200, 6, 2);
GO

-- ---------------------------------------------------------------- business records
insert into YW_TEST (ID, BH, MC, BMID, JJCD, SQRQ, JE, SQSM, SQR, SQRID, FJ, ZTZ, ZTMS)
    values (701, 'SQ2024030001', '办公用品采购', 1, '1', '2024-03-01 00:00:00', 1200, '采购打印纸和文件夹', '张三', 2, null, 'N31A', '待申请');
insert into YW_TEST (ID, BH, MC, BMID, JJCD, SQRQ, JE, SQSM, SQR, SQRID, FJ, ZTZ, ZTMS)
    values (702, 'SQ2024030002', '差旅申请', 1, '2', '2024-03-01 00:00:00', 3500, '赴上海参加培训', '张三', 2, '0cc175b9c0f1b6a831c399e269772661*/App_Files/Test/itinerary.pdf*1*2024-03-01', 'N31PN32A', '待审批');

insert into YW_TEST_MX (ID, ZBID, MXMC, SL, BZ) values (711, 701, '打印纸', 10, 'A4');
insert into YW_TEST_MX (ID, ZBID, MXMC, SL, BZ) values (712, 701, '文件夹', 20, null);
insert into YW_TEST_MX (ID, ZBID, MXMC, SL, BZ) values (713, 702, '火车票', 2, '往返');

insert into XT_FILE_LOG (file_md5, file_path, file_name, file_dt, opt_user, id_bak, file_size, file_full)
    values ('0cc175b9c0f1b6a831c399e269772661', '/App_Files/Test', 'itinerary.pdf', '2024-03-01 09:30:00', '2', null, 1024, '/App_Files/Test/itinerary.pdf');
GO

-- ---------------------------------------------------------------- runtime of record 702 (sent 31 -> 32 by 张三)
insert into XT_LCSL (ID, LCID, JLID, OBJECTID, MS, STARTTIME, STARTOPERATOR, STARTOPERATORCN, ENDTIME, ENDOPERATOR, ENDOPERATORCN, ZTZ, ZTMS, STATE, LASTTIME)
    values (801, 300, 702, 400, '测试申请流程(差旅申请)', '2024-03-01 10:00:00', 2, '张三', null, null, null, 'N31PN32A', '待审批', 0, '2024-03-01 10:00:00');

insert into XT_LCRW (ID, LCID, JDID, JLID, JSSJ, JSRID, FSRID, JSR, FSR, LX, CXMC, JDMS, BZ, FL, TIMEOUT, TIMEOUTHANDLER, YC, TB, QTID, DL, BDLRID, CJR, SYSTEM_ID, COPYTO, SYSID, JLGUID)
    values (811, 300, 32, 702, '2024-03-01 10:00:00', 3, 2, '李四', '张三', '发送', '测试申请流程(差旅申请)', '审批', '请审批', '测试申请流程', '2999-12-31 23:23:59', null, 0, 1, 0, 0, 3, '张三', 1, null, null, null);

insert into XT_LCSL_SPYJ (ID, LCID, LCMS, JDID, JDMS, JLID, FSRID, FSR, JSSJ, CZSJ, SPJG, SPYJ, ZT, LX, PID, HQID, CK, JSR)
    values (821, 300, '测试申请流程(差旅申请)', 32, '审批', 702, 3, '李四', '2024-03-01 10:00:00', null, '待处理', null, 0, 0, 0, 0, 0, null);

insert into XT_LCRZ (ID, CXMC, LCID, JDID, JDMC, JLID, LX, JSSJ, CZSJ, CZRID, BZ, JDID_D, JDMC_D, ZT, JSR, DL, DLRID, DLR, CZR, SYSTEM_ID)
    values (831, '测试申请流程(差旅申请)', 300, 31, '申请', 702, '发送', null, '2024-03-01 10:00:00', 2, '请审批', 32, '审批', 1, '李四', 0, 2, '张三', '张三', 1);

insert into XT_LCSL_CZR (ID, JLID, RYID, LASTTIME) values (841, 702, 2, '2024-03-01 10:00:00');

insert into XT_TASKS_DONE (ID, DONE_USER_ID, DONE_TIME, TASK_DESC, DISP_PATH, TASK_ID, TASK_CAT, SPONSOR, SPONSOR_ID, SYSTEM_ID, INFO_JSON)
    values (851, 2, '2024-03-01 10:00:00', '测试申请流程(差旅申请)', '', '702', '测试申请流程', '张三', 2, 1, '{"flowid":"300","nodeid":"31"}');
GO
