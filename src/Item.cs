/*
 * A text/value pair kept in two private string fields behind plain get/set properties; both stay
 * null until they are assigned.
 */
namespace altaTec
{
    //菜单项类

    public class Item
    {
        private string itemText;
        private string itemValue;

        public string Text
        {
            set
            {
                itemText = value;
            }
            get
            {
                return itemText;
            }
        }
        public string Value
        {
            set
            {
                itemValue = value;
            }
            get
            {
                return itemValue;
            }
        }
    }
}
