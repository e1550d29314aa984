-- Workflow test data (FlowTests), ids 3000-3999, on 00_base.sql's users, program 200 and flow 300.
-- role 3900 (no rights): 张三 2, 李四 3; handlers and endorsers of flow 3100's filter nodes
-- flow 3000: 3001 申请 start (taskfilter, JE>0) -> 3002 判断 decision (JJCD='2' -> 3004, JE>=10000 -> 3003,
--   default 3003) -> 3003 部门审批 (role 12) / 3004 财务审批 (role 10) -> 3005 复核 join (role 10, returns to
--   3003,3004) -> 3006 结束 (virtual end)
-- flow 3100: split types 3101 xor, 3102 or, 3103 conditional (JE>=10000 -> 3101, default 3102), 3104 other;
--   3105 decision leading to itself (recursion guard); 3111-3117 filter types (GLLX = JQLX)
-- records: 3701 (flow 300, start, no instance), 3702 (no name, node 32 AW, task 3843, no instance),
--   3711 (flow 3100, started by 李四, SQSM 财务部), 3721 (flow 3000, start, 紧急, 20000),
--   3731/3741/3761 (flow 300 at 32: instance 38x1, task of 李四 38x2; 3761: opinion 3863, logs 3864-3866
--   31 sent twice), 3751 (flow 300, start, no instance), 3722 (flow 3000 at the join 3005, sent by 李四 from 3003),
--   3771 (flow 300, start, no instance), 3781 (flow 300 at 32, task 3882 of 李四)
insert into COM_YHGWDZB (RenYuan_ID, GangWei_ID) values
    (2, 3900),
    (3, 3900);

insert into COM_LCDYB (LCID, LCMC, DXID, VER, CXID) values (3000, '测试报销流程', 400, '2013', 100);
insert into COM_LCJDB (LCID, JDID, JDMC, SJJD, XJJD, HTJD, TGXX, HTXX, FZLX, HHLX, FSTJ, FSSBTS, JDLB, PARAM, GLTJ, GLLX) values
    (3000, 3001, '申请', null, '3002', null, '提交', null, 0, 0, 'JE>0', '金额须大于0', 1, 'taskfilter:1;', 'SQRID', '人员ID'),
    (3000, 3002, '判断', '3001', '3003,3004', null, null, null, 0, 0, null, null, 3, null, null, null),
    (3000, 3003, '部门审批', '3002', '3005', '3001', '同意', '退回', 0, 0, null, null, 1, null, null, null),
    (3000, 3004, '财务审批', '3002', '3005', '3001', '同意', '退回', 0, 0, null, null, 1, null, null, null),
    (3000, 3005, '复核', '3003,3004', '3006', '3003,3004', '同意', '退回', 0, 0, null, null, 1, null, null, null),
    (3000, 3006, '结束', '3005', null, null, null, null, 0, 0, null, null, 1, null, null, null);
insert into COM_LCFZTJB (LCID, JDID, FZTJ, XJJDID, XH) values
    (3000, 3002, 'JJCD=''2''', 3004, 1),
    (3000, 3002, 'JE>=10000', 3003, 2),
    (3000, 3002, 'default', 3003, 3);
insert into COM_LC_JDYHB (LCID, JDID, GWID, LX) values
    (3000, 3001, 11, 0),
    (3000, 3003, 12, 0),
    (3000, 3004, 10, 0),
    (3000, 3005, 10, 0);
GO

insert into COM_LCDYB (LCID, LCMC, DXID, VER, CXID) values (3100, '规则测试流程', 400, '2013', 100);
insert into COM_LCJDB (LCID, JDID, JDMC, SJJD, XJJD, FZLX, JDLB) values
    (3100, 3101, '异或', null, '3102,3103', 1, 1),
    (3100, 3102, '或', null, '3103,3101', 2, 1),
    (3100, 3103, '条件', null, '3101,3102', 3, 1),
    (3100, 3104, '其他', null, '3101', 5, 1),
    (3100, 3105, '循环', '3105', '3105', 0, 3);
insert into COM_LCFZTJB (LCID, JDID, FZTJ, XJJDID, XH) values
    (3100, 3103, 'JE>=10000', 3101, 1),
    (3100, 3103, 'default', 3102, 2),
    (3100, 3105, null, 3105, 1);
insert into COM_LCJDB (LCID, JDID, JDMC, GLTJ, GLLX, JQTJ, JQLX) values
    (3100, 3111, 'F1', 'SQSM', '单位名称', 'SQSM', '单位名称'),
    (3100, 3112, 'F2', 'BMID', '单位ID', 'BMID', '单位ID'),
    (3100, 3113, 'F3', 'SQR', '人员姓名', 'SQR', '人员姓名'),
    (3100, 3114, 'F4', 'SQRID', '人员ID', 'SQRID', '人员ID'),
    (3100, 3115, 'F5', 'select id from com_yhb where id<>$userid', '自定义', 'select id from com_yhb where id<>$userid', '自定义'),
    (3100, 3116, 'F6', '$userid', '本人', null, '本人'),
    (3100, 3117, 'F7', '01', null, '01', null);
