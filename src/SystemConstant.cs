/*
 * Exposes application settings from the appSettings section as static properties, each read on
 * first access and then cached in a static field for the rest of the process. String settings use
 * null as the not-yet-read marker and the two on/off flags use -1, storing 1 or 0 afterwards; a
 * flag is on only when its setting is exactly "enabled".
 */
using System.Configuration;

namespace altaTec
{
    /// <summary>
    /// 系统常量定义
    /// </summary>
    public static class SystemConstant
    {

        public static string Domain_Name
        {
            get
            {
                if (domain_name == null)
                    domain_name = ConfigurationManager.AppSettings["WebServer"].ToString();
                return domain_name;
            }
        }

        public static string Web_Root
        {
            get
            {
                if (web_root == null)
                    web_root = ConfigurationManager.AppSettings["WwwRoot"].ToString();
                return web_root;
            }
        }


        public static bool Wechat_Enabled
        {
            get
            {
                // A missing key makes AppSettings return null, so ToString throws here; every key
                // this class reads must be present in configuration.
                if (wechat_enabled == -1)
                    wechat_enabled = ConfigurationManager.AppSettings["wechat_interface"].ToString() == "enabled" ? 1 : 0;
                return wechat_enabled == 1;
            }
        }

        public static string Send_Message_Default
        {
            get
            {
                // Unlike the boolean flags, this yields the text "1" or "0"; a value such as
                // "Enabled" gives "0" because the comparison is case-sensitive.
                if (send_message_default == null)
                    send_message_default = ConfigurationManager.AppSettings["send_message_default"].ToString() == "enabled" ? "1" : "0";
                return send_message_default;
            }
        }


        public static bool Dingtalk_Enabled
        {
            get
            {
                if (dingtalk_enabled == -1)
                    dingtalk_enabled = ConfigurationManager.AppSettings["dingtalk_interface"].ToString() == "enabled" ? 1 : 0;
                return dingtalk_enabled == 1;
            }
        }

        public const int max_XT_LCSL_SPYJ_spyj = 800;  //附近审批意见归档长度

        private static int wechat_enabled = -1;  //微信是否开启

        private static int dingtalk_enabled = -1;  //钉钉是否开启

        private static string send_message_default = null;   //发送短信默认

        private static string domain_name = null;   //应用域名地址（如果前台js绝对路径使用）

        private static string web_root = null;   //项目全路径 
    }
}
