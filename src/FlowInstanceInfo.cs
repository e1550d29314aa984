/*
 * Holds the descriptive data of one workflow instance as plain string properties: who started and
 * ended it and when, a description, its state in three forms, and the business object it belongs
 * to.
 */
namespace altaTec
{
    public class FlowInstanceInfo
    {
        private string beginOperatorId;
        private string beginOperatorName;
        /// <summary>
        /// Times are kept as strings, so formatting and parsing are left to the code that fills and
        /// reads them.
        /// </summary>
        private string beginTime;
        private string endOperatorId;
        private string endOperatorName;
        private string endTime;
        private string description;
        /// <summary>
        /// State is held in three separate strings, StateValue, StateDescription and State, and
        /// nothing here keeps them consistent with each other.
        /// </summary>
        private string stateValue;
        private string stateDescription;
        private string state;
        private string businessObjectId;

        /// <summary>
        /// Every property stays null until it is set.
        /// </summary>
        public FlowInstanceInfo()
        {

        }

        public string BusinessObjectId
        {
            get { return businessObjectId; }
            set { businessObjectId = value; }
        }

        public string BeginOperatorID
        {
            get { return beginOperatorId; }
            set { beginOperatorId = value; }
        }

        public string BeginOperatorName
        {
            get { return beginOperatorName; }
            set { beginOperatorName = value; }
        }

        public string BeginTime
        {
            get { return beginTime; }
            set { beginTime = value; }
        }

        public string EndOperatorID
        {
            get { return endOperatorId; }
            set { endOperatorId = value; }
        }

        public string EndOperatorName
        {
            get { return endOperatorName; }
            set { endOperatorName = value; }
        }

        public string EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string StateValue
        {
            get { return stateValue; }
            set { stateValue = value; }
        }


        public string StateDescription
        {
            get { return stateDescription; }
            set { stateDescription = value; }
        }

        public string State
        {
            get { return state; }
            set { state = value; }
        }
    }
}