insert into COM_LC_JDYHB (LCID, JDID, GWID, LX) select 3100, JDID, 3900, 0 from COM_LCJDB where LCID=3100 and JDID>3110;
insert into COM_LC_JDYHB (LCID, JDID, GWID, LX) select 3100, JDID, 3900, 1 from COM_LCJDB where LCID=3100 and JDID>3110;
GO

insert into YW_TEST (ID, MC, BMID, JJCD, JE, SQSM, SQR, SQRID, ZTZ, ZTMS) values
    (3701, '会议室预订', 1, '1', 800, null, '张三', 2, 'N31A', '待申请'),
    (3702, null, 1, '1', 100, null, '张三', 2, 'N31PN32AW', '待审批'),
    (3711, '筛选', 1, '1', 100, '财务部', '张三', 2, 'N3111A', '待F1'),
    (3721, '设备报销', 1, '2', 20000, null, '张三', 2, 'N3001A', '待申请'),
    (3731, '培训报名', 1, '1', 500, null, '张三', 2, 'N31PN32A', '待审批'),
    (3741, '加班申请', 1, '1', 300, null, '张三', 2, 'N31PN32A', '待审批'),
    (3751, '差旅报销', 1, '1', 900, null, '张三', 2, 'N31A', '待申请'),
    (3761, '资料印刷', 1, '1', 200, null, '张三', 2, 'N31PN32A', '待审批'),
    (3722, '设备维修', 1, '1', 5000, null, '张三', 2, 'N3001PN3004PN3003PN3005A', '待复核'),
    (3771, '办公用品', 1, '1', 400, null, '张三', 2, 'N31A', '待申请'),
    (3781, '场地租用', 1, '1', 600, null, '张三', 2, 'N31PN32A', '待审批');
insert into XT_LCSL (ID, LCID, JLID, OBJECTID, MS, STARTTIME, STARTOPERATOR, STARTOPERATORCN, ZTZ, ZTMS, STATE) values
    (3811, 3100, 3711, 400, '规则测试流程(筛选)', '2024-03-01 10:00:00', 3, '李四', 'N3111A', '待F1', 0),
    (3831, 300, 3731, 400, '测试申请流程(培训报名)', '2024-03-01 10:00:00', 2, '张三', 'N31PN32A', '待审批', 0),
    (3841, 300, 3741, 400, '测试申请流程(加班申请)', '2024-03-01 10:00:00', 2, '张三', 'N31PN32A', '待审批', 0),
    (3861, 300, 3761, 400, '测试申请流程(资料印刷)', '2024-03-01 10:00:00', 2, '张三', 'N31PN32A', '待审批', 0);
insert into XT_LCRW (ID, LCID, JDID, JLID, JSSJ, JSRID, FSRID, JSR, FSR, LX, CXMC, JDMS, TB, QTID, DL, BDLRID) values
    (3832, 300, 32, 3731, '2024-03-02 10:00:00', 3, 2, '李四', '张三', '发送', '测试申请流程(培训报名)', '审批', 1, 0, 0, 3),
    (3842, 300, 32, 3741, '2024-03-02 10:00:00', 3, 2, '李四', '张三', '发送', '测试申请流程(加班申请)', '审批', 1, 0, 0, 3),
    (3862, 300, 32, 3761, '2024-03-02 10:00:00', 3, 2, '李四', '张三', '发送', '测试申请流程(资料印刷)', '审批', 1, 0, 0, 3),
    (3843, 300, 32, 3702, '2024-03-02 10:00:00', 3, 2, '李四', '张三', '发送', '测试申请流程()', '审批', 1, 0, 0, 3),
    (3882, 300, 32, 3781, '2024-03-02 10:00:00', 3, 2, '李四', '张三', '发送', '测试申请流程(场地租用)', '审批', 1, 0, 0, 3);
insert into XT_LCSL_SPYJ (ID, LCID, LCMS, JDID, JDMS, JLID, FSRID, FSR, JSSJ, SPJG, ZT, LX, PID, HQID, CK)
    values (3863, 300, '测试申请流程(资料印刷)', 32, '审批', 3761, 3, '李四', '2024-03-02 10:00:00', '待处理', 0, 0, 0, 0, 0);
insert into XT_LCRZ (ID, LCID, JDID, JDMC, JLID, LX, CZSJ, CZRID, BZ, JDID_D, JDMC_D, ZT) values
    (3864, 300, 31, '申请', 3761, '发送', '2024-03-01 10:00:00', 2, '请审批', 32, '审批', 1),
    (3865, 300, 32, '审批', 3761, '退回', '2024-03-01 11:00:00', 3, '补充说明', 31, '申请', 0),
    (3866, 300, 31, '申请', 3761, '发送', '2024-03-02 10:00:00', 2, '已补充', 32, '审批', 1);
GO
