-- =====================================================================================
-- flowext test data (ids 4000-4999): countersign group, automatic send, delegation, opinions,
-- notifications. Users, roles and business object 400 (YW_TEST) come from base.sql.
-- Flow 4000 会签流程 (VER 2013: handlers by role), on menu 100:
--   4001 申请 (张三, role 11) -> 4002, 4003 (and)
--   4002 会签甲 (李四, role 12), 4003 会签乙 (王五, role 13): JDLB 2, GroupTag 'HQ', next 4004
--   4004 汇总: JDLB 4, passed by the system; next 4006 (virtual, tells the starter) and 4005; back 4001
--   4005 批准 (系统管理员, role 10) -> 4007 结束 (virtual end)
-- Delegation: 李四 -> 张三 in flow 4000; 王五 -> 张三 at 4003 only while JE>99999.
-- Notifications: leaving 4001 (used when send_message_default is off): starter message, mail,
--   SMS; receiver SMS. Arriving at 4002: receiver message, WeChat/DingTalk, copy to system 7.
--   Arriving at 4006: starter message. Invitation at 4005: message, mail, SMS.
-- SMS settings of ids 4901 (when offline, online), 4902 (never), 4903 (always).
-- Records (YW_TEST, XT_LCSL 42xx, tasks 43xx, votes 45xx, task sync 46xx):
--   4101 at the group (李四 4002, 王五 4003)     4102 李四 voted yes, 王五 at 4003
--   4103 at 4005, 系统管理员's task delegated to 张三
--   4104, 4105, 4106 at 4001 (task of 张三)     4107 at 4005 (task of 系统管理员; opinions, invitations)
-- =====================================================================================
insert into COM_LCDYB (LCID, LCMC, DXID, VER, CXID) values (4000, '会签流程', 400, '2013', 100);

insert into COM_LCJDB (LCID, JDID, JDMC, SJJD, XJJD, HTJD, TGXX, HTXX, FZLX, HHLX, JDLB, GroupTag, TZMS1)
    values (4000, 4001, '申请', null, '4002,4003', null, '提交', null, 0, 0, 1, null, '<#名称#>已提交');
insert into COM_LCJDB (LCID, JDID, JDMC, SJJD, XJJD, HTJD, TGXX, HTXX, FZLX, HHLX, JDLB, GroupTag, TZMS1)
    values (4000, 4002, '会签甲', '4001', '4004', '4001', '同意', '退回', 0, 0, 2, 'HQ', null);
insert into COM_LCJDB (LCID, JDID, JDMC, SJJD, XJJD, HTJD, TGXX, HTXX, FZLX, HHLX, JDLB, GroupTag, TZMS1)
    values (4000, 4003, '会签乙', '4001', '4004', '4001', '同意', '退回', 0, 0, 2, 'HQ', null);
insert into COM_LCJDB (LCID, JDID, JDMC, SJJD, XJJD, HTJD, TGXX, HTXX, FZLX, HHLX, JDLB, GroupTag, TZMS1)
    values (4000, 4004, '汇总', '4002,4003', '4006,4005', '4001', '通过', '不通过', 0, 0, 4, null, null);
insert into COM_LCJDB (LCID, JDID, JDMC, SJJD, XJJD, HTJD, TGXX, HTXX, FZLX, HHLX, JDLB, GroupTag, TZMS1)
    values (4000, 4005, '批准', '4004', '4007', '4001', '批准', '退回', 0, 0, 1, null, null);
insert into COM_LCJDB (LCID, JDID, JDMC, SJJD, XJJD, HTJD, TGXX, HTXX, FZLX, HHLX, JDLB, GroupTag, TZMS1)
    values (4000, 4006, '通知', '4004', null, null, null, null, 0, 0, 1, null, null);
insert into COM_LCJDB (LCID, JDID, JDMC, SJJD, XJJD, HTJD, TGXX, HTXX, FZLX, HHLX, JDLB, GroupTag, TZMS1)
    values (4000, 4007, '结束', '4005', null, null, null, null, 0, 0, 1, null, null);

insert into COM_LC_JDYHB (LCID, JDID, GWID, LX) values (4000, 4001, 11, 0);
insert into COM_LC_JDYHB (LCID, JDID, GWID, LX) values (4000, 4002, 12, 0);
insert into COM_LC_JDYHB (LCID, JDID, GWID, LX) values (4000, 4003, 13, 0);
insert into COM_LC_JDYHB (LCID, JDID, GWID, LX) values (4000, 4005, 10, 0);

insert into COM_LCTZB (LCID, JDID, LX, DXLX, XX, YJ, DX, XZ, TB) values (4000, 4001, 0, 0, 1, 1, 1, null, null);
insert into COM_LCTZB (LCID, JDID, LX, DXLX, XX, YJ, DX, XZ, TB) values (4000, 4001, 0, 1, 0, 0, 1, null, null);
insert into COM_LCTZB (LCID, JDID, LX, DXLX, XX, YJ, DX, XZ, TB) values (4000, 4002, 1, 1, 1, 1, 0, null, '7');
insert into COM_LCTZB (LCID, JDID, LX, DXLX, XX, YJ, DX, XZ, TB) values (4000, 4006, 1, 0, 1, 0, 0, null, null);
insert into COM_LCTZB (LCID, JDID, LX, DXLX, XX, YJ, DX, XZ, TB) values (4000, 4005, 0, 2, 1, 1, 1, null, null);

