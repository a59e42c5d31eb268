/*
 * Represents a named, collapsible group of WXUser entries whose text form shows the name and
 * member count.
 */
using System;
using System.Collections.Generic;

namespace WCClient.Code.WeiXin.Models
{
    public class ListGroupItem
    {
        public string GroupName = string.Empty;

        /// <summary>
        /// A group starts collapsed unless the two-argument constructor says otherwise.
        /// </summary>
        public bool Collapsed = true;

        public List<WXUser> Items = null;

        public ListGroupItem()
        {
            this.GroupName = string.Empty;
            this.Collapsed = true;
            this.Items = new List<WXUser>();
        }

        public ListGroupItem(string gname, bool collapsed)
        {
            this.Items = new List<WXUser>();
            this.GroupName = gname;
            this.Collapsed = collapsed;
        }

        public override string ToString()
        {
            // For a group named Friends with 3 users this gives Friends(3); if Items has been set
            // to null, Count throws.
            return string.Concat(new object[]
            {
                this.GroupName,
                "(",
                this.Items.Count,
                ")"
            });
        }
    }
}
