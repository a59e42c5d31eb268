/*
 * A plain data record for one follow-up note on a visitor, with its text, owner, time and deletion
 * flag.
 */
using System;
using System.ComponentModel.Design;

namespace WCClient.Code.Models
{
    public class ClueFollowItem
    {

        public long id { get; set; }

        public string visitorid { get; set; }

        public DateTime createtime { get; set; }

        public string content { get; set; }

        public int isdel { get; set; }

        public int owner { get; set; }
        /// <summary>
        /// Unlike ChatTopItem, this leaves createtime at DateTime.MinValue until it is set.
        /// </summary>
        public ClueFollowItem()
        {
        }
    }
}
