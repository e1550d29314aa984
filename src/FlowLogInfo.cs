/*
 * Holds one workflow log entry as three string properties, operator, time and content, each null
 * until set, with no logic or validation.
 */
namespace altaTec
{
    public class FlowLogInfo
    {
        private string logOperator;
        private string logTime;
        private string logContent;

        public FlowLogInfo()
        {

        }
        public string Operator
        {
            get { return logOperator; }
            set { logOperator = value; }
        }

        public string Time
        {
            get { return logTime; }
            set { logTime = value; }
        }

        public string Content
        {
            get { return logContent; }
            set { logContent = value; }
        }

    }
}
