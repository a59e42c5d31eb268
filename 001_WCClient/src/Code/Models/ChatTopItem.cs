/*
 * A plain data record for a visitor's chat pin state, stamped with its creation time.
 */
using System;
using System.ComponentModel.Design;

namespace WCClient.Code.Models
{
    public class ChatTopItem
    {
        //已置顶聊天
        public ChatTopItem()
        {
            // Uses the local clock, not UTC.
            settime = DateTime.Now;
        }


        public string visitorid { get; set; }

        public long istop { get; set; }

        public DateTime settime { get; set; }

        public int operatorid { get; set; }
    }

}
