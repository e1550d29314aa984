-- Edit forms (tests/FormTests.cs), ids 2000-2999; 00_base.sql's records are only read.
--   menu 2200 = program 2200 on YW_FORM (key ID); sub-program menu 2201 = program 2201 on YW_FORM_MX
--     (FK ZBID), cascade delete, link condition SL<=<#colval.JE#> (a column of the parent record);
--     program 2202 on YW_FORM_RZ (key RZID, FK ZBID), a second sub-program of 2200
--   program 2201 controls: 1 MXMC, 2 SL, 3 SJ time (type 40)
--   program 2200 controls: 1 MC text, 2 JE text (write: role 10 only), 3 SQID business object 400,
--     4 BMID select (value: and items: SQL), 5 部门名称 no bound field (from control 4),
--     6 BZ textarea (extAttr rows:5), 7 SQRID hidden
--   rights of menu 2200: edit and delete for roles 10, 11; role 11 deletes only records without
--     flow state and edits only its own (SQRID)
--   YW_FORM 2001 (details 2011 SL 1, 2012 SL 500; sent in flow 300 from 31 by 张三, log 2831,
--     pending opinion 2821 of 李四), 2002 (task 2811), 2003 (SQRID 3, task 2812 of 李四 in a
--     flow 2300 node 2302 used by no other data), 2004 (details 2041, 2042, 2043 SJ 14:05)
create table YW_FORM (
    ID bigint not null primary key,
    MC varchar(100),
    JE int,
    SQID bigint,
    BMID bigint,
    BZ varchar(500),
    SQRID bigint,
    ZTZ varchar(200),
    ZTMS varchar(200)
);
GO

create table YW_FORM_MX (
    ID bigint not null primary key,
    ZBID bigint,
    MXMC varchar(100),
    SL int,
    SJ varchar(5)
);
GO

create table YW_FORM_RZ (RZID bigint not null primary key, ZBID bigint, NR varchar(100));
GO

insert into COM_XTCDB (ID, CXID, CXMC) values (2200, 2200, '表单测试');
insert into COM_XTCDB (ID, CXID, CXMC) values (2201, 2201, '表单测试明细');

insert into COM_ASPSJGL_ZB (ID, GJZD, FWB, CFGVAL, JSON, XML, SJKLJID, MRPX, MYHS)
    values (2200, 'ID', 'YW_FORM', 0, '"EditPageTabName":"基本信息,明细"', null, 0, 'ID', 20);
insert into COM_ASPSJGL_ZB (ID, GJZD, FWB, CFGVAL, JSON, XML, SJKLJID, MRPX, MYHS)
    values (2201, 'ID', 'YW_FORM_MX', 0, null, null, 0, 'ID', 20);
insert into COM_ASPSJGL_ZB (ID, GJZD, FWB, CFGVAL, JSON, XML, SJKLJID, MRPX, MYHS)
    values (2202, 'RZID', 'YW_FORM_RZ', 0, null, null, 0, 'RZID', 20);

insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, SX, EXTATTR)
    values (2200, 1, 1, 1, 0, 1, 'YW_FORM.MC', 1, null, null, null, 1, null, 0, '名称', 0, 0, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, SX, EXTATTR)
    values (2200, 2, 2, 1, 0, 1, 'YW_FORM.JE', 1, null, null, null, 2, null, 0, '金额', 0, 1, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, SX, EXTATTR)
    values (2200, 3, 3, 0, 0, 1, 'YW_FORM.SQID', 3, null, '400', null, 2, null, 0, '申请单', 0, 1, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, SX, EXTATTR)
    values (2200, 4, 4, 0, 0, 1, 'YW_FORM.BMID', 2, '1', 'COM_KSB.KeShiMing', 'value:select KeShiMing,KeShi_ID from COM_KSB where KeShi_ID=2;items:select KeShiMing,KeShi_ID from COM_KSB order by KeShi_ID;', 2, 'COM_KSB.KeShi_ID', 0, '部门', 0, 1, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, SX, EXTATTR)
    values (2200, 5, 5, 0, 0, 1, null, 1, null, 'COM_KSB.KeShiMing', 'COM_KSB.KeShi_ID=<#4#>', 1, null, 1, '部门名称', 0, 1, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, SX, EXTATTR)
    values (2200, 6, 6, 0, 0, 1, 'YW_FORM.BZ', 4, null, null, null, 1, null, 0, '备注', 0, 1, null, 'rows:5;');
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, DYZD, KJLX, MRZ, QZZD, QZZDTJ, QZZDLX, GXZD, ZDXS, KJMS, YC, YXWK, SX, EXTATTR)
    values (2200, 7, 7, 0, 0, 1, 'YW_FORM.SQRID', 1, '<#SESSION.userid#>', null, null, 2, null, 0, '申请人ID', 1, 1, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, DYZD, KJLX, QZZDLX, ZDXS, KJMS, YC, YXWK)
    values (2201, 1, 1, 1, 0, 1, 'YW_FORM_MX.MXMC', 1, 1, 0, '明细名称', 0, 0);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, DYZD, KJLX, QZZDLX, ZDXS, KJMS, YC, YXWK)
    values (2201, 2, 2, 1, 0, 1, 'YW_FORM_MX.SL', 1, 2, 0, '数量', 0, 1);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, DYZD, KJLX, QZZDLX, ZDXS, KJMS, YC, YXWK)
    values (2201, 3, 3, 1, 0, 1, 'YW_FORM_MX.SJ', 40, 1, 0, '时间', 0, 1);

