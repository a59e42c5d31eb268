/*
 * Plain data holder for one chat record, with public get/set properties.
 */
using System;

namespace WCClient.Code.Models
{
    public class ChatDisItem
    {
        public long id { get; set; }
        public Int32 kind { get; set; }
        public string operators { get; set; }
        public string keywords { get; set; }
        public Int32 state { get; set; }        
        public string operatornames { get; set; }
        public string filters { get; set; }
        public Int32 mmode { get; set; }

        /// <summary>
        /// Sets nothing: id, kind, state and mmode start at zero, and every string starts as null.
        /// </summary>
        public ChatDisItem()
        {
        }
    }
}
