using System;

namespace WCClient.Code.Models
{
    public class UserTag
    {
        public string appid { get; set; }
        public string visitorid { get; set; }
        /// <summary>The visitor's details as JSON.</summary>
        public string data { get; set; }
    }
}
