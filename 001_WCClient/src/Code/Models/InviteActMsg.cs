/*
 * Carries an action time and an action count, both left at defaults by the empty constructor.
 */
using System;

namespace WCClient.Code.Models
{
    public class InviteActMsg
    {
        public DateTime acttime { get; set; }
        public int actcount { get; set; }
        public InviteActMsg() { }
    }
}
