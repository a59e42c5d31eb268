/*
 * Holds an account's base record as plain settable properties: its id, creation and expiry times,
 * permission and limit numbers, state, version, and company and contact details, with no logic of
 * its own.
 */
using System;

namespace WCClient.Code.Models
{
    public class AccountBaseInfo
    {
        public long accountid { get; set; }

        public DateTime createtime { get; set; }

        /// <summary>
        /// Nothing here checks that expiredate falls after createtime, or how either relates to
        /// state.
        /// </summary>
        public DateTime expiredate { get; set; }

        public long permission { get; set; }

        public int maxonline { get; set; }

        public int state { get; set; }

        public int version { get; set; }

        public string company { get; set; }

        public string industry { get; set; }

        public string province { get; set; }

        public string city { get; set; }

        public string contact { get; set; }

        public string mobile { get; set; }

        public string tel { get; set; }

        public string email { get; set; }

        public string address { get; set; }

        public string qq { get; set; }

        public string wexin { get; set; }
    }
}
