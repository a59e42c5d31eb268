using System;

namespace WCClient.Code.WeiXin.Models
{
    /// <summary>
    /// One row of the message cache table "Data" (Config/MsgCacheList.db), as CacheMsgManage reads and writes it.
    /// </summary>
    public class CacheMsgItem
    {
        public int id;
        public string MsgId;
        public DateTime CreateTime;
        public string Content;
        public int Type;
        public string Owner;
        public string OwnerNickName;
        public string NickName;
        public string DisplayName;
        public int Kind;
        public int OperatorID;
        public string OperatorName;
        public string GroupUser;
        public int AppMsgType;
    }
}
