/*
 * Describes one blocked visitor, stamped with the current operator and creation time when
 * constructed.
 */
using System;
using WCClient.uExtended;

namespace WCClient.Code.Models
{
    public class VisitorBlackItem
    {
        public long id { get; set; }
        public string visitorid { get; set; }
        public string name { get; set; }
        public Int32 operatorid { get; set; }
        public long ticks { get; set; }
        public DateTime createtime { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue until assigned; the constructor leaves it unset.
        /// </summary>
        public DateTime expiretime { get; set; }
        public Int32 expirekind { get; set; }

        public VisitorBlackItem()
        {
            // The operator id is copied once, when the item is built.
            this.operatorid = ClassDataSet.OperatorID;
            this.ticks = DateTime.Now.Ticks;  //for easy compare when import
            // A separate DateTime.Now read from ticks, so the two may differ by a few ticks.
            this.createtime = DateTime.Now;
        }
    }

}
