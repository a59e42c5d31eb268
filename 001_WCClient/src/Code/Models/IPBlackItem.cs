/*
 * Describes one blocked IP range, each bound kept as text and as a number, stamped with the
 * current operator and creation time when built.
 */
using System;
using WCClient.uExtended;

namespace WCClient.Code.Models
{
    public class IPBlackItem
    {
        public long id { get; set; }
        public Int32 operatorid { get; set; }
        public long ticks { get; set; }
        public DateTime createtime { get; set; }
        public string ipsstart { get; set; }
        public string ipsend { get; set; }
        public long iplstart { get; set; }
        public long iplend { get; set; }
        /// <summary>
        /// Left at DateTime.MinValue unless set, since the constructor never assigns it.
        /// </summary>
        public DateTime expiretime { get; set; }
        public Int32 expirekind { get; set; }
        public IPBlackItem()
        {
            // Copies the operator id at construction; later changes to ClassDataSet.OperatorID do
            // not reach this item.
            this.operatorid = ClassDataSet.OperatorID;         
            this.ticks = DateTime.Now.Ticks;  //for easy compare when import
            // Reads the clock again, so it can differ slightly from ticks.
            this.createtime = DateTime.Now;
        }
    }

}
