/*
 * Writes a content-type value for one message into the local message cache, passing a one-entry
 * field dictionary and the message id as the cache key.
 */
using Net.HtmlUI;
using System.Collections.Generic;
using WCClient.Code;


namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 更新本地缓存中消息的内容类型
        /// </summary>
        /// <param name="msg"></param>
        void sendMsgToColon(WCClient.Code.Models.MessageItem msg)
        {
            bool success = false;
            try
            {
                // Holds only the fields to change, keyed by field name.
                Dictionary<string, object> data = new Dictionary<string, object>();
                if(success){
                    data.Add("contenttype", 3);
                }else{
                    data.Add("contenttype", 2);
                }
                // msgid is turned into a string key, and any exception here, including one from a
                // null msg, is caught and dropped, so the caller sees no error.
                WCClient.Code.MessageCacheManager.UpdateCacheModel<WCClient.Code.Models.MessageItem>(data, msg.msgid + "");
            }
            catch
            {
            }
        }
    }
}