insert into COM_ASPSJGL_GLCX (CXID, CX, GLCXID, XML, GLTJ, SC, GLMS, ZD, GLCX)
    values (2200, 1, 2201, '<主键>ID</主键><外键>ZBID</外键><同页编辑>1</同页编辑><height>200</height>', 'SL<=<#colval.JE#>', 1, '明细', null, 'list.aspx?anzid=501&menuid=2201');
insert into COM_ASPSJGL_GLCX (CXID, CX, GLCXID, XML, GLTJ, SC, GLMS, ZD, GLCX)
    values (2200, 2, 2202, '<主键>ID</主键><外键>ZBID</外键>', null, 0, '日志', null, 'list.aspx?menuid=2202');

-- business object 2400: YW_TEST keyed by ID, valued by BH
insert into COM_DXB (ID, CXID, ZJZD, MSZD, FWB, MS, QZZD) values (2400, 100, 'ID', 'MC', 'YW_TEST', '编号', 'BH');
insert into COM_ASPSJGL_CXGNB (ID, GNID, CDID, CXID) values (2530, '011110', 2200, 2200);
insert into COM_ASPSJGL_CXGNB (ID, GNID, CDID, CXID) values (2531, '011120', 2200, 2200);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (2530, 10);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (2531, 10);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (2530, 11);
insert into COM_ASPSJGL_GNGWB (CXGNID, GWID) values (2531, 11);
insert into COM_XTCDB_JSTJ (CAIDAN_ID, GANGWEI_ID, TJ, SCTJ, BJTJ, ZJTJ, CX) values (2200, 11, null, 'ZTZ is null', 'SQRID=<#SESSION.userid#>', null, 1);
insert into COM_FIELD_POPEDOM (TableName, FieldName, RoleID, Access) values ('YW_FORM', 'JE', 10, 2);
GO

insert into YW_FORM (ID, MC, JE, SQID, BMID, BZ, SQRID, ZTZ, ZTMS) values (2001, '样品采购', 100, 702, 1, '样品', 2, 'N31PN32A', '待审批');
insert into YW_FORM (ID, MC, JE, SQID, BMID, BZ, SQRID, ZTZ) values (2002, '复制目标', 100, null, 1, null, 2, null);
insert into YW_FORM (ID, MC, JE, SQID, BMID, BZ, SQRID, ZTZ) values (2003, '审批中', 50, null, 2, null, 3, 'N2301PN2302A');
insert into YW_FORM (ID, MC, JE, SQID, BMID, BZ, SQRID, ZTZ) values (2004, '待修改', 10, null, 1, null, 2, null);
insert into YW_FORM_MX (ID, ZBID, MXMC, SL) values (2011, 2001, '纸', 1);
insert into YW_FORM_MX (ID, ZBID, MXMC, SL) values (2012, 2001, '笔', 500);
insert into YW_FORM_MX (ID, ZBID, MXMC, SL) values (2041, 2004, '甲', 1);
insert into YW_FORM_MX (ID, ZBID, MXMC, SL) values (2042, 2004, '乙', 2);
insert into YW_FORM_MX (ID, ZBID, MXMC, SL, SJ) values (2043, 2004, '丙', 3, '14:05');
insert into YW_FORM_RZ (RZID, ZBID, NR) values (2051, 2001, '已提交');
insert into XT_LCRZ (ID, LCID, JDID, JDMC, JLID, LX, CZSJ, CZRID, ZT) values (2831, 300, 31, '申请', 2001, '发送', '2024-05-01 10:00:00', 2, 1);
insert into XT_LCSL_SPYJ (ID, LCID, JDID, JDMS, JLID, FSRID, FSR, JSSJ, SPJG, SPYJ, ZT, PID, CK) values (2821, 300, 32, '审批', 2001, 3, '李四', '2024-05-01 10:00:00', '待处理', 'A&B两家比价', 0, 0, 0);
insert into XT_LCRW (ID, LCID, JDID, JLID, JSRID, TB, QTID) values (2811, 2300, 2302, 2002, 2, 1, 0);
insert into XT_LCRW (ID, LCID, JDID, JLID, JSRID, TB, QTID) values (2812, 2300, 2302, 2003, 3, 1, 0);
GO
