/*
 * Keeps query results in the process-wide ASP.NET cache so repeated lookups read a DataTable from
 * memory instead of the database. Both GetDataTable overloads check the cache by key, run the
 * query through the DataManager on a miss, and store the table with an absolute expiry and no
 * sliding expiry. The name lookups load a whole two-column table under a fixed key and filter it
 * in memory. On a miss they drop that key and reload once, so rows added since the last load are
 * found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Caching;

namespace altaTec
{
    public static class DataCaching
    {
        /// <summary>
        /// Shared by every caller in the application domain, so a key stored during one request is
        /// seen by later requests until it expires or is removed.
        /// </summary>
        private static Cache cache = HttpRuntime.Cache;

        /// <summary>
        /// Returns the cached table for key, or runs sql with args and caches the result for 24
        /// hours; the key alone identifies the entry, so a later call with the same key but other
        /// sql or args gets the first table back.
        /// </summary>
        public static DataTable GetDataTable(DataManager dataManager, string key, string sql, params object[] args)
        {
            DataTable result;
            object cached = cache[key];
            if (cached == null)
            {
                result = dataManager.DmExecuteTable(sql, args);
                //参数1:key,参数2:key对应的object,参数3:文件依存对象,参数4:缓存过期时间,参数5:时间间隔,参数6:优先级,参数7:被删除的时候触发
                cache.Add(key, result, null, DateTime.Now.AddHours(24), TimeSpan.Zero, CacheItemPriority.Normal, null);
            }
            else
            {
                // The cast throws if something other than a DataTable was stored under the same
                // key.
                result = (DataTable)cached;
            }
            return result;
        }

        /// <summary>
        /// Example: minutes = 30 keeps the table until 30 minutes after it was loaded, not after
        /// its last use, because the sliding interval is TimeSpan.Zero.
        /// </summary>
        public static DataTable GetDataTable(DataManager dataManager, string key, int minutes, string sql, params object[] args)
        {
            DataTable result;
            object cached = cache[key];
            if (cached == null)
            {
                result = dataManager.DmExecuteTable(sql, args);
                //参数1:key,参数2:key对应的object,参数3:文件依存对象,参数4:缓存过期时间,参数5:时间间隔,参数6:优先级,参数7:被删除的时候触发
                cache.Add(key, result, null, DateTime.Now.AddMinutes(minutes), TimeSpan.Zero, CacheItemPriority.Normal, null);
            }
            else
            {
                result = (DataTable)cached;
            }
            return result;
        }

        public static string GetUserCnName(DataManager dataManager, string userId)
        {
            string result = "";
            string key = "COM_YHB2";
            string sql = "select ID,XingMing from COM_YHB";
            DataTable dt = GetDataTable(dataManager, key, sql, new object[0]);
            // userId goes into the filter expression unquoted, so it is compared as a number
            // against the ID column.
            DataRow[] rows = dt.Select("ID=" + userId);
            if (rows.Length > 0)
            {
                result = rows[0][1].ToString();
            }
            else
            {
                // A miss may only mean the cached copy is older than the user row, so the lookup
                // is retried once on a fresh load.
                result = GetUserCnName2(dataManager, userId);
            }
            return result;
        }

        /// <summary>
        /// Evicting first makes the following GetDataTable query the database again and cache the
        /// new table for another 24 hours; an ID still absent then yields an empty string.
        /// </summary>
        private static string GetUserCnName2(DataManager dataManager, string userId)
        {
            DataCaching.Remove("COM_YHB2");
            string result = "";
            string key = "COM_YHB2";
            string sql = "select ID,XingMing from COM_YHB";
            DataTable dt = GetDataTable(dataManager, key, sql, new object[0]);
            DataRow[] rows = dt.Select("ID=" + userId);
            if (rows.Length > 0)
            {
                result = rows[0][1].ToString();
            }
            return result;
        }

        /// <summary>
        /// Same pattern as GetUserCnName for department names from COM_KSB, cached under COM_KSB2.
        /// </summary>
        public static string GetOrgName(DataManager dataManager, string deptId)
        {
            string result = "";
            string key = "COM_KSB2";
            string sql = "select KeShi_ID,KeShiMing from COM_KSB";
            DataTable dt = GetDataTable(dataManager, key, sql, new object[0]);
            DataRow[] rows = dt.Select("KeShi_ID=" + deptId);
            if (rows.Length > 0)
            {
                result = rows[0][1].ToString();
            }
            else
            {
                result = GetOrgName2(dataManager, deptId);
            }
            return result;
        }

        private static string GetOrgName2(DataManager dataManager, string deptId)
        {
            DataCaching.Remove("COM_KSB2");
            string result = "";
            string key = "COM_KSB2";
            string sql = "select KeShi_ID,KeShiMing from COM_KSB";
            DataTable dt = GetDataTable(dataManager, key, sql, new object[0]);
            DataRow[] rows = dt.Select("KeShi_ID=" + deptId);
            if (rows.Length > 0)
            {
                result = rows[0][1].ToString();
            }
            return result;
        }
        public static void Remove(string key)
        {
            cache.Remove(key);
        }

        /// <summary>
        /// Removes each key the cache enumerator yields, including entries stored by other code
        /// that shares HttpRuntime.Cache.
        /// </summary>
        public static void RemoveAll()
        {
            System.Collections.IDictionaryEnumerator cacheEnum = cache.GetEnumerator();
            while (cacheEnum.MoveNext())
            {
                cache.Remove(cacheEnum.Key.ToString());
            }
        }
    }
}
