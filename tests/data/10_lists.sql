-- Lists, toolbars, tags, caching (ids 1000-1999).
--   YW_TEST 1001-1005 in department BMID 1000 (no flow state): the list of menu 100 scoped by BMID=1000
--     1001 会议室预订 JJCD 1 JE 300, 1002 会议用品采购 2 800, 1003 车辆申请 1 500 (detail 1011 轿车),
--     1004 会议茶歇 2 100, 1005 培训报名 1 900; SQRQ 2024-04-0N for record 100N
--   menu 1000 -> program 1000 on YW_LIST (key ID, a list column; RQ a date range query element;
--     no default order; menu condition ID>1001); YW_LIST 1001-1003
create table YW_LIST (ID bigint not null primary key, RQ datetime);
GO
insert into YW_LIST (ID, RQ) values (1001, '2024-01-05 00:00:00');
insert into YW_LIST (ID, RQ) values (1002, '2024-02-10 00:00:00');
insert into YW_LIST (ID, RQ) values (1003, '2024-03-15 00:00:00');

insert into COM_XTCDB (ID, CXID, LCID, JDID, LCJD, CXMC, JSTJ) values (1000, 1000, null, null, null, '列表测试', 'ID>1001');
insert into COM_ASPSJGL_ZB (ID, GJZD, FWB, CFGVAL, JSON, XML, SJKLJID, DZBJYM, DZDYYM, MRPX, MYHS, GLBJDYCXID, LJGJZD)
    values (1000, 'ID', 'YW_LIST', 0, null, null, 0, null, null, null, 2, null, null);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, QZZDLX, ZDXS, KJMS, YC, YXWK)
    values (1000, 1, 1, 1, 0, 1, 0, 'YW_LIST.ID', 1, 2, 0, '编号', 0, 1);
insert into COM_ASPSJGL_CB (CXID, KJID, KJCX, LBXS, CXXS, WHXS, LBKJCX, DYZD, KJLX, QZZDLX, ZDXS, KJMS, YC, YXWK)
    values (1000, 2, 2, 1, 1, 1, 0, 'YW_LIST.RQ', 21, 3, 0, '日期', 0, 1);

insert into YW_TEST (ID, BH, MC, BMID, JJCD, SQRQ, JE, SQR) values (1001, 'LB0001', '会议室预订', 1000, '1', '2024-04-01 00:00:00', 300, '赵六');
insert into YW_TEST (ID, BH, MC, BMID, JJCD, SQRQ, JE, SQR) values (1002, 'LB0002', '会议用品采购', 1000, '2', '2024-04-02 00:00:00', 800, '赵六');
insert into YW_TEST (ID, BH, MC, BMID, JJCD, SQRQ, JE, SQR) values (1003, 'LB0003', '车辆申请', 1000, '1', '2024-04-03 00:00:00', 500, null);
insert into YW_TEST (ID, BH, MC, BMID, JJCD, SQRQ, JE, SQR) values (1004, 'LB0004', '会议茶歇', 1000, '2', '2024-04-04 00:00:00', 100, null);
insert into YW_TEST (ID, BH, MC, BMID, JJCD, SQRQ, JE, SQR) values (1005, 'LB0005', '培训报名', 1000, '1', '2024-04-05 00:00:00', 900, '赵六');
insert into YW_TEST_MX (ID, ZBID, MXMC, SL, BZ) values (1011, 1003, '轿车', 1, null);
GO
