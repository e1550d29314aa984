/*
 * Connects pages to a database named by a connection string in the config file. The constructor
 * picks the provider and database type from the provider name. Every query and save is handed to
 * an eDbOperator, which holds no open connection between calls. The static helpers read
 * appSettings, encode URLs, test numbers and encrypt text without using a database.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using altaTec.Data;

namespace altaTec
{
    /// <summary>
    /// 数据访问：new DataManager() 为平台数据库（连接串 system），new DataManager(id) 为连接串 id 所指的数据库
    /// </summary>
    public class DataManager
    {
        private eDbOperator dbOperator;

        public DataManager() : this("system")
        {
        }

        public DataManager(string id)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[id];
            if (settings == null)
            {
                throw new ConfigurationErrorsException("未配置连接串：" + id);
            }
            // A provider name that contains Oracle, in any case, is treated as Oracle. Every other
            // provider is treated as SQL Server.
            eDatabaseTypes dbType = settings.ProviderName.IndexOf("Oracle", StringComparison.OrdinalIgnoreCase) >= 0 ? eDatabaseTypes.Oracle : eDatabaseTypes.SqlServer;
            // GetFactory throws when the provider name is not registered, so a bad configuration
            // fails here rather than at the first query.
            dbOperator = new eDbOperator(DbProviderFactories.GetFactory(settings.ProviderName), settings.ConnectionString, dbType);
        }

        public eDbOperator Operator
        {
            get { return dbOperator; }
        }

        public eDatabaseTypes DatabaseType
        {
            get { return dbOperator.DbType; }
        }

        public bool IsSqlServer
        {
            get { return DatabaseType == eDatabaseTypes.SqlServer; }
        }

        public DataTable ExecuteTable(string sql, params object[] args)
        {
            return dbOperator.ExecuteTable(sql, args);
        }

        /// <summary>
        /// The Dm-prefixed methods are plain aliases of ExecuteTable and ExecuteNonQuery.
        /// </summary>
        public DataTable DmExecuteTable(string sql, params object[] args)
        {
            return ExecuteTable(sql, args);
        }

        public object ExecuteScalar(string sql, params object[] args)
        {
            return dbOperator.ExecuteScalar(sql, args);
        }

        public int ExecuteNonQuery(string sql, params object[] args)
        {
            return dbOperator.ExecuteNonQuery(sql, args);
        }

        public int DmExecuteNonQuery(string sql, params object[] args)
        {
            return ExecuteNonQuery(sql, args);
        }

        public void Append(DataTable table)
        {
            Append(table, table.TableName);
        }

        public void Append(DataTable table, string tableName)
        {
            dbOperator.Append(table, tableName);
        }

        /// <summary>
        /// Does the same as Append for any database type.
        /// </summary>
        public void OracleInsert(DataTable table)
        {
            Append(table);
        }

        public void Update(DataRow row, string tableName, string keyField)
        {
            dbOperator.Update(row, tableName, keyField);
        }

        public void Save(DataTable table)
        {
            // Key fields come from table.PrimaryKey and the target from table.TableName, so both
            // must be set before rows are modified or deleted.
            dbOperator.Save(table, table.TableName, Array.ConvertAll(table.PrimaryKey, c => c.ColumnName));
        }

        public void Save(DataSet ds)
        {
            // Tables are saved one after another, each with its own AcceptChanges. A failure stops
            // at that table, and earlier tables stay written and accepted.
            foreach (DataTable table in ds.Tables)
            {
                Save(table);
            }
        }

        public string GetNewID()
        {
            DataTable dt;
            if (dbOperator.DbType == eDatabaseTypes.MsSql)
            {
                // With no values, BindMarkers leaves the text as exec GetID. On Oracle the ID
                // comes from the COMID sequence. Either way the result is the first cell as text.
                dt = dbOperator.ExecuteProcedureTable("GetID", new object[0]);
            }
            else
            {
                dt = dbOperator.ExecuteTable("select COMID.NEXTVAL from DUAL");
            }
            return dt.Rows[0][0].ToString();
        }

        public static string GetConfigValue(string name)
        {
            // A missing setting gives an empty string, never null.
            return ConfigurationManager.AppSettings[name] ?? "";
        }

        public static string GetSystemID()
        {
            return GetConfigValue("SystemID");
        }

        public static string UrlEncode(string text)
        {
            return HttpUtility.UrlEncode(text);
        }

        public static string UrlDecode(string text)
        {
            return HttpUtility.UrlDecode(text);
        }

        public static bool IsNumber(string text)
        {
            double number;
            // Uses the invariant culture with NumberStyles.Float, whatever the server's culture.
            // For example, 1.5e3 and -2 give true, and 1,000 gives false.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// 对称加密（AES，密钥由 appSettings 的 EncryptKey 导出），输出 Base64
        /// </summary>
        public static string Encrypt(string text)
        {
            byte[] key = Encoding.UTF8.GetBytes(GetConfigValue("EncryptKey"));
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            using (MD5 md5 = MD5.Create())
            {
                // SHA-256 gives 32 bytes, an AES-256 key, and MD5 gives 16 bytes, the AES block
                // size needed for the IV. Both come from EncryptKey, and the default CBC mode with
                // PKCS7 padding applies, so decryption needs the same setting.
                aes.Key = sha.ComputeHash(key);
                aes.IV = md5.ComputeHash(key);
                byte[] data = Encoding.UTF8.GetBytes(text);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }
    }
}
