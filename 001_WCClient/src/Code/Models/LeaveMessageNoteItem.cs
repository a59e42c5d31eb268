using System;

namespace WCClient.Code.Models
{
   /// <summary>
   /// Plain data holder: every property is a public get/set with no checks, and only the
   /// constructor gives any of them a starting value.
   /// </summary>
   public class LeaveMessageNoteItem
    {
        public long id { get; set; }
        public long messageid { get; set; }

        public DateTime createtime { get; set; }

        public long operatorid { get; set; }
        public string operatorname { get; set; }

        public string notes { get; set; }

        public long ticks { get; set; }

        public int isdel { get; set; }

        public string tel { get; set; }
        public string mobile { get; set; }
        public string email { get; set; }
        public string message { get; set; }
        public string remark { get; set; }
        public string subject { get; set; }
        public string contact { get; set; }

        public string address { get; set; }

        public string qq { get; set; }
        public string weixin { get; set; }

        public string other { get; set; }
        public int contenttype { get; set; }

        public int msgtype { get; set; }

        public LeaveMessageNoteItem()
        {
            // Uses local time, so a new item is stamped with the machine's clock and time zone.
            this.createtime = DateTime.Now;
            // Ticks is copied only here, so later assignments to createtime leave ticks at the
            // construction instant.
            this.ticks = this.createtime.Ticks;
        }


    }
}
