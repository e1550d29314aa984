/*
 * Turns user IDs into display names or login names, either singly or from comma-separated lists.
 * Display names come through DataCaching, and login names come from COM_YHB directly.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace altaTec
{
    /// <summary>
    /// 用户姓名、登录名
    /// </summary>
    public static class UserManager
    {
        public static string GetUserCnName(DataManager dm, string userId)
        {
            return DataCaching.GetUserCnName(dm, userId);
        }

        /// <summary>
        /// 逗号分隔的用户ID对应的姓名，以逗号连接
        /// </summary>
        public static string GetUsersCnName(DataManager dm, string userIds)
        {
            List<string> names = new List<string>();
            // Empty entries are dropped, so "a,,b," gives two lookups.
            foreach (string id in userIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                names.Add(GetUserCnName(dm, id));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// 逗号分隔的用户ID对应的登录名，以 separator 连接
        /// </summary>
        public static string GetUsersName(DataManager dm, string userIds, string separator)
        {
            List<string> names = new List<string>();
            foreach (string id in userIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Runs one query per ID. IDs with no row are skipped, so the result can hold fewer
                // names than the IDs given.
                DataTable dt = dm.ExecuteTable("select login from COM_YHB where id=?", id);
                if (dt.Rows.Count > 0)
                {
                    names.Add(dt.Rows[0][0].ToString());
                }
            }
            return string.Join(separator, names);
        }
    }
}
