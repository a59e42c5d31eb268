/*
 * Holds one left-message record as a flat set of public values: the visitor's contact details and
 * message text, the page and session it came from, browser and location data, and app-account
 * profile fields. A new instance starts with its creation time, tick count and update time all
 * taken from one clock reading; every other value keeps its type default until set, so strings
 * stay null and numbers zero.
 */
namespace WCClient.Code.Models
{
    public class LeaveMessageItem
    {
        public System.DateTime createtime { get; set; }
        public long id { get; set; }
        public string visitorname { get; set; }
        public string visitorid { get; set; }
        public long sessionid { get; set; }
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
        public string ip { get; set; }
        public string iplocation { get; set; }
        public string pagerefer { get; set; }
        public string pagetitle { get; set; }
        public string pageurl { get; set; }
        public int status { get; set; }
        public System.DateTime updatetime { get; set; }
        public long operatorid { get; set; }
        public string notes { get; set; }
        public int send { get; set; }
        /// <summary>
        /// Only the constructor sets ticks from createtime, so assigning createtime later leaves
        /// ticks at its first value.
        /// </summary>
        public long ticks { get; set; }
        public int replyway { get; set; }
        public int isdel { get; set; }
        public string customid { get; set; }
        public System.DateTime sessionstarttime { get; set; }
        public System.DateTime firstvisittime { get; set; }
        public System.DateTime lastvisittime { get; set; }
        /// <summary>
        /// Declared as a plain field, not a property, unlike the other values in this class.
        /// </summary>
        public int currentvisitpages;
        public long lastoperatorid { get; set; }
        public int visittimes { get; set; }
        public int visitpages { get; set; }
        public string sitename { get; set; }
        public string timezone { get; set; }
        public string useragent { get; set; }
        public string os { get; set; }
        public string browser { get; set; }
        public string screenbitdepth { get; set; }
        public string resolution { get; set; }
        public string lng { get; set; }
        public int accessway { get; set; }
        public string appid { get; set; }
        public string openid { get; set; }
        public int apptype { get; set; }
        public string appname { get; set; }
        public int sex { get; set; }
        public string country { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string avatar { get; set; }
        public string nickname { get; set; }
        /// <summary>
        /// Reads DateTime.Now once and copies that value, so createtime, updatetime and ticks agree
        /// exactly; reading the clock for each would let them differ. The time is local, not UTC.
        /// </summary>
        public LeaveMessageItem()
        {
            this.createtime = System.DateTime.Now;
            this.ticks = this.createtime.Ticks;
            this.updatetime = this.createtime;
        }
    }
}
