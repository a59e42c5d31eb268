/*
 * Holds one message's fields as settable properties, with a constructor that stamps creation time
 * and ticks from the local clock and assigns an id.
 */
using System;
using WCClient.Code.Common;
namespace WCClient.Code.Models
{
    public partial class MessageItem
    {
        public DateTime createtime { get; set; }
        public string msgid { get; set; }
        public string clientmsgid { get; set; }
        public string content { get; set; }
        public int MsgType { get; set; }
        public int contenttype { get; set; }
        public long ticks { get; set; }
        public long sessionid { get; set; }
        public string other { get; set; }
        public string appdata { get; set; }
        public string sender { get; set; }
        public string sendername { get; set; }
        public string nickname { get; set; }
        public string receiver { get; set; }
        public string receivername { get; set; }
        public int Temp { get; set; }
        public int state { get; set; }
        public string avatar { get; set; }
        public int ReadFlag { get; set; }
        public string visitorid { get; set; }
        public string clientdata { get; set; }
        public string translate { get; set; }
        public int interrupt { get; set; }
        public MessageItem() 
        {
            this.createtime = DateTime.Now;
            // Each new item gets its id from StringHelper.GetGuidLongString at construction,
            // before any object-initializer setters run.
            this.msgid = StringHelper.GetGuidLongString();
            // Starts equal to msgid, but setting msgid later does not change it.
            this.clientmsgid = msgid;
            // Comes from a second DateTime.Now call, so it may differ slightly from
            // createtime.Ticks.
            this.ticks = DateTime.Now.Ticks;
        }
    }
}
