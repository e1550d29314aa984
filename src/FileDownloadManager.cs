/*
 * Turns a stored attachment field into download entries and resolves them to file paths. The field
 * holds entries separated by "|", each in one of three forms: a web path after a "*", "hash:name"
 * naming a file by its MD5, or a bare web path. ConvertForDownload builds a FileLogInfo for each
 * entry. ConvertForFilePath then adds application-relative and physical paths, looking up
 * hash-only entries in xt_file_log through Md5ToFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.Data;

namespace altaTec
{
    public static class FileDownloadManager
    {
        public static List<FileLogInfo> ConvertForDownload(string fieldValue)
        {
            List<FileLogInfo> result = new List<FileLogInfo>();
            if (fieldValue != "")
            {
                FileLogInfo info;
                string[] entries = fieldValue.Split('|');
                string[] md5Parts;
                string fileName;
                foreach (string item in entries)
                {
                    info = new FileLogInfo();
                    // The "*" test comes first, so an entry containing both "*" and ":" is read as
                    // a path.
                    if (item.Contains("*"))
                    {

                        // Only the text between the first and second star is used.
                        fileName = item.Split('*')[1];
                        info.WebPath = fileName;
                        info.DownloadPath = "/Common6/Code/app/file.ashx?f=" + DataManager.UrlEncode(fileName);
                        // Example: a path ending in docs/report.v1.pdf yields the FileName
                        // "report.v1", because only the last dot starts the extension.
                        fileName = fileName.Substring(fileName.LastIndexOf("/") + 1);
                        // The display name has its folder and extension removed; a name with no
                        // "." is kept whole.
                        fileName = fileName.LastIndexOf(".") == -1 ? fileName : fileName.Substring(0, fileName.LastIndexOf("."));
                        info.FileName = fileName;

                    }
                    else if (item.Contains(":"))
                    {
                        // The hash becomes the download key and the text after the first colon the
                        // display name; WebPath is left null, which ConvertForFilePath uses to
                        // detect this form.
                        md5Parts = item.Split(':');
                        info.DownloadPath = "/Common6/Code/app/file.ashx?m=" + md5Parts[0];
                        info.MD5 = md5Parts[0];
                        info.FileName = md5Parts[1];
                    }
                    else
                    {
                        info.WebPath = item;
                        info.DownloadPath = "/Common6/Code/app/file.ashx?f=" + DataManager.UrlEncode(item);
                        fileName = item.Substring(item.LastIndexOf("/") + 1);
                        fileName = fileName.LastIndexOf(".") == -1 ? fileName : fileName.Substring(0, fileName.LastIndexOf("."));
                        info.FileName = fileName;
                    }
                    result.Add(info);
                }
            }
            return result;
        }

        public static List<FileLogInfo> ConvertForFilePath(DataManager dm, System.Web.HttpContext context, string fieldValue)
        {
            List<FileLogInfo> list = ConvertForDownload(fieldValue);
            string appPath = context.Request.ApplicationPath;
            // For a site at the root, the application path becomes empty so it adds nothing in
            // front of the web path.
            if (appPath == "/")
            {
                appPath = "";
            }
            foreach (FileLogInfo item in list)
            {
                if (item.WebPath == null)//md5方式保存的文件没有系统文件名
                {
                    // Md5ToFile returns null when no log row matches the hash.
                    FileLogInfo file = Md5ToFile(dm, item.MD5);
                    item.WebPath = file.WebPath;
                }
                item.FullWebPath = appPath + item.WebPath;
                // MapPath turns the application-relative web path into a path on the server's
                // disk.
                item.PhysicalPath = context.Server.MapPath(item.FullWebPath);
            }
            return list;
        }

        /// <summary>
        /// Reads the first xt_file_log row for the hash. Rows with an empty opt_user are stored as
        /// path/name.md5, the others as path/md5; for example file_path "f", file_name "a" and hash
        /// "h" give "f/a.h" or "f/h".
        /// </summary>
        public static FileLogInfo Md5ToFile(DataManager dm, string md5)
        {
            DataTable dataTable = dm.ExecuteTable("select file_md5, file_path, file_name, file_dt, opt_user, id_bak, file_size, file_full "
                + "from xt_file_log where file_md5=?", new object[] { md5 });
            FileLogInfo result = null;
            if (dataTable.Rows.Count != 0)
            {
                result = new FileLogInfo();
                result.MD5 = dataTable.Rows[0]["file_md5"].ToString();
                result.FileName = dataTable.Rows[0]["file_name"].ToString();
                if (dataTable.Rows[0]["opt_user"].ToString() == "")
                {
                    result.WebPath = dataTable.Rows[0]["file_path"].ToString() + "/" + dataTable.Rows[0]["file_name"].ToString() + "." + dataTable.Rows[0]["file_md5"].ToString();
                }
                else
                {
                    result.WebPath = dataTable.Rows[0]["file_path"].ToString() + "/" + dataTable.Rows[0]["file_md5"].ToString();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Mutable record for one attachment; fields that no step sets stay null.
    /// </summary>
    public class FileLogInfo
    {
        public string MD5;
        public string DownloadPath;
        public string FileName;
        public string PhysicalPath;
        public string WebPath;
        public string FullWebPath;
    }
}
