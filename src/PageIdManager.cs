/*
 * Packs a user ID, a menu ID and an instance ID into one comma-joined, URL-encoded page ID, and
 * unpacks it again. Init and GetID both set ID, and Key joins the menu and instance parts.
 */
using System;

namespace altaTec
{
    public class PageIdManager
    {
        public string UserID;
        public string MenuID;
        public string InstID;
        public string ID;
        public void Init(string id)
        {
            this.ID = id;
            // The decoded ID must have at least three comma-separated parts, or the indexing below
            // throws; any further parts are ignored.
            String[] pageIds = DataManager.UrlDecode(id).Split(',');
            UserID = pageIds[0];
            MenuID = pageIds[1];
            InstID = pageIds[2];    //自己申请的ID
        }
        public string Key
        {
            get
            {
                return MenuID + "." + InstID;
            }
        }
        public string GetID(string userId, string menuId, string instId)
        {
            return ID = DataManager.UrlEncode(userId + "," + menuId + "," + instId);
        }
    }
}
