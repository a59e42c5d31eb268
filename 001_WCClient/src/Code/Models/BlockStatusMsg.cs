/*
 * Holds a block value, an expiry kind and an expiry time, with an empty constructor leaving
 * defaults.
 */
using System;

namespace WCClient.Code.Models
{
    public class BlockStatusMsg
    {
        public int block { get; set; }
        public int expirekind { get; set; }

        public DateTime expiretime{ get; set; }
        public BlockStatusMsg() { }
    }
}