insert into XT_LCRW_DLSZ (RYID, DLRID, TJ, LCID, JDID, KSSJ, JSSJ, ZT) values (3, 2, null, 4000, null, '2000-01-01 00:00:00', '2999-12-31 00:00:00', 1);
insert into XT_LCRW_DLSZ (RYID, DLRID, TJ, LCID, JDID, KSSJ, JSSJ, ZT) values (4, 2, 'JE>99999', 4000, 4003, '2000-01-01 00:00:00', '2999-12-31 00:00:00', 1);

insert into XT_USER_SETTING (UserID, ItemID, ItemVal) values (4901, 3, 1);
insert into XT_USER_SETTING (UserID, ItemID, ItemVal) values (4902, 3, 2);
insert into XT_USER_SETTING (UserID, ItemID, ItemVal) values (4903, 3, 0);
insert into XT_ONLINEUSERS (UserID) values (4901);
GO

insert into YW_TEST (ID, MC, JE, ZTZ) values (4101, '会签一', 100, 'N4001PN4002AN4003A');
insert into YW_TEST (ID, MC, JE, ZTZ) values (4102, '会签二', 100, 'N4001PN4002PN4003A');
insert into YW_TEST (ID, MC, JE, ZTZ) values (4103, '代办', 100, 'N4001PN4004PN4005A');
insert into YW_TEST (ID, MC, JE, ZTZ) values (4104, '委托', 100, 'N4001A');
insert into YW_TEST (ID, MC, JE, ZTZ) values (4105, '通知', 100, 'N4001A');
insert into YW_TEST (ID, MC, JE, ZTZ) values (4106, '通知二', 100, 'N4001A');
insert into YW_TEST (ID, MC, JE, ZTZ) values (4107, '征求意见', 100, 'N4001PN4004PN4005A');

insert into XT_LCSL (ID, LCID, JLID, MS, STARTOPERATOR, STARTOPERATORCN, STATE) values (4201, 4000, 4101, '会签流程(会签一)', 2, '张三', 0);
insert into XT_LCSL (ID, LCID, JLID, MS, STARTOPERATOR, STARTOPERATORCN, STATE) values (4202, 4000, 4102, '会签流程(会签二)', 2, '张三', 0);
insert into XT_LCSL (ID, LCID, JLID, MS, STARTOPERATOR, STARTOPERATORCN, STATE) values (4203, 4000, 4103, '会签流程(代办)', 2, '张三', 0);
insert into XT_LCSL (ID, LCID, JLID, MS, STARTOPERATOR, STARTOPERATORCN, STATE) values (4204, 4000, 4104, '会签流程(委托)', 2, '张三', 0);
insert into XT_LCSL (ID, LCID, JLID, MS, STARTOPERATOR, STARTOPERATORCN, STATE) values (4205, 4000, 4105, '会签流程(通知)', 2, '张三', 0);
insert into XT_LCSL (ID, LCID, JLID, MS, STARTOPERATOR, STARTOPERATORCN, STATE) values (4206, 4000, 4106, '会签流程(通知二)', 2, '张三', 0);
insert into XT_LCSL (ID, LCID, JLID, MS, STARTOPERATOR, STARTOPERATORCN, STATE) values (4207, 4000, 4107, '会签流程(征求意见)', 2, '张三', 0);

insert into XT_LCRW (ID, LCID, JDID, JLID, JSRID, TB, DL, BDLRID) values (4301, 4000, 4002, 4101, 3, 1, 0, 3);
insert into XT_LCRW (ID, LCID, JDID, JLID, JSRID, TB, DL, BDLRID) values (4302, 4000, 4003, 4101, 4, 1, 0, 4);
insert into XT_LCRW (ID, LCID, JDID, JLID, JSRID, TB, DL, BDLRID) values (4303, 4000, 4003, 4102, 4, 1, 0, 4);
insert into XT_LCRW (ID, LCID, JDID, JLID, JSRID, TB, DL, BDLRID) values (4304, 4000, 4005, 4103, 2, 1, 1, 1);
insert into XT_LCRW (ID, LCID, JDID, JLID, JSRID, TB, DL, BDLRID) values (4305, 4000, 4001, 4104, 2, 1, 0, 2);
insert into XT_LCRW (ID, LCID, JDID, JLID, JSRID, TB, DL, BDLRID) values (4306, 4000, 4001, 4105, 2, 1, 0, 2);
insert into XT_LCRW (ID, LCID, JDID, JLID, JSRID, TB, DL, BDLRID) values (4307, 4000, 4001, 4106, 2, 1, 0, 2);
insert into XT_LCRW (ID, LCID, JDID, JLID, JSRID, TB, DL, BDLRID) values (4308, 4000, 4005, 4107, 1, 1, 0, 1);

insert into XT_LCSL_HQ (HQID, JLID, JD1, JD2, RYID, ZT, LX, FROMID, NT, SP) values (4501, 4102, 4002, 4004, 3, 1, 0, 0, 4, '1');
insert into XT_LCSL_HQ (HQID, ID, JLID, JD1, JD2, RYID, ZT, LX, FROMID, NT) values (4503, 4504, 4107, 4005, 4005, 3, 0, 1, 4505, 5);
insert into XT_LCRWYZ (GUID, ACTION, SYSTEMID, KEYVALUE) values ('g4601', '1', 7, '4601');
insert into XT_LCRWYZ (GUID, ACTION, SYSTEMID, KEYVALUE) values ('g4602', '2', 7, '4602');
insert into XT_LCRWYZ (GUID, ACTION, SYSTEMID, KEYVALUE) values ('g4603', '1', 7, '4603');
GO
