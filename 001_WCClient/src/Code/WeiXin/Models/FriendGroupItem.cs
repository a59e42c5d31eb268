/*
 * Holds a named group of TmpWXUser entries. Both constructors create a fresh empty Items list, so
 * Items is non-null unless a caller later reassigns it.
 */
using System.Collections.Generic;

namespace WCClient.Code.WeiXin.Models
{
    public class FriendGroupItem
    {
        public string GroupName = string.Empty;

        public List<TmpWXUser> Items = null;

        public FriendGroupItem()
        {
            this.GroupName = string.Empty;
            this.Items = new List<TmpWXUser>();
        }

        public FriendGroupItem(string gname)
        {
            this.Items = new List<TmpWXUser>();
            this.GroupName = gname;
        }
    }
}
